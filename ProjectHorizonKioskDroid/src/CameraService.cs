using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.DependencyInterfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(ProjectHorizonKiosk.Droid.CameraService))]
namespace ProjectHorizonKiosk.Droid
{
    /// <summary>
    /// Camera capture, the camera and storage permissions, and the location for heartbeats.
    /// </summary>
    public class CameraService : IOpenCameraGetImage
    {
        /// <summary>
        /// Starts the camera app for a new file in the files folder and waits for
        /// MainActivity.OnActivityResult; the file's path, or null when the capture failed.
        /// </summary>
        public async Task<string> OpenCameraGetImage()
        {
            GlobalClass.SuccessResult = false;
            GlobalClass.FailureResult = false;
            string photoPath = Path.Combine(GlobalClass.Activity.FilesDir.AbsolutePath, "visitor_" + Guid.NewGuid().ToString("N") + ".jpg");
            Intent intent = new Intent(MediaStore.ActionImageCapture).PutExtra(MediaStore.ExtraOutput, photoPath);
            GlobalClass.Activity.StartActivityForResult(intent, 2000);
            while (!GlobalClass.SuccessResult && !GlobalClass.FailureResult)
                await Task.Delay(100);
            return GlobalClass.SuccessResult ? photoPath : null;
        }

        /// <summary>
        /// False while the camera is not granted; the dialog asked for it then, and the caller
        /// lets the user try again.
        /// </summary>
        public Task<bool> CheckCameraPermissionAsync()
        {
            if (GlobalClass.Activity.CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Granted)
                return Task.FromResult(true);
            GlobalClass.Activity.RequestPermissions(new[] { Android.Manifest.Permission.Camera }, 22001);
            return Task.FromResult(false);
        }

        /// <summary>
        /// Asks under request code 2222 and waits for MainActivity's answer.
        /// </summary>
        public async Task<bool> CheckStoragePermissionAsync()
        {
            if (GlobalClass.Activity.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
                return true;
            GlobalClass.Activity.RequestPermissions(new[] { Android.Manifest.Permission.WriteExternalStorage }, 2222);
            while (!GlobalClass.StoragePermissionResult)
                await Task.Delay(100);
            return GlobalClass.IsStoragePermissionGranted;
        }

        public Task<Lat_Long> GetLat_LongAsync()
        {
            return ((IMainActivityInterface)GlobalClass.Activity).GetLocationUpdates();
        }
    }
}
