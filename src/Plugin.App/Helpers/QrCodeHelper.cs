/*
 * Encodes the text as a QR code at error-correction level Q, renders it as PNG at 20 pixels per
 * module, and loads it into a WPF BitmapImage.
 */
using System.IO;
using System.Windows.Media.Imaging;
using QRCoder;

namespace Plugin.App.Helpers;

public static class QrCodeHelper
{
    /// <summary>
    /// QR код текста картинкой PNG
    /// </summary>
    public static BitmapImage GenerateQrCode(string text)
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
        var png = new PngByteQRCode(data).GetGraphic(20);

        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(png);
        image.EndInit();
        // Freezing makes the image read-only and usable from threads other than the creating one.
        image.Freeze();
        return image;
    }
}
