/*
 * Lets the user pick a protection kind. LoadEntities fetches the list through
 * LookupProtectionKindDataProvider, using the filter held in Params.Entity, and KeyToEntity
 * resolves a single integer key through the same provider. ViewToText shows the entity's Name.
 */
using System.Collections.Generic;

using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Sélecteur du type de protection
	/// </summary>
	public class LookupProtectionKindModule : LookupModuleBase<LookupProtectionKindModule, LookupProtectionKind, EntityViewBase<LookupProtectionKind>, System.Int32, LookupProtectionKindFilter, EntityViewBase<LookupProtectionKindFilter>>
	{

		/// <inheritdoc/>
		protected override IEnumerable<LookupProtectionKind> LoadEntities()
		{
			var result = null as Lanlavik.Data.BusinessResult<IEnumerable<LookupProtectionKind>>;

			result = this.InstanceFor<LookupProtectionKindDataProvider>(LookupProtectionKindDataProvider.Description).GetEntities(this.Params.Entity);
			// Only a result with violations goes to ThrowBusinessResult; otherwise the loaded
			// values are returned unchanged.
			if (result.HasViolations())
			{
				this.ThrowBusinessResult(result);
			}

			return result.Value;
		}

		/// <inheritdoc/>
		protected override LookupProtectionKind KeyToEntity(System.Int32 key)
		{

			return this.InstanceFor<LookupProtectionKindDataProvider>(LookupProtectionKindDataProvider.Description).GetEntity(key);
		}

		/// <inheritdoc/>
		protected override string ViewToText(EntityViewBase<LookupProtectionKind> view)
		{
			// The text is the name alone, so kinds that share a Name look identical in the
			// selector.
			return view.Entity.Name;
		}

	}

}
