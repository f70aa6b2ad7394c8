/*
 * Holds the sign-in prompt's tagline and button colours for binding, and runs the kiosk heartbeat.
 * Appearance arrives through AppearanceConfig, which fills the bound properties and recolours the
 * registered toolbar page, so the toolbar changes only if a page was registered before that
 * setting. RegisterMainPageInterface stores the pages that receive messages and colours, and
 * starts a single heartbeat loop that runs for the life of the app.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ProjectHorizonKiosk.ApiClasses;
using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.DependencyInterfaces;
using ProjectHorizonKiosk.HelperClasses;
using ProjectHorizonKiosk.Views;
using Xamarin.Forms;

namespace ProjectHorizonKiosk.ViewModels
{
    public class SigninPromptViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string tagLine;
        public string TagLine
        {
            get { return tagLine; }
            set { tagLine = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Color.Default keeps the platform's own colour until a configuration arrives.
        /// </summary>
        private Color buttonBackground = Color.Default;
        public Color ButtonBackground
        {
            get { return buttonBackground; }
            set { buttonBackground = value; OnPropertyChanged(); }
        }

        private Color buttonTextColor = Color.Default;
        public Color ButtonTextColor
        {
            get { return buttonTextColor; }
            set { buttonTextColor = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Unlike the properties above it, this one raises no change notification, so a bound view
        /// sees only the value present when the binding is made.
        /// </summary>
        public string LogoUrl { get; set; }

        private AppearanceConfiguration appearanceConfig;
        /// <summary>
        /// Setting it repaints the prompt and the registered page's toolbar from the hex codes.
        /// </summary>
        public AppearanceConfiguration AppearanceConfig
        {
            get { return appearanceConfig; }
            set
            {
                appearanceConfig = value;
                if (value == null)
                    return;
                TagLine = value.tagline;
                ButtonBackground = Color.FromHex(value.button_background);
                ButtonTextColor = Color.FromHex(value.button_text_color);
                // The ?. skips the toolbar while no page is registered, and registering a page
                // later does not re-apply these colours.
                toolbarColorPage?.ChangeToolbarColor(value.toolbar_color);
                toolbarColorPage?.ChangeTextColor(value.toolbar_text_color);
            }
        }

        private IBaseContentPageInterface mainPage;
        private IChangeToolbarColorBased toolbarColorPage;
        private bool isHeartbeatRunning;

        /// <summary>
        /// The first page registered starts the heartbeat.
        /// </summary>
        public void RegisterMainPageInterface(IBaseContentPageInterface page, IChangeToolbarColorBased toolbarPage)
        {
            // A later call replaces both pages, so messages and colours go to the page registered
            // most recently.
            mainPage = page;
            toolbarColorPage = toolbarPage;
            // The flag keeps repeat registrations from starting a second loop.
            if (isHeartbeatRunning)
                return;
            isHeartbeatRunning = true;
            HeartBeat();
        }

        /// <summary>
        /// At once and then every 30 s: while a licence key is stored, posts the device location;
        /// a round without a location is skipped.
        /// </summary>
        private async void HeartBeat()
        {
            // Each round awaits the location and the post before the 30000 ms delay, so rounds are
            // 30 s plus the time both calls take apart.
            while (true)
            {
                if (UtilityClass.GetPropertyData(UtilityClass.Variablenameclass.LicenseKeyPropertyStorageName) != null)
                {
                    Lat_Long location = await DependencyService.Get<IOpenCameraGetImage>().GetLat_LongAsync();
                    if (location != null)
                    {
                        ApiResponseResult result = await ApiClient.HeartSyncAsync(location);
                        // A failed heartbeat shows the server's message on the registered page; a
                        // successful one is silent.
                        if (!result.success)
                            mainPage?.showMainMessage(result.message);
                    }
                }
                await Task.Delay(30000);
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, for example "TagLine" from the
        /// TagLine setter.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
