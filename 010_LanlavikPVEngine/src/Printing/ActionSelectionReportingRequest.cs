/*
 * Prepares the data queries for reports built on a selection of actions, and turns that selection
 * into the ids of whatever concept the report's main iteration walks over. InitParameters installs
 * the specific parameters, which InitIterationParametersDic then casts and reads while building
 * one parameter object per iteration request, keyed by that request's static name.
 * InitMainIterationConcept maps the main iteration's name to a concept kind. InitSelection uses
 * that kind with CurrentSelectedIds to call GetMainConceptIds, which runs the matching SQL and
 * appends the resulting ids to the base selection. FilterCurrentSelectedIdsFrom narrows
 * CurrentSelectedIds in place to the actions of one farm. So InitParameters must run before
 * InitIterationParametersDic, and InitMainIterationConcept before InitSelection.
 */
namespace Lanlavik.PV.Engine.Printing
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Transactions;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Printing;
    using global::PV.Engine.Entities.Printing;
    using global::PV.Engine.Entities.Printing.IterationParameters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.PV.Engine.Printing.IterationRequests;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Reporting.Data.ReportDescription;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Ajoute:
    /// 
    /// * des classes utilitaires statiques sur la sélection de données pour les rapports fondés sur la sélection de travaux.
    /// </summary>
    public abstract class ActionSelectionReportingRequest : ReportingRequestBase
    {
        /// <summary>
        /// Etablit la liste des paramètres à utiliser lors de la génération des requêtes.
        /// En l'absence de paramètre spécifique, on en lance une série de base.
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // The dictionary is built only once; later calls keep it as is, so document parameters
            // changed after the first call are not read again here.
            if (this.IterationParametersDic == null)
            {
                this.IterationParametersDic = new Dictionary<string, IterationParametersBase>();

                // The cast needs SpecificParameters to be an ActionSelectionDocumentParameters, as
                // InitParameters sets it, and any other type throws InvalidCastException. A null
                // value casts to null and only fails when it is read for the harvest entry further
                // down.
                var documentParametersFromFieldSelection = (ActionSelectionDocumentParameters)this.SpecificParameters;

                var actionIterationParameters = new ActionIterationParameters();
                actionIterationParameters.SelectedIds = this.CurrentSelectedIds;
                // The harvest year comes from the document's default filter; the same value feeds
                // every entry below that has a HarvestYearId, wrapped as nullable or not.
                actionIterationParameters.HarvestYearId = new Guid?(this.DocumentParameters.DefaultFilterSettings.HarvestYearId);

                SelectedConceptParameters selectedConceptParameters;
                // Sort columns are looked up for the concept currently selected, so the action
                // iteration follows the sorting chosen for that concept. TryGetValue leaves the
                // default value in the out variable when the kind has no entry.
                this.DocumentParameters.SelectedConceptDictionary.TryGetValue(this.CurrentConceptKind, out selectedConceptParameters);
                if (selectedConceptParameters.SortedColumns != null)
                {
                    // Sort columns are copied only when some are set, so a null keeps whatever
                    // default ActionIterationParameters already has.
                    actionIterationParameters.SortedColumns = selectedConceptParameters.SortedColumns;
                }

                // Keys are the static names of the iteration requests, so each request looks up
                // its own parameters by name. Add throws ArgumentException if two entries ever
                // share a name.
                this.IterationParametersDic.Add(ActionIterationRequest.StaticName, actionIterationParameters);

                // The crop, crop action, crop action calculated properties and crop action supply
                // entries all get the same harvest year and the same selected ids as the action
                // entry.
                this.IterationParametersDic.Add(
                    CropIterationRequest.StaticName,
                    new CropIterationParameters
                    {
                        HarvestYearId = new Guid?(this.DocumentParameters.DefaultFilterSettings.HarvestYearId),
                        SelectedIds = this.CurrentSelectedIds
                    });
                this.IterationParametersDic.Add(
                    CropActionIterationRequest.StaticName,
                    new CropActionIterationParameters
                    {
                        HarvestYearId = new Guid?(this.DocumentParameters.DefaultFilterSettings.HarvestYearId),
                        SelectedIds = this.CurrentSelectedIds
                    });
                // Besides year and ids, this entry needs the drench volume unit conversion from
                // the unique-field parameters, as does the plot action calculated properties entry
                // below.
                this.IterationParametersDic.Add(
                    CropActionCalculatedPropertiesIterationRequest.StaticName,
                    new CropActionCalculatedPropertiesIterationParameters
                    {
                        HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                        SelectedIds = this.CurrentSelectedIds, 
                        DrenchVolumeUnitConversion = this.DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnitConversion
                    });
                this.IterationParametersDic.Add(
                    CropActionSupplyIterationRequest.StaticName,
                    new CropActionSupplyIterationParameters
                    {
                        HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                        SelectedIds = this.CurrentSelectedIds
                    });

                // Action statuses are passed as integers: each enum value's string form is read
                // through EnumHelperPV and parsed with the invariant culture, and a non-numeric
                // string would throw FormatException. This entry sets no harvest year or selected
                // ids and fixes the undersown flag at 0.
                this.IterationParametersDic.Add(
                    PlotActionIterationRequest.StaticName,
                    new PlotActionIterationParameters
                    {
                        ActionStatusIds = new List<int>
                            {
                                Convert.ToInt32(
                                    EnumHelperPV.StringValueOf(ActionStatuses.ExecutedOrder), CultureInfo.InvariantCulture), 
                                Convert.ToInt32(
                                    EnumHelperPV.StringValueOf(ActionStatuses.Scheduled), CultureInfo.InvariantCulture)
                            }, 
                        IsUndersownActionIncluded = 0
                    });

                // The supply entry, like the action total supply entry below, carries only the
                // harvest year and no selected ids.
                this.IterationParametersDic.Add(
                    SupplyIterationRequest.StaticName,
                    new SupplyIterationParameters
                    {
                        HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

                // The plot-action support supply entry and its calculated-properties entry fix
                // IsUndersownActionIncluded at 0, whatever the specific parameters hold.
                this.IterationParametersDic.Add(
                    PlotActionSupportSupplyIterationRequest.StaticName,
                    new PlotActionSupportSupplyIterationParameters
                    {
                        IsUndersownActionIncluded = 0, 
                        HarvestYearId = new Guid?(this.DocumentParameters.DefaultFilterSettings.HarvestYearId)
                    });

                this.IterationParametersDic.Add(
                    PlotActionSupportSupplyCalculatedPropertiesIterationRequest.StaticName,
                    new PlotActionSupportSupplyCalculatedPropertiesIterationParameters()
                        {
                            IsUndersownActionIncluded = 0, 
                            HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId
                        });

                // The fully qualified name fixes which
                // PlotActionCalculatedPropertiesIterationParameters type is used, as two
                // iteration-parameter namespaces are imported.
                this.IterationParametersDic.Add(
                    PlotActionCalculatedPropertiesIterationRequest.StaticName,
                    new global::PV.Engine.Entities.Printing.IterationParameters.PlotActionCalculatedPropertiesIterationParameters()
                        {
                            DrenchVolumeUnitConversion =
                                this.DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnitConversion, 
                            HarvestYearId =
                                new Guid?(this.DocumentParameters.DefaultFilterSettings.HarvestYearId), 
                            IsUndersownActionIncluded = 0
                        });

                // This is the only entry that takes the undersown flag from the specific
                // parameters. InitParameters sets that flag to 0, so it differs from the fixed
                // zeros elsewhere only if SpecificParameters is changed in between.
                this.IterationParametersDic.Add(
                    PlotActionSupportHarvestIterationRequest.StaticName,
                    new PlotActionSupportHarvestIterationParameters
                    {
                        IsUndersownActionIncluded = documentParametersFromFieldSelection.IsUndersownActionIncluded
                    });

                this.IterationParametersDic.Add(
                    ActionTotalSupplyIterationRequest.StaticName,
                    new ActionTotalSupplyIterationParameters
                    {
                        HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId
                    });

                // As in the other calculated-property entries, the undersown flag is fixed at 0
                // here.
                this.IterationParametersDic.Add(
                    ActionTotalSupplyCalculatedPropertiesIterationRequest.StaticName,
                    new ActionTotalSupplyCalculatedPropertiesIterationParameters
                    {
                        HarvestYearId = new Guid?(this.DocumentParameters.DefaultFilterSettings.HarvestYearId), 
                        IsUndersownActionIncluded = 0
                    });

                // The equipment and good-practice entries are registered with default-constructed
                // parameters; nothing from the document is set on them.
                this.IterationParametersDic.Add(
                    ActionEquipmentIterationRequest.StaticName,
                    new ActionEquipmentIterationParameters());

                this.IterationParametersDic.Add(
                    ActionGoodPracticeIterationRequest.StaticName,
                    new ActionGoodPracticeIterationParameters());
            }
        }

        /// <summary>
        /// Initialise la concept principal de l'itération principale lorsqu'on utilise le choix manuelle
        /// </summary>
        public override void InitMainIterationConcept(Iteration iteration)
        {
            // The main iteration name is compared with each request's static name in turn. A name
            // matching none of them, such as the crop iteration's, gives None, and for None
            // GetMainConceptIds returns an empty list.
            if (this.MainIterationName == CompanyIterationRequest.StaticName)
            {
                this.MainIterationConcept = ReportConceptKinds.Company;
            }
            else if (this.MainIterationName == FarmGroupIterationRequest.StaticName)
            {
                this.MainIterationConcept = ReportConceptKinds.FarmGroup;
            }
            else if (this.MainIterationName == FarmIterationRequest.StaticName)
            {
                this.MainIterationConcept = ReportConceptKinds.Exploitation;
            }
            else if (this.MainIterationName == ActionIterationRequest.StaticName)
            {
                this.MainIterationConcept = ReportConceptKinds.Action;
            }
            else
            {
                this.MainIterationConcept = ReportConceptKinds.None;
            }

            // The data context iteration name is cleared on every call, whichever concept was
            // chosen.
            this.DataContextIterationName = null;
        }

        /// <summary>
        /// Initialise la liste des identifiants de l'itération principale
        /// </summary>
        /// <param name="documentParameters">
        /// The document Parameters.
        /// </param>
        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
            // Starts empty so that only the main iteration gets an ORDER BY clause; for any other
            // iteration the farm query runs unsorted.
            string orderBy = string.Empty;

            // InitSelectionBase gives the base list that the main-concept ids are appended to;
            // null means there is nothing to select.
            List<Guid> localSelectedIds = this.InitSelectionBase(documentParameters, iteration);
            // The cache is replaced before the null check, so every call starts from a fresh plot
            // data cache, even one that returns early.
            this.ReportingDataCache = new ReportingDataCache(new PlotDataCache());

            if (localSelectedIds == null)
            {
                return;
            }

            // The sorting follows the iteration's own sort descriptions. Only the farm query in
            // GetMainConceptIds appends this clause; the other concept queries ignore it.
            if (iteration.Name == this.MainIterationName)
            {
                //gère la requête ORDER BY en fonction des attributs
                orderBy += IterationRequestBase.GetOrderBy(iteration.SortDescriptions, null, null);
            }

            // The source ids are CurrentSelectedIds, not the base list. For example, with main
            // concept FarmGroup, current concept Action and three selected actions spread over two
            // groups, two group ids are appended.
            List<Guid> mainConceptIds = GetMainConceptIds(
                MainIterationConcept, this.CurrentConceptKind, this.CurrentSelectedIds, orderBy, documentParameters, this.Connect);

            // A null can come back only from the Action branch, when CurrentSelectedIds is itself
            // null; it is skipped so the base list is kept unchanged.
            if (mainConceptIds != null)
            {
                localSelectedIds.AddRange(mainConceptIds);
            }

            // SelectedIds is replaced as a whole, not merged with any earlier value.
            this.SelectedIds = localSelectedIds;
        }

        /// <summary>
        /// Détermine la liste des identifiants de l'itération principale en fonction du concept principal et du concept sélectionné.
        /// </summary>
        /// <param name="mainConcept">
        /// The main Concept.
        /// </param>
        /// <param name="selectedConcept">
        /// The selected Concept.
        /// </param>
        /// <param name="currentSelectedIds">
        /// The current Selected Ids.
        /// </param>
        /// <param name="orderBy">
        /// The order By.
        /// </param>
        /// <param name="documentParameters">
        /// The document Parameters.
        /// </param>
        /// <param name="connect">
        /// The connect.
        /// </param>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        public static List<Guid> GetMainConceptIds(
            ReportConceptKinds mainConcept, 
            ReportConceptKinds selectedConcept, 
            List<Guid> currentSelectedIds, 
            string orderBy, 
            DocumentParametersBase documentParameters, 
            Connect connect = null)
        {
            // Starts as an empty list, which is what is returned for any concept pair without a
            // branch below, and for a null or empty selection in a query branch.
            var result = new List<Guid>();

            // The queries run inside a transaction scope built from the connection's scope option,
            // on the local connection obtained from it.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(connect.GetTransactionScopeOption()))
            {
                Connect localConnect = connect.GetConnectLocal();

                //fermme contre intérieur ==> ramène les exploitations sélectionnées
                if (mainConcept == ReportConceptKinds.Exploitation && selectedConcept == ReportConceptKinds.Action)
                {
                    // With no selected actions no query is sent, and the list stays empty.
                    if (currentSelectedIds != null && currentSelectedIds.Count > 0)
                    {
                        // Each selected action is followed through its supports to their plots, to
                        // the farm (third) owning each plot, and then to the farm group. DISTINCT
                        // returns each farm once, so an action over three plots of one farm yields
                        // one row. The company join is outer, so farms whose group's company has
                        // no matching third row are still returned.
                        var sqlText = @"SELECT DISTINCT
                                    PV.Third.Id     AS EXPLOIT_IDT,
                                    PV.Third.Name   AS EXPLOIT_NOM,
                                    PV.FarmGroup.Name       AS EXPLOIT_RAISONSOCIALE,
                                    CompanyThird.Name       AS EXPLOIT_NOMSOCIETE 
                                FROM
                                    PV.Action
                                    INNER JOIN PV.Operation  ON (PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId)                                                                       
                                    INNER JOIN PV.ActionSupport ON  (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) 
                                    INNER JOIN PV.Third ON (PV.Third.DomainId = PV.Action.DomainId AND PV.Third.Id = PV.Plot.FarmId)
                                    INNER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Third.DomainId AND PV.Farm.FarmId = PV.Third.Id)
                                    INNER JOIN PV.FarmGroup ON (PV.FarmGroup.DomainId = PV.Third.DomainId AND PV.FarmGroup.Id = PV.Farm.FarmGroupId)
                                    LEFT OUTER JOIN  PV.Third AS CompanyThird ON (CompanyThird.DomainId = PV.Third.DomainId AND CompanyThird.Id = PV.FarmGroup.CompanyId)
                                   
                                WHERE
                                     (PV.Action.DomainId = @DomainId) AND (PV.Action.Id IN (SELECT Id FROM @ActionIds)) ";

                        // The default-filter farm list is applied only when it is set. This test
                        // is the same as the one that adds the @FarmIds parameter below; both must
                        // change together, or the query refers to an undeclared table variable.
                        if (documentParameters != null && documentParameters.DefaultFilterSettings != null && documentParameters.DefaultFilterSettings.FarmIds != null)
                        {
                            sqlText += @" AND
                                              PV.Third.Id IN (SELECT Id FROM @FarmIds)";
                        }

                        // With SELECT DISTINCT, SQL Server accepts only ORDER BY items found in
                        // the select list, so the sort clause must name these columns or their
                        // aliases.
                        sqlText += orderBy;

                        using (SqlCommand command = localConnect.CreateSqlCommand(sqlText))
                        {
                            command.Parameters.Clear();
                            // Every query is restricted to the current domain, and each join also
                            // matches on DomainId.
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", currentSelectedIds));

                            if (documentParameters != null && documentParameters.DefaultFilterSettings != null && documentParameters.DefaultFilterSettings.FarmIds != null)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", documentParameters.DefaultFilterSettings.FarmIds));
                            }

                            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                            {
                                while (reader.Read())
                                {
                                    // Only the farm id is kept; the name columns the query reads
                                    // are not used here.
                                    Guid? guidId = SqlQueryService.GetGuidFromDataReader(reader, "EXPLOIT_IDT");
                                    result.Add(guidId.Value);
                                }

                                reader.Close();
                            }
                        }
                    }
                }

                //rappel déjà sélectionné
                if (mainConcept == ReportConceptKinds.Action)
                {
                    // Actions are already the selection, so the caller's list itself is returned,
                    // null included, whatever the selected concept; no query runs.
                    result = currentSelectedIds;
                }

                //groupe d'exploitation ==> ramène les groupes d'exploitation des travaux sélectionnés
                if (mainConcept == ReportConceptKinds.FarmGroup && selectedConcept == ReportConceptKinds.Action)
                {
                    if (currentSelectedIds != null && currentSelectedIds.Count > 0)
                    {
                        // Farm groups are read straight from the action's FarmGroupId, without
                        // going through plots; DISTINCT gives one row per group.
                        var sqlText = @"SELECT DISTINCT
                                            PV.Action.FarmGroupId 
                                        FROM
                                            PV.Action
                                        WHERE   
                                            PV.Action.DomainId = @DomainId
                                            AND
                                            PV.Action.Id IN (SELECT Id FROM @ActionIds) ";

                        using (SqlCommand command = localConnect.CreateSqlCommand(sqlText))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", currentSelectedIds));

                            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                            {
                                while (reader.Read())
                                {
                                    Guid? guidId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                    result.Add(guidId.Value);
                                }

                                reader.Close();
                            }
                        }
                    }
                }

                //Société ==> ramène les sociétés appartenant aux travaux  sélectionnés
                if (mainConcept == ReportConceptKinds.Company && selectedConcept == ReportConceptKinds.Action)
                {
                    // Companies are reached through the action's FarmGroupId and that group's
                    // CompanyId, without going through plots.
                    if (currentSelectedIds != null && currentSelectedIds.Count > 0)
                    {
                        // DISTINCT: each company id appears once, however many selected jobs
                        // share it, and a group with a null CompanyId makes .Value
                        // throw.
                        var sqlText = @"SELECT DISTINCT
                                            FarmGroup.CompanyId as COMPANY_IDT
                                        FROM
                                            PV.Action as Action
                                            INNER JOIN
                                            PV.FarmGroup as FarmGroup
                                                ON (Action.DomainId = FarmGroup.DomainId AND Action.FarmGroupId = FarmGroup.Id)
                                        WHERE   
                                            Action.DomainId = @DomainId
                                            AND
                                            Action.Id IN (SELECT Id FROM @ActionIds) ";

                        using (SqlCommand command = localConnect.CreateSqlCommand(sqlText))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", currentSelectedIds));

                            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                            {
                                while (reader.Read())
                                {
                                    Guid? guidId = SqlQueryService.GetGuidFromDataReader(reader, "COMPANY_IDT");
                                    result.Add(guidId.Value);
                                }

                                reader.Close();
                            }
                        }
                    }
                }
            }

            // Ids come back in reader order. For the farm query that order follows orderBy; for
            // the other queries SQL Server gives no guaranteed order.
            return result;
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
            // SpecificParameters is replaced on every call, which resets the undersown flag to 0;
            // this is the object InitIterationParametersDic later casts and reads.
            this.SpecificParameters = new ActionSelectionDocumentParameters() { IsUndersownActionIncluded = (short)0 };
        }

        /// <summary>
        /// Retourne la liste des identifiants de l'entité principale 
        /// </summary>
        /// <param name="groupingConceptId">
        /// The grouping Concept Id.
        /// </param>
        /// <param name="groupingConceptKind">
        /// The grouping Concept Kind.
        /// </param>
        /// <param name="connect">
        /// The connect.
        /// </param>
        public override void FilterCurrentSelectedIdsFrom(Guid groupingConceptId, ReportConceptKinds groupingConceptKind, Connect connect)
        {
            // Narrows CurrentSelectedIds to the selected actions that have at least one plot on
            // the farm groupingConceptId. For any other pair of kinds, or an empty selection,
            // CurrentSelectedIds is left untouched.
            var resultSelectedIds = new List<Guid>();

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(connect.GetTransactionScopeOption()))
            {
                // The query runs on the local connection of the connect argument, not on
                // this.Connect.
                Connect localConnect = connect.GetConnectLocal();

                // For example, with a selection {A1, A2, A3} where only A1 and A3 have plots on
                // farm F, the result is {A1, A3}. An action with plots on several farms stays in
                // the filtered list of each of those farms.
                if (groupingConceptKind == ReportConceptKinds.Exploitation && this.CurrentConceptKind == ReportConceptKinds.Action)
                {
                    if (this.CurrentSelectedIds != null && this.CurrentSelectedIds.Count > 0)
                    {
                        // There is no ORDER BY, so the filtered list has no guaranteed order and
                        // may not keep the order of the original selection.
                        var sqlText = @"SELECT DISTINCT
                                    PV.Action.Id  
                                FROM
                                    PV.Action                                                                     
                                    INNER JOIN PV.ActionSupport ON  (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) 
                                    
                                   
                                WHERE
                                     (PV.Action.DomainId = @DomainId) AND (PV.Plot.FarmId = @FarmId) AND (PV.Action.Id IN (SELECT Id FROM @ActionIds)) ";

                        using (SqlCommand command = localConnect.CreateSqlCommand(sqlText))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", groupingConceptId));
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", this.CurrentSelectedIds));

                            using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                            {
                                while (reader.Read())
                                {
                                    resultSelectedIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                                }

                                // Assigned after the loop, so a farm holding none of the selected
                                // actions leaves an empty list rather than the previous selection.
                                this.CurrentSelectedIds = resultSelectedIds;

                                reader.Close();
                            }
                        }
                    }
                }
            }
        }
    }
}
