/*
 * Encodes a bitmap as BMP into a new memory stream that the caller owns and must dispose.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Lanlavik.PV.Core.Printing.Map;

internal static class ImageHelper
{
    public static MemoryStream CreateStream(Bitmap bmp)
    {
        var memoryStream = new MemoryStream();
        bmp.Save(memoryStream, ImageFormat.Bmp);
        return memoryStream;
    }
}
