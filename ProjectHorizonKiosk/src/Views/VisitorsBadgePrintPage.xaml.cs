/*
 * Registers a visitor from the kiosk entry data, then captures and uploads their photo, then
 * resets the kiosk. The constructor that takes the transferred model starts the chain. The
 * registration request carries a signed NDA HTML page and a midnight timestamp, and only a
 * successful response stores the visit id and opens the camera. The captured photo is shown on the
 * page and uploaded against that visit id. A successful upload shows a confirmation, plays an
 * animation, then clears the shared entry view model and returns to the root page.
 */
using ProjectHorizonKiosk.ApiClasses;
using ProjectHorizonKiosk.CustomViews;
using ProjectHorizonKiosk.HelperClasses;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProjectHorizonKiosk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitorsBadgePrintPage : MyBaseContentPage
    {
        /// <summary>
        /// Entry data passed in from the earlier pages. It must be set before the registration step
        /// runs, because that step reads it throughout.
        /// </summary>
        DataModels.VisitorEntryTransferableDatamodel EntryPageDataModel;
        bool AutoCameraImageCaptureLaunched = false;
        /// <summary>
        /// Server-issued visit id. It is set from a successful registration response and sent with
        /// the photo upload.
        /// </summary>
        string VisitID;
        public bool IsImageUploaded { get; private set; } = false;
        bool IsSignatureUploaded = false;
        /// <summary>
        /// Nothing here changes it, so the profile image is always shown and the camera step always
        /// runs.
        /// </summary>
        bool IsVisitorsPicRequired = true;
        // Each failed call is tried again after RetryDelay, up to MaxAttempts calls in all.
        const int MaxAttempts = 3;
        const int RetryDelay = 1000;
        /// <summary>
        /// Registration and upload keep separate counters, so registration failures don't use up
        /// photo upload attempts.
        /// </summary>
        int ImageUploadAttempts = 0;
        int RegistrationAttempts = 0;
        /// <summary>
        /// Only builds the UI. No visitor is registered through this constructor.
        /// </summary>
        public VisitorsBadgePrintPage()
        {
            InitializeComponent();
        }
        public VisitorsBadgePrintPage(DataModels.VisitorEntryTransferableDatamodel DataTransferModel)
        {
            // Assigned before InitializeVisitorAddition runs, because the registration step
            // dereferences it straight away.
            EntryPageDataModel = DataTransferModel;
            InitializeComponent();
            if (IsVisitorsPicRequired)
            {
                VisitorProfilePicImage.IsVisible = true;
            }
            else
            {
                VisitorProfilePicImage.IsVisible = false;
            }
            // Starts the async chain without awaiting it, so the constructor returns while
            // registration is still in flight.
            InitializeVisitorAddition();
        }
        void InitializeVisitorAddition()
        {

            AddVisitorEntryToFormData();

        }
        /// <summary>
        /// Opens the camera, then loads the image and uploads it once a file path comes back. A
        /// null path or an unreadable file calls this method again, which reopens the camera with
        /// no limit on how many times.
        /// </summary>
        async void GetVisitorImageStream()
        {
            if (IsVisitorsPicRequired)
            {
                string file_path = await DependencyService.Get<DependencyInterfaces.IOpenCameraGetImage>().OpenCameraGetImage();
                if (file_path != null)
                {
                    AutoCameraImageCaptureLaunched = true;
                    System.IO.MemoryStream memoryStream = await SetImageTOProfilePicView(file_path);
                    if (memoryStream == null)
                    {
                        GetVisitorImageStream();
                    }
                    else
                    {
                        // ToArray copies the whole buffer whatever the stream position is, so the
                        // upload always gets the complete image.
                        UploadVisitorImage(memoryStream.ToArray());
                    }
                }
                else
                {
                    GetVisitorImageStream();
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning false keeps the default back navigation.
            return false;
        }
        async void UploadVisitorImage(byte[] image_bytes)
        {
            ShowIndeterminateProgressBar(true);
            DataModels.ApiResponseResult apiResponseResult = await ApiClient.UploadVisitorImage(image_bytes,VisitID);
            ShowIndeterminateProgressBar(false);
            if (apiResponseResult.success)
            {
                IsImageUploaded = true;
                VisitorNameLabel.Text = EntryPageDataModel.VisitorsName;
                taglabel.Text = ViewModels.GetViewModels.SigninPromptViewModel.AppearanceConfig.tagline;
                ShowMainMessageFrame("Visitor Added");
                // Moves the photo down by a quarter of the scroll view height over 5000 ms. The
                // move is awaited, so the reset below waits for it to finish.
                await imagecontainer_layout.TranslateTo(0, ParentScrollView.Height / 4, 5000, Easing.SinInOut);
                // Reuses the Home handler to clear the entry data and return to the root page.
                ToolbarItem_Clicked(null, null);
            }
            else
            {
                ShowMainMessageFrame(apiResponseResult.message);
                // A failed upload is retried with the same bytes after a pause, a few times at
                // most; after the last one the Home button ends the visit. Each failure
                // shows the server message first.
                if (++ImageUploadAttempts < MaxAttempts)
                {
                    await Task.Delay(RetryDelay);
                    UploadVisitorImage(image_bytes);
                }
            }
        }
        async void AddVisitorEntryToFormData()
        {
            // All three values are required. If any is blank, the user is alerted, the shared
            // entry data is cleared and the kiosk returns to the root page without calling the
            // server.
            if (string.IsNullOrWhiteSpace(EntryPageDataModel.NdaContent)|| string.IsNullOrWhiteSpace(EntryPageDataModel.VisitorsName)|| string.IsNullOrWhiteSpace(EntryPageDataModel.SignatureBase64Stream))
            {
                await DisplayAlert("Alert", "Please make sure no required parameter is left blank","ok");
                ViewModels.GetViewModels.EntryDetailsViewModel.ClearEveryThing();
                
                await Application.Current.MainPage.Navigation.PopToRootAsync();
                return;
            }
            VisitorModel visitorModel = new VisitorModel()
            {
                email = EntryPageDataModel.VisitorsEmail,
                name = EntryPageDataModel.VisitorsName,
                notify_byemail = ViewModels.GetViewModels.EntryDetailsViewModel.NotifyConfig.notify_host_by_mail,
                phone = EntryPageDataModel.VisitorsPhone,
                entries = EntryPageDataModel.customQuestionAnswers
            };
            visitorModel.host_name = EntryPageDataModel.host?.name;
            visitorModel.host_email = EntryPageDataModel.host?.email;
            visitorModel.signed_nda = GetSignedNda();
            visitorModel.host = EntryPageDataModel.host;
            visitorModel.invitation = EntryPageDataModel.InvitationData;
            visitorModel.expected_signout_time = EntryPageDataModel.ExpectedSignoutTime;
            visitorModel.auto_signout_midnight = EntryPageDataModel.signout_at_midnight;

            
            // Takes tomorrow's local midnight and shifts it back by the offset. With an offset of
            // 19800 seconds, 00:00:00 tomorrow becomes 18:30:00 today, written in 24-hour form.
            DateTime dateTime = DateTime.Now.Date.AddDays(1);
            dateTime = dateTime.AddSeconds(-UtilityClass.GetTimeOffsetInSeconds());
            visitorModel.local_utc_midnight = dateTime.ToString("yyyy-MM-dd HH:mm:ss");

            ShowIndeterminateProgressBar(true);
            DataModels.VisitorsResponse visitorsResponse = await ApiClient.AddNewVisitor(visitorModel);
            ShowIndeterminateProgressBar(false);
            if (visitorsResponse.success)
            {
                VisitID = visitorsResponse.visitor_id;
                GetVisitorImageStream();
            }
            else
            {
                ShowMainMessageFrame(visitorsResponse.message);
                // A failed registration retries the whole request after a pause, a few times at
                // most; after the last one the Home button ends the visit. VisitID is set
                // only after a successful response, so the photo step can never start before the
                // visit exists.
                if (++RegistrationAttempts < MaxAttempts)
                {
                    await Task.Delay(RetryDelay);
                    AddVisitorEntryToFormData();
                }
            }
        }
        /// <summary>
        /// Builds the signed NDA page in three parts. First a header with the HTML-encoded visitor
        /// name and the current date and time. Then the NDA content, inserted as it is. Last the
        /// signature, as a 200 by 100 PNG data URI.
        /// </summary>
        string GetSignedNda()
        {
            string date = DateTime.Now.ToString("dd-MM-yyyy");
            // A 12-hour clock with its AM/PM marker.
            string time = DateTime.Now.ToString("hh:mm tt");
            string signed_nda = @"<html><head></head><body>
                                <div id=""top_content_div"">
		<p>
			Name:" + System.Net.WebUtility.HtmlEncode(EntryPageDataModel.VisitorsName) + @"<br>
			Date:" + date + @"<br>
			Time:" + time + @"<br>
		</p>
	</div> ";
            string content = EntryPageDataModel.NdaContent;
            string signature = @"<div id=""signature_pad"">
                                    <img width=""200"" height=""100""
                                    src='data:image/png;base64," + EntryPageDataModel.SignatureBase64Stream + @"'/> </div>";
            string end = "</body></html>";

            return signed_nda + content + signature + end;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Copies the image file into memory, closes the file, rewinds the copy and shows it in the
        /// profile image. The same stream is returned for upload and left open, because the image
        /// source reads it. Returns null when no file stream is obtained, which makes the caller
        /// reopen the camera.
        /// </summary>
        async System.Threading.Tasks.Task<System.IO.MemoryStream> SetImageTOProfilePicView(string File_Path)
        {
            System.IO.FileStream imageFileStream = await DependencyService.Get<DependencyInterfaces.ISaveImageFileReturnFilePath>().GetImageFileStream(File_Path);
            if (imageFileStream != null)
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                await imageFileStream.CopyToAsync(ms);
                imageFileStream.Dispose();
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                VisitorProfilePicImage.Source = ImageSource.FromStream(() => ms);

                return ms;

            }
            return null;

        }
        /// <summary>
        /// Runs on the main thread. It hides the acknowledgement grid. Only when the clear command
        /// can execute does it clear all entry data and pop to the root page; otherwise the page
        /// stays where it is.
        /// </summary>
        void ToolbarItem_Clicked(object sender, EventArgs e)
        {

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                ViewModels.GetViewModels.EntryDetailsViewModel.IsDocumentAcknowledgeGridVisible = false;
                if (ViewModels.GetViewModels.EntryDetailsViewModel.ClearAllDataCommand.CanExecute(null))
                {
                    ViewModels.GetViewModels.EntryDetailsViewModel.ClearAllDataCommand.Execute(null);
                    this.Navigation.PopToRootAsync();
                }
                return;
            });
        }
    }
}
