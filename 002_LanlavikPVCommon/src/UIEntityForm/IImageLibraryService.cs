using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>Contract of the image library service: image kinds of concepts, images by id or concept, the default aspect images.</summary>
    public interface IImageLibraryService
    {
        ImageKindCollection LoadImageKinds(List<Concept> concepts, out BusinessResult businessResult);

        ImageCollection LoadImages(List<Guid> imageIds, out BusinessResult businessResult);

        ImageCollection LoadImagesByConcept(Concept concept, out BusinessResult businessResult);

        List<Guid> LoadDefaultAspectImageIds(out BusinessResult businessResult);
    }
}
