/*
 * Server-side report checks that query the database in the current domain and return their
 * findings as a BusinessResult instead of throwing. The usage check runs one query per report id
 * against the document-to-report links. The name check runs once per report, and CheckReports
 * merges those results over a whole collection. No state is kept between calls, and each check
 * runs inside its own DataAccessSession, which is handed the result to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Printing.Report
{
    using Report = Lanlavik.PV.Common.Printing.Report.Report;

    /// <summary>
    /// Classe contenant les règles métier du rapport.
    /// </summary>
    public class ReportRuleService
    {
        /// <summary>
        /// Vérifie que les rapports supprimés ne sont pas utilisés.
        /// </summary>
        /// <param name="deletedIds">Liste des identifiants des rapports à vérifier.</param>
        /// <param name="connect">Objet de connexion à la base de données.</param>
        /// <returns>BusinessResult contenant la liste des erreurs bloquant la sauvegarde.</returns>
        public BusinessResult CheckReportUsed(List<Guid> deletedIds, Connect connect = null)
        {
            BusinessResult businessResult = new BusinessResult();
            Report report;
            string queryText;

            // The caller's connect, possibly null, is handed to the session together with the
            // result; a null deletedIds list makes the foreach throw, while an empty one returns a
            // result with no violations.
            using (DataAccessSession<SqlDataExceptionHandlerReport> session = new DataAccessSession<SqlDataExceptionHandlerReport>(connect, businessResult))
            {
                queryText = @"IF EXISTS (SELECT   PV.Document_Report.ReportId
                                                FROM     PV.Document_Report
                                                WHERE    PV.Document_Report.ReportId = @Id
                                                AND      PV.Document_Report.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0";

                foreach (Guid id in deletedIds)
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(queryText))
                    {
                        command.SetParam("@Id", id);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        // Any link in the current domain marks the report as used: a new Report
                        // carrying only the Id keys an entity-level UsingError, so two used ids
                        // give two entity entries.
                        if (System.Convert.ToInt32(command.ExecuteScalar().CommandResult) > 0)
                        {
                            report = new Report();
                            report.Id = id;
                            businessResult.EntitiesRef[report].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error);
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Règles de cohérence côté serveur pour les objets rapport.
        /// </summary>
        /// <param name="reports">Liste des rapports à contrôler</param>
        /// <returns>Objet contenant les messages d'erreurs.</returns>
        public BusinessResult CheckReports(ReportCollection reports)
        {
            BusinessResult businessResult = new BusinessResult();

            // Every report is checked even after one fails, so all name conflicts come back
            // together; an empty collection gives an empty result.
            foreach (Report report in reports)
            {
                businessResult.Merge(CheckReportNameUnicity(report));
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifie l'unicité du nom du rapport fourni en paramètre.
        /// </summary>
        /// <param name="report">Rapport à contrôler.</param>
        /// <returns>BusinessResult contenant la liste des erreurs bloquant la sauvegarde.</returns>
        public BusinessResult CheckReportNameUnicity(Report report)
        {
            ParameterHelper.CheckNullParameter(report, "report");
            string queryText;
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerReport> session = new DataAccessSession<SqlDataExceptionHandlerReport>(businessResult))
            {
                queryText = @"IF EXISTS (SELECT         PV.Report.Name
                                                    FROM       PV.Report                                         
                                                    WHERE PV.Report.Name = @Name
                                                        AND PV.Report.DomainId = @DomainId ";

                // A report with an Id excludes itself, so saving it under its own name does not
                // clash with its own row; a new report with a null or empty Id matches any report
                // of that name.
                if (!GuidHelper.IsNullOrEmpty(report.Id))
                {
                    queryText += "AND PV.Report.Id <> @Id";
                }

                queryText += @")
                                                        SELECT 1
                                                ELSE
                                                    SELECT 0";

                using (DataAccessCommand command = session.CreateSqlCommand(queryText))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Name", report.Name);

                    // @Id is set under the same test that added its clause, so the query and its
                    // parameters stay in step.
                    if (!GuidHelper.IsNullOrEmpty(report.Id))
                    {
                        command.SetParam("@Id", report.Id);
                    }

                    // Name equality follows the database collation; for example, renaming a report
                    // to a name another report of the domain already has adds a Unicity error on
                    // Name, with that name as the message argument.
                    if (System.Convert.ToInt32(command.ExecuteScalar().CommandResult) > 0)
                    {
                        businessResult.AddError(() => report.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Report.Message.ReportNameUnicityError", new string[] { report.Name });
                    }
                }
            }

            return businessResult;
        }
    }
}
