/*
 * Start page of the kiosk: while it is visible it polls the server for configurations every 30
 * seconds and, after 60 seconds without a slideshow, asks the platform service to play one. The
 * flags thispagevisible, slideshowOpStarted and IsSlideShowRunning gate both loops, which stop
 * re-arming once the page disappears. Slideshow state arrives through the "SlideShow" message.
 * Tapping sign-in animates the page away and pushes a single reused entry-details page.
 */
using ProjectHorizonKiosk.CustomViews;
using ProjectHorizonKiosk.DataModels.RegisterKioskResponseModel;
using ProjectHorizonKiosk.HelperClasses;
using ProjectHorizonKiosk.ViewModels;
using System;
using System.Threading.Tasks;
using ProjectHorizonKiosk.ApiClasses;
using ProjectHorizonKiosk;
using ProjectHorizonKiosk.DependencyInterfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using System.Collections.Generic;
namespace ProjectHorizonKiosk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SigninPropmptPage : MyBaseContentPage, IBaseContentPageInterface, IChangeToolbarColorBased
    {
        private RegisterKioskModel registerKioskData;
        public bool IsSlideShowRunning { get; private set; }
        /// <summary>
        /// Set in OnAppearing and cleared in OnDisappearing; every loop checks it before scheduling
        /// more work.
        /// </summary>
        private bool thispagevisible = false;
        private VisitorsEntryDetailsPage EntryDetailsPage;
        #region Constructors
        public SigninPropmptPage()
        {
            InitializeComponent();
            signinprompt_button_Signin.Clicked += Signinprompt_button_Signin_Clicked;
            BindingContext = GetViewModels.SigninPromptViewModel;
        }
        #endregion
        #region Methods
        /// <summary>
        /// True while a 60-second wait is pending, so a second wait cannot overlap it.
        /// </summary>
        private bool slideshowOpStarted = false;
        /// <summary>
        /// Handles the "SlideShow" message: false means the slideshow ended, so a fresh idle wait
        /// begins; true only records that one is running. Ignored while the page is hidden.
        /// </summary>
        private async void SlideShowStatus(object arg1, bool isrunning)
        {
            if (thispagevisible)
            {
                if (!isrunning)
                {
                    IsSlideShowRunning = isrunning;
                    WaitAndStartSlideShow();
                }
                else
                {
                    IsSlideShowRunning = isrunning;
                }
            }
        }

        /// <summary>
        /// Rechecks visibility and running state at the end of the wait, because either may have
        /// changed during those 60 seconds.
        /// </summary>
        private void StartSlideshow()
        {
            if (thispagevisible && !IsSlideShowRunning)
            {
                List<string> imageNames = new List<string>()
                {
                    "1.png", "2.png", "3.png", "4.png", "5.png", "6.png", "7.png"
                };
                DependencyService.Get<IGetUniqueDeviceId>().StartSlideShow(imageNames);
            }
        }

        protected override void OnAppearing()
        {
            thispagevisible = true;
            GetViewModels.SigninPromptViewModel.RegisterMainPageInterface(this, this);
            // Paired with the Unsubscribe in OnDisappearing, so messages are handled only while
            // this page is shown.
            MessagingCenter.Subscribe<Object, bool>(this, "SlideShow", (object arg1, bool arg2) =>
            {
                SlideShowStatus(arg1, arg2);
            });
            // Restores the rest positions that the sign-in click moves away from (scale 0.001,
            // offsets -50 and 1000).
            CompanyLogo.ScaleTo(1, 600, Easing.SinInOut);
            tagline_label.TranslateTo(0, 0, 700, Easing.CubicInOut);
            signinprompt_button_Signin.TranslateTo(0, 0, 800, Easing.CubicInOut);

            base.OnAppearing();
            WaitAndStartSlideShow();
            CheckConfigurations();
            string licKeySaved = (string)UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName);
            // The logo URL is the API base URL, then "config/logo/", then the stored license key.
            GetViewModels.SigninPromptViewModel.LogoUrl = ApiClient.BaseUrl + "config/logo/" + licKeySaved;
            CompanyLogo.Source = ApiClient.BaseUrl + "config/logo/" + licKeySaved;
            DependencyService.Get<IOpenCameraGetImage>().CheckStoragePermissionAsync();
        }

        /// <summary>
        /// Runs as a self-repeating loop: with no stored key it stops, on failure it shows the
        /// message and retries after one second, and on success it stores the configurations, waits
        /// 30 seconds and repeats. It ends at the first pass after the page is hidden.
        /// </summary>
        private async void CheckConfigurations()
        {
            if (!thispagevisible)
            {
                return;
            }
            var licKey = (string)UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName);
            if (licKey == null)
            {
                return;
            }
            ShowIndeterminateProgressBar(true);
            var configResponse = await ApiClient.GetConfigurationsAsync(licKey);
            if (!configResponse.success)
            {
                //display some message, let the user know that the call failed
                ShowMainMessageFrame(configResponse.message);
                await Task.Delay(1000);
                CheckConfigurations();
                return;
            }
            ShowIndeterminateProgressBar(false);
            UtilityClass.Configurations = configResponse.configurations;
            ShowMainMessageFrame("Next Config Check in 30 seconds");
            // The sleep runs on a thread-pool thread so the UI thread stays responsive during the
            // wait.
            await Task.Run(() =>
            {
                Thread.Sleep(30000);
            });
            CheckConfigurations();
        }

        /// <summary>
        /// Returns at once if the page is hidden, a wait is already pending, or a slideshow is
        /// showing.
        /// </summary>
        private async void WaitAndStartSlideShow()
        {
            if (!thispagevisible || slideshowOpStarted || UtilityClass.IsShowingSlideShow)
            {
                return;
            }
            // The flag is cleared when the wait ends, so the next idle period starts a slideshow
            // again.
            slideshowOpStarted = true;
            await Task.Run(() =>
            {
                Thread.Sleep(60000);
            });
            slideshowOpStarted = false;
            StartSlideshow();
        }

        protected override void OnDisappearing()
        {
            thispagevisible = false;
            MessagingCenter.Unsubscribe<Object, bool>(this, "SlideShow");
            base.OnDisappearing();
        }

        private async void Signinprompt_button_Signin_Clicked(object sender, EventArgs e)
        {
            CompanyLogo.ScaleTo(0.001,  600, Easing.SinInOut);
            tagline_label.TranslateTo(0, -50, 700, Easing.CubicInOut);
            // Only the button's slide is awaited, so navigation starts after the longest (800 ms)
            // animation. The logo and tagline animations finish alongside it.
            await signinprompt_button_Signin.TranslateTo(1000, 10, 800, Easing.CubicInOut);
            // The page is created on the first tap and reused on later taps.
            EntryDetailsPage = EntryDetailsPage ?? new VisitorsEntryDetailsPage();
            await Navigation.PushAsync(EntryDetailsPage);
        }

        private void Signout_button_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This and showMainMessage let the view model, which registered this page in OnAppearing,
        /// drive the base page's indicator and message frame.
        /// </summary>
        public void showProgressbar(bool isVisible)
        {
            ShowIndeterminateProgressBar(isVisible);
        }

        public void showMainMessage(string message)
        {
            ShowMainMessageFrame(message);
        }

        public void ChangeToolbarColor(string hexcode)
        {
            // Toolbar colors change only when the app's main page is a NavigationPage; otherwise
            // the call does nothing.
            if (!(Application.Current.MainPage is NavigationPage navPage)) { return; }
            navPage.BarBackgroundColor = Color.FromHex(hexcode);
        }

        public void ChangeTextColor(string hexcode)
        {
            if (!(Application.Current.MainPage is NavigationPage navPage)) { return; }
            navPage.BarTextColor = Color.FromHex(hexcode);
        }
        #endregion
    }
}
