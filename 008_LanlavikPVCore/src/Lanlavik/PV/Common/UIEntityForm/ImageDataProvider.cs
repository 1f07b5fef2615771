using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>
    /// The library images a module shows (entity pictures, map point aspects), kept by id: each is loaded from the image
    /// library service once (LoadImages), then read by key (KeyToImage gives null for an image not loaded). The map
    /// engine reads them as its image provider.
    /// </summary>
    public class ImageDataProvider : BusinessDataProviderBase, IImageProvider
    {
        public static readonly ObjectDescription<ImageDataProvider> ContextDescription = new ObjectDescription<ImageDataProvider>(ObjectScope.Context);

        private readonly Dictionary<Guid, Image> _images = new Dictionary<Guid, Image>();

        /// <summary>The image of the id, if it was loaded (else null).</summary>
        public Image KeyToImage(Guid imageId)
        {
            lock (_images)
            {
                _images.TryGetValue(imageId, out Image image);
                return image;
            }
        }

        /// <summary>
        /// The images of the ids: those not kept yet are asked of the service (once), and kept when it answers without
        /// error. Ids the service does not know are left out.
        /// </summary>
        public ImageCollection LoadImages(IEnumerable<Guid> imageIds, out BusinessResult businessResult)
        {
            List<Guid> ids = (imageIds ?? Enumerable.Empty<Guid>()).Distinct().ToList();
            List<Guid> idsToLoad;
            lock (_images)
                idsToLoad = ids.Where(id => !_images.ContainsKey(id)).ToList();
            businessResult = new BusinessResult();
            if (idsToLoad.Count > 0)
            {
                ImageCollection loaded = InstanceOf<IImageLibraryService>().LoadImages(idsToLoad, out businessResult);
                if (loaded != null && (businessResult == null || businessResult.IsSuccess))
                {
                    lock (_images)
                    {
                        foreach (Image image in loaded)
                            _images[image.Id] = image;
                    }
                }
                businessResult = businessResult ?? new BusinessResult();
            }
            var images = new ImageCollection();
            lock (_images)
                images.AddRange(ids.Where(_images.ContainsKey).Select(id => _images[id]));
            return images;
        }

        #region IImageProvider

        public void Load(IEnumerable<Guid> ids, out BusinessResult br) => LoadImages(ids, out br);

        public Image this[Guid key] => KeyToImage(key);

        public IEnumerable<Guid> Keys
        {
            get { lock (_images) return _images.Keys.ToList(); }
        }

        public IEnumerable<Image> Values
        {
            get { lock (_images) return _images.Values.ToList(); }
        }

        public int Count
        {
            get { lock (_images) return _images.Count; }
        }

        public bool ContainsKey(Guid key)
        {
            lock (_images) return _images.ContainsKey(key);
        }

        public bool TryGetValue(Guid key, out Image value)
        {
            lock (_images) return _images.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<Guid, Image>> GetEnumerator()
        {
            lock (_images) return _images.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion
    }
}
