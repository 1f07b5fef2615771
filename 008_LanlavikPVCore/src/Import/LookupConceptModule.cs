/*
 * Lookup module for concepts keyed by int. It uses the provider for the current context to resolve
 * keys and load the filtered list, checks the business result before returning, and displays each
 * concept by its Name.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Import
{
	public class LookupConceptModule : UICustomLookupModule<LookupConceptModule, LookupConcept, int, LookupConceptFilter>
	{
		protected override LookupConcept KeyToEntity(int key)
		{
			return InstanceFor(LookupConceptDataProvider.Description).GetEntity(key);
		}

		protected override IEnumerable<LookupConcept> LoadEntities()
		{
	     var Result = InstanceFor(LookupConceptDataProvider.Description).GetEntities(Params.Entity);

			CheckBusinessResult(Result);

			return Result.Value;
		}

		protected override string ViewToText(EntityViewBase<LookupConcept> view)
		{
			return view.Entity.Name;
		}
	}
}
