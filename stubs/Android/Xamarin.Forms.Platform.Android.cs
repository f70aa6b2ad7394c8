// Stand-in for the Xamarin.Forms Android platform, which needs a device. Forms.Init puts in the
// platform services (main thread, named font sizes, ticker, timers, assemblies), the system
// resources and a property store that keeps Application.Properties in a file in the app's files
// folder. FormsAppCompatActivity.LoadApplication plays the renderer from the first resume on: the page on screen gets
// SendAppearing / SendDisappearing as MainPage, the NavigationPage and the modal stack change,
// and each screen change and each alert (answered with its cancel button) prints one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object alertAnswerer = new object();

        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertyStore(activity));
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alertAnswerer, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(alertAnswerer, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"alert: {alert.Title}: {alert.Message} [{alert.Cancel}]");
                // Every alert is answered at once with its cancel choice and no dialog shows;
                // Forms on a device waits for the user's tap, so an accept button is never chosen
                // here.
                alert.SetResult(false);
            });
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            /// <summary>
            /// Always light here; Forms on a device follows the system's night mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);
            public Ticker CreateTicker() => new FrameTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Every view measures as zero size here, whereas the real platform asks the native
            /// control for its size.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
            /// <summary>
            /// Fetching a stream from a URI throws here, so images from the web can't load; the
            /// real platform downloads them.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(global::Android.Devices.FilesFolder, "store"));
            public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);
            public void QuitApplication() { }

            /// <summary>
            /// Android's default text sizes in sp.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Header: return 96;
                    default: return 14;
                }
            }

            /// <summary>
            /// Runs the callback on the main thread after each interval until it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Drives Forms animations at about 60 frames a second on the main thread.
        /// </summary>
        private sealed class FrameTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(-1)), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// The app's own store (Forms keeps its image cache there) as a folder.
        /// </summary>
        private sealed class FolderStore : IIsolatedStorageFile
        {
            private readonly string root;

            public FolderStore(string root)
            {
                this.root = Directory.CreateDirectory(root).FullName;
            }

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(root, path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// Application.Properties as JSON text values in PropertyStore.json in the files folder.
        /// </summary>
        private sealed class PropertyStore : IDeserializer
        {
            private readonly Activity activity;

            public PropertyStore(Activity activity)
            {
                this.activity = activity;
            }

            private string FilePath => Path.Combine(activity.FilesDir.AbsolutePath, "PropertyStore.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                var properties = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (KeyValuePair<string, string> pair in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)))
                        properties[pair.Key] = pair.Value;
                return Task.FromResult<IDictionary<string, object>>(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                // Each value is saved as its ToString text (null stays null), so a number or bool
                // comes back as a string after a restart; Forms' own store keeps the value's type.
                File.WriteAllText(FilePath, JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value?.ToString())));
                return Task.CompletedTask;
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private static Page onScreen;
        private Application application;
        private NavigationPage watchedNavigationPage;
        private readonly List<Page> modalPages = new List<Page>();

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.NavigationProxy.Inner = new ModalNavigation(this);
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowPageOnTop();
            };
        }

        /// <summary>
        /// The application's pages show once the activity is resumed.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            ShowPageOnTop();
        }

        /// <summary>
        /// Finds the page on top (modal first, then the NavigationPage's current page) and, when
        /// it changed, sends the old one Disappearing and the new one Appearing.
        /// </summary>
        private void ShowPageOnTop()
        {
            if (watchedNavigationPage != application.MainPage as NavigationPage)
            {
                if (watchedNavigationPage != null)
                    watchedNavigationPage.PropertyChanged -= NavigationPage_PropertyChanged;
                watchedNavigationPage = application.MainPage as NavigationPage;
                if (watchedNavigationPage != null)
                    watchedNavigationPage.PropertyChanged += NavigationPage_PropertyChanged;
            }
            Page top = modalPages.LastOrDefault() ?? application.MainPage;
            while (top is NavigationPage navigationPage)
                top = navigationPage.CurrentPage;
            if (top == onScreen)
                return;
            Page previous = onScreen;
            onScreen = top;
            previous?.SendDisappearing();
            if (top == null)
                return;
            Console.WriteLine("screen: " + top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? "" : " \"" + top.Title + "\""));
            // A page on screen has a platform, so its alerts show.
            top.IsPlatformEnabled = true;
            top.SendAppearing();
        }

        private void NavigationPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                ShowPageOnTop();
        }

        /// <summary>
        /// The application's modal stack; page-to-page navigation stays with the NavigationPage.
        /// </summary>
        private sealed class ModalNavigation : INavigation
        {
            private readonly FormsAppCompatActivity activity;

            public ModalNavigation(FormsAppCompatActivity activity)
            {
                this.activity = activity;
            }

            public IReadOnlyList<Page> ModalStack => activity.modalPages;
            public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task PushModalAsync(Page page, bool animated)
            {
                page.Parent = activity.application;
                activity.modalPages.Add(page);
                activity.ShowPageOnTop();
                // The animated flag is ignored and the task is already complete when returned,
                // with no transition to wait for as there is on a device.
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync(bool animated)
            {
                Page page = activity.modalPages.Last();
                activity.modalPages.Remove(page);
                activity.ShowPageOnTop();
                return Task.FromResult(page);
            }

            public void InsertPageBefore(Page page, Page before) => throw new NotSupportedException();
            public Task<Page> PopAsync() => throw new NotSupportedException();
            public Task<Page> PopAsync(bool animated) => throw new NotSupportedException();
            public Task PopToRootAsync() => throw new NotSupportedException();
            public Task PopToRootAsync(bool animated) => throw new NotSupportedException();
            public Task PushAsync(Page page) => throw new NotSupportedException();
            public Task PushAsync(Page page, bool animated) => throw new NotSupportedException();
            public void RemovePage(Page page) => throw new NotSupportedException();
        }
    }
}
