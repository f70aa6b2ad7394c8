/*
 * Checks, one test each, the behaviour the end-to-end jobs depend on: the API client's failure
 * messages, the message box, the host hint control, the web view callback and the badge page's
 * retries. Tests that need the server down stop it and restart it in a finally block, so the tests
 * after them still find it. The controls are built and changed through OnMain, and their effects
 * are awaited with Until, as in the job tests.
 */
using Android;
using System.Collections.ObjectModel;
using ProjectHorizonKiosk.ApiClasses;
using ProjectHorizonKiosk.Custom_Rendrer;
using ProjectHorizonKiosk.CustomControls;
using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.Views;
using Xamarin.Forms;
using Xunit;
using static ProjectHorizonKiosk.Tests.Kiosk;

namespace ProjectHorizonKiosk.Tests
{
    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public async Task ApiClient_TurnsRefusedConnectionsAndErrorStatusesIntoFailureResults()
        {
            // An unknown kiosk id makes the server answer NotFound; the two calls word their
            // failure differently, and a failed image download yields null.
            Assert.Equal("Server sent invalid response NotFound", (await ApiClient.SearchEmployeeByName("NOPE", "al")).message);
            Assert.Equal("The server sent invalid response NotFound", (await ApiClient.GetInviteResponseAsync(Id, "000000")).message);
            Assert.Null(await ApiClient.DownloadImageStream(Url + "config/logo/" + Id));

            StopServer();
            try
            {
                ConfigurationResponse config = await ApiClient.GetConfigurationsAsync(Id);
                // With the server stopped the connection is refused; each call turns that into a
                // failure result with its own message and does not throw.
                Assert.Equal((false, "A problem occured while sending request is your internet working?"), (config.success, config.message));
                Assert.Equal("Please check your internet connection ", (await ApiClient.GetNdaTextAsync(Id)).message);
                Assert.StartsWith("There was a problem sending the request.Is Your Connection Alive?", (await ApiClient.RegisterKioskAsync("X")).message);
            }
            finally
            {
                // Restarted even when an assertion fails, so later tests have a server.
                StartServer();
            }
        }

        [Fact]
        public async Task CustomMessage_ShowsEachNewMessageAndHidesOnTapOrTimeout()
        {
            await Boot();
            // Boot is only needed for a running app on the main looper; the message box is built
            // standalone.
            CustomMessage message = await OnMain(() => new CustomMessage { Autohidetimeout = 100 });
            var frame = (Frame)message.Children[0];
            await OnMain(() => message.MainMessage = "first");
            await Until(() => frame.IsVisible);
            // A tap on the frame hides the message before any timeout.
            await OnMain(() => ((TapGestureRecognizer)frame.GestureRecognizers[0]).SendTapped(frame));
            await Until(() => !frame.IsVisible);

            await OnMain(() => message.MainMessage = "second");
            // A new message shows the frame again, with the new text in the first label of its
            // grid.
            await Until(() => frame.IsVisible && ((Label)((Grid)frame.Content).Children[0]).Text == "second");
            await OnMain(() => message.Autohide = true);
            // Once autohide is on, the frame must hide within 3 seconds.
            await Until(() => !frame.IsVisible, 3);
        }

