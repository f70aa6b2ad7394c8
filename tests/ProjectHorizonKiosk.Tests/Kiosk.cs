/*
 * Runs the app as one process-wide kiosk that every test shares. The static constructor runs
 * before the first use of any member: it sets the time zone, picks a free loopback port, starts
 * the server on it and prepares the main looper. It also turns every alert a page shows into a
 * "Title: Message" line in Alerts. Boot then starts a fresh MainActivity against that server.
 * OnMain runs work on the looper and Until and Open poll there, which is how the tests wait for
 * pages that the app opens on its own. Because the server, Alerts and Application.Current are
 * shared, parallel runs of the tests are switched off.
 */
using System.Net;
using System.Net.Sockets;
using Android;
using Android.OS;
using HorizonApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProjectHorizonKiosk.CustomControls;
using ProjectHorizonKiosk.Droid;
using ProjectHorizonKiosk.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectHorizonKiosk.Tests
{
    /// <summary>
    /// Boots the app as examples/KioskHost does, against the API stand-in started in-process on a
    /// free loopback port with kiosk-data.json, in the zone UTC+5:30.
    /// </summary>
    public static class Kiosk
    {
        public const string Id = "KIOSK-T";
        public static readonly string Url;
        /// <summary>
        /// Filled by the alert subscription and emptied by each Boot, so tests see only their own
        /// alerts.
        /// </summary>
        public static readonly List<string> Alerts = new List<string>();
        private static WebApplication server;

        static Kiosk()
        {
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            // Without clearing the cache, TimeZoneInfo.Local would keep the zone read before TZ
            // was changed.
            TimeZoneInfo.ClearCachedData();
            // Port 0 lets the system choose a free port; the probe is stopped again so that the
            // server can bind to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            Environment.SetEnvironmentVariable("HORIZON_API_URL", Url);
            StartServer();
            // Must come before OnMain, which posts to Looper.MainLooper.
            Looper.PrepareMainLooper();
            // Alerts itself is the subscriber; each alert a page displays is recorded as its
            // title, a colon, and its message.
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) => Alerts.Add(alert.Title + ": " + alert.Message));
        }

        /// <summary>
        /// Resolved from the current server on every read, so after StopServer and StartServer it
        /// is the new server's store, which starts from the data file again.
        /// </summary>
        public static KioskStore Store => server.Services.GetRequiredService<KioskStore>();

        public static void StartServer()
        {
            // The server reads the data file and listens only on the chosen Url.
            server = HorizonServer.Create(new[] { Path.Combine(AppContext.BaseDirectory, "kiosk-data.json"), "--urls", Url });
            server.StartAsync().Wait();
        }

        public static void StopServer() => server.StopAsync().Wait();

        /// <summary>
        /// A fresh files folder and device (keeping its location fixes); the licence key stored
        /// first when given.
        /// </summary>
        public static async Task<MainActivity> Boot(string licenceKey = null)
        {
            // A new temporary folder per boot, so nothing saved by an earlier boot, such as a
            // licence key, is found.
            string files = Directory.CreateTempSubdirectory("kiosk").FullName;
            Devices.FilesFolder = files;
            Devices.GrantedPermissions.Clear();
            // Each boot grants location and nothing else; tests add or deny the rest themselves.
            Devices.GrantedPermissions.Add(Manifest.Permission.AccessFineLocation);
            Devices.DeniedPermissions.Clear();
            Devices.CameraPhoto = null;
            Alerts.Clear();
            if (licenceKey != null)
                File.WriteAllText(Path.Combine(files, "PropertyStore.json"), "{\"LicenseKey\":\"" + licenceKey + "\"}");
            MainActivity activity = await OnMain(() =>
            {
                var created = new MainActivity();
                // A null bundle starts the activity with no saved state.
                created.PerformCreate(null);
                created.PerformResume();
                return created;
            });
            await Until(() => Top != null);
            return activity;
        }

        /// <summary>
        /// A modal page covers the navigation stack, so the last modal page wins; otherwise it is
        /// the navigation page's current page.
        /// </summary>
        public static Page Top => Application.Current.NavigationProxy.ModalStack.LastOrDefault() ?? ((NavigationPage)Application.Current.MainPage).CurrentPage;

        public static NavigationPage Navigation => (NavigationPage)Application.Current.MainPage;

        /// <summary>
        /// The message box of a page built on MyBaseContentPage, and what it shows.
        /// </summary>
        public static CustomMessage MessageBox(Page page) => ((Grid)((ContentPage)page).Content).Children.OfType<CustomMessage>().Single();

        public static string Message(Page page) => MessageBox(page).MainMessage;

        public static async Task<T> Open<T>() where T : Page
        {
            // Waits for a page of that type to be on top and returns whichever is on top by then,
            // so Assert.Same can show a page was reused.
            await Until(() => Top is T);
            return await OnMain(() => (T)Top);
        }

        public static async Task<VisitorsEntryDetailsPage> OpenEntryPage()
        {
            await Boot(Id);
            SigninPropmptPage prompt = await Open<SigninPropmptPage>();
            // Signing in needs the configuration loaded first.
            await Until(() => HelperClasses.UtilityClass.Configurations != null);
            await OnMain(() => prompt.FindByName<Button>("signinprompt_button_Signin").SendClicked());
            return await Open<VisitorsEntryDetailsPage>();
        }

        public static Task<T> OnMain<T>(Func<T> work)
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the looper thread inside this callback.
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Looper.MainLooper.Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception e)
                {
                    // An exception from the work fails the returned task, so it surfaces in the
                    // awaiting test and is not thrown on the looper.
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static Task OnMain(Action work) => OnMain(() => { work(); return true; });

        /// <summary>
        /// Polls the condition on the main thread until it holds, for at most the given seconds.
        /// </summary>
        public static async Task Until(Func<bool> condition, int seconds = 10)
        {
            // The condition is checked once before any timeout check, so even a limit of zero
            // seconds gets one check. With the default 10 seconds and 50 ms between checks, a
            // condition that never holds is checked about 200 times before the TimeoutException.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await OnMain(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("condition not met in " + seconds + " s");
                await Task.Delay(50);
            }
        }
    }
}
