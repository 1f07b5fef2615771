/*
 * Supplies a lookup control with equipment kinds. Before each load it sets the loading level and
 * filter text on the shared Params.Entity, then asks the data provider for matching kinds. It
 * turns any business violations into an exception. Keys are turned back into entities through the
 * same provider class, and each entry is shown by its name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Equipment {
	/// <summary>
	/// Module which manages the types of equipment selection.
	/// </summary>
	public class LookupEquipmentKindModule : LookupModuleBase<LookupEquipmentKindModule, LookupEquipmentKind, EntityViewBase<LookupEquipmentKind>, int, LookupEquipmentKindFilter, EntityViewBase<LookupEquipmentKindFilter>> {

		protected override IEnumerable<LookupEquipmentKind> LoadEntities() {
			// When filter criteria are present, a lighter label-level load is asked for, narrowed
			// by the criteria text.
			if (this.FilterParams != null) {
				Params.Entity.LoadingLevel = LoadingLevel.Label;
				// The criteria are turned into text using the user's current culture, so numbers
				// or dates follow that locale's formatting.
				Params.Entity.FilterValue = Convert.ToString(FilterParams.Criteria, CultureInfo.CurrentCulture);
			}
			else {
				Params.Entity.LoadingLevel = LoadingLevel.Reflective;
			}

			var equipmentKindDataProvider = InstanceFor<LookupEquipmentKindDataProvider>(LookupEquipmentKindDataProvider.ContextDescription);
			IEnumerable<LookupEquipmentKind> equipmentItems = equipmentKindDataProvider.GetEntities(Params.Entity, out BusinessResult businessResult);
			// Violations are thrown rather than returned, so callers never receive a partial list
			// alongside errors.
			if (businessResult.HasViolations()) {
				this.ThrowBusinessResult(businessResult);
			}

			return equipmentItems;
		}

		protected override LookupEquipmentKind KeyToEntity(int key) {
			return InstanceFor<LookupEquipmentKindDataProvider>(LookupEquipmentKindDataProvider.ContextDescription).GetEntity(key);
		}

		protected override string ViewToText(EntityViewBase<LookupEquipmentKind> view) {
			// Expects the view to hold an entity.
			return view.Entity.Name;
		}
	}
}