        [Fact]
        public async Task EntryDetailsControl_CountsHintsAndSkipsOneSearchAfterAPick()
        {
            await Boot();
            var searches = new List<string>();
            EntryDetailsControl control = await OnMain(() => new EntryDetailsControl { Command = new Command<string>(searches.Add) });
            ListView list = control.FindByName<ListView>("EntryHintListView");
            Label footer = control.FindByName<Label>("EntryHintsFooterLabel");
            Entry entry = control.FindByName<Entry>("EditableEntry");
            var employees = new ObservableCollection<Employee> { new Employee { name = "A" }, new Employee { name = "B" }, new Employee { name = "C" } };

            await OnMain(() => control.Entryhints = employees);
            // The footer counts the hints and the list shows while there are any.
            Assert.Equal(("3 Results", true), (footer.Text, list.IsVisible));
            await OnMain(() => control.Entryhints = null);
            // Null counts as no hints: the footer reads 0 and the list is hidden.
            Assert.Equal(("0 Results", false), (footer.Text, list.IsVisible));

            Employee picked = null;
            control.EmployeeSelected += (sender, e) => picked = e.SelectedHint;
            await OnMain(() =>
            {
                control.Entryhints = employees;
                list.SelectedItem = employees[1];
                // The text set by the pick may change once more without a search; the next change,
                // "By", must search again.
                entry.Text = "Bx";
                entry.Text = "By";
            });
            Assert.Same(employees[1], picked);
            // A pick clears and hides the list.
            Assert.Equal((null, false), (list.ItemsSource, list.IsVisible));
            Assert.Equal(new[] { "By" }, searches);
        }

        [Fact]
        public void CustomWebView_CallsOnlyTheLastCallbackWithData()
        {
            var view = new CustomWebView();
            var calls = new List<string>();
            view.RegisterAction(data => calls.Add("old " + data));
            view.RegisterAction(data => calls.Add("new " + data));
            // A null value does not reach the callback, and after Cleanup nothing does; only the
            // later registration is called, once.
            view.InvokeAction(null);
            view.InvokeAction("x");
            view.Cleanup();
            view.InvokeAction("y");
            Assert.Equal(new[] { "new x" }, calls);
        }

        [Fact]
        public async Task BadgePage_ReturnsToTheRootOnABlankValueAndTriesAFailedCallThreeTimes()
        {
            await Boot(Id);
            await Open<SigninPropmptPage>();
            int before = Store.Visitors.Count;
            // A name of only a space counts as blank.
            await OnMain(() => Navigation.PushAsync(new VisitorsBadgePrintPage(new VisitorEntryTransferableDatamodel { NdaContent = "<p/>", VisitorsName = " ", SignatureBase64Stream = "AAAA" })));
            await Until(() => Alerts.Contains("Alert: Please make sure no required parameter is left blank"));
            await Open<SigninPropmptPage>();
            // The blank visit must not be posted.
            Assert.Equal(before, Store.Visitors.Count);

            // The messages that a badge page shows, from when it is made.
            Task<List<string>> Messages(VisitorEntryTransferableDatamodel model) => OnMain(() =>
            {
                var shown = new List<string>();
                CustomMessage box = MessageBox(new VisitorsBadgePrintPage(model));
                // Collects each new non-null message from when the page is made, because making it
                // starts the registration.
                box.PropertyChanged += (sender, e) => { if (e.PropertyName == "MainMessage" && box.MainMessage != null) shown.Add(box.MainMessage); };
                return shown;
            });
            var visitor = new VisitorEntryTransferableDatamodel { NdaContent = "<p/>", VisitorsName = "Rita Retry", SignatureBase64Stream = "AAAA" };
            // With the server down, registration fails and must be tried three times, one message
            // each.
            StopServer();
            List<string> registration;
            try
            {
                registration = await Messages(visitor);
                await Until(() => registration.Count == 3);
                // The pause shows that no fourth try follows the third.
                await Task.Delay(2000);
            }
            finally
            {
                StartServer();
            }
            Assert.Equal(3, registration.Count);

            // The visit is stored, then the server restarts and forgets it: the photo upload is refused.
            Devices.CameraPhoto = null;
            List<string> upload = await Messages(visitor);
            // The restarted server began from the data file, so the visit stored here is its only
            // one.
            await Until(() => Store.Visitors.Count == 1);
            StopServer();
            StartServer();
            Devices.CameraPhoto = Path.Combine(AppContext.BaseDirectory, "kiosk-data.json");
            await Until(() => upload.Count == 3);
            await Task.Delay(2000);
            // Each of the three refused uploads shows the same message.
            Assert.Equal(Enumerable.Repeat("Server sent invalid response", 3), upload);
        }
    }
}
