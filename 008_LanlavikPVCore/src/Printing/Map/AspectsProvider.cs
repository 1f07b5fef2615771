/*
 * Caches map aspects by Guid in one dictionary and fetches from the aspect service only the ids it
 * does not already hold. Lookups go through the indexer, the key and value views and enumeration,
 * and Remove and Clear let the owner empty the cache between loads.
 */
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Printing.Map;

public class AspectsProvider : IAspectProvider
{
    #region Properties

    /// <summary>
    /// An unknown key does not throw: TryGetValue leaves the out variable at its default, and that
    /// default is returned.
    /// </summary>
    public Aspect this[System.Guid key]
    {
        get
        {
            this._items.TryGetValue(key, out var a);
            return a;
        }
    }

    public System.Collections.Generic.IEnumerable<System.Guid> Keys => this._items.Keys;

    public System.Collections.Generic.IEnumerable<Aspect> Values => this._items.Values;

    public int Count => this._items.Count;

    #endregion

    #region Constructors

    public AspectsProvider()
    {
        this._items = new();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Dictionary.Add throws on an id that is already stored or that repeats within the sequence,
    /// so callers must pass only new aspects.
    /// </summary>
    public void Add(System.Collections.Generic.IEnumerable<Aspect> aspects)
    {
        foreach (var aspect in aspects)
        {
            this._items.Add(aspect.Id, aspect);
        }
    }

    public void Load(System.Collections.Generic.IEnumerable<System.Guid> ids, out BusinessResult br)
    {
        // Example: ids {A, B} with A already held gives idsToLoad = {B}. If every id is held, no
        // service call is made and br is a fresh default result.
        var idsToLoad = ids.Where(id => !this.ContainsKey(id)).ToList();
        if (idsToLoad.Count == 0)
        {
            br = new();
            return;
        }
        // The service's business result goes back through br, and the returned aspects are added
        // whatever br reports.
        var newAspects = ServiceProviderHelper<IAspectService>.Instance.LoadAspects(idsToLoad, out br);
        this.Add(newAspects);
    }

    public bool ContainsKey(System.Guid key) => this._items.ContainsKey(key);

    public bool TryGetValue(System.Guid key, out Aspect value) => this._items.TryGetValue(key, out value);

    public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<System.Guid, Aspect>>
        GetEnumerator() => this._items.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();

    public bool Remove(System.Guid id) => this._items.Remove(id);
    public void Clear() => this._items.Clear();

    #endregion

    #region Fields

    private readonly System.Collections.Generic.Dictionary<System.Guid, Aspect> _items;

    #endregion
}
