using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.ViewModels;

using Point = Xamarin.Forms.Point;


namespace ProjectHorizonKiosk.Views
{
    /// <summary>
    /// DocumentVerificationPage shows the documents a visitor has to accept
    /// and captures the visitor's signature during the registration process
    /// </summary>

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentVerificationPage : ContentPage, IEntryPageInterface
    {
        //**** Private Declarations
        VisitorsEntryDetailsViewModel viewmodel;

        /// <summary>
        /// Class Constructor.
        /// </summary>
        /// <param name="NA."></param>
        /// <returns>NA.</returns>
        public DocumentVerificationPage()
        {
            InitializeComponent();
            // The view model comes from a shared accessor, so values set here are the same ones
            // the other sign-in pages read.
            viewmodel = GetViewModels.EntryDetailsViewModel;
            BindingContext = viewmodel;
        }

        /// <summary>
        /// Event Method that Handles Signature Pad Cleared Event
        /// </summary>
        /// <param name="sender">Signature PAd View</param>
        /// <param name="e">EventArgs</param>
        /// <returns></returns>
        private void VisitorSignaturePad_Cleared(object sender, EventArgs e)
        {
            // Clearing the pad resets both the stroke count and the acceptance, so an earlier
            // saved signature no longer counts as accepted.
            viewmodel.NumberOfStrokes = 0;
            viewmodel.IsDocumentAccecpted = false;
        }

        /// <summary>
        /// Button Event Handler that Clears the Signature PAd
        /// </summary>
        /// <param name="sender">ClearSignatureButton</param>
        /// <param name="e">EventArgs</param>
        /// <returns></returns>
        private void ClearSignatureButton_Clicked(object sender, EventArgs e)
        {
            ClearSignaturePad();
        }

        /// <summary>
        /// Method that Clears the Signature PAd
        /// </summary>
        /// <param name="NA"></param>
        /// <returns></returns>
        private void ClearSignaturePad()
        {
            VisitorSignaturePad.Clear();
        }

        /// <summary>
        /// Button Event Handler that Saves the Signature Pad Drawin
        /// 
        /// </summary>
        /// <param name="sender">SaveSignatureButton</param>
        /// <param name="e">EventArgs</param>
        /// <returns></returns>
        private async void SaveSignatureButton_Clicked(object sender, EventArgs e)
        {
            string SignatureBase64Stream = null;

            Stream SignatureImageStream = null;

            //Call to Method to Get IMage Stream On Signature Drawn
            try
            {
                SignatureImageStream = await VisitorSignaturePad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png);
            }

            //Signature Image Missing Exceptio that closes Dialog and Creates a new Instatnce of Sighn PAd to Avoidk App Crash
            catch (ObjectDisposedException ode)
            {
                // The field is reassigned to a fresh pad object, and the stream stays null so the
                // flow falls through to the return-to-start branch.
                VisitorSignaturePad = new SignaturePad.Forms.SignaturePadView();

                SignatureImageStream = null;
            }

            //Generic Exception Handling
            catch (Exception noe)
            {
                SignatureImageStream = null;
            }

            // Any failure to get the image leaves the stream null, so the visitor is sent back to
            // the start of the sign-in flow instead of being asked to sign again.
            if(SignatureImageStream != null)
            {
                //Encode Stream to Base 64
                using (MemoryStream mStream = new MemoryStream())
                {
                    // The whole PNG is buffered in memory because Convert.ToBase64String needs a
                    // byte array.
                    await SignatureImageStream.CopyToAsync(mStream);
                    SignatureBase64Stream = Convert.ToBase64String(mStream.ToArray());
                }

                if (!string.IsNullOrWhiteSpace(SignatureBase64Stream))
                {
                    //set UID for Image or SIgnature
                    string SignatureFileName = "horizon_kiosk_" + new Random().Next().ToString() + ".png";

                    if (SignatureBase64Stream != null)
                    {
                        // Acceptance is set together with the encoded signature, before
                        // navigation, so the next step already sees both values.
                        viewmodel.IsDocumentAccecpted = true;
                        viewmodel.SignatureBase64Stream = SignatureBase64Stream;

                        // The command decides whether moving on is allowed, and this handler
                        // executes it only when CanExecute returns true.
                        if (viewmodel.NextPageCommand.CanExecute(null))
                        {
                            viewmodel.NextPageCommand.Execute(null);
                        }
                    }
                    else
                    {
                        await DisplayAlert("Hold On", "There was a problem Saving The Signature Make sure Proper Perissions are Granted", "OK");
                    }
                }

                //Ensure Strea is Closed and Disposed after processing
                try
                {
                    // Any error while closing the stream is ignored so it cannot break the flow
                    // after the signature is saved.
                    SignatureImageStream.Close();
                    SignatureImageStream.Dispose();
                }
                catch { }
            }
            else
            {
                NavigateTo(PageIds.SigninPrompt);
            }



        }

        /// <summary>
        /// Method to navigate from one page to another
        /// </summary>
        /// <param name="page">PageIds page</param>
        /// <returns></returns>
        private void NavigateTo(PageIds page)
        {
            switch (page)
            {
                case PageIds.SigninPrompt:
                    // The navigation task is not awaited, so this method returns before the pop
                    // finishes.
                    Navigation.PopToRootAsync();
                    break;
                case PageIds.VisitorEntryPage:
                    Navigation.PopAsync();
                    break;
                default:
                    break;
            }
        }

        protected override void OnAppearing()
        {
            // The page registers itself with the shared view model only while it is visible, so
            // callbacks reach the page the visitor is looking at.
            viewmodel.RegisterEntryPageCallback(this);

            base.OnAppearing();
           
        }

        protected override void OnDisappearing()
        {
            // Unregistering on disappearing stops callbacks from reaching this page while another
            // page is showing.
            viewmodel.RegisterEntryPageCallback(null);

            base.OnDisappearing();

        }

        /// <summary>
        /// Event Method That Gets Called on Completing Drawing Stroke
        /// </summary>
        /// <param name="sender">Signature Pad</param>
        /// <param name="e">EventArgs</param>
        /// <returns></returns>
        private async void VisitorSignaturePad_StrokeCompleted(object sender, EventArgs e)
        { 
            // The count is read again from the pad after every stroke, so the view model always
            // holds the current total.
            viewmodel.NumberOfStrokes = VisitorSignaturePad.Strokes.Count();
        }


        //**** IEntryPageInterface Implementation
        public void UpdateQuestions(SigninFlowConfiguration signinFlowConfiguration)
        {
           
        }

        /// <summary>
        /// This page asks no custom questions, so it always reports false.
        /// </summary>
        public async Task<bool> GetCustomAnswers()
        {
            return false;
        }
        public void DisplayAlertMessage(string message, string title="info")
        {
           //Stub Method
        }

        void IEntryPageInterface.NavigateTo(PageIds page)
        {
            NavigateTo(page);
        }

        public void ShowProgressBar(bool isBusy)
        {
            
        }
    }
}
