/*
 * Checks a set of plot ids against rules stored in the PV schema, and loads the nitrogen-balance
 * input rows for those plots. Every method follows the same path. It opens a DataAccessSession
 * bound to a fresh BusinessResult and runs one parameterised SQL query, with the plot ids passed
 * as a table parameter and scoped to the current domain. It reads the rows into the result and
 * completes the session only when the result reports success. The five check methods return the
 * subset of ids that break their rule. LoadPlots returns one row object per joined database row,
 * and the methods share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.RSH;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.RSH
{
    /// <summary>
    /// Stateless holder of the plot queries; each method opens and disposes its own session and
    /// command, so calls are independent of one another.
    /// </summary>
    public static class RshApiDalService
    {
        /// <summary>
        /// Returns the ids among plotIds whose city resolves to a RegionLevel2 region whose code is
        /// not in the authorized list from RshHelper; an empty plotIds set yields an empty result
        /// set.
        /// </summary>
        public static BusinessResult<HashSet<Guid>> CheckRegionLocationPlots(HashSet<Guid> plotIds, Connect connect)
        {
            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>();

            // The session is built from the caller's connection and the result object, and it is
            // completed further down only when result.IsSuccess holds.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // An INNER JOIN is used here, so plots with no city, or whose city has no region
                // in the Lanlavik domain, are never returned by this check even though their region
                // cannot be verified.
                string sql = @"
SELECT
    P.Id
FROM PV.Plot P
    INNER JOIN PV.City C ON C.Id = P.CityId AND C.DomainId = P.DomainId
    INNER JOIN PV.RegionLevel2 R ON R.LocationId = C.RegionLevel2LocationId AND R.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND R.Code NOT IN (SELECT Code FROM @RegionLevel2Codes);";

                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // plotIds becomes a table parameter, so the IN test is a set membership; ids
                    // that match no PV.Plot row in the current domain simply produce no row.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    // If the authorized code list is empty, NOT IN against an empty table is true
                    // for every row, so every plot that survives the joins is returned.
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@RegionLevel2Codes", RshHelper.GetAuthorizedRegionLevel2Codes()));

                    using (DataAccessReaderResult particularOperationReader = command.ExecuteReader())
                    {
                        // Value is assigned only after ExecuteReader has returned, so a non-null
                        // empty set means the query ran and flagged nothing.
                        result.Value = new HashSet<Guid>();
                        while (particularOperationReader.Read())
                        {
                            // Add ignores an id already present, so a plot repeated by the joins
                            // still appears once.
                            result.Value.Add(particularOperationReader.GetGuidValue("Id"));
                        }
                    }
                }

                // Completing the session is skipped when an error has been recorded on the result,
                // and the result is still returned so the caller can inspect IsSuccess.
                if (result.IsSuccess)
                    session.Complete();

                return result;
            }
        }

        /// <summary>
        /// Returns the ids among plotIds whose national crop is missing or not authorized;
        /// isCynebexQuality picks which authorized list is used.
        /// </summary>
        public static BusinessResult<HashSet<Guid>> CheckCropPlots(HashSet<Guid> plotIds, bool isCynebexQuality, Connect connect)
        {
            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // Unlike the region check, the LEFT JOIN keeps plots whose CropId is NULL or has
                // no matching PV.Crop row, and the IS NULL branch flags them. It is needed because
                // NULL NOT IN (...) evaluates to unknown, which alone would let such plots pass.
                // For example, a plot with no crop gives CC.NationalCropId = NULL and is returned.
                string sql = @"
SELECT
    P.Id
FROM PV.Plot P
    LEFT JOIN PV.Crop CC ON CC.CropId = P.CropId AND CC.DomainId = P.DomainId
WHERE P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND (CC.NationalCropId IS NULL OR CC.NationalCropId NOT IN (SELECT Id FROM @CropIds));";

                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    // The authorized national crop ids depend on isCynebexQuality. As with the
                    // region codes, an empty list makes every plot in plotIds that exists in the
                    // domain count as unauthorized.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", RshHelper.GetAuthorizedCropIds(isCynebexQuality)));

                    using (DataAccessReaderResult particularOperationReader = command.ExecuteReader())
                    {
                        result.Value = new HashSet<Guid>();
                        while (particularOperationReader.Read())
                        {
                            result.Value.Add(particularOperationReader.GetGuidValue("Id"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();

                return result;
            }
        }

        /// <summary>
        /// Returns the ids among plotIds whose own CropId differs from the CropId of its FertiPlot,
        /// where a missing FertiPlot counts as a NULL crop. Two NULLs compare equal, and NULL
        /// against a value compares unequal. If a plot has several FertiPlot rows, one mismatching
        /// row is enough to flag it.
        /// </summary>
        public static BusinessResult<HashSet<Guid>> CheckDifferentCrops(HashSet<Guid> plotIds, Connect connect)
        {
            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // ISNULL maps both sides' NULL to the same @Id. With P.CropId = X and no
                // FertiPlot, this compares X with @Id and flags the plot. With both NULL, it
                // compares @Id with @Id and keeps the plot out. A plain <> would drop every NULL
                // comparison.
                string sql = @"
SELECT
    P.Id
FROM PV.Plot P
    LEFT JOIN PV.FertiPlot FP ON FP.PlotId = P.Id AND FP.DomainId = P.DomainId
WHERE P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND ISNULL(P.CropId, @Id) <> ISNULL(FP.CropId, @Id);";

                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    // A freshly generated Guid serves as the NULL substitute; being new on each
                    // call, it is not expected to equal any stored crop id, so it cannot make a
                    // real id look equal to NULL.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()));

                    using (DataAccessReaderResult particularOperationReader = command.ExecuteReader())
                    {
                        result.Value = new HashSet<Guid>();
                        while (particularOperationReader.Read())
                        {
                            result.Value.Add(particularOperationReader.GetGuidValue("Id"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();

                return result;
            }
        }

        /// <summary>
        /// Returns the ids among plotIds whose nitrogen fertilisation method differs from that of
        /// its FertiPlot. Only the methods of FertiElementId 1 from the Lanlavik domain are
        /// compared, and a missing method on one side against a method on the other counts as a
        /// difference. Both sides missing counts as equal.
        /// </summary>
        public static BusinessResult<HashSet<Guid>> CheckNFertiMethods(HashSet<Guid> plotIds, Connect connect)
        {
            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // Only methods of FertiElementId 1 from the Lanlavik domain take part; the method
                // filter sits in the join conditions rather than the WHERE clause so that plots
                // with no such method still come back with NULL instead of being dropped. If a
                // plot or FertiPlot holds several such methods, the joins multiply rows and a plot
                // can match on one pairing and differ on another; the HashSet keeps each flagged
                // id once.
                string sql = @"
WITH METHODS AS
(
    SELECT Id
    FROM PV.FertiMethod
    WHERE DomainId = @LanlavikDomainId AND FertiElementId = 1
)
SELECT
    P.Id
FROM PV.Plot P
    LEFT JOIN PV.Plot_FertiMethod PFM ON PFM.PlotId = P.Id AND PFM.DomainId = P.DomainId AND PFM.FertiMethodId IN (SELECT Id FROM METHODS)
    LEFT JOIN PV.FertiPlot FP ON FP.PlotId = P.Id AND FP.DomainId = P.DomainId
    LEFT JOIN PV.FertiPlot_FertiMethod FPFM ON FPFM.FertiPlotId = FP.Id AND FPFM.DomainId = FP.DomainId AND FPFM.FertiMethodId IN (SELECT Id FROM METHODS)
WHERE P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND ISNULL(PFM.FertiMethodId, @Id) <> ISNULL(FPFM.FertiMethodId, @Id);";

                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The Lanlavik domain parameter feeds the METHODS filter, while @DomainId
                    // scopes the plots, the links and the FertiPlot rows to the current domain.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    // Same fresh Guid substitute as in CheckDifferentCrops. Here it is compared
                    // against FertiMethodId values, so a plot with method M on the Plot side and
                    // none on the FertiPlot side compares M with @Id and is flagged.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()));

                    using (DataAccessReaderResult particularOperationReader = command.ExecuteReader())
                    {
                        result.Value = new HashSet<Guid>();
                        while (particularOperationReader.Read())
                        {
                            result.Value.Add(particularOperationReader.GetGuidValue("Id"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();

                return result;
            }
        }

        /// <summary>
        /// Returns the ids among plotIds that lack a closed advice of kind 1 for the plot's farm
        /// and harvest year. A plot with no such advice, or with one whose IsClosed is NULL or 0,
        /// is returned.
        /// </summary>
        public static BusinessResult<HashSet<Guid>> CheckAdvicePlots(HashSet<Guid> plotIds, Connect connect)
        {
            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // AdviceKindId = 1 sits in the join so that plots without that advice still come
                // back, with A.IsClosed as NULL, which ISNULL turns into 0, flagging them. If a
                // farm and year have two kind-1 advice rows, one closed and one open, the open row
                // still flags the plot.
                string sql = @"
SELECT
    P.Id
FROM PV.Plot P
    LEFT JOIN PV.Advice A ON A.FarmId = P.FarmId AND A.HarvestYearId = P.HarvestYearId AND A.DomainId = P.DomainId AND A.AdviceKindId = 1
WHERE P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND ISNULL(A.IsClosed, 0) = 0;";

                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult particularOperationReader = command.ExecuteReader())
                    {
                        result.Value = new HashSet<Guid>();
                        while (particularOperationReader.Read())
                        {
                            result.Value.Add(particularOperationReader.GetGuidValue("Id"));
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();

                return result;
            }
        }

        /// <summary>
        /// Loads the input rows for the nitrogen balance service. Plots with no harvest year, city,
        /// FertiPlot or matching Advice are left out by the INNER JOINs, so the list can be shorter
        /// than plotIds. If several kind-1 advice rows exist for the farm and year, the same plot appears
        /// more than once.
        /// </summary>
        public static BusinessResult<List<CynebexQualityRshInputPlot>> LoadPlots(HashSet<Guid> plotIds, Connect connect)
        {
            // Unlike the check methods, the value is a list, so a plot joined to several advice or
            // link rows yields several objects rather than being merged.
            BusinessResult<List<CynebexQualityRshInputPlot>> result = new BusinessResult<List<CynebexQualityRshInputPlot>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // Reference crops, FertiCrop and list data are read from the Lanlavik domain, while
                // the plot's own rows come from the current domain. The crop-system join is the
                // only list-data join that does not filter on DomainId.
                string sql = @"SELECT
	HY.YearId								YearId,
	P.Id									PlotId,
    P.Name                                      PlotName,
	C.Code									CityCode,
	PreviousHarvest.Name					PreviousCropName,
	PreviousRefCrop.CodeRN					PreviousRNCropCode,
	PenultimateRefCrop.CodeRN				PenultimateRNCropCode,
	RefCrop.CodeRN							RNCropCode,
    FertiCrop.Code							FertiCropCode,
	FP.SoilDepth							SoilDepth,
	CropSystem.Code							CropSystemCode,
	ISNULL(FPR.PrevOrgMatterIntakeEffect, 0)	PrevOrgMatterIntakeEffect,
	A.ClosingDate							ClosingDate,
	FP.UndersownCropSowingDate				UndersownCropSowingDate,
	UndersownCropGrowthLevel.Code			UndersownCropGrowthLevelCode,
	FP.PenultimateDestructionDate			PenultimateDestructionDate,
	GBRETPenultimatePastureAge.Code			PenultimatePastureAgeGpCode,
	GBRETPenultMeadowFarmingMode.Code           PenultimateMeadowFarmingModeCode,
	FP.PreviousDestructionDate				PreviousDestructionDate,
	GBRETPreviousPastureAge.Code			PreviousPastureAgeGpCode,
	GBRETPrevMeadowFarmingMode.Code			PreviousMeadowFarmingModeCode,
    FP.PreviousHarvestingDate				PreviousHarvestingDate
FROM PV.Plot P
INNER JOIN PV.HarvestYear HY ON HY.Id = P.HarvestYearId AND HY.DomainId = P.DomainId
INNER JOIN PV.City C ON C.Id = P.CityId AND C.DomainId = P.DomainId
INNER JOIN PV.FertiPlot FP ON P.Id = FP.PlotId AND FP.DomainId = P.DomainId
INNER JOIN PV.Advice A ON A.HarvestYearId = FP.HarvestYearId AND A.FarmId = FP.FarmId AND A.DomainId = FP.DomainId AND A.AdviceKindId = @AdviceKindId
-- Culture PPF
LEFT JOIN PV.Crop Crop ON Crop.CropId = FP.CropId AND Crop.DomainId = FP.DomainId
LEFT JOIN PV.Crop RefCrop ON RefCrop.CropId = Crop.NationalCropId AND RefCrop.DomainId = @LanlavikDomainId
LEFT JOIN PV.FertiCrop FertiCrop ON FertiCrop.Id = RefCrop.FertiCropId AND FertiCrop.DomainId = RefCrop.DomainId
-- Culture PPF N-1
LEFT JOIN PV.Crop PreviousCrop ON PreviousCrop.CropId = FP.PreviousCropId AND PreviousCrop.DomainId = FP.DomainId
LEFT JOIN PV.Harvest PreviousHarvest ON PreviousHarvest.Id = PreviousCrop.CropId AND PreviousHarvest.DomainId = PreviousCrop.DomainId
LEFT JOIN PV.Crop PreviousRefCrop ON PreviousRefCrop.CropId = PreviousCrop.NationalCropId AND PreviousRefCrop.DomainId = @LanlavikDomainId
-- Culture PPF N-2
LEFT JOIN PV.Crop PenultimateCrop ON PenultimateCrop.CropId = FP.PenultimateCropId AND PenultimateCrop.DomainId = FP.DomainId
LEFT JOIN PV.Crop PenultimateRefCrop ON PenultimateRefCrop.CropId = PenultimateCrop.NationalCropId AND PenultimateRefCrop.DomainId = @LanlavikDomainId
-- Système de culture
LEFT JOIN PV.FertiPlot_FertiListData FPFLD64 ON FPFLD64.FertiPlotId = FP.Id and FPFLD64.FertiListDataKindId = @GBRETCropSystemKindId
LEFT JOIN PV.FertiListData CropSystem ON CropSystem.Id = FPFLD64.FertiListDataId
-- Résultat PPF N
LEFT JOIN PV.FertiPlotResult FPR ON FPR.FertiPlotId = FP.Id AND FPR.DomainId = FP.DomainId AND FPR.FertiElementId = @FertiElementId
-- Niveau de croissance intermédiaire
LEFT JOIN PV.FertiPlot_FertiListData FPFLDUndersownCropGrowthLevel ON
	FPFLDUndersownCropGrowthLevel.FertiPlotId = FP.Id AND
	FPFLDUndersownCropGrowthLevel.DomainId = FP.DomainId AND
	FPFLDUndersownCropGrowthLevel.FertiListDataKindId = @UndersownCropGrowthLevelKindId
LEFT JOIN PV.FertiListData UndersownCropGrowthLevel ON
	UndersownCropGrowthLevel.Id = FPFLDUndersownCropGrowthLevel.FertiListDataId AND
	UndersownCropGrowthLevel.DomainId = @LanlavikDomainId
-- Age de l'antéprécédente prairie
LEFT JOIN PV.FertiPlot_FertiListData FPFLDGBRETPenultimatePastureAge ON
	FPFLDGBRETPenultimatePastureAge.FertiPlotId = FP.Id AND
	FPFLDGBRETPenultimatePastureAge.DomainId = FP.DomainId AND
	FPFLDGBRETPenultimatePastureAge.FertiListDataKindId = @GBRETPenultimatePastureAgeKindId
LEFT JOIN PV.FertiListData GBRETPenultimatePastureAge ON
	GBRETPenultimatePastureAge.Id = FPFLDGBRETPenultimatePastureAge.FertiListDataId AND
	GBRETPenultimatePastureAge.DomainId = @LanlavikDomainId
-- Mode d'exploitation (GBRET GC) de l'antéprécédent prairie
LEFT JOIN PV.FertiPlot_FertiListData FPFLDGBRETPenultMeadowFarmingMode ON
	FPFLDGBRETPenultMeadowFarmingMode.FertiPlotId = FP.Id AND
	FPFLDGBRETPenultMeadowFarmingMode.DomainId = FP.DomainId AND
	FPFLDGBRETPenultMeadowFarmingMode.FertiListDataKindId = @GBRETPenultMeadowFarmingModeKindId
LEFT JOIN PV.FertiListData GBRETPenultMeadowFarmingMode ON
	GBRETPenultMeadowFarmingMode.Id = FPFLDGBRETPenultMeadowFarmingMode.FertiListDataId AND
	GBRETPenultMeadowFarmingMode.DomainId = @LanlavikDomainId
-- Age du précédente prairie
LEFT JOIN PV.FertiPlot_FertiListData FPFLDGBRETPreviousPastureAge ON
	FPFLDGBRETPreviousPastureAge.FertiPlotId = FP.Id AND
	FPFLDGBRETPreviousPastureAge.DomainId = FP.DomainId AND
	FPFLDGBRETPreviousPastureAge.FertiListDataKindId = @GBRETPreviousPastureAgeKindId
LEFT JOIN PV.FertiListData GBRETPreviousPastureAge ON
	GBRETPreviousPastureAge.Id = FPFLDGBRETPreviousPastureAge.FertiListDataId AND
	GBRETPreviousPastureAge.DomainId = @LanlavikDomainId
-- Mode d'exploitation du précédente prairie
LEFT JOIN PV.FertiPlot_FertiListData FPFLDGBRETPrevMeadowFarmingMode ON
	FPFLDGBRETPrevMeadowFarmingMode.FertiPlotId = FP.Id AND
	FPFLDGBRETPrevMeadowFarmingMode.DomainId = FP.DomainId AND
	FPFLDGBRETPrevMeadowFarmingMode.FertiListDataKindId = @GBRETPrevMeadowFarmingModeKindId
LEFT JOIN PV.FertiListData GBRETPrevMeadowFarmingMode ON
	GBRETPrevMeadowFarmingMode.Id = FPFLDGBRETPrevMeadowFarmingMode.FertiListDataId AND
	GBRETPrevMeadowFarmingMode.DomainId = @LanlavikDomainId
WHERE P.DomainId = @DomainId AND P.Id IN (SELECT Id FROM @PlotIds);";

                using (DataAccessCommand command = session.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The Lanlavik domain id is bound to a named parameter, and it is used only
                    // for reference crops, FertiCrop and list-data rows, never for the plot's own
                    // tables.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    // FertiElementId 1 limits FertiPlotResult to a single element row per
                    // FertiPlot, the same element id that CheckNFertiMethods uses for its method
                    // filter.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId", 1));
                    // The advice kind comes from the AdviceKind enum, cast to int because the
                    // column is compared as an integer parameter.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)Lanlavik.PV.Common.Advice.AdviceKind.FertiPlot));
                    // Each of these list-data kind ids picks which FertiPlot_FertiListData link
                    // feeds one output column. Swapping two values would move codes into the wrong
                    // columns, and a kind with no link leaves its code column NULL.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@GBRETCropSystemKindId", 64));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@UndersownCropGrowthLevelKindId", 21));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@GBRETPenultimatePastureAgeKindId", 57));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@GBRETPenultMeadowFarmingModeKindId", 61));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@GBRETPreviousPastureAgeKindId", 56));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@GBRETPrevMeadowFarmingModeKindId", 60));

                    // No ORDER BY is given, so the rows and the list follow whatever order the
                    // server returns.
                    using (DataAccessReaderResult particularOperationReader = command.ExecuteReader())
                    {
                        // The list is created only once the reader is open; a plot with no row
                        // after the INNER JOINs is simply absent, and the caller has to compare
                        // against plotIds to notice it.
                        result.Value = new List<CynebexQualityRshInputPlot>();
                        while (particularOperationReader.Read())
                        {
                            // Only YearId, PlotId and PrevOrgMatterIntakeEffect are read as
                            // non-nullable values. YearId and PlotId come through INNER JOINs, and
                            // PrevOrgMatterIntakeEffect is wrapped in ISNULL(..., 0), so it is 0
                            // when no FertiPlotResult row exists. Dates and SoilDepth are nullable
                            // because they come from LEFT-joined or optional columns, and the code
                            // columns are read as strings that can be null.
                            CynebexQualityRshInputPlot plot = new CynebexQualityRshInputPlot()
                            {
                                YearId = particularOperationReader.GetValue<int>("YearId"),
                                PlotId = particularOperationReader.GetValue<Guid>("PlotId"),
                                PlotName = particularOperationReader.GetStringValue("PlotName"),
                                CityCode = particularOperationReader.GetStringValue("CityCode"),
                                PreviousCropName = particularOperationReader.GetStringValue("PreviousCropName"),
                                PreviousRNCropCode = particularOperationReader.GetStringValue("PreviousRNCropCode"),
                                PenultimateRNCropCode = particularOperationReader.GetStringValue("PenultimateRNCropCode"),
                                RNCropCode = particularOperationReader.GetStringValue("RNCropCode"),
                                FertiCropCode = particularOperationReader.GetStringValue("FertiCropCode"),
                                SoilDepth = particularOperationReader.GetNullableValue<decimal>("SoilDepth"),
                                CropSystemCode = particularOperationReader.GetStringValue("CropSystemCode"),
                                PrevOrgMatterIntakeEffect = particularOperationReader.GetValue<decimal>("PrevOrgMatterIntakeEffect"),
                                ClosingDate = particularOperationReader.GetNullableValue<DateTime>("ClosingDate"),
                                UndersownCropSowingDate = particularOperationReader.GetNullableValue<DateTime>("UndersownCropSowingDate"),
                                UndersownCropGrowthLevelCode = particularOperationReader.GetStringValue("UndersownCropGrowthLevelCode"),
                                PenultimateDestructionDate = particularOperationReader.GetNullableValue<DateTime>("PenultimateDestructionDate"),
                                PenultimatePastureAgeGpCode = particularOperationReader.GetStringValue("PenultimatePastureAgeGpCode"),
                                PenultimateMeadowFarmingModeCode = particularOperationReader.GetStringValue("PenultimateMeadowFarmingModeCode"),
                                PreviousDestructionDate = particularOperationReader.GetNullableValue<DateTime>("PreviousDestructionDate"),
                                PreviousPastureAgeGpCode = particularOperationReader.GetStringValue("PreviousPastureAgeGpCode"),
                                PreviousMeadowFarmingModeCode = particularOperationReader.GetStringValue("PreviousMeadowFarmingModeCode"),
                                PreviousHarvestingDate = particularOperationReader.GetNullableValue<DateTime>("PreviousHarvestingDate"),
                            };

                            // Each row is added as a separate object, with no check for an
                            // existing PlotId.
                            result.Value.Add(plot);
                        }
                    }
                }

                // As in the checks, the session is completed only on a successful result, and the
                // list is returned either way.
                if (result.IsSuccess)
                    session.Complete();

                return result;
            }
        }
    }
}
