/*
 * Prepares farm-selection print jobs for the reporting engine. The constructor marks the current
 * concept as Farm, InitParameters installs the document's specific parameters, and
 * InitIterationParametersDic builds, once, the per-iteration parameter objects keyed by each
 * iteration request's StaticName. InitSelection fills SelectedIds by combining the base selection
 * with ids from GetMainConceptIds, which queries the database for the farms or companies matching
 * the currently selected farm ids. MainIterationConcept, set by InitMainIterationConcept from
 * MainIterationName, decides which of those queries runs, so it must be set before InitSelection.
 * Subclasses call the base InitIterationParametersDic and then adjust or replace entries in the
 * shared dictionary.
 */
namespace Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection
{
    using global::PV.Engine.Entities.Printing;
    using global::PV.Engine.Entities.Printing.DocumentKinds.FarmSelection;
    using global::PV.Engine.Entities.Printing.IterationParameters;
    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Reporting.Data.ReportDescription;
    using IterationParameters;
    using IterationRequests;
    using Microsoft.Data.SqlClient;
    using PV.Common.Printing;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Transactions;
    using BellatroData = Lanlavik.Data;

    /// <summary> Classe générique représentant l'ensemble des documents impression d'un exploitation </summary>
    public abstract class FarmSelectionReportingRequest : ReportingRequestBase
    {
        protected FarmSelectionReportingRequest()
        {
            // Fixing the concept kind here matters: InitIterationParametersDic uses it as the key
            // for the farm iteration's sort settings, and InitSelection passes it to
            // GetMainConceptIds, which only runs a query when the selected concept is Farm.
            this.CurrentConceptKind = ReportConceptKinds.Farm;
        }

        /// <summary>
        /// Initialise  le dictionnaire des itérations pour l'envoie reporting. 
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // The dictionary is built only while it is still null, so a later call, such as a
            // subclass override calling back into this method, leaves existing entries untouched
            // and lets the override change those same objects. Each Add below throws if its key is
            // already present, so every StaticName used here must be distinct, and a subclass must
            // remove a key before adding it again.
            if (this.IterationParametersDic == null)
            {
                this.IterationParametersDic = new Dictionary<string, IterationParametersBase>();
                FarmIterationParameters farmIterationParameters = new FarmIterationParameters();
                // The farm iteration is limited to the currently selected farms and to the default
                // filter's harvest year; it goes into the dictionary later, after the effluent and
                // calculated-property entries. SelectedIds refers to the same list object as
                // CurrentSelectedIds, not a copy, so later changes to that list show through.
                farmIterationParameters.SelectedIds = this.CurrentSelectedIds;
                farmIterationParameters.HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId;
                SelectedConceptParameters selectedConceptParameters;
                //paramètre du filtre de l'itération exploitation
                this.DocumentParameters.SelectedConceptDictionary.TryGetValue(this.CurrentConceptKind, out selectedConceptParameters);
                if (selectedConceptParameters.SortedColumns != null)
                {
                    farmIterationParameters.SortedColumns = selectedConceptParameters.SortedColumns;
                }

                // Despite the variable's name, this holds the EffluentStock concept's settings.
                SelectedConceptParameters convertCurrentPeriodInsertionParameters;
                this.DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.EffluentStock, out convertCurrentPeriodInsertionParameters);

                // The effluent stock iteration gets that concept's sort columns only when both the
                // entry and its columns exist; otherwise it gets just the harvest year.
                if (convertCurrentPeriodInsertionParameters != null && convertCurrentPeriodInsertionParameters.SortedColumns != null)
                {
                    this.IterationParametersDic.Add(EffluentStockIterationRequest.StaticName,
                                                             new EffluentStockIterationParameters()
                                                             {
                                                                 SortedColumns = convertCurrentPeriodInsertionParameters.SortedColumns,
                                                                 HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,

                                                             });
                }
                else
                {
                    this.IterationParametersDic.Add(EffluentStockIterationRequest.StaticName,
                                                    new EffluentStockIterationParameters()
                                                    {
                                                        HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,

                                                    });
                }

                SelectedConceptParameters selectedPlotProperties;
                DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.PlotCriteria, out selectedPlotProperties);
                // Plot criteria chosen by the user restrict the farm calculated properties to
                // those plot ids; with no PlotCriteria entry or no selected ids, the iteration is
                // scoped only by harvest year.
                if (selectedPlotProperties != null && !selectedPlotProperties.SelectedIds.IsNullOrEmpty())
                {
                    this.IterationParametersDic.Add(FarmCalculatedPropertiesIterationRequest.StaticName,
                                                             new FarmCalculatedPropertiesIterationParameters()
                                                             {
                                                                 SelectedPlotIds = selectedPlotProperties.SelectedIds,
                                                                 HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                             });
                }
                else
                {
                    this.IterationParametersDic.Add(FarmCalculatedPropertiesIterationRequest.StaticName,
                                                    new FarmCalculatedPropertiesIterationParameters()
                                                    {
                                                        HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                    });
                }

