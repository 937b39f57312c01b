/*
 * Decodes image bytes in any format ImageMagick recognizes and re-encodes them as PNG.
 */
using ImageMagick;

namespace Attain.Module.AI.Core.Converters;

public class ImageMagickToPngConverter
{
    public static byte[] ConvertImageToPng(byte[] imageData)
    {
        using var image = new MagickImage(imageData);

        image.Format = MagickFormat.Png;
        return image.ToByteArray();
    }
}
