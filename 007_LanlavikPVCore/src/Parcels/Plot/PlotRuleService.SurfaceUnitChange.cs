// Lanlavik.PV.Core.Parcels
// Lanlavik.PV.Core.Parcels.Plot
// PlotRuleService.cs
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Classe de service métier gérant l'ensemble des règles associées à l'entité <see cref="Plot"/>.
    /// </summary>
    public partial class PlotRuleService
    {
        /// <summary>
        /// Contrôle s'il existe des parcelles non-cultivées, dans la collection fournie, restant rattachées à une culture principale.
        /// </summary>
        /// <param name="plots"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public static List<Guid> CheckMainPlotAttachmentKindCompatibility(PlotCollection plots, BusinessResult businessResult)
        {
            // When businessResult is null a local result replaces it, so the query still runs but
            // errors recorded on it are not visible to the caller.
            businessResult = businessResult ?? new BusinessResult();

            // Main plot ids are gathered in a set, so several plots sharing one main plot send
            // that id to the query only once.
            HashSet<Guid> mainPlotIds = new HashSet<System.Guid>();

            // Collects the ids returned by the query. These are ids of the main plots referenced
            // by the input plots, not ids of the input plots themselves.
            List<Guid> invalidPlots = new List<System.Guid>();

            // Reads the stored attachment kind of each referenced main plot in the current domain.
            // An id with no row in the domain returns nothing and so is never reported.
            const string command = @"
SELECT PV.Plot.Id,
    PV.Plot.AttachmentKindId
    FROM PV.Plot
WHERE
    PV.Plot.DomainId = @DomainId 
    AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";

            // For an empty collection no session is opened and an empty list is returned.
            if (plots.Any())
            {
                foreach (Plot plot in plots)
                {
                    // Each plot is read through its PlotCrop. The test applies to the stored row
                    // of its main plot, not to the in-memory plot.
                    mainPlotIds.Add(plot.PlotCrop.MainPlotId);
                }

                // This session is built from the business result alone, unlike the other queries
                // here, which take the caller's connection.
                using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(businessResult))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(command))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The set is sent as a table-valued parameter that the IN clause reads
                        // through its Id column.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", mainPlotIds));

                        using (DataAccessReaderResult reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid id = reader.GetGuid(0);

                                int PlotAttachmentKindId = reader.GetInt32(1);

                                // Only rows whose attachment kind equals 2 are collected; every
                                // other value is accepted.
                                if (PlotAttachmentKindId == 2)
                                {
                                    // Inconsistance found - PlotAttachmentKindId for PlotId is used as reference
                                    invalidPlots.Add(id);
                                }
                            }
                        }
                        // The session is completed only when no error was recorded during the
                        // read; otherwise it is disposed without completing.
                        if (businessResult.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }

            return invalidPlots;
        }

        /// <summary>
        /// Contrôle s'il existe des parcelles qui sont utilisées pour le prix de revient autre niveau.
        /// S'il y a changement d'exploitation ou de support et que cette parcelle est utilisée pour des calculs
        /// de prix de revient autre, on lève une erreur.
        /// </summary>
        /// <param name="plots"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public void CheckPlotUsedInOtherCreditCost(IList<Plot> plots, Connect connect, BusinessResult businessResult)
        {
            // Returning early avoids opening a session for an empty list.
            if (plots.Count == 0) return;

            // Each plot is paired with the farm it will carry after the change. Select keeps the
            // order, so the positions returned for this list are also positions in plots.
            List<int> indexs = GetPlotUsedInOtherCreditCost(plots.Select(item => Tuple.Create(item.Id, item.PlotDescription.FarmId)).ToList(), connect, businessResult);

            // The synchronization flag is read once, so every flagged plot in this call gets the
            // same treatment: a blocking error normally, or a sync message while synchronizing.
            bool isSynchronizing = SyncPlotRuleService.IsSynchronizing;
            foreach (int index in indexs)
            {
                // The index comes from the N column of the list parameter and is used directly as
                // a position in plots.
                Plot invalidPlot = plots[index];

                if (!isSynchronizing)
                {
                    // Cas d'erreur classique
                    businessResult.AddError(() => invalidPlot.PlotDescription.FarmId, BusinessErrorKindsPV.FieldRef.Consistency,
                        "Core.Parcels.Plot.Message.FarmChangedOtherCreditCostError", invalidPlot.PlotDescription.Name);
                }
                else
                {
                    // Cas d'avertissement dans le cadre d'une synchronisation
                    this.SyncPlotRuleService.AddBusinessSyncMessage(invalidPlot,
                        new SyncPlotMessageParameters()
                        {
                            MessageId = "Core.Parcels.Plot.Message.UsedOtherCreditCostPlotSyncMessage",
                            ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.UsedOtherCreditCostPlot
                        }
                        ,connect, businessResult);
                }
            }
        }

        /// <summary>
        /// Retourne la liste des plotId pour lesquels l'exploitation doit changer et qui sont utilisé dans un PRAP.
        /// </summary>
        /// <param name="plotIdsNewFarmIds"></param>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public static List<int> GetPlotUsedInOtherCreditCost(IList<Tuple<Guid, Guid>> plotIdsNewFarmIds, Connect connect, BusinessResult br)
        {
            List<int> indexs = new List<int>();
            // Empty input returns an empty list without touching the database.
            if (plotIdsNewFarmIds.Count == 0)
            {
                return indexs;
            }

            // A row is returned when the stored farm differs from the requested one and the plot's
            // support is listed in PV.OtherCreditCostSupport for the domain. A plot whose farm is
            // unchanged is never returned, even when its support is listed.
            const string command = @"
SELECT PFIds.N
FROM @PlotFarmIds PFIds
   INNER JOIN PV.Plot P ON PFIds.Value1 = P.Id
WHERE
   P.DomainId = @DomainId
   AND P.FarmId != PFIds.Value2 
   AND P.SupportId IN (SELECT SupportId FROM PV.OtherCreditCostSupport WHERE DomainId = @DomainId)
";

            // The session reuses the caller's connection and records its errors in br.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(command))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // Each tuple becomes a row whose Value1 is the plot id and Value2 the new farm
                    // id; N is what the query returns. Callers read N as the tuple's position.
                    // Example: for [(P1,F1),(P2,F2)], where only P2 is stored under another farm
                    // and has a listed support, the result holds the single N of the second tuple.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotFarmIds", plotIdsNewFarmIds));

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            indexs.Add(dataReader.GetInt32(0));
                        }
                    }
                    // Completion here is unconditional, unlike
                    // CheckMainPlotAttachmentKindCompatibility, which completes only on success.
                    session.Complete();
                }
            }

            return indexs;
        }

        /// <summary>
        /// Recherche si le code de la parcelle est déjà utilisé par un autre objet du même type.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="isTrace"></param>
        /// <param name="farmId"></param>
        /// <param name="harverstYearId"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public static bool CodeIsUsed(string code, bool isTrace, Guid farmId, Guid harverstYearId, BusinessResult businessResult)
        {
            // This check opens and disposes its own connection instead of taking one from the
            // caller.
            using (Connect connect = new Connect())
            {
                connect.Open();

                // The bit expression splits plots into two groups by kind. For PVPlotKindId 16 the
                // difference is 0, which casts to bit 0 and inverts to 1, matching @IsTrace = 1.
                // For any other kind, for example 1, the difference is -15, which casts to bit 1
                // and inverts to 0, matching @IsTrace = 0. The code is compared only within the
                // same domain, farm and harvest year.
                string command = @"IF EXISTS (    SELECT PV.Plot.Code
                                                FROM PV.Plot
                                                WHERE PV.Plot.DomainId = @DomainId
                                                AND PV.Plot.Code = @Code
                                        AND ~CAST((PV.Plot.PVPlotKindId - 16 ) as bit) = @IsTrace
                                                AND PV.Plot.FarmId= @FarmId
                                        AND PV.Plot.HarvestYearId = @HarverstYearId        
                                                )
                                            SELECT 1
                                        ELSE
                                            SELECT 0;";

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(command))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The boolean is sent as 1 or 0 so it can be compared with the inverted
                        // bit in the query.
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsTrace", (isTrace == true) ? 1 : 0));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", code, false));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarverstYearId", harverstYearId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));


                        // The query yields exactly one int, 1 or 0, so the cast holds, and 1 means
                        // some plot in that scope already uses the code.
                        if ((int)cmd.ExecuteScalar() > 0)
                        {
                            return true;
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // A SQL failure is turned into errors on businessResult and the method returns
                    // true. A failed lookup therefore reads as a code in use, and the business
                    // result tells the two cases apart.
                    SqlDataExceptionHandlerPlot handler = new SqlDataExceptionHandlerPlot();
                    handler.Analyze(sqlException, businessResult);
                    return true;
                }
            }
            // Reached only when the query ran and found no matching plot.
            return false;
        }

        /// <summary>
        /// Contrôle qu'aucun mouvement de récolte est présent en facturation.
        /// </summary>
        /// <param name="plotId"></param>
        /// <returns></returns>
        public static BusinessResult<bool> CheckPlotUsedInInvoiceHarvestMovement(Guid plotId)
        {
            // Delegates to the harvest invoice rules, passing null as the second argument.
            return HarvestInvoiceRuleService.CheckPlotUsedInInvoiceHarvestMovement(plotId, null);
        }

        /// <summary>
        /// Vérifie la cohérence entre la variable végétale et ses dérivés qui sont attaché à une parcelle culture.
        /// </summary>
        /// <param name="plots"></param>
        /// <param name="br"></param>
        public static void CheckCropBotanicalSpeciesAndCropDestinationAssociation(List<Plot> plots, BusinessResult br)
        {
            // When br is null a local result is used, so violations added below stay within this
            // call.
            br = br ?? new BusinessResult();

            // For each crop id, lists every destination allowed for the botanical species of the
            // matching harvest in the domain. A crop with no harvest row, or whose species has no
            // allowed destination, yields no row.
            const string command = @"   SELECT Crop.Id AS CropId, BSC.CropDestinationId AS CropDestinationId
                                FROM @cropIdsTempTable Crop
                                JOIN PV.Harvest H on H.Id = Crop.Id And H.DomainId = @DomainId
                                JOIN Pv.BotanicalSpec_CropDest BSC ON BSC.BotanicalSpeciesId = H.BotanicalSpeciesId
                                Order by H.BotanicalSpeciesId;";

            // Maps each crop id to the destination ids allowed for it, built from the query rows.
            Dictionary<Guid, List<int>> correctCrops = new Dictionary<Guid, List<int>>();
            // Query errors go to a separate result that is merged into br once the session is
            // closed.
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(command))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Only plots that have a crop are sent; the filter just before makes the cast
                    // of the nullable CropId succeed.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@cropIdsTempTable", plots.Where(plot => plot.PlotCrop.CropId != null).Select(cropIds => (Guid)cropIds.PlotCrop.CropId)));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid cropPlotId = SqlQueryService.GetGuidFromDataReader(reader, "CropId");
                            int correctCropDestinationId = SqlQueryService.GetInt32FromDataReader(reader, "CropDestinationId");
                            // Rows are grouped by crop id, so a crop with three allowed
                            // destinations ends up with a three-item list.
                            if (correctCrops.ContainsKey(cropPlotId))
                            {
                                correctCrops[cropPlotId].Add(correctCropDestinationId);
                            }
                            else
                            {
                                correctCrops.Add(cropPlotId, new List<int>() { correctCropDestinationId });
                            }
                        }
                    }
                }
            }
            br.Merge(businessResult);

            // Plots without a destination are skipped. Any other plot gets an error on its Id
            // property when its crop is missing from the map or its destination is not in the
            // crop's list.
            foreach (Plot plot in plots)
            {
                if (plot.PlotCrop.CropDestinationId != null)
                {
                    List<int> cropDestinationIds;
                    // Example: with crop C allowed {3,5}, destination 5 passes and destination 4
                    // fails. A crop absent from the map fails whatever its destination.
                    if (!correctCrops.TryGetValue((Guid)plot.PlotCrop.CropId, out cropDestinationIds) || !cropDestinationIds.Contains((int)plot.PlotCrop.CropDestinationId))
                    {
                        br.EntitiesRef[plot].PropertiesRef[nameof(plot.Id)].Violations.Add(
                                BusinessErrorKinds.EntityRef.EntityRefBase,
                                BusinessViolationLevel.Error,
                                ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.CropAndDestinationInconsistency", plot.PlotDescription.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Vérifie que la plot.PlotCrop.YieldUnitId n'outrepasse pas la plotBotanicalSpeciesUnitId.
        /// YieldUnit ne peut pas être de type poids alors que la Variété végétal est de type volume.
        /// </summary>
        /// <param name="plots"></param>
        /// <param name="br"></param>
        public static void CheckCropYieldUnitKind(PlotCollection plots, BusinessResult br)
        {
            // A null or empty collection ends the check with no query and no change to br.
            if (plots.IsNullOrEmpty()) return;

            br = br ?? new BusinessResult();

            // Query errors are kept apart and merged into br at the end.
            BusinessResult businessResult = new BusinessResult();

            // Each row holds the plot id, the yield unit id and the botanical species id as an
            // invariant-culture string. The query reads these as ParentId, PropertyId and Value.
            List<Tuple<Guid, Guid, string>> tempTable = new List<Tuple<Guid, Guid, string>>();

            foreach (Plot plot in plots)
            {
                // Only plots that have both a species and a yield unit go into the table; the
                // others can never be flagged.
                if (plot.PlotCrop.BotanicalSpeciesId != null)
                {
                    if (plot.PlotCrop.YieldUnitId != null)
                    {
                        tempTable.Add(new Tuple<Guid, Guid, string>(plot.Id, (Guid)plot.PlotCrop.YieldUnitId, ((int)plot.PlotCrop.BotanicalSpeciesId).ToString(CultureInfo.InvariantCulture)));
                    }
                }
            }
            // The species unit is the domain's own setting when one exists, otherwise the system
            // default from PV_System.BotanicalSpecies. Either unit may belong to the Lanlavik
            // domain or to the current one. A plot is returned when the two unit kind codes
            // differ. A plot whose unit ids have no PV.Unit row drops out of the inner joins and
            // is not flagged.
            const string command = @"   SELECT tempTable.ParentId as PlotId, botanicalUnit.UnitKindCode as botanicalUnit, CropYieldUnit.UnitKindCode as CropYieldUnit
                                    FROM @tempTable tempTable
                                    LEFT OUTER JOIN PV.BotaSpecSettings_BotaSpec BotaClientUnitTable on BotaClientUnitTable.BotanicalSpeciesId = tempTable.Value and BotaClientUnitTable.DomainId = @DomainId
                                    INNER JOIN PV_System.BotanicalSpecies As BotaDefaultUnitTable on BotaDefaultUnitTable.Id = tempTable.Value
                                    INNER JOIN PV.Unit botanicalUnit on botanicalUnit.Id = ISNULL(BotaClientUnitTable.UnitId, BotaDefaultUnitTable.UnitId) and botanicalUnit.DomainId in (@LanlavikDomainId, @DomainId)
                                    INNER JOIN PV.Unit CropYieldUnit on CropYieldUnit.Id = tempTable.PropertyId and CropYieldUnit.DomainId in (@LanlavikDomainId, @DomainId)
                                    WHERE botanicalUnit.UnitKindCode <> CropYieldUnit.UnitKindCode";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(command))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Both domain ids are sent because the unit joins accept shared units as well
                    // as the domain's own units.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreatePlotYieldBotanicalSpeciesTableParameter("@tempTable", tempTable));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        List<Guid> invalidPlots = new List<Guid>();
                        while (reader.Read())
                        {
                            // All returned ids are read before any violation is added.
                            invalidPlots.Add(SqlQueryService.GetGuidFromDataReader(reader, "PlotId"));
                        }

                        foreach (Guid plotId in invalidPlots)
                        {
                            // Each returned id is matched back to the collection; an id with no
                            // match is skipped.
                            Plot plot = plots.Find(o => o.Id == plotId);
                            if (plot != null)
                            {
                                br.EntitiesRef[plot].PropertiesRef[nameof(plot.Id)].Violations.Add(
                                    BusinessErrorKinds.EntityRef.EntityRefBase,
                                    BusinessViolationLevel.Error,
                                    ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.HarvestAndBotanicalSpeciesUnitInconsistency", plot.PlotDescription.Name));
                            }
                        }
                    }
                }
            }
            br.Merge(businessResult);
        }

        /// <summary>
        /// Contrôle la valeur de la modification de l'unité d'une parcelle.
        /// Si toutes les interventions associées sont planifié ou réalisé alors on ne peut pas changer l'unité.
        /// </summary>
        /// <param name="plots"></param>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        public static void CheckSurfaceUnitChangeHavingAction(IEnumerable<Plot> plots, ConnectBase connect, BusinessResult br)
        {
            // Lookup errors are collected apart and merged after the loop. br thus receives one
            // SurfaceUnitId error per plot returned, plus any query errors.
            BusinessResult businessResult = new BusinessResult();
            foreach (Plot plot in GetSurfaceUnitChangeHavingAction(plots, connect, businessResult))
            {
                br.AddError(() => plot.PlotSurfaces.SurfaceUnitId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.Plot.Message.SurfaceUnitChangedError");
            }
            br.Merge(businessResult);
        }

        /// <summary>
        /// Vérifie si le changement d'unitée de la parcelle a une incidence sur les interventions associées, s'il en existe. Si oui alors la méthode renvoi la/les parcelles modifiées.
        /// </summary>
        /// <param name="plots"></param>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        private static List<Plot> GetSurfaceUnitChangeHavingAction(IEnumerable<Plot> plots, ConnectBase connect, BusinessResult br)
        {
            List<Plot> invalidPlots = new List<Plot>();

            // Only plots of kind 1 or 2 are checked; all others are dropped before any query. If
            // none remain, an empty list is returned.
            var pvPlots = plots.Where(item => item.PlotCrop.PVPlotKindId == 1 || item.PlotCrop.PVPlotKindId == 2).ToList();
            if (pvPlots.IsNullOrEmpty()) return invalidPlots;

            BusinessResult businessResult = new BusinessResult();
            // One session wraps both lookups, which run one after the other on its connection.
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // Vérifie qu'il y a bien un changement d'unités
                List<int> indexs = GetSurfaceUnitChange(pvPlots.Select(item => Tuple.Create(item.Id, item.PlotSurfaces.SurfaceUnitId)).ToList(), session.Connection, businessResult);
                // When no surface unit changed, the action lookup is skipped.
                if (indexs.Count != 0)
                {
                    // Vérifie qu'il y a des interventions avec une unité précise
                    List<Plot> unitChangedPlots = indexs.Select(rank => pvPlots[rank]).ToList();

                    // The second lookup returns positions in unitChangedPlots, not in pvPlots.
                    // Example: pvPlots [A,B,C] with B and C changed gives unitChangedPlots [B,C].
                    // If only C has a planned action, the result holds position 1 of that list,
                    // which maps back to C.
                    indexs = GetHavingAction(unitChangedPlots.Select(item => item.Id).ToList(), session.Connection, businessResult);
                    foreach (int index in indexs)
                    {
                        Plot invalidPlot = unitChangedPlots[index];
                        invalidPlots.Add(invalidPlot);
                    }
                }

                // The session is completed whether or not errors were recorded.
                session.Complete();
            }
            // The caller's result receives the lookup errors only after the session is disposed.
            br.Merge(businessResult);
            return invalidPlots;
        }

        /// <summary>
        /// Returns the N positions of plots whose stored surface unit differs from the requested
        /// one. A plot absent from the domain, or whose stored or requested unit has no PV.Unit
        /// row, drops out of the inner joins and is never returned. Example: for [(A,u1),(B,u2)],
        /// where B is stored with u3, only B's position is returned.
        /// </summary>
        private static List<int> GetSurfaceUnitChange(IList<Tuple<Guid, Guid>> plotIdsNewSurfaceUnitIds, ConnectBase connect, BusinessResult businessResult)
        {
            // Empty input returns without opening a session.
            if (plotIdsNewSurfaceUnitIds.Count == 0) return new List<int>();

            const string command = @"
SELECT P.N
FROM @PlotIds_NewSurfaceUnitIds P
    INNER JOIN PV.Plot ON P.Value1 = PV.Plot.Id AND PV.Plot.DomainId = @DomainId
    INNER JOIN PV.Unit OldUnit ON PV.Plot.SurfaceUnitId = OldUnit.Id
    INNER JOIN PV.Unit NewUnit ON P.Value2 = NewUnit.Id
WHERE OldUnit.Id <> NewUnit.Id
";
            List<int> indexs = new List<int>();

            // This session is nested in the caller's and runs on the connection passed in.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(command))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotIds_NewSurfaceUnitIds", plotIdsNewSurfaceUnitIds));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            indexs.Add(reader.GetInt32(0));
                        }
                    }

                    session.Complete();
                }
            }
            return indexs;
        }

        /// <summary>
        /// Returns the N positions of plots with at least one planned or realized action. Actions
        /// are found through PV.ActionSupport, either on the plot's own support or on the support
        /// of any plot of kind PlotCultivatedWithMainCrop that points to it by MainPlotId.
        /// </summary>
        private static List<int> GetHavingAction(IList<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            if (plotIds.Count == 0) return new List<int>();

            // The left joins let a plot with no linked plot still match on its own support. A.Id
            // IS NOT NULL, together with the status filter, keeps only rows where an action was
            // actually found.
            const string command = @"
SELECT P.N
FROM @PlotIds P
WHERE EXISTS (
                SELECT 1
                FROM PV.Plot PL
                    LEFT OUTER JOIN PV.Plot PUC ON (PUC.MainPlotId = PL.Id AND PUC.PVPlotKindId = @PVPlotKindId AND PUC.DomainId = PL.DomainId)
                    LEFT OUTER JOIN PV.ActionSupport ASU ON (ASU.SupportId IN (PL.SupportId, PUC.SupportId) AND ASU.DomainId = PL.DomainId)
                    LEFT OUTER JOIN  PV.Action A ON (A.Id = ASU.ActionId AND A.DomainId = ASU.DomainId)
                WHERE PL.DomainId = @DomainId
                AND PL.Id = P.Value1
                AND A.Id IS NOT NULL
                AND A.ActionStatusId IN (@Planned, @Realized)
            )
";
            List<int> indexs = new List<int>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(command))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // The plot ids are sent as an indexed list; the query reads each id from
                    // Value1 and returns its N.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotIds", plotIds));
                    // Linked plots are limited to this kind, and actions to the two statuses
                    // passed next.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PlotType.PlotCultivatedWithMainCrop));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Planned", (int)ActionStatus.Planned));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Realized", (int)ActionStatus.Realized));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            indexs.Add(reader.GetInt32(0));
                        }
                    }
                    // As in GetSurfaceUnitChange, completion does not depend on the outcome of the
                    // read.
                    session.Complete();
                }
            }
            return indexs;
        }
    }
}
