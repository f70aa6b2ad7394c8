/*
 * Static state shared across the app: the current activity, flags recording whether a permission
 * reply arrived and was granted, and the outcome of a returned activity result.
 */
using Android.App;

namespace ProjectHorizonKiosk.Droid
{
    internal class GlobalClass
    {
        public static Activity Activity { get; set; }

        internal static bool IsLocationPermissionGranted;
        internal static bool LocationPermissionResult;
        internal static bool StoragePermissionResult;
        internal static bool IsStoragePermissionGranted;

        public static bool FailureResult { get; internal set; }
        public static bool SuccessResult { get; internal set; }
    }
}
