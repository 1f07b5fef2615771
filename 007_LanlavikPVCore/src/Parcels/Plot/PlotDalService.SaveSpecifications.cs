/*
 * Plot data is written to SQL Server here: yield-history parameters, the plot environment,
 * specification links, cadastral plots and PAC details. SaveSpecifications sends every plot's
 * specification links as a table-valued parameter. It merges them into PV.Specification_Plot and
 * copies each change onto the ZNT plots whose MainPlotId points at a changed plot. It then reads
 * back one row per change, and those rows drive the unsubscription elements: inserted links remove
 * entries and deleted links add them. UpdatePlotEnvironment runs the ZNT surface update before
 * SaveSpecifications on one connection. Cadastral plots use delete-then-add, PAC uses
 * update-else-insert, and each step is gated by the BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Import;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Core.Parcels.Plot
{

    /// <summary>
    /// Service d'accès aux données pour la table Plot
    /// </summary>
    public partial class PlotDalService
    {
        private void SetUpdatePlotYieldHistoryCommandParameters(SqlCommand command, PlotFilter plotFilter, Common.Parcels.Plot.Plot plot)
        {
            // Example: with a yield unit set, YieldMinusOne = 50 and a null filter, 50 goes
            // through ConvertToReferenceUnit. The same plot under a non-Toolbox filter sends 50
            // unchanged.
            if (!plot.PlotCrop.YieldUnitId.IsNullOrEmpty()
                && plot.PlotCrop.YieldHistory.YieldMinusOne.HasValue
                && (plotFilter == null
                    || plotFilter.UnitConversionMode == UnitConversionMode.Toolbox))
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusOne", CommonUnitRuleDalService.ConvertToReferenceUnit(
                    plot.PlotCrop.YieldUnitId.Value,
                    plot.PlotCrop.YieldHistory.YieldMinusOne,
                    _unitConversions)));
            }
            else
            {
                // Fallback: the stored value goes in as it is, including when it is null or when
                // no yield unit is known.
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusOne", plot.PlotCrop.YieldHistory.YieldMinusOne));
            }

            // The same three-part test is applied separately to each earlier year, so years can
            // differ in whether they are converted.
            if (!plot.PlotCrop.YieldUnitId.IsNullOrEmpty()
                && plot.PlotCrop.YieldHistory.YieldMinusTwo.HasValue
                && (plotFilter == null
                    || plotFilter.UnitConversionMode == UnitConversionMode.Toolbox))
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusTwo", CommonUnitRuleDalService.ConvertToReferenceUnit(
                    plot.PlotCrop.YieldUnitId.Value,
                    plot.PlotCrop.YieldHistory.YieldMinusTwo,
                    _unitConversions)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusTwo", plot.PlotCrop.YieldHistory.YieldMinusTwo));
            }

            if (!plot.PlotCrop.YieldUnitId.IsNullOrEmpty()
                && plot.PlotCrop.YieldHistory.YieldMinusThree.HasValue
                && (plotFilter == null
                    || plotFilter.UnitConversionMode == UnitConversionMode.Toolbox))
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusThree", CommonUnitRuleDalService.ConvertToReferenceUnit(
                    plot.PlotCrop.YieldUnitId.Value,
                    plot.PlotCrop.YieldHistory.YieldMinusThree,
                    _unitConversions)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusThree", plot.PlotCrop.YieldHistory.YieldMinusThree));
            }

            if (!plot.PlotCrop.YieldUnitId.IsNullOrEmpty()
                && plot.PlotCrop.YieldHistory.YieldMinusFour.HasValue
                && (plotFilter == null
                    || plotFilter.UnitConversionMode == UnitConversionMode.Toolbox))
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusFour", CommonUnitRuleDalService.ConvertToReferenceUnit(
                    plot.PlotCrop.YieldUnitId.Value,
                    plot.PlotCrop.YieldHistory.YieldMinusFour,
                    _unitConversions)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusFour", plot.PlotCrop.YieldHistory.YieldMinusFour));
            }

            if (!plot.PlotCrop.YieldUnitId.IsNullOrEmpty()
                && plot.PlotCrop.YieldHistory.YieldMinusFive.HasValue
                && (plotFilter == null
                    || plotFilter.UnitConversionMode == UnitConversionMode.Toolbox))
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusFive", CommonUnitRuleDalService.ConvertToReferenceUnit(
                    plot.PlotCrop.YieldUnitId.Value,
                    plot.PlotCrop.YieldHistory.YieldMinusFive,
                    _unitConversions)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusFive", plot.PlotCrop.YieldHistory.YieldMinusFive));
            }

            if (!plot.PlotCrop.YieldUnitId.IsNullOrEmpty()
                && plot.PlotCrop.YieldHistory.YieldMinusSix.HasValue
                && (plotFilter == null
                    || plotFilter.UnitConversionMode == UnitConversionMode.Toolbox))
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusSix", CommonUnitRuleDalService.ConvertToReferenceUnit(
                    plot.PlotCrop.YieldUnitId.Value,
                    plot.PlotCrop.YieldHistory.YieldMinusSix,
                    _unitConversions)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YieldMinusSix", plot.PlotCrop.YieldHistory.YieldMinusSix));
            }
        }
        /// <summary>
        /// Wraps the single plot in one-item lists to reuse the batch methods. It reads
        /// plotFilter.UnitConversionMode with no null check, so a filter must be passed here,
        /// unlike the other methods that default a null filter to Toolbox.
        /// </summary>
        private void UpdatePlotEnvironment(PlotFilter plotFilter, Common.Parcels.Plot.Plot plot, Connect connect, BusinessResult businessResult)
        {
            // Each tuple carries the plot id, the ZNTComputedWithSnas flag and the plot's ZNT
            // spreading surfaces cast to IList.
            UpdatePlotZNTSpreadingSurfaces(
                YieldExtensions.Yield(Tuple.Create(plot.Id, plot.PlotSurfaces.ZNTComputedWithSnas, (IList<PlotZNTSpreadingSurface>)plot.PlotSurfaces.PlotZNTSpreadingSurfaces)).ToList(),
                plotFilter.UnitConversionMode,
                connect,
                businessResult
                );
            // Update mode makes SaveSpecifications also record the same link changes for the ZNT
            // plots whose main plot is this one.
            SaveSpecifications(YieldExtensions.Yield(plot).ToList(), DalOperations.Update, connect, businessResult);
        }

        public static void SaveSpecifications(IEnumerable<Common.Parcels.Plot.Plot> plots, DalOperations op, ConnectBase conn, BusinessResult br)
        {
            // MERGE inserts missing (domain, plot, specification) links and updates a matched link
            // only when its contract number differs; $action records INSERT or UPDATE. The
            // following DELETE removes links missing from @Src, but only for plots listed in
            // @PlotIds, so links of other plots are left alone.
            string sqlCommand = FormattableString.Invariant(
@$"
DECLARE @UpdatedPlotIds TABLE (PlotId uniqueidentifier, SpecificationId uniqueidentifier, Action nvarchar(10));

MERGE INTO PV.Specification_Plot Dst
USING (
    SELECT DomainId, PlotId, SpecificationId, ContractNumber, AttachementUTCDate
    FROM @Src
) Src
ON Dst.DomainId = Src.DomainId AND Dst.PlotId = Src.PlotId AND Dst.SpecificationId = Src.SpecificationId
WHEN NOT MATCHED THEN
    INSERT (DomainId, PlotId, SpecificationId, ContractNumber, AttachementUTCDate)
    VALUES (Src.DomainId, Src.PlotId, Src.SpecificationId, Src.ContractNumber, Src.AttachementUTCDate)
WHEN MATCHED AND ISNULL(Src.ContractNumber, '00000000-0000-0000-0000-000000000000') != ISNULL(Dst.ContractNumber, '00000000-0000-0000-0000-000000000000') THEN
    UPDATE SET 
        Dst.ContractNumber=Src.ContractNumber, 
        Dst.AttachementUTCDate=Src.AttachementUTCDate
OUTPUT INSERTED.PlotId, INSERTED.SpecificationId, $action INTO @UpdatedPlotIds
;

DELETE SP
OUTPUT DELETED.PlotId, DELETED.SpecificationId, 'DELETE' INTO @UpdatedPlotIds
FROM PV.Specification_Plot SP
    LEFT OUTER JOIN @Src Src ON SP.PlotId = Src.PlotId AND SP.SpecificationId = Src.SpecificationId
WHERE
    SP.DomainId = @DomainId
    AND Src.PlotId IS NULL
    AND SP.PlotId IN (SELECT Id FROM @PlotIds)
;
");

            // The op decides how ZNT plots inherit their main plot's links. Any op other than
            // Update, Add or Delete appends nothing, so only the listed plots' own changes are
            // reported.
            switch (op)
            {
                case DalOperations.Update:
                    // Update copies every recorded change (insert, update or delete) onto each ZNT
                    // plot whose MainPlotId is the changed plot. PlotKind.ZNTPlot is written into
                    // the SQL as its byte value with invariant formatting.
                    sqlCommand += FormattableString.Invariant(
@$"
INSERT INTO @UpdatedPlotIds
SELECT P.Id, Upd.SpecificationId, Upd.Action
FROM @UpdatedPlotIds Upd
    INNER JOIN PV.Plot P ON P.DomainId = @DomainId AND P.MainPlotId = Upd.PlotId AND P.PVPlotKindId = {(byte)PlotKind.ZNTPlot}
;
");
                    break;
                case DalOperations.Add:
                    // Add does not write rows for ZNT plots. It reports each existing main-plot
                    // link of a ZNT plot in @PlotIds as an INSERT, so that the plot's
                    // unsubscriptions are cleared.
                    sqlCommand += FormattableString.Invariant(
@$"
INSERT INTO @UpdatedPlotIds
SELECT P.Id, SP.SpecificationId, 'INSERT'
FROM PV.Plot P 
    INNER JOIN PV.Specification_Plot SP ON SP.DomainId = P.DomainId AND SP.PlotId = P.MainPlotId
WHERE
    P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND P.PVPlotKindId = {(byte)PlotKind.ZNTPlot}
;
");
                    break;
                case DalOperations.Delete:
                    // Delete reports, for each ZNT plot in @PlotIds, every main-plot link not
                    // present in @Src as a DELETE. The left join with IS NULL keeps only links
                    // absent from @Src.
                    sqlCommand += FormattableString.Invariant(
@$"
INSERT INTO @UpdatedPlotIds
SELECT P.Id, SP.SpecificationId, 'DELETE'
FROM PV.Plot P 
    INNER JOIN PV.Specification_Plot SP ON SP.DomainId = P.DomainId AND SP.PlotId = P.MainPlotId
    LEFT OUTER JOIN @Src Src on Src.PlotId = P.MainPlotId AND Src.SpecificationId = SP.SpecificationId
WHERE
    P.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND P.PVPlotKindId = {(byte)PlotKind.ZNTPlot}
    AND Src.PlotId IS NULL
;
");
                    break;
            }
            // The inner joins drop change rows whose specification or plot no longer exists in the
            // domain. They add the subscription code, plot kind, farm and harvest year that
            // SpecificationUpdate.Read expects.
            sqlCommand += FormattableString.Invariant(
@$"
SELECT Upd.PlotId, Upd.SpecificationId, Upd.Action, S.SubscriptionCode, P.PVPlotKindId, P.FarmId, P.HarvestYearId
FROM @UpdatedPlotIds Upd
    INNER JOIN PV.Specification S ON S.DomainId = @DomainId AND S.Id = Upd.SpecificationId
    INNER JOIN PV.Plot P ON P.DomainId = @DomainId AND P.Id = Upd.PlotId
;
");

            // A null PlotSpecifications means the plot is left untouched. A non-null empty list
            // still puts the plot in @PlotIds, so its existing links are deleted.
            var specifiedPlots = plots.Where(item => item.PlotSpecifications != null).ToList();
            if (specifiedPlots.Count == 0)
                return;
            // The set removes duplicate ids before they become the @PlotIds table parameter.
            var plotIds = new HashSet<Guid>(specifiedPlots.Select(item => item.Id));
            List<SpecificationUpdate> updates;
            var domainId = SqlQueryService.GetCurrentDomainId();
            // One UTC timestamp is taken once and passed to every row inserted into @Src.
            var now = DateTime.UtcNow;

            // The data table is disposed only after the reader has consumed the whole batch
            // result.
            using (var table = SpecificationPlotDataTable.Create())
            {
                foreach (var item in specifiedPlots)
                {
                    SpecificationPlotDataTable.Insert(table, domainId, item.Id, item.PlotSpecifications, now);
                }

                updates = SqlQueryService.ExecuteReader(
                    sqlCommand,
                    SpecificationUpdate.Read,
                    conn, br,
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds),
                    SqlQueryService.CreateDataTableParameter("@Src", "PV.SpecificationPlotTableType", table)
                    );
            }

            // INSERT rows remove any unsubscription element for the (plot, subscription code)
            // pair. UPDATE rows match neither this filter nor the DELETE loop, so a
            // contract-number change leaves unsubscriptions unchanged.
            IEUnsubscriptionElementDalService.Delete(updates.Where(item => item.Action == "INSERT").Select(item => Tuple.Create(item.PlotId, item.SubscriptionCode)).ToList(), conn, br);
            var inserts = new List<IEUnsubscriptionElement>();
            // Each DELETE row becomes a new unsubscription element carrying the plot id,
            // subscription code, farm, harvest year and the concept from GetConcept.
            foreach (var item in updates.Where(item => item.Action == "DELETE"))
            {
                var elem = new IEUnsubscriptionElement();
                elem.ElementId = item.PlotId;
                elem.SubscriptionCode = item.SubscriptionCode;
                elem.FarmId = item.FarmId;
                elem.HarvestYearId = item.HarvestYearId;
                elem.Concept = item.GetConcept();
                inserts.Add(elem);
            }
            // AddOrUpdate takes the result before the connection, the reverse of the Delete call
            // above.
            IEUnsubscriptionElementDalService.AddOrUpdate(inserts, br, conn);

        }

        /// <summary>
        /// A null PlotCadastralPlots list means the cadastral plots are not touched. Otherwise all
        /// rows for this plot are deleted and the list is added again. Each step runs only while
        /// the result has no violations, so a failed delete prevents the add.
        /// </summary>
        private static void UpdatePlotCadastralPlots(PlotFilter plotFilter, Common.Parcels.Plot.Plot plot, Connect connectLocal, BusinessResult businessResult)
        {
            if (plot.PlotCadastralPlots == null)
            {
                return;
            }

            if (!businessResult.HasViolations())
            {
                PlotCadastralPlotDalService.DeletePlotCadastralPlots(new HashSet<Guid> { plot.Id }, connectLocal, businessResult);
            }
            if (!businessResult.HasViolations())
            {
                // A null filter falls back to Toolbox conversion. The unit conversion mode is read
                // through the FilterBase cast. The add result is merged into the caller's
                // BusinessResult.
                businessResult.Merge(PlotCadastralPlotDalService.AddPlotCadastralPlots(
                    plot.PlotCadastralPlots,
                    plot,
                    plotFilter == null ? UnitConversionMode.Toolbox : ((FilterBase)plotFilter).UnitConversionMode,
                    connectLocal));
            }
        }
        /// <summary>
        /// Updates the plot's PlotPAC row, keyed by the plot id and the current domain, and inserts
        /// it when no row exists. The session is completed only when the BusinessResult reports
        /// success.
        /// </summary>
        private static void UpdatePlotPAC(Common.Parcels.Plot.Plot plot, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plot, "plot");

            // Création du businessResult contenant les résultats des mises à jour en base
            if (businessResult == null)
            {
                // A result created here stays local, so the caller cannot see its violations.
                businessResult = new BusinessResult();
            }

            //Ouverture de session
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                const string sqlCommand = @"  
UPDATE PV.PlotPAC SET
    PACCropId = @PACCropId,
    PACNumber = @PACNumber,
    PACSpecificationId = @PACSpecificationId,
    InterplantingPACCrop1Id = @InterplantingPACCrop1Id,
    InterplantingPACCrop2Id = @InterplantingPACCrop2Id,
    InterplantingPACCrop3Id = @InterplantingPACCrop3Id,
    AssociatedSpecificationPlotPACId = @AssociatedSpecificationPlotPACId,
    IsSeedDestination = @IsSeedDestination,
    IsOrganicFarmingManaged = @IsOrganicFarmingManaged,
    OrganicFarmingInvolveId = @OrganicFarmingInvolveId,
    IsOrganicMarketManaged = @IsOrganicMarketManaged,
    IsAnnualCropsManaged = @IsAnnualCropsManaged,
    Maec1 = @Maec1,
    MAECTarget1 = @MAECTarget1,
    Maec2 = @Maec2,
    MAECTarget2 = @MAECTarget2,
    Maec3 = @Maec3,
    MAECTarget3 = @MAECTarget3,
    AgroforestryId = @AgroforestryId,
    SeedDestinationId = @SeedDestinationId,
    SIEBorderLength = @SIEBorderLength,
    IsGrassSystemMeasureTargetArea = @IsGrassSystemMeasureTargetArea,
    PRVCommitment = @PRVCommitment,
    PPConversion = @PPConversion,
    PPPlowing = @PPPlowing,
    IAEKindId = @IAEKindId,
    IsUnderCoverAllYearCultivated = @IsUnderCoverAllYearCultivated,
    IsUnderCoverPartYearCultivated = @IsUnderCoverPartYearCultivated,
    IsCertifiedSeed = @IsCertifiedSeed,
    IsFarmerSeed = @IsFarmerSeed,
    IsUnderForestCover = @IsUnderForestCover,
    IsCropForDehydratation = @IsCropForDehydratation,
    IsUkraineExemption = @IsUkraineExemption,
    MandatoryReimplantation = @MandatoryReimplantation,
    PloughingPeriodId = @PloughingPeriodId,
    InterplantingCoverId = @InterplantingCoverId,
    SecondaryPACCropId = @SecondaryPACCropId,
    OrchardPlantingDateId = @OrchardPlantingDateId,
    HempCultivationDestinationId = @HempCultivationDestinationId,
    IsDeclaredAsIAE = @IsDeclaredAsIAE,
    NonUseOfPhyto = @NonUseOfPhyto
WHERE PlotPACId = @PlotPACId
AND DomainId = @DomainId;";

                // PAC associations in error are removed first, on the session's connection, before
                // the update runs.
                DeletePlotPACAssociationInError(plot.Id, session.Connection, businessResult);

                using (DataAccessCommand command = session.CreateSqlCommand(sqlCommand))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@PlotPACId", plot.Id);
                    command.SetParam("@PACCropId", plot.PlotPAC.PACCropId);
                    command.SetParam("@PACNumber", plot.PlotPAC.PACNumber);
                    command.SetParam("@PACSpecificationId", plot.PlotPAC.PACSpecificationId);
                    command.SetParam("@InterplantingPACCrop1Id", plot.PlotPAC.InterplantingPACCrop1Id);
                    command.SetParam("@InterplantingPACCrop2Id", plot.PlotPAC.InterplantingPACCrop2Id);
                    command.SetParam("@InterplantingPACCrop3Id", plot.PlotPAC.InterplantingPACCrop3Id);
                    command.SetParam("@AssociatedSpecificationPlotPACId", plot.PlotPAC.PACAssociatedPlotSpecificationId);
                    command.SetParam("@IsSeedDestination", plot.PlotPAC.IsSeedDestination);
                    command.SetParam("@IsOrganicFarmingManaged", plot.PlotPAC.IsOrganicFarmingManaged);
                    // The MissingValue enum member is stored as SQL NULL; any other member is
                    // stored as its int value. The same mapping is used for Agroforestry and
                    // SeedDestination.
                    command.SetParam("@OrganicFarmingInvolveId", (plot.PlotPAC.OrganicFarmingInvolve == OrganicFarmingInvolve.MissingValue) ? (Nullable<int>)null : (int)plot.PlotPAC.OrganicFarmingInvolve);
                    command.SetParam("@IsOrganicMarketManaged", plot.PlotPAC.IsOrganicMarketManaged);
                    command.SetParam("@IsAnnualCropsManaged", plot.PlotPAC.IsAnnualCropsManaged);
                    command.SetParam("@Maec1", plot.PlotPAC.MAEC1);
                    command.SetParam("@MAECTarget1", plot.PlotPAC.MAECTarget1);
                    command.SetParam("@Maec2", plot.PlotPAC.MAEC2);
                    command.SetParam("@MAECTarget2", plot.PlotPAC.MAECTarget2);
                    command.SetParam("@Maec3", plot.PlotPAC.MAEC3);
                    command.SetParam("@MAECTarget3", plot.PlotPAC.MAECTarget3);
                    command.SetParam("@AgroforestryId", (plot.PlotPAC.Agroforestry == Agroforestry.MissingValue) ? (Nullable<int>)null : (int)plot.PlotPAC.Agroforestry);
                    command.SetParam("@SeedDestinationId", (plot.PlotPAC.SeedDestination == SeedDestination.MissingValue) ? (Nullable<int>)null : (int)plot.PlotPAC.SeedDestination);
                    command.SetParam("@SIEBorderLength", plot.PlotPAC.SIEBorderLength);
                    command.SetParam("@IsGrassSystemMeasureTargetArea", plot.PlotPAC.IsGrassSystemMeasureTargetArea);
                    command.SetParam("@PRVCommitment", plot.PlotPAC.PRVCommitment);
                    command.SetParam("@PPConversion", plot.PlotPAC.PPConversion);
                    command.SetParam("@PPPlowing", plot.PlotPAC.PPPlowing);
                    command.SetParam("@IAEKindId", plot.PlotPAC.IAEKindId);
                    // These nullable flags collapse to false, so this update never writes NULL to
                    // those columns.
                    command.SetParam("@IsUnderCoverAllYearCultivated", plot.PlotPAC.IsUnderCoverAllYearCultivated.GetValueOrDefault());
                    command.SetParam("@IsUnderCoverPartYearCultivated", plot.PlotPAC.IsUnderCoverPartYearCultivated.GetValueOrDefault());
                    command.SetParam("@IsCertifiedSeed", plot.PlotPAC.IsCertifiedSeed.GetValueOrDefault());
                    command.SetParam("@IsFarmerSeed", plot.PlotPAC.IsFarmerSeed.GetValueOrDefault());
                    command.SetParam("@IsUnderForestCover", plot.PlotPAC.IsUnderForestCover.GetValueOrDefault());
                    command.SetParam("@IsUkraineExemption", plot.PlotPAC.IsUkraineExemption.GetValueOrDefault());
                    command.SetParam("@MandatoryReimplantation", plot.PlotPAC.MandatoryReimplantation.GetValueOrDefault());
                    command.SetParam("@IsCropForDehydratation", plot.PlotPAC.IsCropForDehydratation.GetValueOrDefault());
                    // Nullable ids keep null as null and otherwise pass the value as an int.
                    command.SetParam("@PloughingPeriodId", plot.PlotPAC.PloughingPeriodId.HasValue ? (int?)plot.PlotPAC.PloughingPeriodId.Value : null);
                    command.SetParam("@InterplantingCoverId", plot.PlotPAC.InterplantingCoverId.HasValue ? (int?)plot.PlotPAC.InterplantingCoverId.Value : null);
                    command.SetParam("@SecondaryPACCropId", plot.PlotPAC.SecondaryPACCropId);
                    command.SetParam("@OrchardPlantingDateId", plot.PlotPAC.OrchardPlantingDateId.HasValue ? (int?)plot.PlotPAC.OrchardPlantingDateId.Value : null);
                    command.SetParam("@HempCultivationDestinationId", plot.PlotPAC.HempCultivationDestinationId.HasValue ? (int?)plot.PlotPAC.HempCultivationDestinationId.Value : null);
                    command.SetParam("@IsDeclaredAsIAE", plot.PlotPAC.IsDeclaredAsIAE.GetValueOrDefault());
                    command.SetParam("@NonUseOfPhyto", plot.PlotPAC.NonUseOfPhyto.GetValueOrDefault());

                    // CommandResult holds the number of rows the UPDATE changed.
                    var res = command.ExecuteNonQuery();

                    //Si le compte de lignes modifiées est 0, cela veut dire qu'il n'existe pas de décomposé PAC de l'îlot.
                    if (res.CommandResult == 0)
                    {
                        // With no existing row, the plot is inserted through AddPlotPACs as a
                        // one-item sequence on the original connect object.
                        AddPlotPACs(YieldExtensions.Yield(plot), connect, businessResult);
                    }
                }
                // Le using doit forcément être le dernier bloc of Instruction pour effectuer le commit qui évitera le rollback.
                if (businessResult.IsSuccess)
                {
                    // Complete is skipped when any step has failed, including the update or the
                    // fallback insert.
                    session.Complete();
                }
            }
        }
    }
}
