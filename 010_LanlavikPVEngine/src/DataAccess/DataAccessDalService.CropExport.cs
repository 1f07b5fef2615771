/*
 * Builds and runs SQL lookups for fertilization export values of a plot or ferti-plot, plus a
 * query that returns 1 or 0 depending on whether a plot has matching actions. GetCropExport reads
 * residue and meadow-destination rows for one element into a CropExport. It also hands back,
 * through out parameters, the ferti-crop code, the plot's residuesId and the crop's export-method
 * flag. GetExportsN, GetExportsP and GetExportsK then pick the main-product and residue amounts
 * out of that CropExport. GetQueryForActionCategeryWithParam and
 * SetCommonParametersForActionCategoryWithParam must get the same filter and harvest year, so the
 * optional clauses and the parameters they need stay in step. The methods that run queries open
 * their own DataAccessSession, complete it only on success and merge its BusinessResult into the
 * returned result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
	public partial class DataAccessDalService   
	{
		private static string GetQueryForActionCategeryWithParam(PlotCalculatedPropertiesPrintingFilter filter, Guid harvestYearId)
        {
            var query = new StringBuilder();

			// The WHERE clause tests PV.Plot.Id, so rows where the LEFT OUTER JOIN found no plot
			// are filtered out just as with an inner join.
			query.AppendLine(@"IF EXISTS(
									SELECT 
										PV.Action.Id,
										PV.Operation.Id,
										PV_System.OperationKind.Id
									FROM         
										PV.Action   INNER JOIN
										PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id) INNER JOIN
										PV.Operation  ON (PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId) INNER JOIN
										PV_System.OperationKind  ON PV.Operation.OperationKindId = PV_System.OperationKind.Id 
										LEFT OUTER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
									WHERE (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.Id = @PlotId)
									AND PV_System.OperationKind.Id = @OperationKindId
                                    AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)
                                    AND PV.Action.DomainId = @DomainId ");

            // The date clause references @StartingDate and @EndingDate, which
            // SetCommonParametersForActionCategoryWithParam adds for every period kind other than
            // HarvestPeriod.
            if (filter.PeriodKindId == (int)GatherDataPeriod.Period)
            {
                query.AppendLine(@" AND Action.StartingDate >= @StartingDate
                                 AND Action.EndingDate <= @EndingDate ");
            }
            else if (filter.PeriodKindId == (int)GatherDataPeriod.HarvestPeriod)
            {
                // An empty or null harvest year drops the clause, so the query then ignores
                // harvest year and adds no date bounds either.
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    query.AppendLine(" AND PV.Action.HarvestYearId = @HarvestYearId");
            }
            // Closes the EXISTS subquery opened above, so any clause appended after this point
            // would fall outside the test.
            query.AppendLine(@")
								 SELECT 1
								 ELSE
								 SELECT 0 ");
            return query.ToString();
        }

		private static void SetCommonParametersForActionCategoryWithParam(Microsoft.Data.SqlClient.SqlCommand command, PlotCalculatedPropertiesPrintingFilter filter, Guid plotId, Guid harvestYearId)
        {
            // Clearing first lets one command be reused across plots without duplicate-parameter
            // errors, and it also removes anything the caller added beforehand.
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
            command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", filter.ActionStatusIds));
           
			// Must stay in step with the query builder: a harvest-year parameter is added only
			// when the query text contains @HarvestYearId.
			if (filter.PeriodKindId == (int)GatherDataPeriod.HarvestPeriod)
            {
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
            }
            else
            {
                // Date parameters are added whenever the period kind is not HarvestPeriod, even
                // when the query text does not use them.
                command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", filter.StartingDate));
                command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", filter.EndingDate));
            }
        }
        /// <summary>
        /// Returns the per-hectare reference value stored for variable code ExportN_Ha_Arbo on the
        /// crop of a plot, or of a ferti-plot when plotId is null. One of the two ids must have a
        /// value, since fertiPlotId.Value throws when both are null. If no row matches, Value is 0.
        /// </summary>
        internal static BusinessResult<int> GetFruitsNExportedPerHa(ConnectBase connect, Guid? plotId, Guid? fertiPlotId)
        {
            BusinessResult<int> result = new BusinessResult<int>();
            int nValue = 0;
            // The variable description and reference data belong to the Lanlavik domain, while the
            // crop and the plot belong to the current domain.
            string query = @"
SELECT FRD.ReferenceValue
FROM PV_System.FertiVariableDescription FVD 
	INNER JOIN PV.FertiReferenceData FRD ON FRD.FertiVariableDescriptionId = FVD.Id AND FRD.DomainId = FVD.DomainId
	INNER JOIN PV.FertiCrop FC ON FC.Id = FRD.CriteriaValue1 AND FC.DomainId = FRD.DomainId
	INNER JOIN PV.Crop C ON C.FertiCropId = FC.Id AND C.DomainId = @DomainId ";

            // The join target follows whichever id was supplied, and the WHERE alias below makes
            // the same choice, so both must change together.
            if (plotId != null)
            {
                query += @"
	INNER JOIN PV.Plot P ON P.CropId = C.CropId AND C.DomainId = P.DomainId";
            }
            else
            {
                query += @"
	INNER JOIN PV.FertiPlot FP ON FP.CropId = C.CropId AND C.DomainId = FP.DomainId";
            }

            query += @"
WHERE FVD.Code = @FVDCode
	AND FVD.DomainId = @LanlavikDomainId
    AND " + (plotId != null ? "P" : "FP") + ".Id = @Id";

            BusinessResult businessResult = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // A null plotId falls back to fertiPlotId; when both are null, Nullable.Value
                    // throws InvalidOperationException before the query runs.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plotId.HasValue ? plotId.Value : fertiPlotId.Value));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@FVDCode", "ExportN_Ha_Arbo", false));
                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first row is read, so if several reference rows match, the rest
                        // are ignored.
                        if (reader.Read())
                        {
                            // The value is read as text and parsed with the invariant culture, so
                            // it must be integer text: "45" gives 45, while "45.5" makes Convert
                            // throw a FormatException.
                            nValue = Convert.ToInt32(SqlQueryService.GetStringFromDataReader(reader, "ReferenceValue"), CultureInfo.InvariantCulture);
                        }
                    }
                }

                // The session is completed only when the exception handler left the result
                // successful, so a failed query leaves it uncompleted.
                if (businessResult.IsSuccess)
                    session.Complete();
            }
            // Merging carries any errors from the session into the returned result, while Value
            // holds 0 or the parsed number.
            result.Merge(businessResult);
            result.Value = nValue;
            return result;
        }

        /// <summary>
        /// Loads the residue rows (non-meadow crops) or meadow-destination rows (meadow crops) of
        /// one plot or ferti-plot for a single fertilizer element. Quantities are scaled by unit
        /// conversion factors. The out values come from the last row read; with no rows they keep
        /// their defaults, which are an empty code, a null residuesId and 0.
        /// </summary>
        private static BusinessResult<CropExport> GetCropExport(ConnectBase connect, Guid? plotId, Guid? fertiPlotId, out string fertiCropCode, out int? residuesId, out int isExportMethodWithCropResidue, FertiElements fertiElement = FertiElements.N)
        {
            var result = new BusinessResult<CropExport>();

            CropExport cropExport = new CropExport();
            // Out parameters must be assigned before any return path, including a failing query or
            // an empty reader.
            fertiCropCode = string.Empty;
            residuesId = null;
            isExportMethodWithCropResidue = 0;

            String customerPlotTable;

            // Only the table name in the {0} placeholder changes; both tables are expected to
            // expose Id, DomainId, CropId and ResiduesId.
            if (plotId != null)
            {
                customerPlotTable = "PV.Plot";
            }
            else
            {
                customerPlotTable = "PV.FertiPlot";
            }

            // The @MeadowCodes tests split crops: destination rows join only for meadow ferti-crop
            // codes and residue rows only for other codes. Each returned row therefore carries one
            // kind of data. The WHERE tests on FertiCrop and both unit domains drop rows whose
            // crop lacks a ferti-crop or either unit.
            string query = @"
SELECT
    PV.Crop_CropDestination.MeadowExport,
    PV.Crop_CropDestination.CropDestinationId,
    PV.Crop_CropResidue.Residue,
    PV.Crop_CropResidue.CropResidueId,
    PV.FertiCrop.Code,
    {0}.ResiduesId,
    PV.Unit.Conversion as CropYieldUnitConversion,
    ResidueUnit.Conversion as CropResidueUnitConversion,
    PV.Crop.IsExportMethodWithCropResidue
FROM {0} 
    LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = {0}.CropId AND PV.Crop.DomainId = {0}.DomainId)                                                                                                                                  
    LEFT OUTER JOIN PV.FertiCrop ON PV.FertiCrop.Id = PV.Crop.FertiCropId
    LEFT OUTER JOIN PV.Unit ON PV.Unit.Id = PV.Crop.UnitId 
    LEFT OUTER JOIN PV.Unit ResidueUnit ON ResidueUnit.Id = PV.Crop.ResidueYieldUnitId 
    LEFT OUTER JOIN PV.Crop_CropDestination ON (PV.Crop_CropDestination.FertiElementId = @FertiElementId AND PV.Crop_CropDestination.CropId = {0}.CropId";
            // Only PV.Plot rows narrow the destination to the plot's own CropDestinationId. A
            // ferti-plot gets one row per destination of the crop for the element.
            if (plotId != null)
            {
                query += @" AND PV.Crop_CropDestination.CropDestinationId = {0}.CropDestinationId";
            }
            query += @" AND PV.Crop_CropDestination.DomainId = {0}.DomainId AND PV.FertiCrop.Code IN (SELECT Code FROM @MeadowCodes))
    LEFT OUTER JOIN PV.Crop_CropResidue ON (PV.Crop_CropResidue.FertiElementId = @FertiElementId AND PV.Crop_CropResidue.CropId = {0}.CropId AND PV.Crop_CropResidue.DomainId = {0}.DomainId AND PV.FertiCrop.Code NOT IN (SELECT Code FROM @MeadowCodes))  
WHERE
    {0}.DomainId = @DomainId
    AND {0}.Id = @Id 
    AND PV.FertiCrop.DomainId = @LanlavikDomainId
    AND PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId)
    AND ResidueUnit.DomainId IN (@LanlavikDomainId, @DomainId)";

            // The template contains no brace other than {0}, which string.Format requires; a
            // literal brace added to the SQL would have to be doubled.
            query = string.Format(CultureInfo.InvariantCulture, query, customerPlotTable);

            BusinessResult businessResult = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plotId.HasValue ? plotId.Value : fertiPlotId.Value));
                    // These codes decide which crops count as meadows and so which join supplies
                    // data; the same table parameter feeds both the IN and the NOT IN test.
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@MeadowCodes", new List<string>() { "PPERM", "PTEMP", "RGID", "CERIMDH" }));
                    // The element's string value is parsed as an integer id, so a non-numeric
                    // string value on the enum throws here.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId", int.Parse(EnumHelperPV.StringValueOf(fertiElement), CultureInfo.InvariantCulture)));
                    using (var reader = command.ExecuteReader())
                    {
                        decimal? mainProductPExportValueUnitConverted = null;
                        decimal? mainProductNExportValueUnitConverted = null;
                        ResiduesCollection residues = new ResiduesCollection();
                        MeadowExportCollection meadowExports = new MeadowExportCollection();
                        // The conversion factors start at one and are re-read on each row before
                        // use; every row comes from the same crop, so each row reads the same
                        // factors.
                        decimal valueUnitConverted = decimal.One;
                        decimal residueValueUnitConverted = decimal.One;
                        // Crop-level columns are overwritten on each row, which is harmless
                        // because they are identical across rows of one plot.
                        while (reader.Read())
                        {
                            fertiCropCode = SqlQueryService.GetStringFromDataReader(reader, "Code");
                            residuesId = SqlQueryService.GetNullableIntFromDataReader(reader, "ResiduesId");
                            valueUnitConverted = SqlQueryService.GetDecimalFromDataReader(reader, "CropYieldUnitConversion");
                            residueValueUnitConverted = SqlQueryService.GetDecimalFromDataReader(reader, "CropResidueUnitConversion");
                            isExportMethodWithCropResidue = SqlQueryService.GetBoolFromDataReader(reader, "IsExportMethodWithCropResidue") ? 1 : 0;

                            // A null CropResidueId means the row came from the meadow join or
                            // found no residue row.
                            int? cropResidueId = SqlQueryService.GetNullableIntFromDataReader(reader, "CropResidueId");
                            if (cropResidueId != null)
                            {
                                Residues residue = new Residues();
                                residue.CropResidueId = (int)cropResidueId;
                                var residueQuantity = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Residue") ?? decimal.Zero;
                                // Residue value equals quantity times the crop yield unit
                                // conversion, for example 2.5 × 10 = 25; a null quantity counts as
                                // 0.
                                residue.ResiduesValue = residueQuantity * valueUnitConverted;

                                // The GrainLeaf value is kept aside and later copied onto every
                                // residue as the main-product export for the current element,
                                // despite the N in the variable name.
                                if (residue.CropResidueId == EnumHelper.GetNumericValue(CropResidues.GrainLeaf))
                                    mainProductNExportValueUnitConverted = residue.ResiduesValue;

                                // The Residus amount uses the residue unit factor instead of the
                                // yield factor, for example 3 × 0.1 = 0.3; it later becomes the
                                // residue export for the current element.
                                if (residue.CropResidueId == EnumHelper.GetNumericValue(CropResidues.Residus))
                                    mainProductPExportValueUnitConverted = residueQuantity * residueValueUnitConverted;

                                // For nitrogen the Residus row is left out of the list, and its
                                // value survives only through
                                // mainProductPExportValueUnitConverted.
                                if (!(fertiElement == FertiElements.N && residue.CropResidueId == EnumHelper.GetNumericValue(CropResidues.Residus)))
                                    residues.Add(residue);
                            }

                            // A null CropDestinationId means the row came from the residue join,
                            // so no meadow export is built.
                            int? cropDestinationId = SqlQueryService.GetNullableIntFromDataReader(reader, "CropDestinationId");
                            if (cropDestinationId != null)
                            {
                                MeadowExport meadowExport = new MeadowExport();
                                meadowExport.CropDestinationId = (int)cropDestinationId;
                                // The meadow quantity also uses the yield unit factor and is
                                // stored only in the property of the requested element.
                                var meadowExportQuantity = (SqlQueryService.GetNullableDecimalFromDataReader(reader, "MeadowExport") ?? decimal.Zero) * valueUnitConverted;

                                switch (fertiElement)
                                {
                                    case FertiElements.N:
                                        meadowExport.MeadowExportNValue = meadowExportQuantity;
                                        break;
                                    case FertiElements.P:
                                        meadowExport.MeadowExportPValue = meadowExportQuantity;
                                        break;
                                    case FertiElements.K:
                                        meadowExport.MeadowExportKValue = meadowExportQuantity;
                                        break;
                                }

                                meadowExports.Add(meadowExport);
                            }
                        }
                        // Copies the GrainLeaf value onto every collected residue, so any entry
                        // can later supply it through FirstOrDefault.
                        if (mainProductNExportValueUnitConverted != null)
                        {
                            foreach (var item in residues)
                            {
                                switch (fertiElement)
                                {
                                    case FertiElements.N:
                                        item.MainProductNExportValue = mainProductNExportValueUnitConverted;
                                        break;
                                    case FertiElements.P:
                                        item.MainProductPExportValue = mainProductNExportValueUnitConverted;
                                        break;
                                    case FertiElements.K:
                                        item.MainProductKExportValue = mainProductNExportValueUnitConverted;
                                        break;
                                }
                            }
                        }
                        // Copies the Residus value onto every entry except GrainLeaf. For nitrogen
                        // that includes the Grain entry, which GetExportsN reads when residuesId
                        // is 3.
                        if (mainProductPExportValueUnitConverted != null)
                        {
                            foreach (var item in residues.Where(res => res.CropResidueId != EnumHelper.GetNumericValue(CropResidues.GrainLeaf)))
                            {
                                switch (fertiElement)
                                {
                                    case FertiElements.N:
                                        item.ResiduesNExportValue = mainProductPExportValueUnitConverted;
                                        break;
                                    case FertiElements.P:
                                        item.ResiduesPExportValue = mainProductPExportValueUnitConverted;
                                        break;
                                    case FertiElements.K:
                                        item.ResiduesKExportValue = mainProductPExportValueUnitConverted;
                                        break;
                                }
                            }
                        }

                        // Both collections are assigned even when empty, so callers can search
                        // them without null checks.
                        cropExport.Residues = residues;
                        cropExport.MeadowExports = meadowExports;
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
            // Value is set even on failure and then holds whatever was read before the error.
            result.Merge(businessResult);
            result.Value = cropExport;
            return result;
        }

        /// <summary>
        /// Derives the nitrogen main-product export and residue export from a CropExport that
        /// GetCropExport built for nitrogen. Both outputs stay zero when nothing matches.
        /// </summary>
        private static void GetExportsN(CropExport cropExport, int isExportMethodWithCropResidue, int? residuesId, out decimal exportN, out decimal exportNResidue)
        {
            exportN = decimal.Zero;
            exportNResidue = decimal.Zero;

            // A plot with no residuesId yields zero exports in both branches.
            if (residuesId == null)
                return;

            // With the residue export method, the main-product value is the GrainLeaf amount that
            // GetCropExport copied onto every entry. The residue value is added only when
            // residuesId is 3.
            if (isExportMethodWithCropResidue == 1)
            {
                Residues residues = cropExport.Residues.FirstOrDefault(r => r.MainProductNExportValue != null);
                if (residues != null && residues.MainProductNExportValue != null) exportN = (decimal)residues.MainProductNExportValue;

                // For nitrogen the Residus amount sits on the Grain entry, because GetCropExport
                // left the Residus row out of the list.
                if (residuesId == 3)
                {
                    residues = cropExport.Residues.FirstOrDefault(item => item.CropResidueId == EnumHelper.GetNumericValue(CropResidues.Grain));
                    if (residues != null && residues.ResiduesNExportValue != null)
                        exportNResidue = (decimal)residues.ResiduesNExportValue;
                }
            }
            else
            {
                // Without the residue export method, the main-product value is the raw converted
                // quantity of Grain when residuesId is 3 and of GrainLeaf otherwise. No residue
                // export is given.
                if (residuesId == 3)
                {
                    Residues residues = cropExport.Residues.Find(item => item.CropResidueId == EnumHelper.GetNumericValue(CropResidues.Grain));
                    if (residues != null)
                        exportN = residues.ResiduesValue.Value;
                }
                else
                {
                    Residues residues = cropExport.Residues.Find(item => item.CropResidueId == EnumHelper.GetNumericValue(CropResidues.GrainLeaf));
                    if (residues != null)
                        exportN = residues.ResiduesValue.Value;
                }
            }
        }

        /// <summary>
        /// Returns the phosphorus main-product and residue exports, which are non-zero only with
        /// the residue export method. The CropExport must have been built for P, since the P fields
        /// are filled only then.
        /// </summary>
        private static void GetExportsP(CropExport cropExport, int isExportMethodWithCropResidue, int? residuesId, out decimal exportP, out decimal exportPResidue)
        {
            exportP = decimal.Zero;
            exportPResidue = decimal.Zero;
            // With the export method flag off, phosphorus exports are always zero, unlike
            // nitrogen, which then falls back to raw residue quantities.
            if (isExportMethodWithCropResidue != 1)
                return;

            if (residuesId == null)
                return;

            // MainProductPExportValue holds the GrainLeaf amount copied onto every entry, so the
            // first non-null one is enough.
            Residues residues = cropExport.Residues.FirstOrDefault(r => r.MainProductPExportValue != null);
            if (residues != null && residues.MainProductPExportValue != null) exportP = (decimal)residues.MainProductPExportValue;

            // For P the Residus row stays in the list and carries its own ResiduesPExportValue, so
            // it is looked up directly, unlike the Grain lookup used for N.
            if (residuesId == 3)
            {
                residues = cropExport.Residues.FirstOrDefault(item => item.CropResidueId == EnumHelper.GetNumericValue(CropResidues.Residus));
                if (residues != null && residues.ResiduesPExportValue != null)
                    exportPResidue = (decimal)residues.ResiduesPExportValue;
            }
        }

        /// <summary>
        /// Follows GetExportsP exactly but reads the K fields, which GetCropExport fills only when
        /// called with FertiElements.K.
        /// </summary>
        private static void GetExportsK(CropExport cropExport, int isExportMethodWithCropResidue, int? residuesId, out decimal exportK, out decimal exportKResidue)
        {
            exportK = decimal.Zero;
            exportKResidue = decimal.Zero;
            if (isExportMethodWithCropResidue != 1)
                return;

            if (residuesId == null)
                return;

            // With residuesId 3, the residue export is read from the Residus entry in the same way
            // as for phosphorus.
            Residues residues = cropExport.Residues.FirstOrDefault(r => r.MainProductKExportValue != null);
            if (residues != null && residues.MainProductKExportValue != null) exportK = (decimal)residues.MainProductKExportValue;

            if (residuesId == 3)
            {
                residues = cropExport.Residues.FirstOrDefault(item => item.CropResidueId == EnumHelper.GetNumericValue(CropResidues.Residus));
                if (residues != null && residues.ResiduesKExportValue != null)
                    exportKResidue = (decimal)residues.ResiduesKExportValue;
            }
        }
       
    }
}
