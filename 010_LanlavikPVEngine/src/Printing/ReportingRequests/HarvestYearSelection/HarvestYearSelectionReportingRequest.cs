/*
 * Drives harvest-year printed reports. The constructor marks harvest years as the selected
 * concept, InitIterationParametersDic seeds parameter sets keyed by iteration request name, and
 * InitSelection builds SelectedIds by filtering the chosen ids through the database for the
 * current domain. When the reporting engine asks for data, NeedIterationData builds a harvest-year
 * request for the root harvest-year iteration, hands it the shared dictionary, connection and
 * selection, and lets it fill the event. SelectedIds and IterationParametersDic must be ready
 * before the first NeedIterationData call. InitMainIterationConcept decides which concept
 * GetMainConceptIds receives.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using PV.Engine.Entities.Printing.IterationParameters;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using System.Data;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.HarvestYearSelection
{
    public abstract class HarvestYearSelectionReportingRequest : ReportingRequestBase
    {
        #region Iteration

        protected HarvestYearSelectionReportingRequest()
        {
            // GetMainConceptIds only queries when the selected concept is HarvestYear, so
            // InitSelection reaches the database filter only because this value is set.
            CurrentConceptKind = ReportConceptKinds.HarvestYear;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            base.NeedIterationData(sender, e);
            // Only the root harvest-year iteration gets a fresh request. A nested iteration of the
            // same name, or any other name, reuses whatever IterationRequest holds after the base
            // call.
            if (e.Iteration.Name == HarvestYearIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new HarvestYearIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                // TryGetValue leaves temp null when there is no entry, and casting null succeeds,
                // so the request then runs without parameters.
                IterationParametersDic.TryGetValue(HarvestYearIterationRequest.StaticName, out IterationParametersBase temp);
                IterationRequest.IterationParameters = (HarvestYearIterationParameters)temp;                
            }
            // Shared state is copied onto the request on every call before delegating, so a
            // request created earlier still reads the current dictionary and connection.
            if (IterationRequest != null)
            {
                IterationRequest.IterationParametersDic = IterationParametersDic;
                IterationRequest.Connect = Connect;
                IterationRequest.ReportingRequest = this;
                IterationRequest.DataContextIterationName = DataContextIterationName;

                IterationRequest.NeedIterationData(sender, e);
            }
            return true;
        }
        #endregion

        #region Init

        public override void InitIterationParametersDic()
        {
            // The dictionary is built only once. Later calls, including derived overrides that
            // call this first, keep the existing entries and may replace them.
            if (IterationParametersDic == null)
            {
                IterationParametersDic = new Dictionary<string, IterationParametersBase>();
                IterationParametersDic.Add(
                                    HarvestYearIterationRequest.StaticName,
                                    new HarvestYearIterationParameters
                                        {
                                        SelectedIds = CurrentSelectedIds,
                                        
                                    });
                IterationParametersDic.Add(
                                  DomainCalculatedPropertiesIterationRequest.StaticName,
                                  new DomainCalculatedPropertiesIterationParameters
                                      {
                                          HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                      });
            }
        }

        public override void InitMainIterationConcept(Iteration iteration)
        {
            // Maps the main iteration's name to the concept later passed as mainConcept. Unknown
            // names give None, which makes GetMainConceptIds return an empty list.
            if (MainIterationName == HarvestYearIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.HarvestYear;
            }
            else if (MainIterationName == FarmIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.FarmConcept;
            }
            else if (MainIterationName == ActionIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.Action;
            }
            else
            {
                MainIterationConcept = ReportConceptKinds.None;
            }
        }

        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
            var orderBy = string.Empty;
            var currentSelectedIds = InitSelectionBase(documentParameters, iteration);

            // A null result from InitSelectionBase ends the method and leaves SelectedIds as it
            // was.
            if (currentSelectedIds == null)
            {
                return;
            }

            // The sort clause is added only when this iteration is the report's main iteration;
            // otherwise the query runs with nothing after the WHERE clause.
            if (iteration.Name == MainIterationName)
            {
                orderBy += IterationRequestBase.GetOrderBy(iteration.SortDescriptions);
            }

            var mainConceptIds = GetMainConceptIds(MainIterationConcept, CurrentConceptKind, CurrentSelectedIds, orderBy, documentParameters, Connect);
            if (mainConceptIds != null)
            {
                // Query results are appended after any ids the list from InitSelectionBase already
                // holds.
                currentSelectedIds.AddRange(mainConceptIds);
            }

            SelectedIds = currentSelectedIds;
        }

        /// <summary>
        /// Returns ids only for the harvest-year/harvest-year pair with at least one selected id;
        /// every other case yields an empty list, never null. Example: if three harvest years are
        /// selected and two belong to the current domain, the result holds those two ids.
        /// </summary>
        public static List<Guid> GetMainConceptIds(
                        ReportConceptKinds mainConcept,
                        ReportConceptKinds selectedConcept,
                        List<Guid> currentSelectedIds,
                        string orderBy,
                        DocumentParametersBase documentParameters,
                        Connect connect = null)
        {
            var mainConceptIds = new List<Guid>();

            using (var ts = TransactionScopeHelper.GetNewTransactionScope(PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                if (mainConcept == ReportConceptKinds.HarvestYear && selectedConcept == ReportConceptKinds.HarvestYear)
                {
                    if (currentSelectedIds != null && currentSelectedIds.Count > 0)
                    {
                        // DISTINCT plus the domain test keeps only selected ids that exist in the
                        // current domain. The selected ids are passed as a table parameter, which
                        // the IN subquery reads.
                        var sqlHarvest = @"SELECT DISTINCT
                                            PV.HarvestYear.Id     AS CAMPAGNE_IDT
                                        FROM
                                            PV.HarvestYear  
                                        WHERE
                                           PV.HarvestYear.DomainId = @DomainId
                                           AND
                                           PV.HarvestYear.Id IN (SELECT Id FROM @HarvestYearIds) ";
                        // orderBy is appended as raw text after the WHERE clause, so it must be
                        // empty or a complete clause that is valid in that position.
                        sqlHarvest += orderBy;
                        var sqlCommandHarvest = connectLocal.CreateSqlCommand(sqlHarvest);

                        sqlCommandHarvest.Parameters.Clear();
                        sqlCommandHarvest.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommandHarvest.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", currentSelectedIds));
                        using (var sqlDataReaderS = sqlCommandHarvest.ExecuteReader(CommandBehavior.Default))
                        {
                            while (sqlDataReaderS.Read())
                            {
                                var campagneIdt = SqlQueryService.GetGuidFromDataReader(sqlDataReaderS, "CAMPAGNE_IDT");
                                // Rows whose id column reads as null are skipped.
                                if (campagneIdt != null)
                                {
                                    mainConceptIds.Add((Guid)campagneIdt);
                                }
                            }
                            sqlDataReaderS.Close();
                        }
                    }
                }
            }
                return mainConceptIds;
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // The base initialisation runs first; its SpecificParameters is then replaced with the
            // harvest-year type.
            base.InitParameters(documentParameters);
            SpecificParameters = new HarvestYearSelectionDocumentParameters();
        }
        #endregion
    }
}
