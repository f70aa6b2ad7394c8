using System;
using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.ViewModels;
using Xamarin.Forms;

namespace ProjectHorizonKiosk.HelperClasses
{
    public static class UtilityClass
    {
        public static class Variablenameclass
        {
            public const string LicenseKeyPropertyStorageName = "LicenseKey";
        }

        public static bool IsShowingSlideShow { get; set; }

        private static Configurations configurations;
        /// <summary>
        /// Setting it hands each part on to the view model that uses it.
        /// </summary>
        public static Configurations Configurations
        {
            get { return configurations; }
            set
            {
                configurations = value;
                if (value == null)
                    return;
                GetViewModels.SigninPromptViewModel.AppearanceConfig = value.appearance;
                GetViewModels.EntryDetailsViewModel.SignInConfig = value.signin_flow;
                GetViewModels.EntryDetailsViewModel.NotifyConfig = value.notify;
            }
        }

        /// <summary>
        /// Null when nothing is stored under the key.
        /// </summary>
        public static object GetPropertyData(string key)
        {
            return Application.Current.Properties.TryGetValue(key, out object value) ? value : null;
        }

        /// <summary>
        /// Saved at once, so the value outlives a restart of the app.
        /// </summary>
        public static void SavePropertyData(string key, object value)
        {
            Application.Current.Properties[key] = value;
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// The local zone's offset from UTC now, in seconds: 19800 for UTC+5:30.
        /// </summary>
        public static int GetTimeOffsetInSeconds()
        {
            return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds;
        }
    }
}
