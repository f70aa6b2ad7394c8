// Plays Android's part for the kiosk app, and no more: sets up the main looper, creates
// MainActivity and drives it through create and resume, gives the device stand-ins what the
// options say, and runs until stdin closes (then pauses the activity).
//   dotnet run --project examples/KioskHost -- [--files DIR] [--location LAT,LON] [--photo FILE]
using System;
using System.Globalization;
using System.Threading;
using Android;
using Android.Locations;
using Android.OS;
using ProjectHorizonKiosk.Droid;

Devices.FilesFolder = "kiosk-files";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--files":
            Devices.FilesFolder = args[i + 1];
            break;
        case "--location":
            string[] latLon = args[i + 1].Split(',');
            Devices.Locations.Add(new Location { Latitude = double.Parse(latLon[0], CultureInfo.InvariantCulture), Longitude = double.Parse(latLon[1], CultureInfo.InvariantCulture) });
            break;
        case "--photo":
            Devices.CameraPhoto = args[i + 1];
            break;
        default:
            Console.Error.WriteLine("unknown option " + args[i]);
            return 2;
    }
}

Looper looper = Looper.PrepareMainLooper();
MainActivity activity = null;
looper.Post(() =>
{
    activity = new MainActivity();
    activity.PerformCreate(null);
    activity.PerformResume();
});
while (Console.In.ReadLine() != null)
{
}
using var paused = new ManualResetEventSlim();
looper.Post(() =>
{
    activity.PerformPause();
    paused.Set();
});
paused.Wait();
return 0;
