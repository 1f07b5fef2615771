using System;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>An image of the image library (PV.Image): an icon or picture the screens and the map show.</summary>
    public class Image
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Key of the image resource.</summary>
        public string IdResource { get; set; }

        public FormatKind FormatKind { get; set; }

        public double XOffset { get; set; }

        public double YOffset { get; set; }

        /// <summary>Offered in the aspect lookup.</summary>
        public bool IsInAspectLookup { get; set; }

        public bool IsRichImage { get; set; }
    }
}
