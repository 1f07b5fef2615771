/*
 * Builds an in-memory DataTable of PAC plot details and fills it one row per PlotPAC. Create
 * defines the column set under the invariant culture. Insert writes a row whose keys must match
 * those column names exactly, since DataRow's string indexer throws for a name the table lacks.
 * Create must run before Insert, and Insert can be called many times on the same table. The caller
 * passes the domain id and row id separately; they are not read from the plot.
 */
using System;
using System.Data;

using Lanlavik.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public static class PlotPacDataTable
	{
		/// <summary>
		/// Returns a new, empty table with one column per PAC field. The column types are fixed
		/// here, so some yes/no fields hold Int16 values and others hold bool values when Insert
		/// fills them.
		/// </summary>
		public static DataTable Create()
		{
			DataTable tbl = new DataTable();
			// If adding any column throws, the partly built table is disposed and the exception
			// rethrown. A caller therefore gets either the full schema or nothing it has to clean
			// up.
			try
			{
				// The invariant culture keeps the table's string comparison and sorting
				// independent of the current thread's culture.
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("PlotPACId", typeof(Guid));

				tbl.Columns.Add("PACSpecificationId", typeof(Guid));

				tbl.Columns.Add("InterplantingPACCrop2Id", typeof(Guid));

				tbl.Columns.Add("AgroforestryId", typeof(int));

				tbl.Columns.Add("DomainId", typeof(int));

				tbl.Columns.Add("InterplantingPACCrop1Id", typeof(Guid));

				tbl.Columns.Add("PACCropId", typeof(Guid));

				tbl.Columns.Add("InterplantingPACCrop3Id", typeof(Guid));

				tbl.Columns.Add("OrganicFarmingInvolveId", typeof(int));

				tbl.Columns.Add("AssociatedSpecificationPlotPACId", typeof(Guid));

				tbl.Columns.Add("PACNumber", typeof(int));

				// These flags are Int16 columns rather than bool, unlike the Is... columns further
				// down, and Insert passes them without a default.
				tbl.Columns.Add("IsSeedDestination", typeof(Int16));

				tbl.Columns.Add("IsOrganicFarmingManaged", typeof(Int16));

				tbl.Columns.Add("IsOrganicMarketManaged", typeof(Int16));

				tbl.Columns.Add("Maec1", typeof(string));

				tbl.Columns.Add("MAECTarget1", typeof(Int16));

				tbl.Columns.Add("Maec2", typeof(string));

				tbl.Columns.Add("MAECTarget2", typeof(Int16));

				tbl.Columns.Add("Maec3", typeof(string));

				tbl.Columns.Add("MAECTarget3", typeof(Int16));

				tbl.Columns.Add("IsAnnualCropsManaged", typeof(Int16));

				tbl.Columns.Add("SeedDestinationId", typeof(int));

				tbl.Columns.Add("SIEBorderLength", typeof(decimal));

				tbl.Columns.Add("IsGrassSystemMeasureTargetArea", typeof(Int16));

				tbl.Columns.Add("PRVCommitment", typeof(string));

				tbl.Columns.Add("PPConversion", typeof(Int16));

				tbl.Columns.Add("PPPlowing", typeof(Int16));

				tbl.Columns.Add("IAEKindId", typeof(int));

				// The bool columns from here on are the ones Insert fills with a ?? false
				// fallback.
				tbl.Columns.Add("IsUnderCoverAllYearCultivated", typeof(bool));

				tbl.Columns.Add("IsUnderCoverPartYearCultivated", typeof(bool));

				tbl.Columns.Add("IsCertifiedSeed", typeof(bool));

				tbl.Columns.Add("IsFarmerSeed", typeof(bool));

				tbl.Columns.Add("IsUnderForestCover", typeof(bool));

				tbl.Columns.Add("IsUkraineExemption", typeof(bool));

				tbl.Columns.Add("IsCropForDehydratation", typeof(bool));

				tbl.Columns.Add("PloughingPeriodId", typeof(Int16));

				tbl.Columns.Add("InterplantingCoverId", typeof(Int16));

				tbl.Columns.Add("SecondaryPACCropId", typeof(Guid));

				tbl.Columns.Add("OrchardPlantingDateId", typeof(Int16));

				tbl.Columns.Add("HempCultivationDestinationId", typeof(Int16));

				tbl.Columns.Add("MandatoryReimplantation", typeof(bool));

				tbl.Columns.Add("IsDeclaredAsIAE", typeof(bool));

				tbl.Columns.Add("NonUseOfPhyto", typeof(bool));

			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		/// <summary>
		/// Adds one row for plot to tbl, which must come from Create. The id goes to PlotPACId and
		/// domainId to DomainId as given. Each plot value passes through
		/// SqlQueryService.GetDataTableParameter before it is stored.
		/// </summary>
		public static void Insert(DataTable tbl, Int32 domainId, Guid id
			, PlotPAC plot
			)
		{
			// NewRow gives a row with the table's columns that stays detached until Rows.Add at
			// the end. If an assignment throws part way, tbl gains no row.
			DataRow r = tbl.NewRow();
			r["PlotPACId"] = id;
			r["PACSpecificationId"] = SqlQueryService.GetDataTableParameter(plot.PACSpecificationId);
			r["InterplantingPACCrop2Id"] = SqlQueryService.GetDataTableParameter(plot.InterplantingPACCrop2Id);
			// An enum equal to None is sent as a null int? instead of its numeric value. For
			// example, Agroforestry.None becomes the parameter form of null, while any other
			// member becomes its underlying integer. OrganicFarmingInvolve and SeedDestination
			// below follow the same rule.
			r["AgroforestryId"] = SqlQueryService.GetDataTableParameter((plot.Agroforestry != Agroforestry.None) ? (int)plot.Agroforestry : (int?)null);
			r["DomainId"] = domainId;
			r["InterplantingPACCrop1Id"] = SqlQueryService.GetDataTableParameter(plot.InterplantingPACCrop1Id);
			r["PACCropId"] = SqlQueryService.GetDataTableParameter(plot.PACCropId);
			r["InterplantingPACCrop3Id"] = SqlQueryService.GetDataTableParameter(plot.InterplantingPACCrop3Id);
			r["OrganicFarmingInvolveId"] = SqlQueryService.GetDataTableParameter((plot.OrganicFarmingInvolve != OrganicFarmingInvolve.None) ? (int)plot.OrganicFarmingInvolve : (int?)null);
			// The plot property PACAssociatedPlotSpecificationId feeds the column
			// AssociatedSpecificationPlotPACId, so the two names have to be paired by hand.
			r["AssociatedSpecificationPlotPACId"] = SqlQueryService.GetDataTableParameter(plot.PACAssociatedPlotSpecificationId);
			r["PACNumber"] = SqlQueryService.GetDataTableParameter(plot.PACNumber);
			r["IsSeedDestination"] = SqlQueryService.GetDataTableParameter(plot.IsSeedDestination);
			r["IsOrganicFarmingManaged"] = SqlQueryService.GetDataTableParameter(plot.IsOrganicFarmingManaged);
			r["IsOrganicMarketManaged"] = SqlQueryService.GetDataTableParameter(plot.IsOrganicMarketManaged);
			r["Maec1"] = SqlQueryService.GetDataTableParameter(plot.MAEC1);
			r["MAECTarget1"] = SqlQueryService.GetDataTableParameter(plot.MAECTarget1);
			r["Maec2"] = SqlQueryService.GetDataTableParameter(plot.MAEC2);
			r["MAECTarget2"] = SqlQueryService.GetDataTableParameter(plot.MAECTarget2);
			r["Maec3"] = SqlQueryService.GetDataTableParameter(plot.MAEC3);
			r["MAECTarget3"] = SqlQueryService.GetDataTableParameter(plot.MAECTarget3);
			r["IsAnnualCropsManaged"] = SqlQueryService.GetDataTableParameter(plot.IsAnnualCropsManaged);
			r["SeedDestinationId"] = SqlQueryService.GetDataTableParameter((plot.SeedDestination != SeedDestination.None) ? (int)plot.SeedDestination : (int?)null);
			r["SIEBorderLength"] = SqlQueryService.GetDataTableParameter(plot.SIEBorderLength);
			r["IsGrassSystemMeasureTargetArea"] = SqlQueryService.GetDataTableParameter(plot.IsGrassSystemMeasureTargetArea);
			r["PRVCommitment"] = SqlQueryService.GetDataTableParameter(plot.PRVCommitment);
			r["PPConversion"] = SqlQueryService.GetDataTableParameter(plot.PPConversion);
			r["PPPlowing"] = SqlQueryService.GetDataTableParameter(plot.PPPlowing);
			r["IAEKindId"] = SqlQueryService.GetDataTableParameter(plot.IAEKindId);
			// A nullable flag is collapsed with ?? false, so an unset value is stored as false
			// rather than handed on as null. The same holds for the other bool columns here and
			// for the last three assignments.
			r["IsUnderCoverAllYearCultivated"] = SqlQueryService.GetDataTableParameter(plot.IsUnderCoverAllYearCultivated ?? false);
			r["IsUnderCoverPartYearCultivated"] = SqlQueryService.GetDataTableParameter(plot.IsUnderCoverPartYearCultivated ?? false);
			r["IsCertifiedSeed"] = SqlQueryService.GetDataTableParameter(plot.IsCertifiedSeed ?? false);
			r["IsFarmerSeed"] = SqlQueryService.GetDataTableParameter(plot.IsFarmerSeed ?? false);
			r["IsUnderForestCover"] = SqlQueryService.GetDataTableParameter(plot.IsUnderForestCover ?? false);
			r["IsUkraineExemption"] = SqlQueryService.GetDataTableParameter(plot.IsUkraineExemption ?? false);
			r["IsCropForDehydratation"] = SqlQueryService.GetDataTableParameter(plot.IsCropForDehydratation ?? false);
			// These Int16 ids get no ?? default, so a null value is stored as whatever
			// GetDataTableParameter makes of it.
			r["PloughingPeriodId"] = SqlQueryService.GetDataTableParameter(plot.PloughingPeriodId);
			r["InterplantingCoverId"] = SqlQueryService.GetDataTableParameter(plot.InterplantingCoverId);
			r["SecondaryPACCropId"] = SqlQueryService.GetDataTableParameter(plot.SecondaryPACCropId);
			r["OrchardPlantingDateId"] = SqlQueryService.GetDataTableParameter(plot.OrchardPlantingDateId);
			r["HempCultivationDestinationId"] = SqlQueryService.GetDataTableParameter(plot.HempCultivationDestinationId);
			r["MandatoryReimplantation"] = SqlQueryService.GetDataTableParameter(plot.MandatoryReimplantation ?? false);
			r["IsDeclaredAsIAE"] = SqlQueryService.GetDataTableParameter(plot.IsDeclaredAsIAE ?? false);
			r["NonUseOfPhyto"] = SqlQueryService.GetDataTableParameter(plot.NonUseOfPhyto ?? false);

			// Only this call attaches the row to tbl.
			tbl.Rows.Add(r);
		}
	}
}
