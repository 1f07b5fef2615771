/*
 * Keeps, for each FertiGroupKind, the ids already looked up for each minimum value, so
 * FertiDalService is queried once per distinct pair for the life of an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing;

public class FertiGroupDataHelperService
{
	private readonly Dictionary<FertiGroupKind, List<FertiGroupDataItem>> _cache = new();
	
	public Guid GetFertiGroupDataId(FertiGroupKind fertiGroupKind, string minValue, BusinessResult br)
    {
        // A null br becomes a local result, so lookup errors are then not seen by the caller.
        br ??= new BusinessResult();
        if (!_cache.ContainsKey(fertiGroupKind))
        {
            _cache.Add(fertiGroupKind, new List<FertiGroupDataItem>());
        }

        // Matching is ordinal string equality: "5" and "5.0" are separate entries.
        var existing = _cache[fertiGroupKind].FirstOrDefault(c => c.MinValue == minValue);
        if (existing == null)
        {
			// The returned Id is cached whatever br reports, so later calls for this pair do not
			// query again.
			existing = new FertiGroupDataItem
            {
                MinValue = minValue,
                Id = FertiDalService.GetFertiGroupDataId(fertiGroupKind, minValue, br)
            };

            _cache[fertiGroupKind].Add(existing);
        }

        return existing.Id;
    }
}

public class FertiGroupDataItem
{
	public Guid Id {  get; set; }
	
	public string MinValue { get; set; }
}
