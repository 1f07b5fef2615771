using Lanlavik.Data;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Crops the services single out, with the code of the fertilizing referential a plan's crop has (the
    /// data value).</summary>
    public enum CropCode
    {
        /// <summary>The sugar beet (the botanical species code the client's sugar beet test names).</summary>
        [EnumValueDescription("BeetSugar", "BETTS")]
        BeetSugar = 1
    }
}
