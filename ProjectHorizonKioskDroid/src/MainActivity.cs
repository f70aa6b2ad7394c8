/*
 * Android launcher activity that hosts the Xamarin.Forms app and feeds it the device location. On
 * each resume it records itself in GlobalClass, asks for fine-location permission if needed,
 * checks the device location settings through a Google API client, and then starts fused location
 * updates every 3 seconds. Pausing stops those updates. Permission replies and activity results
 * are written to GlobalClass flags, which the permission check polls. Each location callback
 * overwrites one shared Lat_Long, and GetLocationUpdate returns that object as it stands.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Gms.Location;
using Android.Gms.Common.Apis;
using ImageCircle.Forms.Plugin.Droid;
using Android.App;
using ProjectHorizonKiosk.DataModels;
using Android.App.Admin;
using Xamarin.Forms;
using System.IO;


namespace ProjectHorizonKiosk.Droid
{
    /// <summary>
    /// Orientation and screen-size changes are declared as handled, so rotating the device does not
    /// recreate the activity and the location fields below survive.
    /// </summary>
    [Activity(Label = "HorizonKiosk", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, ActivityCompat.IOnRequestPermissionsResultCallback, IMainActivityInterface
    {
        private DevicePolicyManager dpm;
        private ComponentName admin_name;

        /// <summary>
        /// Created lazily on the UI thread the first time updates start.
        /// </summary>
        private FusedLocationProviderClient fusedLocationProviderClient;
        LocationRequest locationRequest;
        private LocationCallback locationCallback;
        /// <summary>
        /// Keeps GetLocationUpdate from registering the callback twice. StartLocationUpdates sets
        /// it, and StopLocationUpdates clears it.
        /// </summary>
        private bool isrequestingLocation;
        /// <summary>
        /// Last received position. It stays null until the first location callback arrives, and
        /// later callbacks update this same instance in place.
        /// </summary>
        private Lat_Long lat_Long;
        /// <summary>
        /// Kept so that each settings check can build a fresh LocationSettingsRequest from the same
        /// location request.
        /// </summary>
        private LocationSettingsRequest.Builder locationRequestBuilder;
        /// <summary>
        /// True while a settings check is awaiting its result. A second call that overlaps it
        /// returns false instead of starting another check.
        /// </summary>
        private bool hasrequetedTurnOnLocation;
        private static readonly string KIOSK_PACKAGE = "com.mivirel.ProjectHorizonKiosk";
        public bool IsRequestingPermission { get; private set; }

        /// <summary>
        /// Layout resources are set before base.OnCreate, and Forms.Init runs before
        /// LoadApplication. The location request and callback are built here so they already exist
        /// when OnResume, which runs after OnCreate, tries to start updates.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            ImageCircleRenderer.Init();
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            ConfigureLocationRequest();
            ConfigureLocationCallBack();
            LoadApplication(new App());
        }

        /// <summary>
        /// Stopping here means no fixes arrive while the activity is in the background. OnResume
        /// starts them again.
        /// </summary>
        protected override void OnPause()
        {
            StopLocationUpdates();

            base.OnPause();
        }

        /// <summary>
        /// Request code 22000 is the location request and 2222 is the storage request. The "result
        /// arrived" flag is set before the grant flag. An empty grantResults array, as on a
        /// cancelled request, counts as denied. Only the first entry is checked, because each
        /// request asks for a single permission.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == 22000)
            {
                GlobalClass.LocationPermissionResult = true;
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    GlobalClass.IsLocationPermissionGranted = true;
                }
                else
                {
                    GlobalClass.IsLocationPermissionGranted = false;
                }
            }
            else if (requestCode == 2222)//readstorage
            {
                GlobalClass.StoragePermissionResult = true;
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    GlobalClass.IsStoragePermissionGranted = true;
                }
                else
                {
                    GlobalClass.IsStoragePermissionGranted = false;
                }
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnResume()
        {
            // ConfigureLocationService builds its API client from this static activity, so it must
            // point at the current activity before GetLocationUpdate runs.
            GlobalClass.Activity = this;
            // Not awaited: OnResume continues to base.OnResume while the permission and settings
            // checks run in the background.
            GetLocationUpdate();
            base.OnResume();
        }

        /// <summary>
        /// Only request code 2000 touches the flags. Result.Ok sets SuccessResult and clears
        /// FailureResult, and any other result code does the reverse. All other request codes leave
        /// both flags unchanged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 2000)
            {
                if (resultCode == Result.Ok)
                {
                    System.Console.WriteLine("Success");
                    GlobalClass.SuccessResult = true;
                    GlobalClass.FailureResult = false;
                }
                else if (requestCode != 22)
                {
                    GlobalClass.SuccessResult = false;
                    GlobalClass.FailureResult = true;
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        #region Save File

        /// <summary>
        /// Declared async void, so callers cannot await it. Its outcome comes back through
        /// MessagingCenter instead: "FilePath" carries the saved path, and "ImageSaveException"
        /// carries the error message.
        /// </summary>
        private async void SaveFileAsync(byte[] pic_array, string photoPath)
        {
            // Deleting first means File.Create always starts from an empty file at the same path.
            if (File.Exists(photoPath))
            {
                File.Delete(photoPath);
            }

            try
            {
                var Photo = File.Create(photoPath);
                await Photo.WriteAsync(pic_array, 0, pic_array.Length);
                await Photo.FlushAsync();

                // The stream is closed before the path is announced, so a receiver reading the
                // file sees all the bytes.
                Photo.Close();

                Xamarin.Forms.MessagingCenter.Send<object, String>(this, "FilePath", photoPath);
            }
            catch (Exception e)
            {
                MessagingCenter.Send<object, String>(this, "ImageSaveException", e.Message);
            }
        }

        #endregion Save File

        #region Location

        /// <summary>
        /// Registration is posted to the UI thread. Because the looper argument is null, the fused
        /// provider delivers callbacks on that thread's looper.
        /// </summary>
        private void StartLocationUpdates()
        {
            try
            {
                RunOnUiThread(delegate
                {
                    if (this.fusedLocationProviderClient == null)
                        this.fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(this);
                    fusedLocationProviderClient.RequestLocationUpdates(locationRequest, locationCallback, null);
                    isrequestingLocation = true;
                    System.Console.WriteLine("Starting location updates");
                });
            }
            catch (Exception e)
            {
                System.Console.WriteLine("the Exception in starting loc updates is " + e.Message);
                CheckLocationPermissionAsync();
            }
        }

        /// <summary>
        /// Acts only after a client and a callback both exist. Any error is swallowed, so OnPause
        /// always reaches base.OnPause.
        /// </summary>
        private void StopLocationUpdates()
        {
            try
            {
                if (locationCallback != null && fusedLocationProviderClient != null)
                {
                    fusedLocationProviderClient.RemoveLocationUpdates(locationCallback);
                    isrequestingLocation = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Chains permission, then settings, then start, and stops at the first step that returns
        /// false. It returns lat_Long right away without waiting for a fix. For example, on the
        /// first resume with permission granted and location on, updates start but the method
        /// returns null. Later calls return the last stored fix.
        /// </summary>
        public async Task<Lat_Long> GetLocationUpdate()
        {
            bool checkLocationPermission = await CheckLocationPermissionAsync();

            if (checkLocationPermission)
                checkLocationPermission = await ConfigureLocationService();

            if (checkLocationPermission && !this.isrequestingLocation)
            {
                StartLocationUpdates();
            }

            return lat_Long;
        }

        /// <summary>
        /// Below API 23 (M), permissions are granted at install, so the method returns true at
        /// once. From API 23 on, an already-granted permission also returns true. Otherwise it
        /// requests the permission with code 22000 and waits for the reply.
        /// </summary>
        public async Task<bool> CheckLocationPermissionAsync()
        {
            IsRequestingPermission = false;
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                {
                    RequestPermissions(new String[] { Android.Manifest.Permission.AccessFineLocation }, 22000);
                }
                else
                {
                    IsRequestingPermission = false;
                    return true;
                }
            }
            else
            {
                IsRequestingPermission = false;
                return true;
            }


            // Spins on a thread-pool thread until OnRequestPermissionsResult sets the arrival
            // flag, then returns the recorded grant.
            await Task.Run(() => { do { } while (!GlobalClass.LocationPermissionResult); });
            return GlobalClass.IsLocationPermissionGranted;
        }

        private void ConfigureLocationCallBack()
        {
            locationCallback = new LocationCallback();
            locationCallback.LocationResult += MainActivity_LocationResult;
        }

        /// <summary>
        /// Both the normal and the fastest interval are 3000 ms. SetAlwaysShow(true) marks location
        /// as required for the settings check.
        /// </summary>
        private void ConfigureLocationRequest()
        {
            try
            {
                locationRequest = new LocationRequest();
                locationRequest.SetInterval(3000).SetFastestInterval(3000);

                this.locationRequestBuilder = new LocationSettingsRequest.Builder();
                locationRequestBuilder.AddLocationRequest(locationRequest);
                locationRequestBuilder.SetAlwaysShow(true);
            }
            catch (Java.Lang.SecurityException)
            {
                CheckLocationPermissionAsync();
            }
        }

        /// <summary>
        /// Checks whether the device location settings satisfy the request. ResolutionRequired
        /// shows the system dialog with request code 0 and returns false, so updates do not start
        /// on this pass; the next resume checks again. Success returns true, and any other status
        /// or exception returns false.
        /// </summary>
        private async Task<bool> ConfigureLocationService()
        {
            if (hasrequetedTurnOnLocation)
            {
                return false;
            }

            try
            {
                GoogleApiClient client = new GoogleApiClient.Builder(GlobalClass.Activity).AddApi(LocationServices.API).Build();
                client.Connect();

                hasrequetedTurnOnLocation = true;
                LocationSettingsResult result = await LocationServices.SettingsApi.CheckLocationSettingsAsync(client, locationRequestBuilder.Build());
                client.Disconnect();
                // Cleared after the await, so the next call can check again; the catch clears it
                // too when the await throws.
                hasrequetedTurnOnLocation = false;
                if (result.Status.StatusCode == LocationSettingsStatusCodes.ResolutionRequired)
                {
                    result.Status.StartResolutionForResult(this, 0);
                    return false;
                }
                else if (result.Status.StatusCode == LocationSettingsStatusCodes.Success)
                {
                    return true;
                }
                return false;
            }
            catch { hasrequetedTurnOnLocation = false; return false; }
        }

        /// <summary>
        /// Each location in the batch overwrites lat_Long, so the last one wins. All three accuracy
        /// branches store the position the same way and differ only in what they log. For example,
        /// a batch with a 50 m fix followed by a 150 m fix leaves the 150 m position stored.
        /// </summary>
        private void MainActivity_LocationResult(object sender, LocationCallbackResultEventArgs e)
        {
            System.Console.WriteLine("location call back");
            System.Console.WriteLine("location call back");
            if (e.Result == null)
                return;
            foreach (Android.Locations.Location location in e.Result.Locations)
            {
                System.Console.WriteLine("location call back");
                System.Console.WriteLine(location.Accuracy);
                if (location.HasAccuracy)
                {
                    if (location.Accuracy < 100)
                    {
                        if (lat_Long == null)
                            lat_Long = new Lat_Long();
                        lat_Long.latitude = location.Latitude;
                        lat_Long.longitude = location.Longitude;
                    }
                    else
                    {
                        System.Console.Write("No Desired accuracy");
                        if (lat_Long == null)
                            lat_Long = new Lat_Long();
                        lat_Long.latitude = location.Latitude;
                        lat_Long.longitude = location.Longitude;
                    }
                }
                else
                {
                    System.Console.Write("No accuracy");
                    if (lat_Long == null)
                        lat_Long = new Lat_Long();

                    lat_Long.latitude = location.Latitude;
                    lat_Long.longitude = location.Longitude;
                }

            }
        }

        /// <summary>
        /// Gives the same result as GetLocationUpdate, including a null value before the first fix.
        /// </summary>
        public async Task<Lat_Long> GetLocationUpdates()
        {
            return await this.GetLocationUpdate();
        }
        #endregion Location

    }
}
