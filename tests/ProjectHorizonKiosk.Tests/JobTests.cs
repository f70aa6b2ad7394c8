/*
 * Drives the kiosk app end to end, one test per job, through the real pages, the shared entry view
 * model and the device fakes, with the in-process server from Kiosk answering every API call. Each
 * test boots afresh with Boot or OpenEntryPage, so files and permissions start clean.
 * GetViewModels keeps one view model across boots, so tests that fill details clear it first.
 * Every touch of a page or control goes through OnMain, and every wait for the app goes through
 * Until or Open, because the app works on the main looper and in background tasks.
 */
using Android;
using Android.Content.PM;
using Android.Locations;
using ProjectHorizonKiosk.ApiClasses;
using ProjectHorizonKiosk.CustomControls;
using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.DependencyInterfaces;
using ProjectHorizonKiosk.Droid;
using ProjectHorizonKiosk.HelperClasses;
using ProjectHorizonKiosk.ViewModels;
using ProjectHorizonKiosk.Views;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Net.Mobile.Forms;
using static ProjectHorizonKiosk.Tests.Kiosk;

namespace ProjectHorizonKiosk.Tests
{
    /// <summary>
    /// One test a job, driven through the pages as a visitor and the device would.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The view model that every VisitorsEntryDetailsPage and the pages after it share; it
        /// outlives a Boot, so values typed in one test stay there until ClearAllDataCommand runs.
        /// </summary>
        private static VisitorsEntryDetailsViewModel ViewModel => GetViewModels.EntryDetailsViewModel;

        /// <summary>
        /// Searches the fixed questions first and then the ones built from the server
        /// configuration; Single throws when no control or more than one control has the title, so
        /// a field is only found once its layout has been filled.
        /// </summary>
        private static EntryDetailsControl Field(Page page, string title) =>
            page.FindByName<StackLayout>("questions_layout").Children.Concat(page.FindByName<StackLayout>("custom_questionlayout").Children)
                .OfType<EntryDetailsControl>().Single(c => c.TitleHint == title);

        /// <summary>
        /// Writes into the control's inner Entry, which raises the same text change a visitor's
        /// typing would; callers must run it on the main thread.
        /// </summary>
        private static void Type(Page page, string title, string text) => Field(page, title).FindByName<Entry>("EditableEntry").Text = text;

        /// <summary>
        /// Clears the shared view model, waits until both configured questions exist so that
        /// Company can be found, and types every field. Typing a host name starts a search; with
        /// pickHost the single hint is chosen, which fills the host the way a visitor's tap would.
        /// Next then leads to the documents page.
        /// </summary>
        private static async Task<DocumentVerificationPage> FillDetailsAndOpenDocuments(bool pickHost = true)
        {
            VisitorsEntryDetailsPage page = await OpenEntryPage();
            await OnMain(() => ViewModel.ClearAllDataCommand.Execute(null));
            // The count of 2 is the number of custom questions in the server's configuration, the
            // same two checked in the sign-in prompt test.
            await Until(() => page.FindByName<StackLayout>("custom_questionlayout").Children.Count == 2);
            await OnMain(() =>
            {
                Type(page, "Full Name", "Dana Doe");
                Type(page, "Email Address", "dana@d.example");
                Type(page, "Phone", "555-0100");
                Type(page, "Company", "Doe Works");
                Type(page, "Host", "bob");
            });
            if (pickHost)
            {
                ListView hints = Field(page, "Host").FindByName<ListView>("EntryHintListView");
                await Until(() => hints.IsVisible);
                // Single also asserts that the search for this host name returns exactly one
                // employee.
                await OnMain(() => hints.SelectedItem = ViewModel.EntryHints.Single());
            }
            await TapNext(page);
            return await Open<DocumentVerificationPage>();
        }

