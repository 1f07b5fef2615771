/*
 * Gives the right type of the mandatory reimplantation field for a single plot or a grouped plot.
 * The department check on the RegionLevel2Code of the islet's city comes first and can only yield
 * None. After it, the agricultural surface category chooses Full or ReadOnly.
 */
using Lanlavik.Rights;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Parcels.PAC;

namespace Lanlavik.PV.Core.Parcels.Plot.Shared
{
    /// <summary>
    /// Calcul du rôle d'un champ vis à vis de la réimplantation obligatoire
    /// </summary>
    public static class MandatoryReimplantationRightTypeCalculator
    {
        public static RightType CalculateRightTypeForPlotView(IPlotViewDataProvider plotViewDataProvider)
        {
            // A missing city gives a null code, which is passed as is to the department check.
            if (!PACRules.IsMandatoryReimplantationDepartment(plotViewDataProvider.GetIsletCity()?.RegionLevel2Code))
				return RightType.None;
			if (PACRules.IsMandatoryReimplantationAvailable(plotViewDataProvider.GetAgriculturalSurfaceCategory()))
				return RightType.Full;
			return RightType.ReadOnly;
		}

		public static RightType CalculateRightTypeForGroupedPlotView(IGroupedPlotViewDataProvider groupedPlotViewDataProvider)
		{
			var islets = groupedPlotViewDataProvider.GetIslets();
			// With no islets there is no department to test, so the field gets None before the
			// category is read.
			if (islets.Count == 0)
				return RightType.None;

			// Every islet's city must pass the department check; for example, two islets in
			// different departments where only one qualifies give None for the whole group.
			foreach (LookupIslet islet in islets)
			{
				var city = groupedPlotViewDataProvider.GetCity(islet.CityId);
				if (!PACRules.IsMandatoryReimplantationDepartment(city?.RegionLevel2Code))
                    return RightType.None;
            }

			// The category belongs to the group as a whole and is read once, after all islets have
			// passed.
			if (PACRules.IsMandatoryReimplantationAvailable(groupedPlotViewDataProvider.GetAgriculturalSurfaceCategory()))
				return RightType.Full;
			return RightType.ReadOnly;
		}
	}
}
