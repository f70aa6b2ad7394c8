using ProjectHorizonKiosk.Views;
using Xamarin.Forms;

namespace ProjectHorizonKiosk
{
    /// <summary>
    /// The activation page moves on to the sign-in prompt itself once a licence key is stored;
    /// the toolbar colour calls need the NavigationPage.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new KioskActivationPage());
        }
    }
}
