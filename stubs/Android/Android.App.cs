// Stand-in for Android.App and the other small Android and Java types the app names. The host
// drives an Activity's lifecycle through PerformCreate, PerformResume and PerformPause, as
// Android's runtime does; permission dialogs and the camera app answer from Devices.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity
    {
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();

        /// <summary>
        /// These bodies are empty and check nothing, whereas Android throws SuperNotCalledException
        /// when an override of OnCreate, OnResume or OnPause skips the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// The folder is resolved against the host's working directory, unlike Android, which gives
        /// the app's private files folder.
        /// </summary>
        public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(Devices.FilesFolder).FullName);

        public void RunOnUiThread(Action action)
        {
            // This stub always posts the action to the looper, whereas Android runs it at once
            // when the call is already on the UI thread.
            Looper.MainLooper.Post(action);
        }

        public Permission CheckSelfPermission(string permission)
        {
            return Devices.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>
        /// The dialog allows each permission unless the device is told to deny it, and answers
        /// on the main thread.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Permission[] results = permissions.Select(p => Devices.DeniedPermissions.Contains(p) ? Permission.Denied : Permission.Granted).ToArray();
            foreach (string permission in permissions.Where(p => !Devices.DeniedPermissions.Contains(p)))
                Devices.GrantedPermissions.Add(permission);
            Console.WriteLine("permission dialog: " + string.Join(", ", permissions.Select((p, i) => p + " " + results[i])));
            RunOnUiThread(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>
        /// Only the camera app answers: it writes the device's photo to the intent's output path
        /// and answers Ok, or Canceled when it has no photo.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            string output = intent.GetStringExtra(Provider.MediaStore.ExtraOutput);
            bool taken = intent.Action == Provider.MediaStore.ActionImageCapture && output != null && File.Exists(Devices.CameraPhoto);
            if (taken)
                File.Copy(Devices.CameraPhoto, output, true);
            Console.WriteLine("camera: " + (taken ? "photo " + output : "no photo"));
            RunOnUiThread(() => OnActivityResult(requestCode, taken ? Result.Ok : Result.Canceled, null));
        }
    }
}

namespace Android.App.Admin
{
    public class DevicePolicyManager
    {
    }
}

namespace Android.Content
{
    public class ComponentName
    {
    }

    public class Intent
    {
        private readonly System.Collections.Generic.Dictionary<string, string> extras = new System.Collections.Generic.Dictionary<string, string>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out string value) ? value : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Locations
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        public bool HasAccuracy { get; set; }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }
    }
}

namespace Java.Lang
{
    public class SecurityException : System.Exception
    {
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
