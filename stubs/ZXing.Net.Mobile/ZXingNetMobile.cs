// Stand-in for ZXing.Net.Mobile (Forms + Android): the scanner page. The camera is replaced by the code the user types:
// it is drawn as the first of the wanted formats and read back with ZXing.Net's reader, as the camera would read it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? PureBarcode { get; set; }
        public bool? TryHarder { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public static void Initialize(global::Android.App.Application app) { }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        internal const int RequestCode = 101;

        /// <summary>Nothing waits here: the scanner page reads the phone's granted state when it draws the camera.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage, ICameraPreview
    {
        public delegate void ScanResultDelegate(Result result);
        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; }
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        const string Camera = global::Android.Manifest.Permission.Camera;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Options = options ?? new MobileBarcodeScanningOptions();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            if (!Phone.Current.IsGranted(Camera))
                AndroidX.Core.App.ActivityCompat.RequestPermissions(Phone.Current.TopAppActivity, new[] { Camera }, ZXing.Net.Mobile.Android.PermissionsHandler.RequestCode);
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        public bool IsPreviewing => IsScanning && Phone.Current.IsGranted(Camera);

        /// <summary>The camera sees a code with this text: it is drawn and decoded; a read code raises OnScanResult.</summary>
        public void Show(string code)
        {
            if (!IsPreviewing || !IsAnalyzing)
                return;
            var format = Options.PossibleFormats.FirstOrDefault(BarcodeFormat.QR_CODE);
            BitMatrix image;
            try { image = new BarcodeWriterGeneric { Format = format, Options = new EncodingOptions { Width = 200, Height = 200, Margin = 4 } }.Encode(code); }
            catch (ArgumentException) { return; }
            var pixels = new byte[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    pixels[y * image.Width + x] = image[x, y] ? (byte)0 : (byte)255;
            var reader = new BarcodeReaderGeneric();
            reader.Options.PossibleFormats = Options.PossibleFormats.Count > 0 ? Options.PossibleFormats : null;
            reader.Options.TryHarder = Options.TryHarder ?? false;
            reader.Options.PureBarcode = Options.PureBarcode ?? false;
            var result = reader.Decode(new RGBLuminanceSource(pixels, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.Gray8));
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}
