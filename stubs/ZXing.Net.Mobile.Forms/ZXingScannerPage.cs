// Stand-in for the camera scanner page of ZXing.Net.Mobile.Forms, which no registry serves here.
// The camera (a device) hands it frames through ProcessFrame; it decodes them with ZXing.Net and
// reports each code it finds through OnScanResult.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        private readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric();

        /// <summary>
        /// One camera frame as 32-bit RGBA pixels, row by row.
        /// </summary>
        public void ProcessFrame(byte[] rgba32, int width, int height)
        {
            Result result = reader.Decode(new RGBLuminanceSource(rgba32, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}
