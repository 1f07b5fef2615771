/*
 * Loads crops from PV.Crop into LoadedCrops according to a CropFilter. Execute opens a data-access
 * session on Connect and fetches volume-or-weight unit conversions. It then builds the SQL text
 * with BuildQuery and binds matching parameters with SetParameters. ReadCropData turns each row
 * into a Crop, converting yields with the unit conversions and loading each botanical species.
 * Export data and aspects are then filled in when the filter asks for them. Errors collect in the
 * shared BR result, the session is completed only while BR reports success, and for synchronizing
 * filters the loaded crops are passed to SyncSqlQueryService.SaveLastEntityId once the session is
 * closed.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Map.Representation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Keeps state between calls: LoadedCrops is cleared at the start of each Execute, while BR is
    /// never reset here and keeps accumulating violations across runs unless a caller replaces it.
    /// </summary>
    public sealed class CropLoader
    {
        /// <summary>
        /// Target crop collection
        /// </summary>
        public CropCollection LoadedCrops { get; } = new CropCollection();

        /// <summary>
        /// Connect object
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Stays null until BR is first read or assigned, so a caller can supply a result to share
        /// or let the getter create one.
        /// </summary>
        private BusinessResult _br;
        /// <summary>
        /// Business result object
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                // Lazy creation means reading BR never returns null, even after it has been
                // assigned null.
                if (_br == null)
                {
                    _br = new BusinessResult();
                }
                return _br;
            }

            set => _br = value;
        }

        /// <summary>
        /// Execution service
        /// </summary>
        public void Execute(CropFilter cropFilter)
        {
            // Clearing first means a run that returns early or skips the query leaves LoadedCrops
            // empty instead of holding the previous results.
            LoadedCrops.Clear();

            // The sync action is read once and passed to both BuildQuery and ReadCropData so the
            // SQL text and the row reading agree. For example, AllDelete makes ReadCropData fill
            // in only the id of each crop.
            var syncAction = SyncSqlQueryService.GetSyncAction();
            // Stays null unless the filter is synchronizing. It then holds the
            // CropSynchronizationMax threshold value, is passed to CompleteQuery and gates the
            // final SaveLastEntityId call.
            int? domainId = null;
            // Complete is called on this session only when BR is still successful at the end of
            // the block.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCrop>(Connect, BR))
            {
                // The unit-conversion lookup writes to its own result so the check before the
                // query can look at this lookup's violations alone; they are still merged into BR.
                var br = new BusinessResult();

                var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.VolumeOrWeight, session.Connection, br);
                BR.Merge(br);

                if (cropFilter.IsSynchronizing())
                {
                    // If the threshold lookup fails, this returns before the query runs. The
                    // session is then disposed without Complete, and LoadedCrops stays empty.
                    domainId = ThresholdService.GetThresholdValue(ThresholdConcept.CropSynchronizationMax, session.Connection, BR); if (!BR.IsSuccess) { return; }
                }

                // Only the unit-conversion result is checked here. Violations of kind
                // EntityRef.UsingError are tolerated, while any other kind skips the query, export
                // and aspect steps.
                if (br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                {
                    using (var cmd = session.CreateSqlCommand(BuildQuery(cropFilter, syncAction)))
                    {
                        // Parameters are added to match the placeholders BuildQuery emitted for
                        // the same filter, so both methods must be changed together.
                        SetParameters(cropFilter, cmd);

                        // The command, table name, id column and the threshold value in domainId
                        // are handed to CompleteQuery before execution.
                        SqlQueryService.CompleteQuery(cmd, "PV.Crop", "CropId", domainId);
                        using var reader = cmd.ExecuteReader();
                        // ReadCropData receives BR directly, so violations from each per-row
                        // botanical species lookup are merged into the same result.
                        LoadedCrops.AddRange(ReadCropData(reader, cropFilter, syncAction, unitConversions, BR));
                    }

                    // Export and aspect loading both walk LoadedCrops, so they must run after the
                    // reader has filled it. Both use this session's connection.
                    ManageCropExport(cropFilter, session, unitConversions);

                    ManageAspect(cropFilter, session);
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Runs after the session is disposed and only when the load succeeded and a threshold
            // value was obtained. item.Id.Value expects every loaded crop to carry an id.
            if (BR.IsSuccess && cropFilter.IsSynchronizing() && domainId.HasValue)
            {
                SyncSqlQueryService.SaveLastEntityId(LoadedCrops, item => item.Id.Value, domainId.Value);

            }
        }

        /// <summary>
        /// Manage of aspect of crop description
        /// </summary>
        private void ManageAspect(CropFilter cropFilter, DataAccessSession<SqlDataExceptionHandlerCrop> session)
        {
            // With LoadAspect unset, each crop keeps the placeholder aspect from ReadCropData,
            // which holds only its Id.
            if (cropFilter.LoadAspect)
            {
                var aspectDalService = new AspectDalService();
                // Ids are collected only from crops with a non-empty aspect Guid. The cast through
                // object converts the session connection to the Connect type the DAL service
                // takes, and it throws InvalidCastException if the runtime type differs.
                var aspectColl = aspectDalService.LoadAspects((Lanlavik.Progiciel.Data.Connect)(object)session.Connection, LoadedCrops.Where(item => item.CropDescription != null && item.CropDescription.Aspect != null && item.CropDescription.Aspect.Id != Guid.Empty).Select(item => item.CropDescription.Aspect.Id).ToList(), BR);
                foreach (var cropDescr in LoadedCrops.Select(item => item.CropDescription))
                {
                    if (cropDescr != null && cropDescr.Aspect != null && cropDescr.Aspect.Id != Guid.Empty)
                    {
                        // An id missing from the loaded aspects leaves the placeholder in place.
                        // Duplicated ids resolve to the first matching aspect.
                        var aspectFound = aspectColl.FirstOrDefault(asp => asp.Id == cropDescr.Aspect.Id);
                        if (aspectFound != default(Aspect))
                        {
                            cropDescr.Aspect = aspectFound;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Manage crop export
        /// </summary>
        private void ManageCropExport(CropFilter filter, DataAccessSession<SqlDataExceptionHandlerCrop> session, Dictionary<Guid, decimal> unitConversions)
        {
            var cropDalService = new CropDalService();

            // Export data is loaded only for the AndroidFarm info level, with one DAL call per
            // crop using its yield unit, residue yield unit, botanical species id and the shared
            // conversions.
            if (filter.FilterInfoLevels == FilterInfoLevels.AndroidFarm)
            {
                foreach (var crop in LoadedCrops)
                {
                    var brCropExport = cropDalService.LoadCropExport(crop.Id.Value, crop.CropDescription.YieldUnitId, crop.CropDescription.ResidueYieldUnitId, crop.CropDescription.BotanicalSpecies.Id, unitConversions, (Lanlavik.Progiciel.Data.Connect)(object)session.Connection);
                    // The result's Value is assigned before merging, and a failing result only
                    // adds violations to BR; it does not stop the loop over the remaining crops.
                    crop.CropExport = brCropExport.Value;
                    BR.Merge(brCropExport);
                }
            }
        }

        /// <summary>
        /// Crop data reading
        /// </summary>
        /// <param name="reader">Sql reader</param>
        /// <param name="syncAction">Sync type</param>
        /// <param name="filter">Crop filter</param>
        /// <param name="businessResult">Current business return</param>
        /// <param name="unitConversions">Unit conversions about volume or weight</param>
        /// <returns>Return crop collection</returns>
        private static CropCollection ReadCropData(DataAccessReaderResult reader, CropFilter filter, SyncAction syncAction, Dictionary<Guid, decimal> unitConversions, BusinessResult businessResult)
        {
            var cropColl = new CropCollection();
            // One LoadListService instance is reused for every row's botanical species lookup.
            var cropLoader = new LoadListService();
            while (reader.Read())
            {
                var crop = new Common.List.Crop.Crop();

                // The id is read for every row, including AllDelete rows where nothing else is
                // read.
                crop.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "CropId");

                if (syncAction != SyncAction.AllDelete)
                {
                    crop.CropDescription.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                    crop.CropDescription.NationalId = SqlQueryService.GetGuidFromDataReader(reader, "NationalCropId");
                    crop.CropDescription.ImageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId");
                    crop.CropDescription.YieldUnitId = SqlQueryService.GetGuidFromDataReader(reader, "UnitId");
                    // The stored objective yield is converted with the crop's yield unit id and
                    // the conversion table. A null result is stored as 0 rather than left empty.
                    var conversion = CommonUnitRuleDalService.ConvertFromReferenceUnit(crop.CropDescription.YieldUnitId, SqlQueryService.GetDecimalFromDataReader(reader, "ObjectiveYield"), unitConversions);
                    if (conversion != null)
                    {
                        crop.CropDescription.ObjectiveYield = conversion.Value;
                    }
                    else
                    {
                        crop.CropDescription.ObjectiveYield = 0M;
                    }
                    crop.CropDescription.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                    crop.CropDescription.SowingPeriodCode = SqlQueryService.GetStringFromDataReader(reader, "EDISowingPeriodCode");
                    crop.CropDescription.SpeciesQualifierCode = SqlQueryService.GetStringFromDataReader(reader, "EDISpeciesQualifierCode");
                    crop.CropDescription.EstimatedSowingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EstimatedSowingDate", DateTimeKind.Unspecified);
                    crop.CropDescription.EstimatedHarvestDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EstimatedHarvestDate", DateTimeKind.Unspecified);
                    crop.CropDescription.IsPerennial = SqlQueryService.GetSmallIntFromDataReader(reader, "IsPerennial");
                    crop.CropDescription.FertiCropId = SqlQueryService.GetGuidFromDataReader(reader, "FertiCropId");
                    crop.CropDescription.PACCropId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PACCropId");
                    crop.CropDescription.PACSpecificationId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PACSpecificationId");
                    crop.CropDescription.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                    crop.CropDescription.CodeRN = SqlQueryService.GetStringFromDataReader(reader, "CodeRN");
                    crop.CropDescription.CropDestinationId = SqlQueryService.GetNullableIntFromDataReader(reader, "CropDestinationId");
                    crop.CropDescription.ResiduesId = SqlQueryService.GetNullableIntFromDataReader(reader, "ResiduesId");
                    crop.CropDescription.DestructionModeId = SqlQueryService.GetNullableIntFromDataReader(reader, "DestructionModeId");
                    crop.CropDescription.RegrowthId = SqlQueryService.GetNullableIntFromDataReader(reader, "RegrowthId");
                    crop.CropDescription.MinistryCode = SqlQueryService.GetStringFromDataReader(reader, "MinistryCode");
                    crop.CropDescription.ResidueYieldUnitId = SqlQueryService.GetGuidFromDataReader(reader, "ResidueYieldUnitId");
                    // ResidueYield may be NULL in the table; a null conversion result becomes 0,
                    // as for the objective yield.
                    var conversion2 = CommonUnitRuleDalService.ConvertFromReferenceUnit(crop.CropDescription.ResidueYieldUnitId, SqlQueryService.GetNullableDecimalFromDataReader(reader, "ResidueYield"), unitConversions);
                    crop.CropDescription.ResidueYield = conversion2.HasValue ? conversion2.Value : 0;
                    crop.CropDescription.IsExportMethodWithCropResidue = SqlQueryService.GetBoolFromDataReader(reader, "IsExportMethodWithCropResidue");
                    crop.CropDescription.IsExportedGrapeStalks = SqlQueryService.GetBoolFromDataReader(reader, "IsExportedGrapeStalks");
                    crop.CuadernoInfo = new CropCuadernoInfo
                    {
                        SiexCode = SqlQueryService.GetStringFromDataReader(reader, "SiexCode"),
                    };
                    //Load only botanica species 
                    if ((filter.CropInfoLevels & CropInfoLevels.FertiBotanicalSpeciesTreatment) == CropInfoLevels.FertiBotanicalSpeciesTreatment)
                    {
                        crop.CropDescription.FertiBotanicalSpeciesId = SqlQueryService.GetNullableGuidFromDataReader(reader, "FertiBotanicalSpeciesId");
                    }

                    // BotanicalSpeciesId is read as an Int32 and looked up per row at the filter's
                    // info level. The out result is merged into businessResult a few lines below.
                    var filterBotanicalSpecies = new BotanicalSpeciesFilter
                    {
                        BotanicalSpeciesId = SqlQueryService.GetInt32FromDataReader(reader, "BotanicalSpeciesId"),
                        FilterInfoLevels = filter.FilterInfoLevels
                    };
                    crop.CropDescription.BotanicalSpecies = cropLoader.LoadBotanicalSpeciesFromBotanicalSpeciesId(filterBotanicalSpecies, null, out BusinessResult br);

                    // These columns are selected only when BuildQuery saw the Assosiations flag,
                    // hence the same guard.
                    if ((filter.CropInfoLevels & CropInfoLevels.Assosiations) == CropInfoLevels.Assosiations)
                    {
                        crop.CropDescription.OFAGCropId = SqlQueryService.GetNullableGuidFromDataReader(reader, "OFAGCropId");
                        crop.CropDescription.NormCropId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NormCropId");
                    }
                    businessResult.Merge(br);

                    // Only the aspect id is set here. ManageAspect swaps in the full aspect later
                    // when the filter sets LoadAspect.
                    crop.CropDescription.Aspect = new Aspect();
                    crop.CropDescription.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                }

                // Each row becomes its own Crop and rows are not merged by CropId, so any
                // uniqueness comes from the query, such as the RN = 1 filter under OnlyLoadUsed.
                cropColl.Add(crop);
            }

            return cropColl;
        }

        /// <summary>
        /// SqlCommand parameters setting
        /// </summary>
        /// <param name="cropFilter">Crop filter</param>
        /// <param name="cmd">SQl command</param>
        private static void SetParameters(CropFilter cropFilter, DataAccessCommand cmd)
        {
            // LoadFromReferential chooses which domain parameter factory is used. BuildQuery
            // always appends a condition on @DomainId.
            if (cropFilter.LoadFromReferential)
            {
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            }
            else { cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter()); }

            if (cropFilter.LoadingLevel == LoadingLevel.OneObject)
            {
                // Matches the @CropId condition BuildQuery writes for LoadingLevel.OneObject.
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropFilter.CropId));
            }

            if (cropFilter.LoadingLevel == LoadingLevel.SeveralObjects)
            {
                // For AndroidFarm the id list comes from the sync filter's IdsToLoad, otherwise
                // from Ids. Both are bound as the @CropIds table read by the IN subquery.
                if (cropFilter.FilterInfoLevels == FilterInfoLevels.AndroidFarm)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropFilter.SyncFilter.IdsToLoad));

                }
                else
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropFilter.Ids));
                }
            }

            if (cropFilter.OnlyLoadUsed)
            {
                // Supplies the farm groups used in the OnlyLoadUsed condition on F.FarmGroupId.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", cropFilter.DefaultFilterSettings.FarmGroupIds));
            }

            if (cropFilter.CropInfoLevels.HasFlag(CropInfoLevels.FertiBotanicalSpeciesTreatment))
            {
                // Bound to a fixed code value that the query compares with
                // FVD_FertiBotanicalSpecies.Code.
                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@FertiBotanicalSpeciesCode", "EspeceFumure", false));
            }
        }

        /// <summary>
        /// Build query
        /// </summary>
        /// <param name="filter">Crop filter object </param>
        /// <param name="syncAction">Sync type</param>
        /// <returns>Return sql query </returns>
        public static string BuildQuery(CropFilter filter, SyncAction syncAction)
        {
            StringBuilder sb = new StringBuilder();

            // OnlyLoadUsed wraps the whole select in a CTE so the ROW_NUMBER column can be
            // filtered in the outer select.
            if (filter.OnlyLoadUsed)
            {
                sb.Append("WITH CTE AS\r\n(");
            }

            // The base column list is always emitted, and ReadCropData reads these columns by
            // name.
            sb.Append(@"
@SELECT PV.Crop.CropId, 
PV.Crop.NationalCropId,
PV.Crop.ObjectiveYield,
PV.Crop.ImageId,
PV.Crop.UnitId, 
PV.Crop.IsVisible,
PV.Crop.EDISowingPeriodCode,
PV.Crop.EDISpeciesQualifierCode,
PV.Crop.EstimatedSowingDate,
PV.Crop.EstimatedHarvestDate,
PV.Crop.IsPerennial,
PV.Crop.FertiCropId,
PV.Crop.PACCropId,
PV.Harvest.Name, 
PV.Harvest.BotanicalSpeciesId,
PV.Crop.AspectId AS AspectId,
PV.Crop.Code,
PV.Crop.CodeRN,
PV.Crop.CropDestinationId,
PV.Crop.ResiduesId,
PV.Crop.DestructionModeId,
PV.Crop.PACSpecificationId,
PV.Crop.RegrowthId,
PV.Crop.MinistryCode,
PV.Crop.ResidueYield,
PV.Crop.ResidueYieldUnitId,
PV.Crop.IsExportMethodWithCropResidue,
PV.Crop.IsExportedGrapeStalks,
PV.Crop.SiexCode");

            // Extra columns are added only under the matching flag. The joins that provide their
            // tables are appended further down under the same flag.
            if (filter.CropInfoLevels.HasFlag(CropInfoLevels.FertiBotanicalSpeciesTreatment))
            {
                sb.Append(@",
PV.FertiBotanicalSpecies.Id AS FertiBotanicalSpeciesId");
            }
            if (filter.CropInfoLevels.HasFlag(CropInfoLevels.Assosiations))
            {
                sb.Append(@",
PV.PERCropAssociation.CropId AS AssociationCropId,
PV.PERCropAssociation.OFAGCropId AS OFAGCropId,
PV.PERCropAssociation.NormCropId AS NormCropId");
            }

            if (filter.OnlyLoadUsed)
            {
                // Numbers the rows of each crop, since the plot and farm joins repeat a crop once
                // per matching plot. A crop on three plots gets RN 1, 2 and 3, and the outer RN =
                // 1 keeps one of them.
                sb.Append(@",
ROW_NUMBER() OVER(PARTITION BY PV.Crop.CropId order by Pv.Crop.CropId) AS RN");
            }

            // The harvest row shares the crop's id and must be in the crop's domain or have a NULL
            // DomainId.
            sb.Append(@"
@FROM PV.Crop
INNER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id AND (PV.Crop.DomainId = PV.Harvest.DomainId OR PV.Harvest.DomainId IS NULL))");

            if (filter.OnlyLoadUsed)
            {
                // These inner joins keep only crops referenced by at least one plot.
                sb.Append(@"
INNER JOIN PV.Plot P ON P.DomainId = PV.Crop.DomainId AND PV.Crop.CropId = P.CropId
INNER JOIN PV.Farm F ON F.FarmId = P.FarmId AND (F.DomainId = P.DomainId OR PV.Harvest.DomainId IS NULL)");
            }
            if (filter.CropInfoLevels.HasFlag(CropInfoLevels.FertiBotanicalSpeciesTreatment))
            {
                // The inner join drops crops whose harvest species has no BotanicalSpecies row.
                // The left joins follow FertiCropId through reference data, matched on the id cast
                // to a 36-character string, to a ferti botanical species in the species' domain.
                sb.Append(@" 
INNER JOIN PV_System.BotanicalSpecies ON (PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id)
LEFT OUTER JOIN PV.FertiCrop ON (PV.Crop.FertiCropId = PV.FertiCrop.Id AND PV.FertiCrop.DomainId = PV_System.BotanicalSpecies.DomainId) 
LEFT OUTER JOIN PV.FertiReferenceData AS FRD_FertiBotanicalSpecies ON (FRD_FertiBotanicalSpecies.CriteriaValue1 = CAST(PV.Crop.FertiCropId AS nvarchar(36)) AND FRD_FertiBotanicalSpecies.DomainId = PV_System.BotanicalSpecies.DomainId) 
LEFT OUTER JOIN PV_System.FertiVariableDescription AS FVD_FertiBotanicalSpecies ON (FVD_FertiBotanicalSpecies.Id = FRD_FertiBotanicalSpecies.FertiVariableDescriptionId AND FVD_FertiBotanicalSpecies.DomainId = PV_System.BotanicalSpecies.DomainId)
LEFT OUTER JOIN PV.FertiBotanicalSpecies ON (FRD_FertiBotanicalSpecies.ReferenceValue = PV.FertiBotanicalSpecies.Code AND PV.FertiBotanicalSpecies.DomainId = PV_System.BotanicalSpecies.DomainId) ");
            }

            if (filter.CropInfoLevels.HasFlag(CropInfoLevels.Assosiations))
            {
                sb.Append(@" 
LEFT OUTER JOIN PV.PERCropAssociation ON (PV.Crop.CropId = PV.PERCropAssociation.CropId AND PV.Crop.DomainId = PV.PERCropAssociation.DomainId )
");
            }

            // Outside AndroidFarm the loading level alone picks the WHERE clause. AndroidFarm uses
            // the visibility test unless AllDelete, plus the id list for SeveralObjects.
            if (filter.FilterInfoLevels != FilterInfoLevels.AndroidFarm)
            {
                if (filter.LoadingLevel == LoadingLevel.AllObjects)
                {
                    if (filter.DisplayOnlyVisibleInList)
                    {
                        sb.Append("\r\n@WHERE PV.Crop.IsVisible = 1");
                    }
                    else
                    {
                        // Accepts IsVisible values 1, 0 or NULL, so rows are not filtered on
                        // visibility beyond those three values.
                        sb.Append("\r\n@WHERE (PV.Crop.IsVisible = 1 OR PV.Crop.IsVisible = 0 OR PV.Crop.IsVisible IS NULL)");

                    }

                }
                else if (filter.LoadingLevel == LoadingLevel.OneObject)
                {
                    sb.Append("\r\n@WHERE PV.Crop.CropId = @CropId");
                }
                else if (filter.LoadingLevel == LoadingLevel.SeveralObjects)
                {
                    sb.Append("\r\n@WHERE PV.Crop.CropId IN (SELECT Id FROM @CropIds)");
                }
            }
            else
            {
                if (syncAction != SyncAction.AllDelete)
                {
                    sb.Append("\r\n@WHERE (PV.Crop.IsVisible = 1 OR PV.Crop.IsVisible = 0 OR PV.Crop.IsVisible IS NULL)");
                }
                if (filter.LoadingLevel == LoadingLevel.SeveralObjects)
                {
                    // Added after the visibility WHERE, so it relies on that clause having been
                    // written just above.
                    sb.Append("\r\nAND PV.Crop.CropId in (Select Id From @CropIds)");
                }
            }

            if (filter.CropInfoLevels.HasFlag(CropInfoLevels.FertiBotanicalSpeciesTreatment))
            {
                sb.Append("\r\n");
                // Keeps rows whose reference description has the bound code, and also rows with no
                // description at all because of the left joins.
                sb.Append("AND (FVD_FertiBotanicalSpecies.Code = @FertiBotanicalSpeciesCode OR FVD_FertiBotanicalSpecies.Id IS NULL)");
            }

            // Every condition from here on begins with AND, so it relies on one of the branches
            // above having opened the WHERE clause.
            sb.Append("\r\nAND PV.Crop.DomainId = @DomainId");

            if (filter.OnlyLoadUsed)
            {
                // Closes the CTE and returns only the first-numbered row of each crop.
                sb.Append(@"
AND F.FarmGroupId IN (SELECT id FROM @FarmGroupIds)
)
SELECT * FROM CTE
WHERE RN = 1;");
            }
            else
            {
                sb.Append(";");
            }

            return sb.ToString();
        }
    }
}
