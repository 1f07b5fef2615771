/*
 * Computes the right type of the PP conversion field for a plot or a grouped plot. The department
 * code of the islet's city gates the field: outside allowed departments the result is None. Inside
 * them, an immutable agricultural surface category gives ReadOnly, and any other category gives
 * Full.
 */
using Lanlavik.Rights;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Parcels.PAC;

namespace Lanlavik.PV.Core.Parcels.Plot.Shared
{
    public static class PPConversionRightTypeCalculator
    {
        public static RightType CalculateRightTypeForPlotView(IPlotViewDataProvider plotViewDataProvider)
        {
            // A null city yields a null code, and that null is passed unchanged to
            // PPConversionAllowed.
            if (PACRules.PPConversionAllowed(plotViewDataProvider.GetIsletCity()?.RegionLevel2Code))
            {
				return PACRules.PPConversionImmutable(plotViewDataProvider.GetAgriculturalSurfaceCategory()) ? RightType.ReadOnly : RightType.Full;
			}
			return RightType.None;
		}

		public static RightType CalculateRightTypeForGroupedPlotView(IGroupedPlotViewDataProvider groupedPlotViewDataProvider)
		{
			var islets = groupedPlotViewDataProvider.GetIslets();
			// An empty group gives None without evaluating the category.
			if (islets.Count == 0)
				return RightType.None;

			// The first islet whose city is not allowed ends the loop with None, so every islet
			// has to pass.
			foreach (LookupIslet islet in islets)
			{
				var city = groupedPlotViewDataProvider.GetCity(islet.CityId);
				if (!PACRules.PPConversionAllowed(city?.RegionLevel2Code))
					return RightType.None;
			}

			return PACRules.PPConversionImmutable(groupedPlotViewDataProvider.GetAgriculturalSurfaceCategory()) ? RightType.ReadOnly : RightType.Full;
		}
	}
}
