/*
 * Activates the kiosk from a scanned QR code, or skips straight to sign-in once a license key is
 * already stored. Each time the page appears it checks for that key; if found it pushes
 * SigninPropmptPage and removes itself, otherwise it pulses the instruction label once. The button
 * checks camera permission, then opens the single scanner page built in the constructor. A scan
 * closes the scanner, sends the code to the server for registration, and on success stores the
 * returned id as the key and reruns the appearance check, which moves on to sign-in.
 */
using System;
using System.Linq;
using ProjectHorizonKiosk.ApiClasses;
using ProjectHorizonKiosk.CustomViews;
using ProjectHorizonKiosk.DataModels;
using ProjectHorizonKiosk.DependencyInterfaces;
using ProjectHorizonKiosk.HelperClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using static ProjectHorizonKiosk.HelperClasses.UtilityClass;

namespace ProjectHorizonKiosk.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskActivationPage : MyBaseContentPage
    {
        /// <summary>
        /// Built once and reused for every scan, so the result handler is subscribed only once.
        /// </summary>
        ZXingScannerPage scanPage;

        public KioskActivationPage()
        {
            InitializeComponent();

            scanPage = new ZXingScannerPage();
            scanPage.OnScanResult += ScanPage_OnScanResult;

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckIfQrcodeIsScanned();
        }
        async void CheckIfQrcodeIsScanned()
        {
            try
            {
                var licenseKey = GetPropertyData(Variablenameclass.LicenseKeyPropertyStorageName);
                if (licenseKey != null)
                {
                    await Navigation.PushAsync(new SigninPropmptPage());
                    // Removing this page after the push keeps Back from returning to activation.
                    Navigation.RemovePage(this);
                    return;
                }
            }
            catch
            {
            }

            try
            {
                // One pulse: fades to half opacity over 1 s, then back to full over 2 s.
                await label_show_scan_qrcode_instruction.FadeTo(0.5, 1000, Easing.CubicInOut);
                await label_show_scan_qrcode_instruction.FadeTo(1, 2000, Easing.CubicInOut);
            }
            catch
            {
            }
        }
        async void ScanPage_OnScanResult(ZXing.Result result)
        {
            // Frames that arrive before the scanner closes raise no second result.
            scanPage.IsScanning = false;
            // Navigation is marshalled to the main thread because the scan callback may run
            // elsewhere.
            Device.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(true); });
            string qrCodeResult;
            if (result.Text.Contains("http://localhost:9051/"))
            {
                qrCodeResult = result.Text.Replace("http://localhost:9051/", ApiClient.BaseUrl);
            }
            else
            {
                qrCodeResult = result.Text;
            }
            ShowIndeterminateProgressBar(true);
            var RegistrationResponse = await ApiClient.RegisterKioskAsync(qrCodeResult);
            ShowIndeterminateProgressBar(false);
            if (RegistrationResponse == null)
            {
                ShowMainMessageFrame("Could not get response from server");
                return;
            }
            if (RegistrationResponse.success == true)
            {
                ShowMainMessageFrame("Activated");
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Once saved, the rerun check finds the key and navigates to
                    // SigninPropmptPage.
                    SavePropertyData(Variablenameclass.LicenseKeyPropertyStorageName, RegistrationResponse.id);
                    CheckIfQrcodeIsScanned();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { DisplayAlert("Problem", RegistrationResponse.message, "ok"); });
            }
        }

        async void ScanQrCodeButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                IOpenCameraGetImage picker = DependencyService.Get<IOpenCameraGetImage>();
                var gotPermission = await picker.CheckCameraPermissionAsync();
                // Without permission the scanner is never opened, so the user must press Scan
                // again.
                if (gotPermission)
                {
                    await Navigation.PushAsync(scanPage, true);
                }
                else
                {
                    ShowMainMessageFrame("Allow Camera Permission and click Scan button again");
                }
            }
            catch (Exception ex)
            {
                ShowMainMessageFrame(ex.Message);
                // Other error has occurred.
            }
        }
    }
}
