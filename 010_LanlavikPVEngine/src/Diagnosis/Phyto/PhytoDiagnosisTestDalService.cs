/*
 * Runs the stored procedures behind the phyto diagnosis checks and turns their result rows into
 * lists and maps for the caller. Each method creates a SqlCommand on the caller's Connect and
 * marks it as a stored procedure. It adds a domain id parameter plus its own Guid or Guid-table
 * parameters, then reads every row forward before the reader and command are disposed. Some
 * methods take the procedure name from the caller, while the two minimal dose checks name a fixed
 * PV_System procedure. Those two checks first ask PhytoDiagnosisManagerService for the action's
 * approved phyto use ids and pass them on as a table parameter. No state is kept between calls.
 */
using System;
using System.Data;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Globalization;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto
{
    /// <summary>
    /// Static and field-free, so each call depends only on its arguments, the open connection and
    /// the database.
    /// </summary>
    public static class PhytoDiagnosisTestDalService
    {
        #region Check Actions
        /// <summary>
        /// Check Actions
        /// </summary>
        public static List<Guid> CheckActionIds(Connect connect, string cmdText, List<Guid> actionIds)
        {
            // Filled in the order the reader returns rows, and empty when the procedure returns
            // none.
            List<Guid> resultActionIds = new List<Guid>();
            using (SqlCommand cmd = connect.CreateSqlCommand(cmdText))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Unlike the other checks, this one also sends a Lanlavik domain id under an
                // explicit parameter name.
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the Id column is read, and any other columns in the result set are
                        // ignored.
                        Guid actionId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                        resultActionIds.Add(actionId);
                    }
                }
            }

            return resultActionIds;
        }
        #endregion

        #region Check Minimal dose per hectare by Action
        /// <summary>
        /// Check Minimal dose per hectare by Action
        /// </summary>
        public static List<RefDoseInfo> MinimalDoseCheckActionId(Connect connect, Guid actionId)
        {
            // Both collections are buffers that GetApprovedPhytoUseIds fills. Only the per-action
            // dictionary is read afterwards.
            Dictionary<Guid, List<Guid>> actionsApprovedPhytoUseIds = new Dictionary<Guid, List<Guid>>();
            List<Guid> approvedPhytoUseIds = new List<Guid>();

            PhytoDiagnosisManagerService.GetApprovedPhytoUseIds(new List<Guid>() { actionId }, actionsApprovedPhytoUseIds, approvedPhytoUseIds, connect);
            // If the call leaves no entry for actionId, this dictionary indexer throws
            // KeyNotFoundException before any query runs.
            List<Guid> phytoUseIds = actionsApprovedPhytoUseIds[actionId];

            List<RefDoseInfo> refDoseInfoList = new List<RefDoseInfo>();

            using (SqlCommand cmd = connect.CreateSqlCommand("PV_System.PhytoActionDiagnosis_ComputeMinimalDose"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                // The procedure receives only the use ids approved for this action, not every use
                // of the products.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", phytoUseIds));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // One RefDoseInfo per row, with the MinimalDose column stored as RefDose.
                        // For example, a row with MinimalDose 1.5 and UsedDose 1.2 yields RefDose
                        // 1.5 and UsedDose 1.2. Comparing the two is left to the caller.
                        RefDoseInfo refDoseInfo = new RefDoseInfo();
                        refDoseInfo.PhytoId = SqlQueryService.GetGuidFromDataReader(reader, "PhytoId");
                        refDoseInfo.PhytoName = SqlQueryService.GetStringFromDataReader(reader, "PhytoName");
                        refDoseInfo.PlotId = SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                        refDoseInfo.RefDose = SqlQueryService.GetDecimalFromDataReader(reader, "MinimalDose");
                        refDoseInfo.UsedDose = SqlQueryService.GetDecimalFromDataReader(reader, "UsedDose");
                        refDoseInfo.DrenchVolumeByHa = SqlQueryService.GetDecimalFromDataReader(reader, "DrenchVolumeByHa");
                        refDoseInfoList.Add(refDoseInfo);
                    }
                }
            }

            return refDoseInfoList;
        }
        #endregion

        #region Check Minimal dose per hectare by Plot
        /// <summary>
        /// Check Minimal dose per hectare by Plot
        /// </summary>
        public static List<RefDoseInfo> MinimalDoseCheckPlotId(Connect connect, Guid actionId, List<Guid> plotIds)
        {
            // Same preparation as MinimalDoseCheckActionId: the action's approved use ids are
            // gathered first, and a missing dictionary entry throws the same way.
            Dictionary<Guid, List<Guid>> actionsApprovedPhytoUseIds = new Dictionary<Guid, List<Guid>>();
            List<Guid> approvedPhytoUseIds = new List<Guid>();

            PhytoDiagnosisManagerService.GetApprovedPhytoUseIds(new List<Guid>() { actionId }, actionsApprovedPhytoUseIds, approvedPhytoUseIds, connect);
            List<Guid> phytoUseIds = actionsApprovedPhytoUseIds[actionId];

            List<RefDoseInfo> refDoseInfoList = new List<RefDoseInfo>();

            using (SqlCommand cmd = connect.CreateSqlCommand("PV_System.PhytoFieldDiagnosis_ComputeMinimalDose"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", phytoUseIds));
                // The extra table parameter is what limits the field variant to the given plots.
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Unlike the action variant, PhytoId is not read from the row, so it keeps
                        // whatever value RefDoseInfo starts with.
                        RefDoseInfo refDoseInfo = new RefDoseInfo();
                        refDoseInfo.PhytoName = SqlQueryService.GetStringFromDataReader(reader, "PhytoName");
                        refDoseInfo.PlotId = SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                        refDoseInfo.RefDose = SqlQueryService.GetDecimalFromDataReader(reader, "MinimalDose");
                        refDoseInfo.UsedDose = SqlQueryService.GetDecimalFromDataReader(reader, "UsedDose");
                        refDoseInfo.DrenchVolumeByHa = SqlQueryService.GetDecimalFromDataReader(reader, "DrenchVolumeByHa");
                        refDoseInfoList.Add(refDoseInfo);
                    }
                }
            }

            return refDoseInfoList;
        }
        #endregion

        #region Check ReentryDelay by Product and Plot
        /// <summary>
        /// Returns one two-element string array per row, with index 0 holding PhytoId and index 1
        /// holding PlotId, both as Guid.ToString() text. Callers must rely on that position order.
        /// </summary>
        public static List<string[]> ReentryDelayCheckActionId(Connect connect, string cmdText, Guid actionId)
        {
            List<string[]> productPlotList = new List<string[]>();
            using (SqlCommand cmd = connect.CreateSqlCommand(cmdText))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string[] productPlot = new string[2];
                        productPlot[0] = SqlQueryService.GetGuidFromDataReader(reader, "PhytoId").ToString();
                        productPlot[1] = SqlQueryService.GetGuidFromDataReader(reader, "PlotId").ToString();
                        productPlotList.Add(productPlot);
                    }
                }
            }
            return productPlotList;
        }
        #endregion

        #region Check Agricultural Zones
        /// <summary>
        /// Check Plot's Agricultural zone
        /// </summary>
        public static Dictionary<string, List<string>> CheckPlotIds(Connect connect, string cmdText, List<Guid> plotIds)
        {
            // Maps each upper-case plot Guid string to the upper-case action Guid strings returned
            // for it.
            Dictionary<string, List<string>> plotActions = new Dictionary<string, List<string>>();

            using (SqlCommand cmd = connect.CreateSqlCommand(cmdText))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Guid.ToString() gives lower-case hex, so both ids are upper-cased with
                        // the invariant culture. This keeps dictionary keys and values in one
                        // consistent form for callers that compare them as strings.
                        string plotId = SqlQueryService.GetGuidFromDataReader(reader, "PlotId").ToString().ToUpper(CultureInfo.InvariantCulture);
                        string actionId = SqlQueryService.GetGuidFromDataReader(reader, "ActionId").ToString().ToUpper(CultureInfo.InvariantCulture);

                        // Groups rows by plot in reader order. Rows (P1, A1), (P2, A3), (P1, A2)
                        // give P1 → [A1, A2] and P2 → [A3]. Repeated plot and action pairs are
                        // kept as duplicates.
                        if (plotActions.TryGetValue(plotId, out var actionIds))
                        {
                            actionIds.Add(actionId);
                        }
                        else
                        {
                            // The first row for a plot creates its list, so every key in the
                            // result has at least one action.
                            actionIds = new List<string>();
                            actionIds.Add(actionId);
                            plotActions.Add(plotId, actionIds);
                        }
                    }
                }
            }

            return plotActions;
        }
        #endregion
    }
}
