/*
 * Offers the frost protection kinds as an enum-based lookup by listing the values explicitly, not
 * by enumerating the enum type.
 */
using System.Collections;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
	public class LookupFrostProtectionKindModule : EnumLookupModule<LookupFrostProtectionKindModule, FrostProtectionKind>
	{
		/// <summary>
		/// This is an iterator, so the values are produced lazily each time the result is
		/// enumerated. The yield order fixes the order of the choices, and an enum member that is
		/// not yielded here is not returned by this method.
		/// </summary>
		protected override IEnumerable<FrostProtectionKind> LoadValues()
		{
			yield return FrostProtectionKind.Thermal;
			yield return FrostProtectionKind.FanCandle;
			yield return FrostProtectionKind.Diesel;
			yield return FrostProtectionKind.DieselAdditif;
			yield return FrostProtectionKind.Old;
			yield return FrostProtectionKind.FondsDeBaseCandlesCandillsLampies;
			yield return FrostProtectionKind.FondsDeBaseDieselAdditifs;
			yield return FrostProtectionKind.FondsDeBaseGazBrulots;
			yield return FrostProtectionKind.FondsDeBaseElectiquesGenerateursDAirChaud;
			yield return FrostProtectionKind.FondsDeBaseAspersion;
			yield return FrostProtectionKind.Helicopters;
		}
	}
}
