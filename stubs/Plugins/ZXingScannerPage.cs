// Stand-in for the ZXing.Net.Mobile.Forms NuGet plugin, which is not served here. The scanner
// page shows no camera: the phone stand-in hands it the code its camera reads through
// RaiseScanResult, and the result is the served ZXing.Net package's ZXing.Result.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        /// <summary>
        /// The camera read text: while scanning, the page passes it on as a QR code result.
        /// Answers false when the page was not scanning.
        /// </summary>
        public bool RaiseScanResult(string text)
        {
            if (!IsScanning)
                return false;
            OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
            return true;
        }
    }
}
