// Stand-in for the camera scanner page of ZXing.Net.Mobile.Forms, which no registry serves here.
// The camera (a device) hands it frames through ProcessFrame; while it is scanning it decodes them
// with ZXing.Net and reports each code it finds through OnScanResult.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        private readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric();

        /// <summary>
        /// On from each time the page appears until the caller turns it off.
        /// </summary>
        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        /// <summary>
        /// One camera frame as 32-bit RGBA pixels, row by row; ignored while not scanning.
        /// </summary>
        public void ProcessFrame(byte[] rgba32, int width, int height)
        {
            if (!IsScanning)
                return;
            Result result = reader.Decode(new RGBLuminanceSource(rgba32, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}
