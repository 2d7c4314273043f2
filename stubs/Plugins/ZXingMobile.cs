// Stand-in for ZXing.Net.Mobile (namespace ZXing.Mobile): the camera scanner. Scanning "photographs" the newest
// picture in the camera folder of the device storage (Gerätespeicher.Ordner("Kamera")) and decodes it with the
// served ZXing.Net (SixLabors.ImageSharp reads the picture). No picture, or none that holds a code of the asked
// formats, is a cancelled scan: the result is null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xamarin.Essentials;
using ZXing.Common;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }

        public string BottomText { get; set; }

        public string FlashButtonText { get; set; }

        public bool IsTorchOn { get; private set; }

        public void Torch(bool on)
        {
            IsTorchOn = on;
        }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            return Task.Run(() => Entschlüsseln(NeuestesBild(), options));
        }

        static string NeuestesBild()
        {
            return new DirectoryInfo(Gerätespeicher.Ordner("Kamera"))
                .GetFiles()
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .ThenByDescending(f => f.Name, StringComparer.Ordinal)
                .Select(f => f.FullName)
                .FirstOrDefault();
        }

        static Result Entschlüsseln(string bild, MobileBarcodeScanningOptions options)
        {
            if (bild == null)
                return null;

            byte[] grau;
            int breite, höhe;
            try
            {
                using (Image<L8> image = Image.Load<L8>(bild))
                {
                    breite = image.Width;
                    höhe = image.Height;
                    grau = new byte[breite * höhe];
                    image.CopyPixelDataTo(grau);
                }
            }
            catch (Exception)
            {
                // Not a picture the camera could show: nothing was scanned.
                return null;
            }

            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = true,
                Options = new DecodingOptions { TryHarder = true }
            };
            if (options?.PossibleFormats != null && options.PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = options.PossibleFormats.ToList();

            return reader.Decode(new RGBLuminanceSource(grau, breite, höhe, RGBLuminanceSource.BitmapFormat.Gray8));
        }
    }
}
