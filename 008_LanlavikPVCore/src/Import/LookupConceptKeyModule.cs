/*
 * Lookup module for concept keys. It resolves a Guid to its entity and loads the filtered list
 * through the provider for the current context, checks the business result before returning the
 * values, and shows each key by its Name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Import
{
	public class LookupConceptKeyModule : UICustomLookupModule<LookupConceptKeyModule, LookupConceptKey, Guid, LookupConceptKeyFilter>
	{
		protected override LookupConceptKey KeyToEntity(Guid key)
		{
			return InstanceFor(LookupConceptKeyDataProvider.ContextDescription).GetEntity(key);
		}

		protected override IEnumerable<LookupConceptKey> LoadEntities()
		{
			var Result = InstanceFor(LookupConceptKeyDataProvider.ContextDescription).GetEntities(Params.Entity);

			CheckBusinessResult(Result);

			return Result.Value;
		}

		protected override string ViewToText(EntityViewBase<LookupConceptKey> view)
		{
			return view.Entity.Name;
		}

	}
}
