// Stand-in for ZXing.Net.Mobile.Forms, which no registry here serves. The camera is a device: the
// phone stand-in hands every live scanner view a camera frame, and the view decodes it with the
// real ZXing.Net and raises OnScanResult while it is scanning.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        static readonly List<ZXingScannerView> views = new List<ZXingScannerView>();

        public ZXingScannerView()
        {
            lock (views)
            {
                views.Add(this);
            }
        }

        public event ScanResultDelegate OnScanResult;
        public MobileBarcodeScanningOptions Options { get; set; }
        public bool IsScanning { get; set; }
        public bool IsTorchOn { get; set; }

        /// <summary>The app that made the views has ended (the phone starts a new one).</summary>
        public static void ForgetAll()
        {
            lock (views)
            {
                views.Clear();
            }
        }

        /// <summary>A camera frame (RGBA pixels): decoded by each view that is scanning.</summary>
        public static int ShowFrame(byte[] rgba, int width, int height)
        {
            ZXingScannerView[] scanning;
            lock (views)
            {
                scanning = views.Where(v => v.IsScanning).ToArray();
            }
            foreach (var view in scanning)
            {
                var reader = new BarcodeReaderGeneric();
                if (view.Options?.PossibleFormats != null)
                {
                    reader.Options.PossibleFormats = view.Options.PossibleFormats;
                }
                var result = reader.Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
                if (result != null)
                {
                    view.OnScanResult?.Invoke(result);
                }
            }
            return scanning.Length;
        }
    }
}
