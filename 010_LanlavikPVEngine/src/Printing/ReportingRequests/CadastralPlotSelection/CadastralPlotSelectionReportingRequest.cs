/*
 * Prepares reports whose selected concept is the cadastral plot. The constructor fixes that
 * concept, and InitIterationParametersDic builds a single plot iteration entry from the current
 * selection and its saved sort. InitMainIterationConcept maps the report's main iteration name to
 * a concept. InitSelection then uses that concept with GetMainConceptIds to add the ids of farms
 * or companies linked to the selected plots. MainIterationConcept must be set before
 * InitSelection, which reads it and leaves its result in SelectedIds.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.CadastralPlotSelection
{
    using System;
    using System.Collections.Generic;
    using System.Transactions;
    using Microsoft.Data.SqlClient;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.Progiciel.Data;
    using Reporting.Data.Behaviors.Request;
    using Reporting.Data.ReportDescription;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.PV.Engine.Printing.IterationRequests;


    public abstract class CadastralPlotSelectionReportingRequest : ReportingRequestBase
    {
        /// <summary>
        /// Every derived request starts with CurrentConceptKind set to CadastralPlot, which
        /// InitSelection passes to GetMainConceptIds as the selected concept.
        /// </summary>
        protected CadastralPlotSelectionReportingRequest()
        {
            this.CurrentConceptKind = ReportConceptKinds.CadastralPlot;
        }

        #region general iteration methods

        /// <summary>
        /// On initialise le dictionnaire des parametres via les valeurs par défaut du document à supprimer
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // The dictionary is built only on the first call; later calls keep it, along with any
            // entries changed since.
            if (this.IterationParametersDic == null)
            {
                this.IterationParametersDic = new Dictionary<string, IterationParametersBase>();

                CadastralPlotIterationParameters parameters = new CadastralPlotIterationParameters();
                // Takes the ids selected at the moment the dictionary is first built.
                parameters.SelectedIds = CurrentSelectedIds;

                //pb d'insertion dans le dictionnaire ConceptPrintingParameters car non set lors de l'ouverture de la fenetre d'impression suite à ind 180327
                SelectedConceptParameters selectedParameters;
                this.DocumentParameters.SelectedConceptDictionary.TryGetValue(this.CurrentConceptKind, out selectedParameters);
                // With no entry for the concept, or no sort columns in it, the plot entry is left
                // without SortedColumns set here.
                if (selectedParameters != null && selectedParameters.SortedColumns != null)
                {
                    parameters.SortedColumns = selectedParameters.SortedColumns;
                }
                IterationParametersDic.Add(CadastralPlotIterationRequest.StaticName, parameters);

            }
        }

        /// <summary>
        /// Initialisation des concepts maitres pour chaque requête maitre des itérations
        /// </summary>
        public override void InitMainIterationConcept(Reporting.Data.ReportDescription.Iteration iteration)
        {

            // Company, plot and farm main iterations map to their concepts. Any other name gives
            // 0, for which GetMainConceptIds adds nothing.
            if (MainIterationName == CompanyIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.Company;

                return;
            }

            if (MainIterationName == CadastralPlotIterationRequest.StaticName)
            {
                // With a plot main iteration, GetMainConceptIds matches neither of its branches,
                // so the selection stays as InitSelectionBase returned it.
                MainIterationConcept = ReportConceptKinds.CadastralPlot;
                return;
            }
            if (MainIterationName == FarmIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.Farm;
                return;
            }

            MainIterationConcept = 0;
        }

        #endregion

        #region Selection base methods

        /// <summary>
        /// Initialise les parcelles selectionnées, la liste complète des id parcelles sera SelectedIds+PlotsIds
        /// </summary>
        public override void InitSelection(DocumentParametersBase documentParameters, Reporting.Data.ReportDescription.Iteration iteration)
        {
            string orderBy = "";

            // A null list from InitSelectionBase ends the method here and leaves SelectedIds as it
            // was.
            List<Guid> currentSelectedIds = this.InitSelectionBase(documentParameters, iteration);
            if (currentSelectedIds == null)
            {
                return;
            }

            // Sorting applies only when this iteration is the main one; otherwise orderBy stays
            // empty.
            if (iteration.Name == MainIterationName)
            {
                orderBy += IterationRequestBase.GetOrderBy(iteration.SortDescriptions, null, null);
            }

            // Looks up with CurrentSelectedIds and appends the results to the base list. For
            // example, main concept Farm with plots P1 and P2 both in farm F gives the base list
            // followed by F. Duplicates are not removed here.
            List<Guid> mainConceptIds = GetMainConceptIds(MainIterationConcept, this.CurrentConceptKind, CurrentSelectedIds, orderBy, this.Connect);

            if (mainConceptIds != null)
            {
                currentSelectedIds.AddRange(mainConceptIds);
            }

            SelectedIds = currentSelectedIds;
        }

        #endregion

        /// <summary>
        /// Selection du cadastral plot dans le cas ou les élément sélectionnés ne sont pas de type CadastralPlot.
        /// </summary>
        /// <param name="mainConcept">Concep du rapport</param>
        /// <param name="selectedConcept">Concept de départ</param>
        /// <param name="currentSelectedIds">La liste des séléction  </param>
        /// <param name="orderBy">Tri à effectuer </param>
        /// <param name="connect">La connexion</param>
        /// <returns>The list of the selected ids</returns>
        public static List<Guid> GetMainConceptIds(ReportConceptKinds mainConcept, ReportConceptKinds selectedConcept, List<Guid> currentSelectedIds, string orderBy, Connect connect = null)
        {
            // Despite its name, the list collects farm third ids or company ids, in the order the
            // rows are read.
            List<Guid> plotIds = new List<Guid>();

            // DalHelper picks the transaction scope option and the local connection from the
            // optional connect argument.
            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connect2 = DalHelper.GetConnectLocal(connect);

                //Cas des rapports parcelles auxquels on sélectionne des exploitations
                if (mainConcept == ReportConceptKinds.Farm && selectedConcept == ReportConceptKinds.CadastralPlot && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    // Only EXPLOIT_IDT is read. SQL Server requires ORDER BY items of a SELECT
                    // DISTINCT to appear in the select list, so an appended sort can only use
                    // these columns.
                    string query = $@"SELECT DISTINCT
                                                    PV.Third.Id             AS EXPLOIT_IDT,
                                                    PV.Third.Name           AS EXPLOIT_NOM,
                                                    PV.FarmGroup.Name       AS EXPLOIT_RAISONSOCIALE,
                                                    CompanyThird.Name       AS EXPLOIT_NOMSOCIETE
                                        FROM
                                            PV.Third 
                                                INNER JOIN PV.CadastralPlot ON (PV.CadastralPlot.DomainId = PV.Third.DomainId AND PV.CadastralPlot.FarmId = PV.Third.Id)
                                                INNER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Third.DomainId AND PV.Farm.FarmId = PV.Third.Id)
                                                INNER JOIN PV.FarmGroup ON (PV.FarmGroup.DomainId = PV.Third.DomainId AND PV.FarmGroup.Id = PV.Farm.FarmGroupId)
                                                LEFT OUTER JOIN  PV.Third AS CompanyThird ON (CompanyThird.DomainId = PV.Third.DomainId AND CompanyThird.Id = PV.FarmGroup.CompanyId)
                                        WHERE
                                             (PV.CadastralPlot.DomainId = @DomainId) AND (PV.CadastralPlot.Id IN (SELECT Id FROM @CadastralPlotIds)) ";
                    // orderBy is appended verbatim, so it must be empty or text that is valid at
                    // the end of this query.
                    query += orderBy;

                    SqlCommand command = connect2.CreateSqlCommand(query);
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The selected ids go in as a table-valued parameter, read through SELECT Id
                    // FROM @CadastralPlotIds.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CadastralPlotIds", currentSelectedIds));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid? id = SqlQueryService.GetGuidFromDataReader(reader, "EXPLOIT_IDT");

                            plotIds.Add(id.Value);
                        }
                    }
                }

                //Cas des rapport parcelles où on selectionne directement une societé
                if (mainConcept == ReportConceptKinds.Company && selectedConcept == ReportConceptKinds.CadastralPlot && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    string query = $@"SELECT
                                            FarmGroup.CompanyId as COMPANY_IDT
                                    FROM
                                            PV.CadastralPlot as CadastralPlot
                                            INNER JOIN
                                            PV.Farm as Farm
                                                ON (CadastralPlot.DomainId = Farm.DomainId AND CadastralPlot.FarmId = Farm.FarmId)
                                            INNER JOIN
                                            PV.FarmGroup as FarmGroup
                                                ON (Farm.DomainId = FarmGroup.DomainId AND Farm.FarmGroupId = FarmGroup.Id)
                                    WHERE
                                            CadastralPlot.DomainId = @DomainId
                                            AND
                                            CadastralPlot.Id IN (SELECT Id FROM @CadastralPlotIds)
                        ";

                    SqlCommand command = connect2.CreateSqlCommand(query);

                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CadastralPlotIds", currentSelectedIds));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid? oId = SqlQueryService.GetGuidFromDataReader(reader, "COMPANY_IDT");
                            plotIds.Add(oId.Value);
                        }
                    }
                }
            }
            // The result is empty, never null, when no branch matched or no ids were selected.
            return plotIds;
        }

        /// <summary>
        /// Reset the document parameters
        /// </summary>
        /// <param name="documentParameters">Documents parameters</param>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // The base runs first, then SpecificParameters is replaced by an empty
            // CadastralPlotSelectionDocumentParameters.
            base.InitParameters(documentParameters);
            SpecificParameters = new CadastralPlotSelectionDocumentParameters();
        }
    }
}
