using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>
    /// Provider of the images of the image library the screens and the map show (entity icons, point aspects), kept in a
    /// cache shared by the whole client context: an image is asked of the server once, then read from the cache.
    /// </summary>
    public class ImageDataProvider : BusinessDataProviderBase, IImageProvider
    {
        /// <summary>One provider per context, so every module of a context shares its images.</summary>
        public static BusinessDataProviderDescription<ImageDataProvider> ContextDescription = new BusinessDataProviderDescription<ImageDataProvider>(ObjectScope.Context);

        private static readonly CacheDescription<Guid, Image> _imageCacheDescription = new CacheDescription<Guid, Image>(ObjectScope.Context);

        public Cache<Guid, Image> ImageCache => base.InstanceFor<Cache<Guid, Image>>(_imageCacheDescription);

        /// <summary>The image of that id, asked of the server when the cache lacks it; null for an empty id or an image the server has not.</summary>
        public Image KeyToImage(Guid id)
        {
            if (id == Guid.Empty)
                return null;
            if (ImageCache.TryGetByTechnicalKey(id, out Image image))
                return image;
            return LoadImages(new List<Guid> { id }, out BusinessResult _).FirstOrDefault();
        }

        /// <summary>
        /// The images of those ids: the cached ones, and the others asked of the server (and cached); the server's
        /// violations are given in <paramref name="businessResult"/>.
        /// </summary>
        public ImageCollection LoadImages(IEnumerable<Guid> imageIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ImageCache.GetByTechnicalKeys(imageIds.Where(id => id != Guid.Empty).Distinct(), out IEnumerable<Image> cachedImages, out IEnumerable<Guid> imageIdsToLoad);
            ImageCollection images = new ImageCollection();
            if (imageIdsToLoad.Any())
            {
                ImageCollection loadedImages = ServiceProviderHelper<IImageLibraryService>.Instance.LoadImages(imageIdsToLoad.ToList(), out businessResult);
                if (loadedImages != null)
                {
                    foreach (Image image in loadedImages.Where(image => image != null && !ImageCache.ContainsByTechnicalKey(image.Id)))
                        ImageCache.Add(image);
                    images.AddRange(loadedImages);
                }
            }
            images.AddRange(cachedImages);
            return images;
        }

        #region IImageProvider
        public void Load(IEnumerable<Guid> ids, out BusinessResult br)
        {
            LoadImages(ids, out br);
        }

        public Image this[Guid key]
        {
            get
            {
                TryGetValue(key, out Image image);
                return image;
            }
        }

        public IEnumerable<Guid> Keys => ImageCache.TechnicalKeys;

        public IEnumerable<Image> Values => ImageCache.Values;

        public int Count => ImageCache.Values.Count();

        public bool ContainsKey(Guid key) => ImageCache.ContainsByTechnicalKey(key);

        public bool TryGetValue(Guid key, out Image value) => ImageCache.TryGetByTechnicalKey(key, out value);

        public IEnumerator<KeyValuePair<Guid, Image>> GetEnumerator() => ImageCache.Values.Select(image => new KeyValuePair<Guid, Image>(image.Id, image)).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        #endregion
    }
}
