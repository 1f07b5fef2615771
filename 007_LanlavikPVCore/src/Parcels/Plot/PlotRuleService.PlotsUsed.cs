/*
 * Runs database checks on plots: which plots a PAC association refers to, their PAC specification
 * categories, whether a plot's farm group differs from the stored one, whether plots are already
 * tied to actions, and which other undersown plots share a main plot. Queries run either in a
 * DataAccessSession over the caller's connection or on a freshly opened Connect. Problems are
 * reported through a BusinessResult rather than thrown, except that the instance CheckPlotsUsed
 * rethrows SQL errors after recording them. The methods share no state. Where a null
 * BusinessResult is accepted, a local one replaces it, so anything recorded there is never seen by
 * the caller.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Crop;
using System;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Action;
using System.Linq.Expressions;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    public partial class PlotRuleService
    {
        /// <summary>
        /// Recherche les prù∏rù′cù′dents associù′s pour chaque plus petit niveau (exemple: culture)
        /// </summary>
        /// <param name="plots"></param>
        /// <param name="conn"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public static List<Plot> FindPacAssociatedPlotBy(IEnumerable<Plot> plots, ConnectBase conn, BusinessResult br)
        {
            // An empty input returns an empty list without building or running a query.
            if (!plots.Any())
            {
                return new List<Plot>();
            }
            PlotQueryBuilder plotQueryBuilder = new PlotQueryBuilder();

            // Selects the distinct AssociatedSpecificationPlotPACId values, with the builder's
            // AssociatedSpecificationPlotPACIds filter set to the input plot ids.
            plotQueryBuilder.Fields.Add("PV.PlotPAC.AssociatedSpecificationPlotPACId");
            plotQueryBuilder.AssociatedSpecificationPlotPACIds = plots.Select(item => item.Id).ToList();
            plotQueryBuilder.Distinct = true;
            plotQueryBuilder.Build();

            // A HashSet collapses repeated ids and makes the final membership test cheap.
            var associatedIds = new HashSet<Guid>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                using (var cmd = session.CreateSqlCommand(plotQueryBuilder.Query))
                {
                    plotQueryBuilder.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            associatedIds.Add(reader.GetValue<Guid>("AssociatedSpecificationPlotPACId"));
                        }
                    }
                    // The session is completed only when br still reports success after reading;
                    // otherwise it is disposed without Complete.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Keeps the input plots, in input order, whose Id came back from the query. For
            // example, inputs A, B and C with only C returned give [C].
            return plots.Where(plot => associatedIds.Contains(plot.Id)).ToList();
        }

        private static Dictionary<Guid, PACSpecificationCategory> GetPACSpecificationCategoryId(IList<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            // Keyed by plot Id. An empty id list returns an empty dictionary without touching the
            // database.
            var categories = new Dictionary<Guid, PACSpecificationCategory>();
            if (plotIds.Count == 0)
            {
                return categories;
            }
            PlotQueryBuilder plotQueryBuilder = new PlotQueryBuilder();

            plotQueryBuilder.Fields.Add(new[] { "PV.Plot.Id", "PV.PACCrop.PACSpecificationCategoryId" });
            plotQueryBuilder.Ids = plotIds;
            plotQueryBuilder.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                using (var cmd = session.CreateSqlCommand(plotQueryBuilder.Query))
                {
                    plotQueryBuilder.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var id = reader.GetValue<Guid>("Id");
                            var categoryId = reader.GetNullableValue<int>("PACSpecificationCategoryId");
                            // A NULL category column is turned into 0 and cast, so the plot still
                            // gets an entry holding the enum's zero value.
                            var category = (PACSpecificationCategory)(categoryId ?? 0);
                            // Dictionary.Add throws if the same plot Id comes back in two rows, so
                            // this relies on the query giving one row per plot.
                            categories.Add(id, category);
                        }
                    }
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return categories;
        }

        private static PlotKindSurfaceUnit GetCadastralPlotUnit(Connect conn, BusinessResult br)
        {
            // Loads the unit settings and returns the first surface unit entry whose PlotKindId is
            // the cadastral plot kind.
            return UnitSettingsDalService.Load(conn, br).PlotKindSurfaceUnitCollection.Find(item => (item.PlotKindId == (int)PlotKinds.CadastralPlot));
        }

        public static bool CheckPlotsFarmGroupIdChanged(PlotCollection plots, BusinessResult businessResult)
        {
            // Returns true as soon as one plot's stored farm group differs from the farm group of
            // the farm now set on that plot, and also on any SQL error. Returns false when every
            // plot passes.
            string plotsFarmGroupIdStr = string.Empty;
            string farmGroupIdStr = string.Empty;
            Guid plotsFarmGroupId = Guid.Empty;
            Guid farmGroupId = Guid.Empty;

            ParameterHelper.CheckNullParameter(plots, "plot");
            // When no result is supplied, SQL errors are analyzed into a local result that the
            // caller never sees; only the true return reports them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (var conn = new Connect())
            {
                conn.Open();

                plotsFarmGroupIdStr = @"SELECT
                                        PV.Farm.FarmGroupId
                                FROM
                                        PV.Plot
                                        INNER JOIN PV.Farm ON (PV.Plot.FarmId = PV.Farm.FarmId)
                                WHERE
                                        PV.Plot.Id = @PlotId
                                        AND PV.Plot.DomainId = @DomainId;";
                // Reads the farm group of the farm named in the incoming plot's description, which
                // may be a newly chosen farm.
                farmGroupIdStr = @"   SELECT PV.Farm.FarmGroupId
                                        FROM PV.Farm
                                        WHERE PV.Farm.DomainId = @DomainId
                                        AND PV.Farm.FarmId = @FarmId;";

                foreach (Plot plot in plots)
                {
                    plotsFarmGroupId = Guid.Empty;
                    farmGroupId = Guid.Empty;
                    try
                    {

                        using (SqlCommand cmd = conn.CreateSqlCommand(farmGroupIdStr))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", plot.PlotDescription.FarmId));

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // If a query returns no row, the variable stays empty, because
                                    // both Guids are reset for each plot.
                                    farmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                }
                            }
                        }
                        // Reads the farm group of the farm the plot is attached to in the
                        // database.
                        using (var cmd = conn.CreateSqlCommand(plotsFarmGroupIdStr))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plot.Id));

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Should several rows come back, the last one read wins.
                                    plotsFarmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        SqlDataExceptionHandlerPlot sqlDataExceptionHandlerPlot = new SqlDataExceptionHandlerPlot();
                        sqlDataExceptionHandlerPlot.Analyze(ex, businessResult);
                        // A SQL error is treated as a change, after its details are recorded in
                        // businessResult.
                        return true;
                    }
                    // An empty stored group, as for a plot not yet saved, counts as unchanged.
                    // Stored G1 with new farm G2 returns true. Stored G1 with a farm that has no
                    // row also returns true, because farmGroupId stays empty.
                    if (!GuidHelper.IsNullOrEmpty(plotsFarmGroupId) && plotsFarmGroupId != farmGroupId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Vù∏rifie si au moins une des parcelles de la liste est utilisù∏e
        /// </summary>
        /// <param name="plotIds"></param>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        public static void CheckPlotsUsed(IEnumerable<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            // Adds warnings, never errors, for listed plots that have actions on themselves or on
            // linked plots. Ids with no result row, such as those from another domain or excluded
            // by the WHERE clause, get nothing.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                // Each MAX(x & n) term is n if any joined action has bit n set, else 0. The sum is
                // therefore the bitwise OR of bits 1, 2 and 4 over all actions: statuses 1 and 5
                // give 1 + 0 + 4 = 5. Higher bits are dropped. Linked plots have the selected plot
                // as MainPlotId and a kind other than Parcel. A selected non-parcel plot whose
                // main plot has the Planting attachment kind is left out entirely.
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"
SELECT 
    SelectedPlot.Id,
    MAX(A.ActionStatusId & 1) + MAX(A.ActionStatusId & 2) + MAX(A.ActionStatusId & 4) AS SelectedPlotActionStatuses,
    MAX(LinkedPlotA.ActionStatusId & 1) + MAX(LinkedPlotA.ActionStatusId & 2) + MAX(LinkedPlotA.ActionStatusId & 4) AS LinkedPlotsActionStatuses
FROM
    PV.Plot SelectedPlot
    LEFT JOIN PV.ActionSupport ASU ON ASU.SupportId = SelectedPlot.SupportId AND ASU.DomainId = SelectedPlot.DomainId
    LEFT JOIN PV.Action A ON A.Id = ASU.ActionId AND A.DomainId = ASU.DomainId
    LEFT JOIN PV.Plot LinkedPlot ON LinkedPlot.MainPlotId = SelectedPlot.Id AND LinkedPlot.PVPlotKindId != @MainPVPlotKindId AND LinkedPlot.DomainId = SelectedPlot.DomainId
    LEFT JOIN PV.ActionSupport LinkedPlotASU ON LinkedPlotASU.SupportId = LinkedPlot.SupportId AND LinkedPlotASU.DomainId = LinkedPlot.DomainId
    LEFT JOIN PV.Action LinkedPlotA ON LinkedPlotA.Id = LinkedPlotASU.ActionId AND LinkedPlotA.DomainId = LinkedPlotASU.DomainId
WHERE
    SelectedPlot.DomainId = @DomainId
    AND SelectedPlot.Id IN (SELECT Id FROM @PlotIds)
    AND NOT (SelectedPlot.PVPlotKindId != @MainPVPlotKindId AND SelectedPlot.MainPlotId IN (SELECT Id FROM PV.Plot WHERE AttachmentKindId = @PlantingAttachmentKindId))
GROUP BY 
    SelectedPlot.Id"))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The ids are passed as a table-valued parameter, which the query reads
                    // through SELECT Id FROM @PlotIds.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@MainPVPlotKindId", (int)PVPlotKinds.Parcel));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PlantingAttachmentKindId", (int)AttachmentKinds.Planting));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid id = reader.GetGuid(0);
                            // A plot with no actions gets NULL from the LEFT JOINs and the MAX
                            // sums; 0 is passed as the fallback value here.
                            int parcelActionStatuses = reader.GetValue<int>("SelectedPlotActionStatuses", 0);
                            int plotCropsActionStatuses = reader.GetValue<int>("LinkedPlotsActionStatuses", 0);
                            // Combines the plot's own statuses with those of its linked plots. For
                            // example, 1 from the parcel and 4 from a linked crop plot give 5.
                            ActionStatuses actionStatuses = (ActionStatuses)(parcelActionStatuses | plotCropsActionStatuses);
                            // A new Plot carrying only the Id is the target of the warning
                            // expressions.
                            var plot = new Plot { Id = id };
                            if (actionStatuses.HasFlag(ActionStatuses.WithActionPlanned) ||
                                actionStatuses.HasFlag(ActionStatuses.WithPerformedAction))
                            {
                                br.AddWarning(() => plot, BusinessErrorKindsPV.EntityRef.UsingError);
                            }
                            // This check is independent of the one above, so a plot with both
                            // kinds of action receives both warnings.
                            if (actionStatuses.HasFlag(ActionStatuses.WithCanceledAction))
                            {
                                br.AddWarning(() => plot, BusinessErrorKindsPV.EntityRef.UsingWarning);
                            }
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        public void CheckPlotsUsed(PlotCollection plots, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plots, "plots");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // The function manager is fetched once before the loop and is used only to get the
            // farm group display info in the non-synchronizing branch.
            FunctionManager farmGroupTransactionManager = new PlotHelperService().GetFunctionManager(null, businessResult);
            using (var conn = new Connect())
            {

                // The IF EXISTS form always returns one value, 1 or 0, so ExecuteScalar can be
                // cast to int directly.
                string queryActionSupportExist = @"IF EXISTS (SELECT
                                                            PV.ActionSupport.SupportId
                                                     FROM
                                                            PV.ActionSupport
                                                     WHERE PV.ActionSupport.SupportId = @SupportId
                                                     AND PV.ActionSupport.DomainId = @DomainId)
                                            SELECT 1
                                        ELSE
                                            SELECT 0;";
                using (SqlCommand cmd = conn.CreateSqlCommand(queryActionSupportExist))
                {
                    // The connection is opened before the first execution. The single command is
                    // reused, with its parameters cleared for each plot.
                    conn.Open();
                    IEnumerable<Plot> plotList = null;
                    foreach (Plot plot in plots)
                    {
                        // Null plots, cadastral plots and plots without a name are skipped.
                        if (plot != null && plot.PlotCrop.PVPlotKindId != (int)PVPlotKinds.CadastralPlot)
                        {
                            if (!String.IsNullOrEmpty(plot.PlotDescription.Name))
                            {
                                try
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", plot.PlotDescription.SupportId));
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // A support with no ActionSupport row is not in use, so the
                                    // plot raises nothing.
                                    if ((int)cmd.ExecuteScalar() < 1)
                                    {
                                        continue;
                                    }
                                    // If the plot's main plot is in the same collection, the error
                                    // names and targets that main plot; otherwise it targets the
                                    // plot itself.
                                    plotList = plots.Where(currentPlot => currentPlot.Id == plot.PlotCrop.MainPlotId);
                                    Plot plotInError;
                                    if (plotList.Any())
                                    {
                                        plotInError = plotList.First();
                                    }
                                    else
                                    {
                                        plotInError = plot;
                                    }
                                    var messageParameters = new[] { plotInError.PlotDescription.Name };
                                    // A violation already present, whether from the caller or from
                                    // an earlier plot in this loop, ends the method at the next
                                    // used plot. Any remaining plots are not checked.
                                    if (businessResult.HasViolations())
                                    {
                                        return;
                                    }
                                    if (!SyncPlotRuleService.IsSynchronizing)
                                    {
                                        // Only the Farm and FarmGroup resource kinds add an error;
                                        // any other kind adds nothing for this plot.
                                        FarmGroupResourceKind farmGroupResourceKind = FunctionManagerServerHelper.GetFarmGroupDisplayInfo(farmGroupTransactionManager, "20", businessResult).FarmGroupResourceKind;
                                        switch (farmGroupResourceKind)
                                        {
                                            case FarmGroupResourceKind.Farm:
                                                businessResult.AddError(() => plotInError.PlotDescription.FarmId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.Plot.Message.FarmChangedError", messageParameters);
                                                break;
                                            case FarmGroupResourceKind.FarmGroup:
                                                businessResult.AddError(() => plotInError.PlotDescription.FarmId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Parcels.Plot.Message.FarmGroupChangedError", messageParameters);
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // While synchronizing, a sync message about the used plot
                                        // is recorded instead of an error, with a null connection
                                        // passed.
                                        SyncPlotRuleService.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters
                                        {
                                            MessageId = "Core.Parcels.Plots.Message.UsedPlotSyncMessage",
                                            ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.UsedPlot
                                        }, (Connect)null, businessResult);
                                    }
                                }
                                catch (SqlException ex)
                                {
                                    // Unlike the other methods, the SQL error is recorded with the
                                    // plot as context and then rethrown to the caller.
                                    SqlDataExceptionHandlerPlot sqlDataExceptionHandlerPlot = new SqlDataExceptionHandlerPlot();
                                    sqlDataExceptionHandlerPlot.Analyze(ex, plot, businessResult);
                                    throw;
                                }
                            }
                        }
                    }
                }
            }
        }

        public static HashSet<Guid> GetExistingUndersownPlotIds(PlotCollection plots, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plots, "plots");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // The HashSet keeps each found id once, even when several incoming plots share a main
            // plot.
            var plotIds = new HashSet<Guid>();
            using (var conn = new Connect())
            {
                conn.Open();
                // Excluding @PlotId stops a stored plot that is being saved again from matching
                // itself. For example, incoming P (previous undersown, main plot M) with stored Q
                // of the same kind on M adds Q's Id.
                string queryExistingUndersownPlotExist = @"   SELECT PV.Plot.Id
                                    FROM PV.Plot
                                    WHERE PV.Plot.DomainId = @DomainId
                                    AND PV.Plot.MainPlotId = @MainPlotId
                                    AND PV.Plot.PVPlotKindId = @PVPlotKindId
                                    AND PV.Plot.Id <> @PlotId;";

                foreach (Plot plot in plots)
                {
                    // The kind is parsed from the integer's string form. Only the previous and
                    // next undersown kinds are queried.
                    PVPlotKinds plotKinds = EnumHelperPV.EnumValueOf<PVPlotKinds>(plot.PlotCrop.PVPlotKindId.ToString(System.Globalization.CultureInfo.CurrentCulture));
                    if (plotKinds == PVPlotKinds.PreviousUndersownField || plotKinds == PVPlotKinds.NextUndersownField)
                    {
                        try
                        {
                            using (SqlCommand cmd = conn.CreateSqlCommand(queryExistingUndersownPlotExist))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MainPlotId", plot.PlotCrop.MainPlotId));
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", plot.PlotCrop.PVPlotKindId));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plot.Id));
                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        var id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                        plotIds.Add(id);
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // A SQL error is recorded for this plot and the loop continues. Ids
                            // gathered so far are still returned.
                            SqlDataExceptionHandlerPlot sqlDataExceptionHandlerPlot = new SqlDataExceptionHandlerPlot();
                            sqlDataExceptionHandlerPlot.Analyze(ex, plot, businessResult);
                        }
                    }
                }
            }
            return plotIds;
        }

        public static void CheckUndersownPlotUnicity(IEnumerable<Plot> plots, ConnectBase conn, BusinessResult br)
        {
            // The helper writes to a separate result. This method adds its own unicity errors to
            // br first and merges the helper's messages afterwards, so br ends up with both.
            BusinessResult businessResult = new BusinessResult();
            foreach (Plot plot in GetDuplicateUndersownPlot(plots, conn, businessResult))
            {
                // The plot's name fills the message parameter, so the error text identifies which
                // plot is duplicated.
                var messageParameters = new[] { plot.PlotDescription.Name };
                PVPlotKinds plotKinds = EnumHelperPV.EnumValueOf<PVPlotKinds>(plot.PlotCrop.PVPlotKindId.ToString(System.Globalization.CultureInfo.CurrentCulture));
                // Only the two undersown kinds produce an error. A returned plot of any other kind
                // adds nothing here.
                if (plotKinds == PVPlotKinds.PreviousUndersownField)
                {
                    br.AddError(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.EntityRef.Unicity, "Core.Parcels.Plot.Message.PreviousUndersownFieldUnicityError", messageParameters);
                }
                else if (plotKinds == PVPlotKinds.NextUndersownField)
                {
                    br.AddError(() => plot.PlotCrop.CropId, BusinessErrorKindsPV.EntityRef.Unicity, "Core.Parcels.Plot.Message.NextUndersownFieldUnicityError", messageParameters);
                }
            }
            // Merges the helper's own messages, such as SQL errors, into the caller's result.
            br.Merge(businessResult);
        }
    }
}
