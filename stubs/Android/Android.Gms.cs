// Stand-in for Google Play services location and its API client. Location updates hand the
// device's batch of fixes (Devices.Locations) to the callback once, on request; the settings
// check answers from Devices.LocationSettingsOn, or fails with Devices.LocationSettingsError.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Common.Apis;
using Android.Locations;
using Android.OS;

namespace Android.Gms.Common.Apis
{
    public class Api
    {
    }

    public class GoogleApiClient
    {
        public void Connect()
        {
        }

        public void Disconnect()
        {
        }

        public class Builder
        {
            public Builder(Activity context)
            {
                if (context == null)
                    throw new ArgumentNullException(nameof(context));
            }

            public Builder AddApi(Api api) => this;

            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }

    public class Status
    {
        public int StatusCode { get; set; }

        /// <summary>
        /// Only prints a line; Play services shows the settings dialog and later reports its answer
        /// through the activity's OnActivityResult with this request code, which never happens
        /// here.
        /// </summary>
        public void StartResolutionForResult(Activity activity, int requestCode)
        {
            Console.WriteLine("location settings dialog shown");
        }
    }
}

namespace Android.Gms.Location
{
    public static class LocationSettingsStatusCodes
    {
        public const int Success = 0;
        public const int ResolutionRequired = 6;
    }

    public class LocationRequest
    {
        public LocationRequest SetInterval(long millis) => this;

        public LocationRequest SetFastestInterval(long millis) => this;
    }

    public class LocationSettingsRequest
    {
        public class Builder
        {
            public Builder AddLocationRequest(LocationRequest request) => this;

            public Builder SetAlwaysShow(bool show) => this;

            public LocationSettingsRequest Build() => new LocationSettingsRequest();
        }
    }

    public class LocationSettingsResult
    {
        public Status Status { get; set; }
    }

    public class LocationResult
    {
        public LocationResult(IList<Locations.Location> locations)
        {
            Locations = locations;
        }

        public IList<Locations.Location> Locations { get; }
    }

    public class LocationCallbackResultEventArgs : EventArgs
    {
        public LocationCallbackResultEventArgs(LocationResult result)
        {
            Result = result;
        }

        public LocationResult Result { get; }
    }

    public class LocationCallback
    {
        public event EventHandler<LocationCallbackResultEventArgs> LocationResult;

        public virtual void OnLocationResult(LocationResult result)
        {
            LocationResult?.Invoke(this, new LocationCallbackResultEventArgs(result));
        }
    }

    public class FusedLocationProviderClient
    {
        /// <summary>
        /// Intervals and the looper argument are ignored: one batch goes to the main looper, or
        /// none when there is no fix, unlike Play services, which keeps delivering on the given
        /// looper until updates are removed.
        /// </summary>
        public void RequestLocationUpdates(LocationRequest request, LocationCallback callback, Looper looper)
        {
            List<Locations.Location> fixes = Devices.Locations.ToList();
            if (fixes.Count > 0)
                Looper.MainLooper.Post(() => callback.OnLocationResult(new LocationResult(fixes)));
        }

        public void RemoveLocationUpdates(LocationCallback callback)
        {
        }
    }

    public static class LocationServices
    {
        public static Api API { get; } = new Api();

        public static SettingsClient SettingsApi { get; } = new SettingsClient();

        public static FusedLocationProviderClient GetFusedLocationProviderClient(Activity activity) => new FusedLocationProviderClient();

        public class SettingsClient
        {
            public Task<LocationSettingsResult> CheckLocationSettingsAsync(GoogleApiClient client, LocationSettingsRequest request)
            {
                if (Devices.LocationSettingsError != null)
                    return Task.FromException<LocationSettingsResult>(Devices.LocationSettingsError);
                int code = Devices.LocationSettingsOn ? LocationSettingsStatusCodes.Success : LocationSettingsStatusCodes.ResolutionRequired;
                return Task.FromResult(new LocationSettingsResult { Status = new Status { StatusCode = code } });
            }
        }
    }
}
