using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>
    /// Read-only map from an image id to the image of the library; Load fills it for the given ids (the map engine reads
    /// the images of the point aspects through it).
    /// </summary>
    public interface IImageProvider : IReadOnlyDictionary<Guid, Image>
    {
        /// <summary>Loads the images of those ids; failures are reported through <paramref name="br"/>.</summary>
        void Load(IEnumerable<Guid> ids, out BusinessResult br);
    }
}
