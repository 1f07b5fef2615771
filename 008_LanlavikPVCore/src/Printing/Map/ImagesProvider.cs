/*
 * Caches library images by Guid, fetching only the ids not yet held from the image library
 * service, in the same way as the aspect cache. It has no Remove or Clear, so images stay for the
 * provider's lifetime and carry over between map loads.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Printing.Map;

public class ImagesProvider : IImageProvider
{
    #region Properties

    /// <summary>
    /// An unknown key returns the default value rather than throwing.
    /// </summary>
    public Image this[System.Guid key]
    {
        get
        {
            this._items.TryGetValue(key, out var a);
            return a;
        }
    }

    public System.Collections.Generic.IEnumerable<System.Guid> Keys => this._items.Keys;

    public System.Collections.Generic.IEnumerable<Image> Values => this._items.Values;

    public int Count => this._items.Count;

    #endregion

    #region Constructors

    public ImagesProvider()
    {
        this._items = new();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Dictionary.Add throws on a duplicate id, whether already stored or repeated in the sequence.
    /// </summary>
    public void Add(System.Collections.Generic.IEnumerable<Image> images)
    {
        foreach (var image in images)
        {
            this._items.Add(image.Id, image);
        }
    }

    public void Load(System.Collections.Generic.IEnumerable<System.Guid> ids, out BusinessResult br)
    {
        // Example: ids {X, Y} with Y already cached loads only X. An empty result skips the
        // service and returns a fresh default br.
        var idsToLoad = ids.Where(id => !this.ContainsKey(id)).ToList();
        if (idsToLoad.Count == 0)
        {
            br = new();
            return;
        }
        // The returned images are added whatever the business result reports.
        var newImages = ServiceProviderHelper<IImageLibraryService>.Instance.LoadImages(idsToLoad, out br);
        this.Add(newImages);
    }

    public bool ContainsKey(System.Guid key) => this._items.ContainsKey(key);

    public bool TryGetValue(System.Guid key, out Image value) => this._items.TryGetValue(key, out value);

    public IEnumerator<KeyValuePair<System.Guid, Image>> GetEnumerator() => this._items.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();

    #endregion

    #region Fields

    private readonly System.Collections.Generic.Dictionary<System.Guid, Image> _items;

    #endregion
}
