/*
 * Caches sheets by id and exposes them as a read-only dictionary. Load asks the map service only
 * for ids not yet cached and adds what it returns. The indexer returns null for an unknown id
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Printing.Map
{
	public class SheetsProvider : ILookupSheetProvider, IReadOnlyDictionary<Guid, LookupSheet>
	{
		private readonly Dictionary<Guid, LookupSheet> _items;

		public SheetsProvider()
		{
			_items = new Dictionary<Guid, LookupSheet>();
		}

		public LookupSheet this[Guid key]
		{
			get
			{
				LookupSheet sheet;
				// A missing key leaves sheet at its default, null.
				_items.TryGetValue(key, out sheet);
				return sheet;
			}
		}

		public IEnumerable<Guid> Keys => _items.Keys;

		public IEnumerable<LookupSheet> Values => _items.Values;

		public int Count => _items.Count;

		public bool ContainsKey(Guid key)
		{
			return _items.ContainsKey(key);
		}

		public bool TryGetValue(Guid key, out LookupSheet value)
		{
			return _items.TryGetValue(key, out value);
		}

		public IEnumerator<KeyValuePair<Guid, LookupSheet>> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Load(IEnumerable<Guid> ids, out BusinessResult br)
		{
			var filter = new LookupSheetFilter();
			filter.LoadingLevel = LoadingLevel.Standard;
			// Already cached ids are skipped and duplicates collapse in the set; for example, ids
			// {A, B, A} with A cached give {B}.
			filter.IdsToLoad = new HashSet<Guid>(ids.Where(id => !ContainsKey(id)));

			// When nothing is left to load, an empty result is returned without calling the
			// service.
			if(filter.IdsToLoad.Count == 0)
			{
				br = new BusinessResult();
				return;
			}

			var sheets = ServiceProviderHelper<ILoadMapService>.Instance.LoadSheets(filter, out br);
			Add(sheets);
		}

		public void Add(IEnumerable<LookupSheet> sheets)
		{
			foreach(var sheet in sheets)
			{
				// Dictionary.Add throws on a duplicate id, so sheets passed here must not already
				// be cached.
				_items.Add(sheet.Id, sheet);
			}
		}
	}
}
