using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProjectHorizonKiosk.DependencyInterfaces;
using ProjectHorizonKiosk.HelperClasses;
using Xamarin.Forms;

[assembly: Dependency(typeof(ProjectHorizonKiosk.Droid.DeviceService))]
namespace ProjectHorizonKiosk.Droid
{
    /// <summary>
    /// The device id, and the full-screen slideshow shown while the kiosk is idle.
    /// </summary>
    public class DeviceService : IGetUniqueDeviceId
    {
        public Task<string> GetDeviceId()
        {
            return Task.FromResult(Android.OS.Build.Serial);
        }

        /// <summary>
        /// Shows the images one after another on a modal page until a tap ends it; "SlideShow"
        /// tells the pages when it starts (true) and ends (false).
        /// </summary>
        public void StartSlideShow(List<string> images_list)
        {
            var image = new Image { Source = images_list[0], Aspect = Aspect.AspectFill };
            var slides = new ContentPage { BackgroundColor = Color.Black, Content = image };
            int shown = 0;
            bool running = true;
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (sender, e) =>
            {
                running = UtilityClass.IsShowingSlideShow = false;
                await Application.Current.MainPage.Navigation.PopModalAsync();
                MessagingCenter.Send<object, bool>(this, "SlideShow", false);
            };
            image.GestureRecognizers.Add(tap);
            UtilityClass.IsShowingSlideShow = true;
            MessagingCenter.Send<object, bool>(this, "SlideShow", true);
            Application.Current.MainPage.Navigation.PushModalAsync(slides);
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (!running)
                    return false;
                image.Source = images_list[++shown % images_list.Count];
                return true;
            });
        }
    }
}
