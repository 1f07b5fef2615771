/*
 * Extractor that returns every given id paired with an empty string, in input order, without any
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Labels
{
    public class NullExtractor : Extractor
    {
        public override List<KeyValuePair<Guid, string>> Extract(IList<Guid> mapObjectIds)
        {
            return mapObjectIds.Select(id => new KeyValuePair<Guid, string>(id, string.Empty)).ToList();
        }

        protected override void Dispose(bool disposing) { }
    }
}
