using System.Collections.Generic;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>A list of images.</summary>
    public class ImageCollection : List<Image>
    {
    }
}
