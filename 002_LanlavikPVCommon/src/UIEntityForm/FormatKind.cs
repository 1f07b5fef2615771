using Lanlavik.Data;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>File format of an image; the data value is PV.Image.FormatCode.</summary>
    public enum FormatKind
    {
        [EnumValueDescription("FormatKind.Png", "PNG")]
        Png = 0,

        [EnumValueDescription("FormatKind.Jpg", "JPG")]
        Jpg = 1,

        [EnumValueDescription("FormatKind.Bmp", "BMP")]
        Bmp = 2,

        [EnumValueDescription("FormatKind.Svg", "SVG")]
        Svg = 3
    }
}
