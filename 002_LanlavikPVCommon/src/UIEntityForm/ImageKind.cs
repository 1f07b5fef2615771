using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>A kind of image (PV_System.ImageKind), with its sub-kinds and the ids of its images.</summary>
    public class ImageKind
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public ImageKindCollection Childs { get; set; }

        public List<Guid> Images { get; set; }
    }
}
