/*
 * Base for reports whose selection is a set of spreading units, with the farm as the possible root
 * iteration. On its first call only, InitIterationParametersDic builds the spreading-unit and
 * spreading-unit calculated-property entries. InitSelection adds to the base selection the farms
 * that own the selected spreading units. These farms are found by a SQL query in GetMainConceptIds
 * and sorted like the main iteration when that iteration is the one being selected.
 * NeedIterationData serves each data request from the report engine, creating a farm iteration
 * request for a root farm iteration and passing it the shared dictionary, connection and selected
 * ids.
 */
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.SpreadingUnitSelection
{
    /// <summary>
    /// Abstract document SpreadingUnit Selection reporting request
    /// </summary>
    public abstract class SpreadingUnitSelectionReportingRequest : ReportingRequestBase
    {
        #region Constructors
        protected SpreadingUnitSelectionReportingRequest()
        {
            // This concept kind is the key for the selected-concept lookup and is checked by
            // GetMainConceptIds.
            CurrentConceptKind = ReportConceptKinds.SpreadingUnitSelection;
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Method triggered when data is needed for the main iteration
        /// </summary>
        public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            // The base result is ignored; this override always returns true.
            base.NeedIterationData(sender, e);

            // Only a farm iteration without a parent creates a new request; other iterations go to
            // the IterationRequest already held, if any.
            if (e.Iteration.Name == FarmIterationRequest.StaticName
            && e.Iteration.ParentIteration == null)
            {
                //Init iteration parameters
                IterationRequest = new FarmIterationRequest();
                IterationRequest.SelectedIds = this.SelectedIds;

                IterationParametersBase parameters;
                // The parameters stay null when no farm entry exists, and the dictionary built in
                // this class has none.
                this.IterationParametersDic.TryGetValue(FarmIterationRequest.StaticName, out parameters);
                IterationRequest.IterationParameters = (FarmIterationParameters)parameters;
            }

            //Init need
            if (IterationRequest != null)
            {
                // Reassigned on every call, so a held request always sees the current dictionary,
                // connection and data-context name.
                IterationRequest.IterationParametersDic = this.IterationParametersDic;
                IterationRequest.Connect = this.Connect;
                IterationRequest.ReportingRequest = this;
                IterationRequest.DataContextIterationName = this.DataContextIterationName;

                IterationRequest.NeedIterationData(sender, e);
            }
            return true;
        }

        /// <summary>
        /// Init iteration parameters dictionary
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // Builds only while the dictionary is null, so a repeated call neither adds nor
            // duplicates keys.
            if (IterationParametersDic == null)
            {
                IterationParametersDic = new Dictionary<string, IterationParametersBase>();

                // The spreading-unit entry filters on the current selected ids and takes sort
                // columns only from a concept entry that holds them.
                SpreadingUnitIterationParameters spreadingUnitIterationParameters = new SpreadingUnitIterationParameters() { SelectedIds = CurrentSelectedIds };
                SelectedConceptParameters sortedColumns;
                if (DocumentParameters.SelectedConceptDictionary.TryGetValue(CurrentConceptKind, out sortedColumns) && sortedColumns.SortedColumns != null)
                {
                    spreadingUnitIterationParameters.SortedColumns = sortedColumns.SortedColumns;
                }
                IterationParametersDic.Add(SpreadingUnitIterationRequest.StaticName, spreadingUnitIterationParameters);

                // SelectedIds come from the same entry, and stay null when TryGetValue found no entry
                // for this concept kind.
                IterationParametersDic.Add(
                    SpreadingUnitCalculatedPropertiesIterationRequest.StaticName,
                    new SpreadingUnitCalculatedPropertiesIterationParameters()
                    {
                        SelectedSpreadingUnitIds = sortedColumns != null ? sortedColumns.SelectedIds : null
                    });
            }
        }
        #endregion
        #region Document specific overrides
        /// <summary>
        /// Init MainConcept
        /// </summary>
        public override void InitMainIterationConcept(Iteration iteration)
        {
            // Any main iteration other than the farm gives None, which makes GetMainConceptIds
            // return an empty list.
            if (MainIterationName == FarmIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.FarmMainIteration;
            }
            else
            {
                MainIterationConcept = ReportConceptKinds.None;
            }
        }
        #endregion

        /// <summary>
        /// Init selection
        /// </summary>
        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
            // Stays empty unless the iteration being selected is the main iteration; in that case
            // its sort descriptions become the ORDER BY text appended to the farm query.
            string currentOrderByInMainSQLQuery = "";
            List<Guid> ids = InitSelectionBase(documentParameters, iteration);
            // A null base selection stops here without setting SelectedIds.
            if (ids == null)
            {
                return;
            }

            if (iteration.Name == MainIterationName)
            {
                currentOrderByInMainSQLQuery = IterationRequestBase.GetOrderBy(iteration.SortDescriptions, null, null);
            }

            // Farms are found from the selected spreading units themselves, not from the filter's
            // farm ids as in the harvest variant.
            List<Guid> conceptIds = GetMainConceptIds(MainIterationConcept, CurrentConceptKind, CurrentSelectedIds, currentOrderByInMainSQLQuery, Connect);
            if (conceptIds != null)
            {
                ids.AddRange(conceptIds);
            }
            SelectedIds = ids;
        }

        /// <summary>
        /// Returns the farms that own the selected spreading units in the current domain. The list
        /// stays empty unless the main concept is the farm, the selected concept is the
        /// spreading-unit selection and at least one id is selected. For example, three selected
        /// units on two farms, each farm with a single group and company, give two ids.
        /// </summary>
        static public List<Guid> GetMainConceptIds(ReportConceptKinds mainConcept, ReportConceptKinds selectedConcept, List<Guid> currentSelectedIds, string orderBy, Progiciel.Data.Connect connect = null)
        {
            List<Guid> mainConceptIds = new List<Guid>();
            // The scope option and the local connection are derived from the optional connection
            // passed in.
            using (var scope = Data.TransactionScopeHelper.GetNewTransactionScope(Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                Progiciel.Data.Connect connectLocal = Common.DalTools.DalHelper.GetConnectLocal(connect);

                // ----- Business rule -----
                //RM :  Pour trouver l'exploitation probable (FARMNAMFAULT) en utilisant les parcelles
                //      Ou pour forcer l'utilisateur a spécifier une exploitation (Carto pour l'instant)
                //      Il faut que l'exploitation soit dans les filtres
                //      Donc:
                //      FilterId = MaintIterationConceptID.MaintIterationConceptID
                //      Sélectionné = Selec.reportingconceptID

                //MaintIterationConceptID: The main iteration must be the farm
                if (
                    mainConcept == ReportConceptKinds.FarmMainIteration
                    && selectedConcept == ReportConceptKinds.SpreadingUnitSelection
                    //AND: The concept needs ids
                    && currentSelectedIds != null
                    && currentSelectedIds.Count > 0
                )
                {
                    // Définition de la requête SQL
                    string sqlQuery = @"SELECT DISTINCT
                                                    PV.Third.Id             AS EXPLOIT_IDT,
                                                    PV.Third.Name           AS EXPLOIT_NOM,
                                                    PV.FarmGroup.Name       AS EXPLOIT_RAISONSOCIALE,
                                                    CompanyThird.Name       AS EXPLOIT_NOMSOCIETE
                                        FROM
                                            PV.Third 
                                                INNER JOIN PV.SpreadingUnit ON (PV.SpreadingUnit.DomainId = PV.Third.DomainId AND PV.SpreadingUnit.FarmId = PV.Third.Id)
                                                INNER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Third.DomainId AND PV.Farm.FarmId = PV.Third.Id)
                                                INNER JOIN PV.FarmGroup ON (PV.FarmGroup.DomainId = PV.Third.DomainId AND PV.FarmGroup.Id = PV.Farm.FarmGroupId)
                                                LEFT OUTER JOIN  PV.Third AS CompanyThird ON (CompanyThird.DomainId = PV.Third.DomainId AND CompanyThird.Id = PV.FarmGroup.CompanyId)
                                        WHERE
                                             (PV.SpreadingUnit.DomainId = @DomainId) AND (PV.SpreadingUnit.Id IN (SELECT Id FROM @SpreadingUnitIds)) ";
                    // The ORDER BY text is appended directly after the WHERE clause, so it must be
                    // empty or a complete clause. With SELECT DISTINCT, the ordering columns must
                    // appear in the select list. The inner joins drop units whose farm has no
                    // matching Third, Farm or FarmGroup row, while the company name may be null
                    // through the left join.
                    sqlQuery += orderBy;
                    using (var sqlCommand = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        // The domain id and the selected ids, passed as a table-valued parameter,
                        // are the query's only inputs.
                        sqlCommand.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@SpreadingUnitIds", currentSelectedIds));

                        using (var reader = sqlCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Only EXPLOIT_IDT is read, and the other selected columns are not
                                // used here. A farm repeats only if it joins to more than one
                                // group or company combination.
                                mainConceptIds.Add(Common.DalTools.SqlQueryService.GetGuidFromDataReader(reader, "EXPLOIT_IDT"));
                            }
                        }
                    }
                }
            }
            return mainConceptIds;
        }

    }
}
