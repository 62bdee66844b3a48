// Stand-in for ZXing.Net.Mobile's camera scanner (not served here). The camera is a device: this
// prints what its view shows and reads, from standard input, the path of the picture the camera
// sees; ZXing.Net decodes it.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public Task<Result> Scan()
        {
            Console.WriteLine(TopText);
            Console.WriteLine(BottomText);
            while (true)
            {
                Console.WriteLine("Imagen de la cámara (vacío para salir):");
                var path = Console.ReadLine();
                if (string.IsNullOrEmpty(path))
                    return Task.FromResult<Result>(null);
                using (var picture = SKBitmap.Decode(File.ReadAllBytes(path)))
                using (var pixels = picture.Copy(SKColorType.Bgra8888))
                {
                    var source = new RGBLuminanceSource(pixels.Bytes, pixels.Width, pixels.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                    var result = new BarcodeReaderGeneric().Decode(source);
                    if (result != null)
                        return Task.FromResult(result);
                }
            }
        }
    }
}
