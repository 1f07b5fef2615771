/*
 * A lookup module for environmental certifications keyed by short. It reads lists and single items
 * from the session-cached data provider and displays each certification by its Name.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Third.Farm
{
	/// <summary>
	/// Module for Environment Certification Lookup
	/// </summary>
	public class LookupEnvironmentalCertificationModule : UICustomLookupModule<LookupEnvironmentalCertificationModule, LookupEnvironmentalCertification, short, LookupEnvironmentalCertificationFilter>
	{
		/// <summary>
		/// <see cref="UILookupModuleBase{TLookupModule,TEntity,TKey,TFilterParam,TFilterView}.LoadEntities"/>
		/// </summary>
		protected override IEnumerable<LookupEnvironmentalCertification> LoadEntities()
		{
			BusinessResult businessResult;
			IEnumerable<LookupEnvironmentalCertification> entities;
			// The lookup's current filter, Params.Entity, is passed to the provider, although the
			// provider returns the full list for any filter.
			entities = this.InstanceFor<LookupEnvironmentalCertificationDataProvider>(LookupEnvironmentalCertificationDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);

			// The business result is checked before the entities are handed back, so violations
			// from the service are surfaced by the lookup.
			this.CheckBusinessResult(businessResult);
			return entities;
		}

		/// <summary>
		/// <see cref="UILookupModuleBase{TLookupModule,TEntity,TKey,TFilterParam,TFilterView}.KeyToEntity"/>
		/// </summary>
		protected override LookupEnvironmentalCertification KeyToEntity(short key)
		{
			// A stored key is resolved to its certification through the same provider instance
			// used for the list.
			return this.InstanceFor<LookupEnvironmentalCertificationDataProvider>(LookupEnvironmentalCertificationDataProvider.Description).GetEntity(key);
		}

		/// <summary>
		/// <see cref="UILookupModuleBase{TLookupModule,TEntity,TKey,TFilterParam,TFilterView}.ViewToText"/>
		/// </summary>
		protected override string ViewToText(Windows.Data.EntityViewBase<LookupEnvironmentalCertification> view)
		{
			return view.Entity.Name;
		}
	}
}
