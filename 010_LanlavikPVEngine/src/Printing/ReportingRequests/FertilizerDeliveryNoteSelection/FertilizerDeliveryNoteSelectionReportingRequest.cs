/*
 * Prepares reports over selected fertilizer delivery notes. InitParameters installs empty specific
 * parameters, and InitIterationParametersDic builds one note iteration entry with the default
 * harvest year, the selection and any saved sort. InitSelection re-reads the selected notes
 * through GetMainConceptIds and keeps each id once. During report filling, NeedIterationData
 * creates a note iteration request for the top-level note iteration. It then forwards data
 * requests, with the shared dictionary and connection, to the current iteration request.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FertilizerDeliveryNoteSelection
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
    using System.Linq;

    public abstract class FertilizerDeliveryNoteSelectionReportingRequest : ReportingRequestBase
    {
        protected FertilizerDeliveryNoteSelectionReportingRequest()
        {
            // CurrentConceptKind is fixed to FertilizerDeliveryNote, which InitSelection passes to
            // GetMainConceptIds as the selected concept.
            this.CurrentConceptKind = ReportConceptKinds.FertilizerDeliveryNote;
        }

        /// <summary>
        /// On déclenche le traitement d'initilisation que lorsque l'itération est la requête maitre
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // The method returns true whatever the base call or the forwarded request do.
            base.NeedIterationData(sender, e);
            // Only a top-level iteration named for delivery notes creates a new request. Nested
            // iterations reuse the current IterationRequest, so they see the same selection and
            // parameters.
            if (e.Iteration.Name.Equals(FertilizerDeliveryNoteIterationRequest.StaticName) && e.Iteration.ParentIteration == null)
            {
                this.IterationRequest = new FertilizerDeliveryNoteIterationRequest();
                IterationRequest.SelectedIds = this.SelectedIds;
                IterationParametersBase iterationParameters;
                this.IterationParametersDic.TryGetValue(FertilizerDeliveryNoteIterationRequest.StaticName, out iterationParameters);

                // A missing dictionary entry leaves the request with null parameters.
                IterationRequest.IterationParameters = (FertilizerDeliveryNoteIterationParameters)iterationParameters;
            }

            // The wiring is refreshed on every call before delegating, so the request always uses
            // this object's current dictionary, connection and data context name.
            if (this.IterationRequest != null)
            {
                IterationRequest.IterationParametersDic = IterationParametersDic;
                IterationRequest.Connect = this.Connect;
                IterationRequest.ReportingRequest = this;
                IterationRequest.DataContextIterationName = this.DataContextIterationName;
                IterationRequest.NeedIterationData(sender, e);
            }

            return true;
        }

        /// <summary>
        /// On initialise le dictionnaire des parametres via les valeurs par défaut du document à supprimer
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // Built only on the first call; later calls keep the existing dictionary.
            if (this.IterationParametersDic == null)
            {
                this.IterationParametersDic = new Dictionary<string, IterationParametersBase>();

                SelectedConceptParameters selectedParameters;

                this.DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.FertilizerDeliveryNote, out selectedParameters);
                // Both branches build the same entry; only this one also sets SortedColumns from
                // the saved selection parameters.
                if (selectedParameters != null && selectedParameters.SortedColumns != null)
                {
                    this.IterationParametersDic.Add(FertilizerDeliveryNoteIterationRequest.StaticName,
                        new FertilizerDeliveryNoteIterationParameters
                        {
                            HarvestYearId = new Guid?(DocumentParameters.DefaultFilterSettings.HarvestYearId),
                            SelectedIds = CurrentSelectedIds,
                            SortedColumns = selectedParameters.SortedColumns,
                        });
                }
                else
                {
                    IterationParametersDic.Add(FertilizerDeliveryNoteIterationRequest.StaticName, new FertilizerDeliveryNoteIterationParameters
                    {
                        HarvestYearId = new Guid?(DocumentParameters.DefaultFilterSettings.HarvestYearId),
                        SelectedIds = CurrentSelectedIds,
                    });
                }
            }
        }

        /// <summary>
        /// Initialisation des concepts maitres pour chaque requête maitre des itérations
        /// </summary>
        public override void InitMainIterationConcept(Reporting.Data.ReportDescription.Iteration iteration)
        {
            // Any main iteration other than the delivery note one leaves 0, for which
            // GetMainConceptIds returns an empty list.
            this.MainIterationConcept = 0;
            if (this.MainIterationName.Equals(FertilizerDeliveryNoteIterationRequest.StaticName))
            {
                this.MainIterationConcept = ReportConceptKinds.FertilizerDeliveryNote;
            }
        }

        /// <summary>
        /// Initialise les parcelles selectionnées, la liste complète des id parcelles sera SelectedIds+PlotsIds
        /// </summary>
        public override void InitSelection(DocumentParametersBase documentParameters, Reporting.Data.ReportDescription.Iteration iteration)
        {
            string orderBy = "";

            List<Guid> currentSelectedIds = this.InitSelectionBase(documentParameters, iteration);
            if (currentSelectedIds == null)
            {
                return;
            }

            // Sorting applies only when this iteration is the main one.
            if (iteration.Name.Equals(MainIterationName))
            {
                orderBy += IterationRequestBase.GetOrderBy(iteration.SortDescriptions, null, null);
            }

            List<Guid> mainConceptIds = GetMainConceptIds(MainIterationConcept, this.CurrentConceptKind, CurrentSelectedIds, orderBy, this.Connect);

            if (mainConceptIds != null)
            {
                currentSelectedIds.AddRange(mainConceptIds);
            }

            // Distinct keeps the first occurrence of each id, so query results already in the base
            // list do not move. For example, base [A, B] plus query [B, A] gives [A, B].
            SelectedIds = currentSelectedIds.Distinct().ToList();

        }


        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            // Base setup runs first; the empty document parameters then replace whatever it put in
            // SpecificParameters.
            SpecificParameters = new FertilizerDeliveryNoteSelectionDocumentParameters();
        }

        /// <summary>
        /// Re-reads the selected ids from the database, keeping only notes in the current domain
        /// and ordering them by orderBy. It returns an empty list unless both concepts are
        /// FertilizerDeliveryNote and at least one id is selected.
        /// </summary>
        public static List<Guid> GetMainConceptIds(ReportConceptKinds mainConcept, ReportConceptKinds selectedConcept, List<Guid> currentSelectedIds, string orderBy, Connect connect = null)
        {
            Guid? idt = null;

            List<Guid> fertilizerDeliveryNoteIds = new List<Guid>();

            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connect2 = DalHelper.GetConnectLocal(connect);

                if (mainConcept == ReportConceptKinds.FertilizerDeliveryNote && selectedConcept == ReportConceptKinds.FertilizerDeliveryNote && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    string query = $@"SELECT DISTINCT
                                            PV.FertilizerDeliveryNote.Id     AS BORDEREAU_LIVRAISON_EFFLUENT_IDT
                                        FROM
                                            PV.FertilizerDeliveryNote  
                                        WHERE
                                           PV.FertilizerDeliveryNote.DomainId = @DomainId
                                           AND
                                           PV.FertilizerDeliveryNote.Id IN (SELECT Id FROM @FertilizerDeliveryNoteIds) ";
                    // orderBy is appended verbatim and must be empty or valid at the end of the
                    // query.
                    query += orderBy;

                    SqlCommand command = connect2.CreateSqlCommand(query);
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The selected ids go in as a table-valued parameter, queried through SELECT
                    // Id FROM.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerDeliveryNoteIds", currentSelectedIds));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            idt = SqlQueryService.GetGuidFromDataReader(reader, "BORDEREAU_LIVRAISON_EFFLUENT_IDT");
                            fertilizerDeliveryNoteIds.Add(idt.Value);
                        }
                    }
                }
            }

            return fertilizerDeliveryNoteIds;
        }
    }
}
