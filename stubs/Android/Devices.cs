// Stand-in for the device under Android: what its permission dialogs answer, where it is, what
// its camera sees. Each value is plain and set by the host (the example or a test).
using System.Collections.Generic;
using Android.Locations;

namespace Android
{
    public static class Devices
    {
        /// <summary>
        /// The app's files folder.
        /// </summary>
        public static string FilesFolder { get; set; } = "files";

        /// <summary>
        /// Permissions the app holds; a dialog adds the ones it allows.
        /// </summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        /// <summary>
        /// Permissions the dialogs deny; every other one is allowed.
        /// </summary>
        public static HashSet<string> DeniedPermissions { get; } = new HashSet<string>();

        /// <summary>
        /// The batch of fixes handed to a location callback when updates are requested; empty
        /// when the device has no fix.
        /// </summary>
        public static List<Location> Locations { get; } = new List<Location>();

        public static bool LocationSettingsOn { get; set; } = true;

        /// <summary>
        /// What the location settings check fails with; null when it answers.
        /// </summary>
        public static System.Exception LocationSettingsError { get; set; }

        /// <summary>
        /// The photo file the camera app takes; null when it takes none.
        /// </summary>
        public static string CameraPhoto { get; set; }
    }
}