        /// <summary>
        /// The Next button is a Frame with a tap recognizer, not a Button, so the tap is sent to
        /// the recognizer with the frame as its sender.
        /// </summary>
        private static Task TapNext(Page page) =>
            OnMain(() => page.FindByName<TapGestureRecognizer>("NextPageFrameTap").SendTapped(page.FindByName<Frame>("NextPageButton")));

        /// <summary>
        /// With draw the pad gets one stroke from (5,5) through (60,30) to (90,10);
        /// GetImageStreamAsync then makes a PNG of 90+10 by 30+10, so 100 by 40 pixels. Without it
        /// the pad is empty, and the image stream is null.
        /// </summary>
        private static async Task SaveSignature(DocumentVerificationPage page, bool draw)
        {
            await OnMain(() =>
            {
                if (draw)
                    page.FindByName<SignaturePadView>("VisitorSignaturePad").AddStroke(new[] { new Point(5, 5), new Point(60, 30), new Point(90, 10) });
                page.FindByName<Button>("SaveSignatureButton").SendClicked();
            });
        }

        [Fact]
        public async Task Start_ShowsActivationForNewKioskAndSigninPromptWithStoredKey()
        {
            await Boot();
            await Open<KioskActivationPage>();
            await Boot(Id);
            // With a stored key the app opens the sign-in prompt as the first and only page of the
            // navigation stack, not on top of the activation page.
            await Open<SigninPropmptPage>();
            Assert.Single(await OnMain(() => Navigation.Pages.ToList()));
        }

