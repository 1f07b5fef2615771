/*
 * Extractor that runs no query: it pairs each given map object id with the default aspect id,
 * keeping input order and duplicates, and frees nothing on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation {
	public class NullExtractor : Extractor {
		public NullExtractor(Guid defaultAspectId) : base(defaultAspectId) { }
		public override List<KeyValuePair<Guid, Guid>> Extract(IList<Guid> mapObjectIds) {
			return mapObjectIds.Select(id => new KeyValuePair<Guid, Guid>(id, DefaultAspectId)).ToList();
		}
		protected override void Dispose(bool disposing) { }
	}
}
