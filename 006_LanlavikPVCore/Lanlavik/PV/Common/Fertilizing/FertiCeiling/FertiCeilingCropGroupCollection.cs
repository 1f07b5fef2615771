using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>The crop groups of a fertilization ceiling.</summary>
    public class FertiCeilingCropGroupCollection : List<FertiCeilingCropGroup>
    {
    }
}
