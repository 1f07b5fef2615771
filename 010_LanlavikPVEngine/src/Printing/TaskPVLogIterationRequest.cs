/*
 * Feeds the iteration named Rapport_de_tache with task log rows of the current domain: id, domain
 * name, translated task type, date and time of day. NeedIterationData builds the SQL and opens its
 * own connection. It binds the domain id, the domain name and the chosen log ids as a table
 * parameter, then hands the open reader to the report. InitCycleWithParameters sets no cycle ids
 * and no progress id, so the rows depend on SelectedIds or CycleIds as they already are.
 */
using System;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing
{
    public class TaskPVLogIterationRequest : IterationRequestBase
    {
        public override string Name
        {
            get { return StaticName; }
        }

        public static new string StaticName
        {
            get { return "Rapport_de_tache"; }
        }

        public override bool NeedIterationData(Object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                // This connection is then owned by the reader made below, which closes it through
                // CommandBehavior.CloseConnection.
                var connect = InitConnection();

                try
                {
                    BusinessResult businessResult;
                    SqlCommand cmd;

                    string domainName = string.Empty;
                    // When the directory returns no domain, the domain name column is filled with
                    // an empty string.
                    DomainDescription domainDescription = (DomainDescription)Lanlavik.Progiciel.Data.Authentication.UserDirectoryManager.DirectoryService.GetDomain(SqlQueryService.GetCurrentDomainId(), out businessResult);

                    if (domainDescription != null)
                    {
                        domainName = domainDescription.Name;
                    }

                    // CONVERT with style 108 gives the time of day as hh:mm:ss, returned beside
                    // the full date.
                    string query =
                                    @"SELECT
                                        PV.TaskPVLog.Id         AS RAPPORTDETACHE_IDT, 
                                        @DomainName             AS RAPPORTDETACHE_DOMAINE," +
                                        SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId", "RAPPORTDETACHE_TYPE_TACHE") + @",
                                        PV.TaskPVLog.DateLog    AS RAPPORTDETACHE_DATE,
                                        CONVERT(varchar, PV.TaskPVLog.DateLog, 108 ) AS RAPPORTDETACHE_HEURE
                                    FROM
                                        PV.TaskPVLog 
                                        INNER JOIN PV.TaskPVInstance ON (PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId 
                                                AND PV.TaskPVInstance.DomainId = PV.TaskPVLog.DomainId)
                                        INNER JOIN PV.TaskPV ON PV.TaskPVInstance.TaskPVId = PV.TaskPV.Id";

                    query += " WHERE PV.TaskPVLog.DomainId = @DomainId ";

                    // The IN filter and the table parameter must use the same condition, or the
                    // query would reference an undeclared @TaskPVLogIds.
                    if ((SelectedIds != null && SelectedIds.Count > 0) || (CycleIds != null && CycleIds.Count > 0))
                    {
                        query += " AND PV.TaskPVLog.Id IN (SELECT Id FROM @TaskPVLogIds) ";
                    }
                    else
                    {
                        // No log was selected or found for the user: nothing is listed.
                        query += " AND 1 = 0 ";
                    }

                    // No sorted columns are passed, so only the report's sort descriptions order
                    // the rows. The statement ends with ';' unless there are no sort descriptions
                    // at all.
                    query += GetOrderBy(e.Iteration.SortDescriptions, null, this);

                    cmd = connect.CreateSqlCommand(query);

                    cmd.Parameters.Clear();

                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@DomainName", domainName, false));

                    // SelectedIds takes precedence over CycleIds, which matches the condition that
                    // added the IN filter.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TaskPVLogIds", SelectedIds));
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TaskPVLogIds", CycleIds));
                    }

                    // The open reader becomes the data source; when the report closes it, the
                    // connection closes too.
                    var emissionRequestresult = cmd.ExecuteReader(InitCommandBehavior());
                    e.DataSource = ToCommonDataReader(emissionRequestresult, true);

                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        /// <summary>
        /// Giving no progress id means InitCycle does no gauge counting for this request.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
        }
    }
}
