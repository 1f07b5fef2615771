/*
 * Loads equipment kinds through the equipment loading service, which reports its outcome through
 * an out business result. Lists for display are ordered by name, and a single kind can be found by
 * its exact name.
 */
using System.Collections.Generic;
using System.Linq;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Equipment {

	/// <summary>
	/// Provides data for types of equipment.
	/// </summary>
	public class LookupEquipmentKindDataProvider : DataProviderBase<int, LookupEquipmentKind, LookupEquipmentKindFilter> {

		/// <summary>
		/// Description with Shell scope, through which the lookup module obtains its instance of
		/// this provider.
		/// </summary>
		static public readonly BusinessDataProviderDescription<LookupEquipmentKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupEquipmentKindDataProvider>(ObjectScope.Shell);

		/// <summary>
		/// The filter and loading kind are not used here, so every load asks the service for the
		/// whole list of equipment kinds.
		/// </summary>
		protected override IEnumerable<LookupEquipmentKind> LoadEntities(LookupEquipmentKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult) {
			return ServiceProviderHelper<ILoadEquipmentService>.Instance.LoadEquipmentKinds(out businessResult);
		}

		protected override IEnumerable<LookupEquipmentKind> GetDisplayableEntities(IEnumerable<LookupEquipmentKind> values, LookupEquipmentKindFilter parameters) {
			return values.OrderBy(equipmentKind => equipmentKind.Name);
		}

		/// <summary>
		/// The == test on strings is ordinal and case-sensitive; this returns null when no name
		/// matches and the first match when names repeat.
		/// </summary>
		protected override LookupEquipmentKind GetEntityByName(string name, IEnumerable<LookupEquipmentKind> values) {
			return values.FirstOrDefault(item => item.Name == name);
		}

	}

}