                // The farm parameters prepared at the start are stored here under the farm
                // iteration's name.
                this.IterationParametersDic.Add(FarmIterationRequest.StaticName, farmIterationParameters);

                // From here most entries carry only the default filter's harvest year, which
                // scopes each of those iterations to one harvest year; entries that set other
                // fields are noted where they appear.
                this.IterationParametersDic.Add(EffluentStockCalculatedPropertiesIterationRequest.StaticName,
                                                new EffluentStockCalculatedPropertiesIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                this.IterationParametersDic.Add(SupplyIterationRequest.StaticName,
                                                new SupplyIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                this.IterationParametersDic.Add(AverageLivestockIterationRequest.StaticName,
                                                new AverageLivestockIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId
                                                });

                this.IterationParametersDic.Add(FodderIterationRequest.StaticName,
                                                new FodderIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });
                this.IterationParametersDic.Add(AverageLivestockFornightIterationRequest.StaticName,
                                                new AverageLivestockFornightIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId
                                                });

                this.IterationParametersDic.Add(EnvironmentalIndicatorsIterationRequest.StaticName,
                                                new EnvironmentalIndicatorsIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                // The farm group equipment and external-third iterations get no harvest year. They
                // are driven only by WithCompanyEquipment or WithCompanyExternalThird set to 1
                // and, for thirds, the ExternalThird kind.
                this.IterationParametersDic.Add(FarmGroupEquipmentIterationRequest.StaticName,
                                                new FarmGroupEquipmentIterationParameters()
                                                {
                                                    WithCompanyEquipment = 1
                                                });

                this.IterationParametersDic.Add(FarmGroupThirdIterationRequest.StaticName,
                                                new FarmGroupThirdIterationParameters()
                                                {
                                                    WithCompanyExternalThird = 1,
                                                    ThirdKinds = Common.Third.ThirdKinds.ExternalThird,
                                                });

                // Supply entries and item supply entries get only the harvest year here;
                // PurchaseReportReportingRequest replaces both with new objects carrying its entry
                // kinds and period.
                this.IterationParametersDic.Add(SupplyEntriesIterationRequest.StaticName,
                                                new SupplyEntriesIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                this.IterationParametersDic.Add(PlotIterationRequest.StaticName,
                                                new PlotIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                this.IterationParametersDic.Add(PACCropIterationRequest.StaticName,
                                                new PACCropIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                this.IterationParametersDic.Add(PACCropCalculatedPropertiesIterationRequest.StaticName,
                                                new PACCropCalculatedPropertiesIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                this.IterationParametersDic.Add(ItemSupplyEntriesIterationRequest.StaticName,
                                                new ItemSupplyEntriesIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                // Besides the harvest year id, this entry gets the harvest year value and the next
                // harvest year's id, with IsUndersownActionIncluded set to 0.
                // NFluxDeclarationReportingRequest later writes its period kind and dates into
                // this same object.
                this.IterationParametersDic.Add(PlotActionSupportSupplyIterationRequest.StaticName,
                                                new PlotActionSupportSupplyIterationParameters()
                                                {
                                                    IsUndersownActionIncluded = 0,
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                    HarvestYearValue = this.DocumentParameters.UniqueFieldsParameters.HarvestYear,
                                                    NextHarvestYearId = DocumentParameters.NextHarvestYearId,
                                                });

                // PeriodKindId starts at 2 here; the N flux declaration request overwrites it with
                // its own period kind and dates and marks the entry as an N flux report.
                this.IterationParametersDic.Add(StockPriceSupplyIterationRequest.StaticName,
                                               new StockPriceSupplyIterationParameters()
                                               {
                                                   HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                   PeriodKindId = 2
                                               });

                // Fertilizer delivery notes get only the harvest year here; the N flux declaration
                // request adds its period and dates to this object.
                this.IterationParametersDic.Add(FertilizerDeliveryNoteIterationRequest.StaticName,
                        new FertilizerDeliveryNoteIterationParameters()
                        {
                            HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                        });

                // Plot calculated properties also receive the drench volume unit conversion from
                // the document's unique-field parameters.
                this.IterationParametersDic.Add(PlotCalculatedPropertiesIterationRequest.StaticName,
                                                 new PlotCalculatedPropertiesIterationParameters()
                                                 {
                                                     HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                     DrenchVolumeUnitConversion = this.DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnitConversion
                                                 });

                this.IterationParametersDic.Add(FertiPlotCalculatedPropertiesIterationRequest.StaticName,
                                                 new FertiPlotCalculatedPropertiesIterationParameters()
                                                 {
                                                     HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                 });

                this.IterationParametersDic.Add(GrasslandIterationRequest.StaticName,
                                                 new GrasslandIterationParameters()
                                                 {
                                                     HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                 });

                this.IterationParametersDic.Add(OFAGCropIterationRequest.StaticName,
                                                new OFAGCropIterationParameters()
                                                {
                                                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                });

                // The spreading unit iteration is registered with a default parameters object and
                // no harvest year.
                this.IterationParametersDic.Add(SpreadingUnitIterationRequest.StaticName,
                                                new SpreadingUnitIterationParameters()
                                                {
                                                });

                this.IterationParametersDic.Add(NormCropIterationRequest.StaticName,
                                                 new NormCropIterationParameters()
                                                 {
                                                     HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                 });

                this.IterationParametersDic.Add(NormCropCalculatedPropertiesIterationRequest.StaticName,
                                                 new NormCropCalculatedPropertiesIterationParameters()
                                                 {
                                                     HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                 });

                // Like the plot action support supply entry, this one also receives the harvest
                // year value and the next harvest year's id; the N flux declaration request later
                // adds its period to it.
                this.IterationParametersDic.Add(SupplyPlotActionIterationRequest.StaticName,
                                                 new SupplyPlotActionIterationParameters()
                                                 {
                                                     HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                                                     HarvestYearValue = this.DocumentParameters.UniqueFieldsParameters.HarvestYear,
                                                     NextHarvestYearId = this.DocumentParameters.NextHarvestYearId
                                                 });

                this.IterationParametersDic.Add(PlotPACIterationRequest.StaticName,
                                               new PlotPACIterationParameters()
                                               {
                                                   HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId
                                               });

                this.IterationParametersDic.Add(PACAnnualAndPluriannualCriteriaIterationRequest.StaticName,
                                              new PACAnnualAndPluriannualCriteriaIterationParameters()
                                              {
                                                  HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId
                                              });

                this.IterationParametersDic.Add(PACAnnualCriteriaMonocultureIterationRequest.StaticName,
                                              new PACAnnualCriteriaMonocultureIterationParameters()
                                              {
                                                  HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId
                                              });
            }


        }

        /// <summary>
        /// Maps the main iteration's name to the concept kind that GetMainConceptIds switches on.
        /// Only Farm and Company lead to a query there; Action and the fallback value 0 yield an
        /// empty list.
        /// </summary>
        public override void InitMainIterationConcept(Iteration iteration)
        {
            if (this.MainIterationName == CompanyIterationRequest.StaticName)
            {
                this.MainIterationConcept = ReportConceptKinds.Company;
            }
            else if (this.MainIterationName == FarmIterationRequest.StaticName)
            {
                this.MainIterationConcept = ReportConceptKinds.Farm;
            }
            else if (this.MainIterationName == ActionIterationRequest.StaticName)
            {
                this.MainIterationConcept = ReportConceptKinds.Action;
            }
            else
            {
                this.MainIterationConcept = 0;
            }
        }
        /// <summary>
        /// Initialise la variable SelectedIds
        /// </summary>
        /// <param name="documentParameters"> Paramètre d'impression choisi par l'utilisateurs</param>
        /// <param name="iteration"> paramètres sur l'itération en cours </param>
        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
            // The selection becomes the base criteria's ids followed by the ids from
            // GetMainConceptIds; a null base result stops here and leaves SelectedIds unchanged.
            string orderBy = string.Empty;
            // Get Initialisation of selection (general criteria and plot criteria)
            List<Guid> ids = InitSelectionBase(documentParameters, iteration);
            if (ids == null)
            {
                return;
            }

            // Sorting applies only to the main iteration: its sort descriptions become text
            // appended after the farm query's WHERE clause, while every other iteration passes an
            // empty string.
            if (iteration.Name == this.MainIterationName) // If it is the mainIteration
            {
                orderBy += IterationRequestBase.GetOrderBy(iteration.SortDescriptions, null);
            }

            //Get Main Concepts Ids ( For instance for action, we have the possibility to look for third farm)
            List<Guid> mainConceptsIds = GetMainConceptIds(this.MainIterationConcept, this.CurrentConceptKind, this.CurrentSelectedIds, orderBy, documentParameters, this.Connect);
            // Example: base ids [A, B], main concept Company, and two selected farms F1 and F2 in
            // a group owned by company C give SelectedIds [A, B, C, C], because the company query
            // does not remove repeats.
            if (mainConceptsIds != null)
                ids.AddRange(mainConceptsIds);
            this.SelectedIds = ids;
        }

        /// <summary>
        /// Returns a new list that stays empty unless the selected concept is Farm,
        /// currentSelectedIds holds at least one id, and the main concept is Farm or Company. The
        /// two cases test different main concepts, so at most one query runs per call. Both the
        /// TransactionScope option and the local connection are derived from connect by DalHelper.
        /// </summary>
        public static List<Guid> GetMainConceptIds(ReportConceptKinds mainConcept, ReportConceptKinds selectedConcept, List<Guid> currentSelectedIds, string orderBy, DocumentParametersBase documentParameters, Connect connect = null)
        {

            Guid? mainConceptId = null;
            List<Guid> mainConceptsIds = new List<Guid>();
            string sqlQuery;

            //cas où on veut sélectionner les exploitations tiers liées d'une exploitation
            using (TransactionScope scope = BellatroData.TransactionScopeHelper.GetNewTransactionScope(PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                // Farm as main concept re-reads the selected farms as Third rows in the current
                // domain. Ids not found there drop out, DISTINCT returns each row at most once,
                // and the rows come back ordered by orderBy when it is not empty.
                if (mainConcept == ReportConceptKinds.Farm && selectedConcept == ReportConceptKinds.Farm && currentSelectedIds is not null && currentSelectedIds.Count > 0)
                {
                    sqlQuery = @"SELECT DISTINCT
                                            PV.Third.Id     AS EXPLOIT_IDT,
                                            PV.Third.Name   AS EXPLOIT_NOM 
                                        FROM
                                            PV.Third  
                                        WHERE
                                           PV.Third.DomainId = @DomainId
                                           AND
                                           PV.Third.Id IN (SELECT Id FROM @FarmIds) ";

                    // orderBy is appended as text after the WHERE clause, so it must be empty or a
                    // clause that is valid at the end of this query.
                    sqlQuery += orderBy;

                    SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery);
                    // The collection is cleared, then given @DomainId from SqlQueryService and
                    // @FarmIds as a table parameter of the selected guids, which the query reads
                    // through its Id column.
                    command.Parameters.Clear();
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@FarmIds", currentSelectedIds));

                    using (SqlDataReader read = command.ExecuteReader(CommandBehavior.Default))
                    {
                        while (read.Read())
                        {
                            // Each row adds its EXPLOIT_IDT guid in the order the reader returns
                            // them; the using block disposes the reader even if a conversion
                            // throws.
                            mainConceptId = PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(read, "EXPLOIT_IDT");
                            mainConceptsIds.Add(mainConceptId.Value);
                        }

                        read.Close();
                    }
                }
                // Cas où on veut une sélection de sociétaire à partir d'une sélection d'exploitations
                if (mainConcept == ReportConceptKinds.Company && selectedConcept == ReportConceptKinds.Farm && currentSelectedIds is not null && currentSelectedIds.Count > 0)
                {
                    sqlQuery = @"
                                    SELECT
                                            FarmGroup.CompanyId as COMPANY_IDT
                                    FROM
                                            PV.Farm as Farm
                                            INNER JOIN
                                            PV.FarmGroup as FarmGroup
                                                ON (Farm.DomainId = FarmGroup.DomainId AND Farm.FarmGroupId = FarmGroup.Id)
                                    WHERE
                                            FarmGroup.DomainId = @DomainId
                                            AND
                                            Farm.FarmId IN (SELECT Id FROM @FarmIds)
                                        ";

                    SqlCommand command = connectLocal.CreateSqlCommand(sqlQuery);
                    command.Parameters.Clear();
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@FarmIds", currentSelectedIds));
                    
                    using (SqlDataReader read = command.ExecuteReader(CommandBehavior.Default))
                    {
                        while (read.Read())
                        {
                            // Each joined row contributes one COMPANY_IDT, so the list length
                            // equals the number of matching farms.
                            mainConceptId = PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(read, "COMPANY_IDT");
                            mainConceptsIds.Add(mainConceptId.Value);
                        }

                        read.Close();
                    }
                }
            }


            // Never null: when neither case applies, the empty list created at the start is
            // returned.
            return mainConceptsIds;
        }
        /// <summary>
        /// Initialise les parametres spécifique du document
        /// </summary>
        /// <param name="documentParameters">Paramètres du document</param>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // The base initialisation runs first; SpecificParameters is then set to a new
            // FarmSelectionDocumentParameters, which subclasses in turn replace after calling this
            // method.
            base.InitParameters(documentParameters);
            this.SpecificParameters = new FarmSelectionDocumentParameters();
        }
    }
}
