using Lanlavik.PV.Engine.Printing.IterationParameters;
namespace Lanlavik.PV.Engine.Printing
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Essai de brique de recherche des saisies PV associées à la synthèse des tâches PV
    /// </summary>
    public class TaskReportReportingRequest : ReportingRequestBase
    {
        public TaskReportReportingRequest()
        {
            // This request always selects task log records, never the tasks themselves.
            CurrentConceptKind = ReportConceptKinds.TaskPVLog;
        }

        #region Overrided methods

        /// <summary>
        /// Override le traitement de l'évènement de demande des données dans le cas de la itération enfant TaskPVLog
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // The base class runs first; if it leaves IterationRequest null and no top-level task
            // log iteration is found, nothing more is dispatched here.
            base.NeedIterationData(sender, e);

            //si la requête décrete qu'il n'y a pas d'itération
            if (e.Iteration.Name == TaskPVLogIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                this.IterationRequest = new TaskPVLogIterationRequest();
                this.IterationRequest.SelectedIds = SelectedIds;
                this.IterationRequest.IterationParameters = null;
            }

            if (this.IterationRequest != null)
            {
                // Connection, shared parameters and data-context name are passed on before
                // delegating, because the iteration request runs its query with them.
                this.IterationRequest.IterationParametersDic = this.IterationParametersDic;
                this.IterationRequest.Connect = this.Connect;
                this.IterationRequest.ReportingRequest = this;
                this.IterationRequest.DataContextIterationName = this.DataContextIterationName;
                this.IterationRequest.NeedIterationData(sender, e);
            }

            // Always reports that data was handled, whatever the iteration request returned.
            return true;
        }
        /// <summary>
        /// Etablit la liste des paramètres à utiliser lors de la génération des requêtes.
        /// En l'absence de paramètre spécifique, on en lance une série de base.
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // No sub-query parameters are defined for this report; only an empty dictionary is
            // provided.
            if (IterationParametersDic == null)
            {
                IterationParametersDic = new Dictionary<string, IterationParametersBase>();
            }
        }

        /// <summary>
        /// Initialise la concept principal de l'itération principale lorsqu'on utilise le choix manuelle
        /// </summary>
        public override void InitMainIterationConcept(Iteration iteration)
        {
            MainIterationConcept = ReportConceptKinds.TaskPVLog;
            // The task log iteration is always both the main concept and the data context.
            DataContextIterationName = TaskPVLogIterationRequest.StaticName;
        }

        /// <summary>
        /// Actuellement on travaille avec le dernier TaskPVLog de la tâche sélectionnée;
        /// Dans le cas du traitement de plusieurs TaskPVLog
        /// il faut créer une itération pour gérer la recherche de plusieurs TaskLogPV 
        /// avec paramètres si possible de récupérer à la volée à partir du tableau de bord actif des logs dans le dataSet
        /// </summary>
        /// <param name="documentParameters">
        /// The document Parameters.
        /// </param>
        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
            var messages = new BusinessResult();

            List<Guid> localSelectedIds = InitSelectionBase(documentParameters, iteration);

            //si aucun résultat on skip l'export
            if (localSelectedIds == null)
            {
                return;
            }

            var thirdId = PVContextService.GetCurrentThird(Connect, messages); //Get le user connecté

            if (!messages.HasViolations())
            {
                // Log ids given by the caller take priority: they are appended and no lookup is
                // made.
                if (documentParameters != null && !documentParameters.TaskPVLogIds.IsNullOrEmpty())
                {
                    if (SelectedIds==null)
                    {
                        SelectedIds = new List<Guid>();
                    }
                    SelectedIds.AddRange(documentParameters.TaskPVLogIds);
                    return;
                }
                // Only the first selected task is used; an empty but non-null selection makes this
                // index throw.
                var currentTaskPVId = localSelectedIds[0];
                // Takes the newest log, by DateLog, that the connected user recorded for that
                // task; without a match nothing is added.
                var sqlText = @"SELECT TOP(1)
                                        PV.TaskPVLog.Id
                                    FROM
                                        PV.TaskPVLog 
                                        INNER JOIN PV.TaskPVInstance ON (PV.TaskPVInstance.Id = PV.TaskPVLog.TaskPVInstanceId AND PV.TaskPVInstance.DomainId = PV.TaskPVLog.DomainId)
                                    WHERE
                                        PV.TaskPVInstance.TaskPVId = @TaskPVId
                                        AND
                                        PV.TaskPVLog.ThirdId = @ThirdId
                                        AND
                                        PV.TaskPVLog.DomainId = @DomainId 
                                    ORDER BY
                                        PV.TaskPVLog.DateLog DESC";

                // Runs on the request's own connection, without a transaction scope, unlike the
                // queries in the job-selection base.
                using (SqlCommand command = Connect.CreateSqlCommand(sqlText))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskPVId", currentTaskPVId));

                    try
                    {
                        using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                        {
                            while (reader.Read())
                            {
                                // SelectedIds is created only when a row exists, so it can stay
                                // null after this method.
                                if (SelectedIds==null)
                                {
                                    SelectedIds = new List<Guid>();
                                }
                                SelectedIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                            }

                            reader.Close();
                        }
                    }
                    catch (SqlException e)
                    {
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Etablit les paramètres utilisés dans les documents dérivant de cette classe.
        /// </summary>
        /// <param name="documentParameters">
        /// The document Parameters.
        /// </param>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            SpecificParameters = new TaskReportDocumentParameters();
        }

        #endregion
    }
}
