using System.Collections.Generic;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>A list of image kinds.</summary>
    public class ImageKindCollection : List<ImageKind>
    {
    }
}
