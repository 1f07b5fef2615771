/*
 * A lookup module for farm benefit kinds keyed by int. It loads entities and single items through
 * the benefit kind data provider and shows each one by its Name.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Third.Farm
{
	/// <summary>
	/// Module for lookup of type of farm benefit
	/// </summary>
	public class LookupFarmBenefitKindModule : Windows.Lookups.UICustomLookupModule<LookupFarmBenefitKindModule, LookupFarmBenefitKind, int, LookupFarmBenefitKindFilter>
	{
		#region Protected methods

		/// <summary>
		/// <see cref="UILookupModuleBase.LoadEntities"/>
		/// </summary>
		protected override IEnumerable<LookupFarmBenefitKind> LoadEntities()
		{
			BusinessResult businessResult;
			IEnumerable<LookupFarmBenefitKind> entities = this.InstanceFor<LookupFarmBenefitKindDataProvider>(LookupFarmBenefitKindDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);
			
			// Only violations cause a throw; without them, the loaded entities are returned as
			// they are.
			if(businessResult.HasViolations())
			{
				this.ThrowBusinessResult(businessResult);
			}

			return entities;
		}

		/// <summary>
		/// <see cref="UILookupModuleBase.ViewToText"/>
		/// </summary>
		protected override string ViewToText(Windows.Data.EntityViewBase<LookupFarmBenefitKind> view)
		{
			return view.Entity.Name;
		}

		/// <summary>
		/// <see cref="UILookupModuleBase.KeyToEntity"/>
		/// </summary>
		protected override LookupFarmBenefitKind KeyToEntity(int key)
		{
			// A key is resolved to its benefit kind through the same data provider that supplies
			// the list.
			return this.InstanceFor<LookupFarmBenefitKindDataProvider>(LookupFarmBenefitKindDataProvider.Description).GetEntity(key);
		}

		#endregion Protected methods
	}
}
