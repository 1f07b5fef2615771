/*
 * Keeps the PV.FertiPlot_FertiMethod link rows of a set of plots in step with the method that
 * FertilizingRule computes for each plot and fertilizing element. SaveFertiMethods first builds
 * the desired rows in memory. It then sends them as a table-valued parameter to two SELECT queries
 * on the shared connection, which return the rows to add and the rows to delete. Last, it runs the
 * delete and the insert inside one transaction scope. The static SaveFertiMethod instead removes
 * every link of the given plots and inserts the computed rows again.
 */
using System;
using System.Data;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Fertilizing
{
    internal sealed class FertiMethodDalService
    {
        /// <summary>
        /// Connection supplied by the caller; every command is created on it, and it also decides
        /// the option of the transaction scope.
        /// </summary>
        private Connect bsk;

        public FertiMethodDalService(Connect connect)
        {
            bsk = connect;
        }

        /// <summary>
        /// Both differential tables are read before the scope opens, so only the delete and the
        /// insert run inside it. Complete is reached only if both succeed; if either throws, the
        /// scope is disposed without completing. Example: plot P stores method M1, and the rule now
        /// gives M2 for the same element, so toAdd holds (P, M2) and toDelete holds (P, M1).
        /// </summary>
        public void SaveFertiMethods(FertiPlotCollection fertiPlots)
        {
            using DataTable fertiPlotFertiMethodNewDt = GetFertiPlotFertiMethodDataTableToSave(fertiPlots);
            using DataTable toAddTable = GetDifferentialDataTable(fertiPlotFertiMethodNewDt, ToAddQuery);
            using DataTable toDeleteTable = GetDifferentialDataTable(fertiPlotFertiMethodNewDt, ToDeleteQuery);
            using var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(bsk));
            ExecuteDelete(toDeleteTable);
            ExecuteInsert(toAddTable);
            scope.Complete();
        }

        /// <summary>
        /// Desired rows with no stored row matching on plot, method and domain. The LEFT JOIN
        /// leaves Old_FPFM.FertiPlotId NULL for them, so a save with no change inserts nothing.
        /// </summary>
        const string ToAddQuery =
@"SELECT New_FPFM.FertiMethodId, New_FPFM.FertiPlotId, New_FPFM.DomainId
FROM @FertiMethodFertiPlots New_FPFM
LEFT OUTER JOIN PV.FertiPlot_FertiMethod Old_FPFM ON (Old_FPFM.FertiPlotId = New_FPFM.FertiPlotId AND Old_FPFM.FertiMethodId = New_FPFM.FertiMethodId AND Old_FPFM.DomainId = New_FPFM.DomainId)
WHERE Old_FPFM.FertiPlotId IS NULL;";

        /// <summary>
        /// Stored rows on a desired row's plot and domain whose method has the same FertiElementId
        /// as the desired method but another Id, i.e. the method being replaced. Stored links of an
        /// element with no desired row are not selected, so they stay.
        /// </summary>
        const string ToDeleteQuery =
@"SELECT Old_FPFM.FertiMethodId, Old_FPFM.FertiPlotId, Old_FPFM.DomainId
FROM @FertiMethodFertiPlots New_FPFM
INNER JOIN PV.FertiMethod New_FM ON New_FM.Id = New_FPFM.FertiMethodId
INNER JOIN PV.FertiMethod Old_FM ON Old_FM.FertiElementId = New_FM.FertiElementId
INNER JOIN PV.FertiPlot_FertiMethod Old_FPFM ON (Old_FPFM.FertiPlotId = New_FPFM.FertiPlotId AND Old_FPFM.FertiMethodId = Old_FM.Id AND Old_FPFM.DomainId = New_FPFM.DomainId)
WHERE New_FM.Id <> Old_FM.Id;";

        private DataTable GetDifferentialDataTable(DataTable sourceDataTable, string query)
        {
            var dt = FertiPlotFertiMethodDataTable.Create();

            using (var command = bsk.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@FertiMethodFertiPlots", "PV.FertiPlotFertiMethodTableType", sourceDataTable));
                using var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    FertiPlotFertiMethodDataTable.Insert(
                        dt,
                        DataReaderHelper.GetValue<int>(reader, "DomainId"),
                        DataReaderHelper.GetGuidValue(reader, "FertiPlotId"),
                        DataReaderHelper.GetGuidValue(reader, "FertiMethodId"));
                }

                return dt;
            }
        }

        /// <summary>
        /// Deletes the stored rows that match a row of tblToDel on all three key columns; an empty
        /// table deletes nothing.
        /// </summary>
        private void ExecuteDelete(DataTable tblToDel)
            => ExecuteQuery(
                @"DELETE PV.FertiPlot_FertiMethod
FROM PV.FertiPlot_FertiMethod FPFM
INNER JOIN @FertiMethodFertiPlotsToDelete FPFM_D ON (FPFM_D.FertiPlotId = FPFM.FertiPlotId AND FPFM_D.FertiMethodId = FPFM.FertiMethodId AND FPFM_D.DomainId = FPFM.DomainId);", tblToDel, "@FertiMethodFertiPlotsToDelete");

        /// <summary>
        /// No target columns are listed, so the selected order FertiMethodId, FertiPlotId, DomainId
        /// must match the column order of PV.FertiPlot_FertiMethod.
        /// </summary>
        private void ExecuteInsert(DataTable tblToAdd)
            => ExecuteQuery(
                @"INSERT INTO PV.FertiPlot_FertiMethod
SELECT FertiMethodId, FertiPlotId, DomainId
FROM @FertiMethodFertiPlotsToAdd;", tblToAdd, "@FertiMethodFertiPlotsToAdd");

        /// <summary>
        /// Shared by the delete and the insert; it binds tbl under parameterName with the same
        /// table type the differential queries use.
        /// </summary>
        private void ExecuteQuery(string query, DataTable tbl, string parameterName)
        {
            using var command = bsk.CreateSqlCommand(query);
            command.Parameters.Add(SqlQueryService.CreateDataTableParameter(parameterName, "PV.FertiPlotFertiMethodTableType", tbl));
            command.ExecuteNonQuery();
        }

        private static DataTable GetFertiPlotFertiMethodDataTableToSave(FertiPlotCollection fertiPlots)
        {
            DataTable dt = FertiPlotFertiMethodDataTable.Create();
            // Read once, so every row carries the current domain, which both differential queries
            // compare on.
            int domainId = SqlQueryService.GetCurrentDomainId();
            // Materialised once and reused for each plot. Each plot gets at most one row per
            // element: 3 plots and 4 elements give up to 12 rows, fewer when the rule returns a
            // null or empty method Id.
            FertiElements[] fertiElements = FertilizingHelper.GetAllFertiElements().ToArray();

            foreach (FertiPlot item in fertiPlots)
            {
                foreach (FertiElements fertiElement in fertiElements)
                {
                    FertiPlotResult fertiPlotResult = FertilizingRule.GetFertiPlotResult(fertiElement, item.FertiPlotDescription);

                    if (!GuidHelper.IsNullOrEmpty(fertiPlotResult.FertiMethodId))
                    {
                        FertiPlotFertiMethodDataTable.Insert(dt, domainId, item.Id, fertiPlotResult.FertiMethodId);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Ancienne méthode DeleteAll -> InsertAll
        /// </summary>
        /// <param name="fertiPlots"></param>
        /// <param name="connectLocal"></param>
        [Obsolete("Ancienne méthode DeleteAll -> InsertAll")]
        public static void SaveFertiMethod(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            // Removes every link of the given plots in the current domain, whatever the element,
            // before the computed rows are inserted again.
            string sqlDelete = @"
DELETE PV.FertiPlot_FertiMethod
WHERE FertiPlotId IN (SELECT Id FROM @FertiPlotIds) AND DomainId = @DomainId ;";
            using (SqlCommand cmd = connectLocal.CreateSqlCommand(sqlDelete))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", fertiPlots.Select(item => item.Id)));
                cmd.ExecuteNonQuery();
            }

            string sqlInsert = @"
INSERT INTO PV.FertiPlot_FertiMethod (FertiPlotId, FertiMethodId, DomainId)
SELECT FertiPlotId, FertiMethodId, DomainId
FROM @FertiMethodFertiPlots ;";
            using DataTable dt = FertiPlotFertiMethodDataTable.Create();
            int domainId = SqlQueryService.GetCurrentDomainId();
            foreach (FertiPlot item in fertiPlots)
            {
                foreach (FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
                {
                    FertiPlotResult fertiPlotResult = FertilizingRule.GetFertiPlotResult(fertiElement, item.FertiPlotDescription);

                    if (!GuidHelper.IsNullOrEmpty(fertiPlotResult.FertiMethodId))
                    {
                        FertiPlotFertiMethodDataTable.Insert(dt, domainId, item.Id, fertiPlotResult.FertiMethodId);
                    }
                }
            }

            using (SqlCommand cmd = connectLocal.CreateSqlCommand(sqlInsert))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@FertiMethodFertiPlots", "PV.FertiPlotFertiMethodTableType", dt));
                cmd.ExecuteNonQuery();
            }
        }
    }
}