        [Fact]
        public async Task Activation_ScanReachesRefusingLicenceCallAndStoresNoKey()
        {
            await Boot();
            KioskActivationPage activation = await Open<KioskActivationPage>();
            // The camera permission is refused first, so the scan button must report the refusal
            // and open no scanner.
            Devices.DeniedPermissions.Add(Manifest.Permission.Camera);
            await OnMain(() => activation.FindByName<Button>("scanQrCodeButton").SendClicked());
            await Until(() => Message(activation) == "Allow Camera Permission and click Scan button again");

            Devices.GrantedPermissions.Add(Manifest.Permission.Camera);
            await OnMain(() => activation.FindByName<Button>("scanQrCodeButton").SendClicked());
            ZXingScannerPage scanner = await Open<ZXingScannerPage>();
            // Each call encodes a licence key as a 200 by 200 QR code and returns its pixels,
            // which ProcessFrame decodes as the camera's frames.
            ZXing.Rendering.PixelData Code(string licence) => new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }.Write("http://localhost:9051/" + licence);
            var frame = Code("ACT-42");
            // The camera hands on two frames of the code before the scanner closes: one result.
            await OnMain(() =>
            {
                // Both frames hold a readable code; the count of one alert, confirmed exactly at
                // the end of the test, shows that the first result stops the scanning before the
                // second frame is decoded.
                scanner.ProcessFrame(frame.Pixels, frame.Width, frame.Height);
                scanner.ProcessFrame(frame.Pixels, frame.Width, frame.Height);
            });
            await Until(() => Alerts.Count == 1);
            // The expected alert names the key under the test server's Url, not under the address
            // encoded in the QR code.
            Assert.Equal("Problem: Licence " + Url + "ACT-42 was not activated: this licence server activates no kiosk.", Alerts[0]);
            Assert.Same(activation, await Open<KioskActivationPage>());
            // A refused activation must leave no licence key in the property store, so the next
            // start shows activation again.
            Assert.Null(await OnMain(() => UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName)));

            // Shown again, the scanner scans again.
            await OnMain(() => activation.FindByName<Button>("scanQrCodeButton").SendClicked());
            // The same scanner page is shown again, and its OnAppearing turns IsScanning back on,
            // which is why the new frame is decoded.
            Assert.Same(scanner, await Open<ZXingScannerPage>());
            frame = Code("ACT-43");
            await OnMain(() => scanner.ProcessFrame(frame.Pixels, frame.Width, frame.Height));
            await Until(() => Alerts.Any(alert => alert.Contains("ACT-43")));
            // Two alerts in total: one per scan, none from the second frame of the first scan.
            Assert.Equal(2, Alerts.Count);
        }

        [Fact]
        public async Task SigninPrompt_AppliesServerConfigurationAndOpensEntryPageWithItsQuestions()
        {
            await Boot(Id);
            await Open<SigninPropmptPage>();
            // The bar colour is applied only after the configuration call returns, so waiting for
            // it also waits for every other value checked below.
            await Until(() => Navigation.BarBackgroundColor == Color.FromHex("#778899"));
            SigninPromptViewModel prompt = GetViewModels.SigninPromptViewModel;
            Assert.Equal("Test tagline", prompt.TagLine);
            Assert.Equal(Color.FromHex("#112233"), prompt.ButtonBackground);
            Assert.Equal(Color.FromHex("#445566"), prompt.ButtonTextColor);
            Assert.Equal(Color.FromHex("#AABBCC"), Navigation.BarTextColor);
            Assert.Equal("17:30", UtilityClass.Configurations.signin_flow.expected_signout_time);

            await OnMain(() => ((SigninPropmptPage)Top).FindByName<Button>("signinprompt_button_Signin").SendClicked());
            VisitorsEntryDetailsPage entry = await Open<VisitorsEntryDetailsPage>();
            StackLayout questions = entry.FindByName<StackLayout>("custom_questionlayout");
            await Until(() => questions.Children.Count == 2);
            // Each entry is a question title followed by whether its required mark shows: Company
            // is required, Vehicle is not.
            Assert.Equal(new[] { "Company True", "Vehicle False" }, questions.Children.Cast<EntryDetailsControl>().Select(c => c.TitleHint + " " + c.AssterSikVisible));
        }

        [Fact]
        public async Task SlideShow_StartsAfterAMinuteIdleShowsImagesInTurnUntilTapped()
        {
            var states = new List<bool>();
            // The list itself is the subscriber, so it can be unsubscribed at the end; it records
            // every start (true) and stop (false) the app broadcasts.
            MessagingCenter.Subscribe<object, bool>(states, "SlideShow", (sender, running) => states.Add(running));
            await Boot(Id);
            SigninPropmptPage prompt = await Open<SigninPropmptPage>();
            // The slide show begins after a minute without input, so this wait runs for up to 70
            // seconds instead of the usual 10.
            await Until(() => Top is ContentPage slides && slides.Content is Image, 70);
            var slide = (Image)((ContentPage)Top).Content;
            Assert.True(UtilityClass.IsShowingSlideShow);
            Assert.Equal("1.png", ((FileImageSource)slide.Source).File);
            // The next slide must replace the first within 8 seconds.
            await Until(() => ((FileImageSource)slide.Source).File == "2.png", 8);
            await OnMain(() => ((TapGestureRecognizer)slide.GestureRecognizers[0]).SendTapped(slide));
            Assert.Same(prompt, await Open<SigninPropmptPage>());
            // Exactly one start and one stop: the tap ends the show and nothing restarts it while
            // the prompt is shown.
            Assert.Equal(new[] { true, false }, states);
            Assert.False(prompt.IsSlideShowRunning || UtilityClass.IsShowingSlideShow);
            // Without this the list would keep collecting messages in later tests.
            MessagingCenter.Unsubscribe<object, bool>(states, "SlideShow");
        }

        [Fact]
        public async Task Invitation_LoadsValidCodeAndRejectsExpiredAndMalformedDates()
        {
            VisitorsEntryDetailsPage page = await OpenEntryPage();
            string[] boxes = { "first", "second", "third", "fourth", "fifth", "sixth" };
            // Fills the six single-character boxes in order; the code must be at least six
            // characters long.
            Task Enter(string code) => OnMain(() =>
            {
                for (int i = 0; i < 6; i++)
                    page.FindByName<Entry>(boxes[i] + "_invite_code").Text = code[i].ToString();
            });

            await Enter("123456");
            await Until(() => ViewModel.VisitorName == "Vera Visitor");
            Assert.Equal(("vera@g.example", "Guest Ltd", "Bob Stone", "Bob Stone"), (ViewModel.VisitorEmail, ViewModel.VisitorCompany, ViewModel.VisitorHost, ViewModel.SelectedHost.name));
            Assert.Equal("Vera Visitor", await OnMain(() => Field(page, "Full Name").FindByName<Entry>("EditableEntry").Text));
            Assert.Equal("Bob Stone", await OnMain(() => Field(page, "Host").FindByName<Entry>("EditableEntry").Text));

            // An invitation with no employee fills the rest and leaves the host to pick.
            await Enter("444444");
            // InvitationData is null until the lookup answers, hence the null check.
            await Until(() => ViewModel.InvitationData?.name == "Nora Nohost");
            Assert.Equal(("Nora Nohost", "Solo Co", (string)null), (ViewModel.VisitorName, ViewModel.VisitorCompany, ViewModel.VisitorHost));

            await Enter("222222");
            await Until(() => Message(page) == "Sorry, Invitation has expired");
            await Enter("333333");
            await Until(() => Message(page) == "Date was in invalid format Please try again");
            // After the expired and the malformed invitation, the name loaded by the earlier code
            // is no longer held.
            Assert.Null(ViewModel.VisitorName);
        }

        [Fact]
        public async Task DetailsByHand_SearchesHostsChecksRequiredFieldsAndOpensDocuments()
        {
            VisitorsEntryDetailsPage page = await OpenEntryPage();
            // The back control is also a tapped Frame; it must lead back to the sign-in prompt.
            await OnMain(() => page.FindByName<TapGestureRecognizer>("GoBackTap").SendTapped(page.FindByName<Frame>("GoBackButton")));
            await Open<SigninPropmptPage>();

            page = await OpenEntryPage();
            await OnMain(() => ViewModel.ClearAllDataCommand.Execute(null));
            EntryDetailsControl host = await OnMain(() => Field(page, "Host"));
            await OnMain(() => Type(page, "Host", "AL"));
            ListView hints = host.FindByName<ListView>("EntryHintListView");
            await Until(() => hints.IsVisible);
            // The footer shows the number of hints the search for "AL" returned.
            Assert.Equal("2 Results", host.FindByName<Label>("EntryHintsFooterLabel").Text);
            await OnMain(() => hints.SelectedItem = ViewModel.EntryHints.First(e => e.name == "Alan Turing"));
            // Picking a hint sets both the selected host and the host text, and hides the list.
            Assert.Equal(("Alan Turing", "Alan Turing", false), (ViewModel.SelectedHost.name, ViewModel.VisitorHost, hints.IsVisible));

            await TapNext(page);
            // Next with the name empty must give the required-field alert and stay on the page.
            await Until(() => Alerts.Contains("Required: Please fill in Full Name"));

            DocumentVerificationPage documents = await FillDetailsAndOpenDocuments();
            // The NDA texts of both documents are joined into one HTML source, in order.
            Assert.Contains("<h3>Test NDA</h3><p>Keep it secret.</p><h3>Test Safety</h3>", ViewModel.HtmlBrowserSource.Html);
            Assert.True(documents.FindByName<Grid>("DocumentConfirmationGrid").IsVisible);
        }

        [Fact]
        public async Task Signature_ClearResetsBlankPadGoesHomeAndBackStrokesOpenBadgePage()
        {
            DocumentVerificationPage page = await FillDetailsAndOpenDocuments();
            SignaturePadView pad = page.FindByName<SignaturePadView>("VisitorSignaturePad");
            await OnMain(() => pad.AddStroke(new[] { new Point(1, 1), new Point(9, 9) }));
            // Each stroke added to the pad is counted in the view model.
            Assert.Equal(1, ViewModel.NumberOfStrokes);
            // Set directly so the test can check that clearing the pad also withdraws the
            // acceptance.
            ViewModel.IsDocumentAccecpted = true;
            await OnMain(() => page.FindByName<Button>("ClearSignatureButton").SendClicked());
            Assert.Equal((0, false), (ViewModel.NumberOfStrokes, ViewModel.IsDocumentAccecpted));

            // Saving an empty pad goes back to the sign-in prompt and does not open the badge
            // page.
            await SaveSignature(page, draw: false);
            SigninPropmptPage prompt = await Open<SigninPropmptPage>();
            await OnMain(() => prompt.FindByName<Button>("signinprompt_button_Signin").SendClicked());
            VisitorsEntryDetailsPage entry = await Open<VisitorsEntryDetailsPage>();
            await Until(() => entry.FindByName<StackLayout>("custom_questionlayout").Children.Count == 2);
            // Only Company is typed; the test expects Next to open the documents page because the
            // other values are still held from the first pass.
            await OnMain(() => Type(entry, "Company", "Doe Works"));
            await TapNext(entry);
            page = await Open<DocumentVerificationPage>();
            // Any file that exists serves as the camera's photo; the data file shipped with the
            // tests is one.
            Devices.CameraPhoto = Path.Combine(AppContext.BaseDirectory, "kiosk-data.json");
            await SaveSignature(page, draw: true);
            await Open<VisitorsBadgePrintPage>();
            // The prefix is the Base64 form of the PNG file signature, so the signature was saved
            // as a PNG image.
            Assert.StartsWith("iVBORw0KGgo", ViewModel.SignatureBase64Stream);
        }

        [Fact]
        public async Task Registration_PostsVisitorUploadsPhotoAndReturnsHomeCleared()
        {
            DocumentVerificationPage page = await FillDetailsAndOpenDocuments();
            // Four known bytes let the test compare the uploaded photo byte for byte.
            string photo = Path.Combine(Devices.FilesFolder, "face.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3, 4 });
            Devices.CameraPhoto = photo;
            // Taken before saving, so the count shows exactly one new visitor.
            int before = Store.Visitors.Count;
            await SaveSignature(page, draw: true);
            VisitorsBadgePrintPage badge = await Open<VisitorsBadgePrintPage>();
            await Until(() => Message(badge) == "Visitor Added");

            var (id, visitor) = Store.Visitors.Last();
            Assert.Equal(before + 1, Store.Visitors.Count);
            Assert.Equal(("Dana Doe", "dana@d.example", "555-0100", "Bob Stone", "bob@t.example"),
                ((string)visitor["name"], (string)visitor["email"], (string)visitor["phone"], (string)visitor["host_name"], (string)visitor["host_email"]));
            // The first answer of the entries is the one typed into Company.
            Assert.Equal("Doe Works", (string)visitor["entries"][0]["answer"]);
            string signed = (string)visitor["signed_nda"];
            Assert.Contains("Name:Dana Doe", signed);
            Assert.Contains("<p>Keep it secret.</p>", signed);
            // The signed document embeds the signature as a PNG data URI made from the saved
            // Base64 string.
            Assert.Contains("data:image/png;base64," + ViewModel.SignatureBase64Stream, signed);
            // The expected value is today's date with 18:30:00; it depends on the UTC+5:30 zone
            // that Kiosk sets.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + " 18:30:00", (string)visitor["local_utc_midnight"]);
            // The photo is stored under the id the visit was given, with the key "visitor".
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Store.VisitorFiles[id]["visitor"]);

            await Open<SigninPropmptPage>();
            // Back at the prompt, the shared view model is cleared of the visitor's name and
            // signature.
            Assert.Null(ViewModel.VisitorName);
            Assert.Null(ViewModel.SignatureBase64Stream);
        }

        [Fact]
        public async Task Heartbeat_PostsDeviceLocation()
        {
            // Removes any location left by an earlier test, so the wait below only succeeds on a
            // new heartbeat.
            Store.Locations.Remove(Id);
            Devices.Locations.Clear();
            Devices.Locations.Add(new Location { Latitude = 12.5, Longitude = 77.25 });
            await Boot(Id);
            await Open<SigninPropmptPage>();
            // The heartbeat is periodic, so the wait runs for up to 40 seconds.
            await Until(() => Store.Locations.ContainsKey(Id), 40);
            Assert.Equal((12.5, 77.25), ((double)Store.Locations[Id]["latitude"], (double)Store.Locations[Id]["longitude"]));
        }

        [Fact]
        public async Task MainActivity_AnswersPermissionsCameraAndLocationBatches()
        {
            Devices.Locations.Clear();
            Devices.Locations.AddRange(new[] { new Location { Latitude = 1, Longitude = 2 }, new Location { Latitude = 3, Longitude = 4, HasAccuracy = true, Accuracy = 500 } });
            // Cleared so the activity from this Boot registers itself afresh and not as an earlier
            // one.
            GlobalClass.Activity = null;
            MainActivity activity = await Boot();
            // The first resume starts the updates by itself; the batch's last fix is kept.
            var lastFix = typeof(MainActivity).GetField("lat_Long", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The activity keeps its last fix in a private field, read here by reflection; it is
            // null until the first batch arrives.
            await Until(() => lastFix.GetValue(activity) != null);
            // Of the batch (1,2) then (3,4), only the last fix is kept, even though it has an
            // accuracy of 500.
            Assert.Equal((3.0, 4.0), (((Lat_Long)lastFix.GetValue(activity)).latitude, ((Lat_Long)lastFix.GetValue(activity)).longitude));

            // A settings check that fails on one resume is made again on the next.
            Devices.Locations.Clear();
            Devices.Locations.Add(new Location { Latitude = 5, Longitude = 6 });
            Task Resume() => OnMain(() =>
            {
                activity.PerformPause();
                activity.PerformResume();
            });
            // The settings check fails during this pause and resume, so no updates start and the
            // fix stays at latitude 3.
            Devices.LocationSettingsError = new InvalidOperationException("Play services unavailable");
            await Resume();
            Devices.LocationSettingsError = null;
            Assert.Equal(3.0, await OnMain(() => ((Lat_Long)lastFix.GetValue(activity)).latitude));
            await Resume();
            // With the error cleared, the next resume checks again and the new fix at latitude 5
            // arrives.
            await Until(() => ((Lat_Long)lastFix.GetValue(activity)).latitude == 5);

            await OnMain(() =>
            {
                // Request code 22000 answers location and 2222 answers storage. A grant gives both
                // the result flag and the granted flag; the storage answer has no grant results,
                // so only its result flag is set.
                activity.OnRequestPermissionsResult(22000, new[] { Manifest.Permission.AccessFineLocation }, new[] { Permission.Granted });
                activity.OnRequestPermissionsResult(2222, new[] { Manifest.Permission.WriteExternalStorage }, new Permission[0]);
            });
            Assert.True(GlobalClass.LocationPermissionResult && GlobalClass.IsLocationPermissionGranted);
            Assert.True(GlobalClass.StoragePermissionResult);
            Assert.False(GlobalClass.IsStoragePermissionGranted);
            // An answer with no permissions and no results withdraws the location grant.
            await OnMain(() => activity.OnRequestPermissionsResult(22000, new string[0], new Permission[0]));
            Assert.False(GlobalClass.IsLocationPermissionGranted);

            var camera = DependencyService.Get<IOpenCameraGetImage>();
            // OnMain returns the camera's own task, so it is awaited twice. With no photo the
            // camera yields null and sets the failure flag.
            Assert.Null(await await OnMain(() => camera.OpenCameraGetImage()));
            Assert.True(GlobalClass.FailureResult);
            Devices.CameraPhoto = Path.Combine(AppContext.BaseDirectory, "kiosk-data.json");
            // With a photo file present the camera yields a path to an existing file and sets the
            // success flag.
            string path = await await OnMain(() => camera.OpenCameraGetImage());
            Assert.True(GlobalClass.SuccessResult && File.Exists(path));
        }
    }
}
