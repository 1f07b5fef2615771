/*
 * Lookup list of SRS entries keyed by int. It loads through LookupSrsDataProvider with
 * Params.Entity, orders by IsGeoSystem then Name, and shows each entry by its Name.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.Config.SRS
{
	public class LookupSrsModule : UICustomLookupModule<LookupSrsModule, LookupSrs, int, LookupSrsFilter>
	{
		public LookupSrsModule()
		{
		}

		protected override LookupSrs KeyToEntity(int key)
		{
			return InstanceFor<LookupSrsDataProvider>(LookupSrsDataProvider.Description).GetEntity(key);
		}

		protected override string ViewToText(EntityViewBase<LookupSrs> view)
		{
			return view.Entity.Name;
		}

		protected override IEnumerable<LookupSrs> LoadEntities()
		{
			BusinessResult outContract;
			// GetEntities runs here, so outContract is set before the check. Only the sort is
			// deferred, and false sorts before true for IsGeoSystem.
			IEnumerable<LookupSrs> entities = (from s in InstanceFor(LookupSrsDataProvider.Description).GetEntities(Params.Entity, out outContract)
			orderby s.IsGeoSystem, s.Name
			select s);
			if (outContract.HasViolations())
			{
				ThrowBusinessResult(outContract);
			}
			return entities;
		}
	}
}
