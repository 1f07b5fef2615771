/*
 * Base for reports whose selection is a set of harvests, with the farm as the possible root
 * iteration. On its first call only, InitIterationParametersDic builds parameter entries for the
 * harvest, harvest invoice, invoice line and harvest calculated-property iterations, all filtered
 * by the default harvest year. InitSelection adds to the base selection the farm ids that
 * GetMainConceptIds derives from the farm filter. NeedIterationData serves each data request from
 * the report engine, creating a farm iteration request for a root farm iteration and passing it
 * the shared dictionary, connection and selected ids. InitParameters resets SpecificParameters to
 * empty harvest-selection parameters.
 */
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection;
using Lanlavik.Data;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.HarvestSelection
{
    /// <summary>
    /// Abstract document Harvest Selection reporting request
    /// </summary>
    public abstract class HarvestSelectionReportingRequest : ReportingRequestBase
    {
        #region Constructors
        protected HarvestSelectionReportingRequest()
        {
            // This concept kind is the key for the sort-column lookup and is checked by
            // GetMainConceptIds.
            CurrentConceptKind = ReportConceptKinds.HarvestSelection;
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

            // Only a farm iteration without a parent creates a new request. Any other iteration is
            // forwarded to the IterationRequest already held, if one exists.
            if (e.Iteration.Name == FarmIterationRequest.StaticName
            && e.Iteration.ParentIteration == null)
            {
                //Init iteration parameters
                IterationRequest = new FarmIterationRequest();
                IterationRequest.SelectedIds = this.SelectedIds;

                IterationParametersBase parameters;
                // The parameters stay null when the dictionary has no farm entry, and the
                // dictionary built in this class adds none.
                this.IterationParametersDic.TryGetValue(FarmIterationRequest.StaticName, out parameters);
                IterationRequest.IterationParameters = (FarmIterationParameters)parameters;
            }

            //Init need
            if (IterationRequest != null)
            {
                // These links are reassigned on every call, so a held request always sees the
                // current dictionary, connection and data-context name.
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
            // Builds only while the dictionary is null, so a repeated call adds nothing and Add
            // never meets a duplicate key. Subclasses that call this first and then adjust the
            // entries rely on this.
            if (IterationParametersDic == null)
            {
                IterationParametersDic = new Dictionary<string, IterationParametersBase>();

                SelectedConceptParameters sortedColumns = null;
                // sortedColumns stays null when this concept kind has no entry, and it is
                // checked below.
                DocumentParameters.SelectedConceptDictionary.TryGetValue(CurrentConceptKind, out sortedColumns);

                // The invoice and invoice line entries share the harvest year and the current
                // selected ids, and only these two receive the sort columns.
                HarvestInvoiceIterationParameters harvestInvoiceIterationParameters = new HarvestInvoiceIterationParameters()
                {
                    HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    SelectedHarvestIds = CurrentSelectedIds
                };

                HarvestInvoiceLineIterationParameters harvestInvoiceLineIterationParameters = new HarvestInvoiceLineIterationParameters()
                {
                    HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    SelectedHarvestIds = CurrentSelectedIds
                };

                // Sort columns are applied only when the concept entry exists and holds a list.
                if (sortedColumns != null && sortedColumns.SortedColumns != null)
                {
                    harvestInvoiceIterationParameters.SortedColumns = sortedColumns.SortedColumns;
                    harvestInvoiceLineIterationParameters.SortedColumns = sortedColumns.SortedColumns;
                }

                IterationParametersDic.Add(HarvestInvoiceIterationRequest.StaticName, harvestInvoiceIterationParameters);
                IterationParametersDic.Add(HarvestInvoiceLineIterationRequest.StaticName, harvestInvoiceLineIterationParameters);

                IterationParametersDic.Add(HarvestIterationRequest.StaticName,
                       new HarvestIterationParameters()
                       {
                           HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                           SelectedHarvestIds = CurrentSelectedIds
                       });

                // Filtered by harvest year only; no selected ids are passed.
                IterationParametersDic.Add(
                    HarvestCalculatedPropertiesIterationRequest.StaticName,
                    new HarvestCalculatedPropertiesIterationParameters()
                    {
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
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

        /// <summary>
        /// Init selection
        /// </summary>
        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
            // When the base selection returns null, this method stops without setting SelectedIds.
            List<Guid> ids = InitSelectionBase(documentParameters, iteration);
            if (ids == null)
            {
                return;
            }

            List<Guid> conceptIds = GetMainConceptIds(MainIterationConcept, CurrentConceptKind, CurrentSelectedIds, documentParameters, Connect);
            if (conceptIds != null)
            {
                // Farm ids are appended after the ids from InitSelectionBase.
                ids.AddRange(conceptIds);
            }
            SelectedIds = ids;
        }

        /// <summary>
        /// Returns farm ids for the selection. The list stays empty unless the main concept is the
        /// farm, the selected concept is the harvest selection and at least one id is selected.
        /// </summary>
        static public List<Guid> GetMainConceptIds(ReportConceptKinds mainConcept, ReportConceptKinds selectedConcept, List<Guid> currentSelectedIds, DocumentParametersBase documentParameters, Progiciel.Data.Connect connect = null)
        {
            List<Guid> mainConceptIds = new List<Guid>();
            // The transaction scope option and the local connection are both derived from the
            // optional connection passed in.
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
                    && selectedConcept == ReportConceptKinds.HarvestSelection
                    //AND: The concept needs ids
                    && currentSelectedIds != null
                    && currentSelectedIds.Count > 0
                )
                {
                    // Without a farm filter, the filter's farm id list is returned as is: the same
                    // instance, possibly null, which InitSelection checks. With a farm filter, the
                    // listed farms are loaded and only those whose PurchaseFarm is null are kept.
                    // For example, filter farms A and B, where B has a purchase farm, yield just
                    // A.
                    if (documentParameters.IsFarmsFilter == false)
                    {
                        mainConceptIds = documentParameters.DefaultFilterSettings.FarmIds;
                    }
                    else
                    {
                        BusinessResult businessResult = new BusinessResult();
                        var farmResult = new Economic.Utility.FarmLoader(businessResult, connectLocal);
                        mainConceptIds = farmResult.GetFarms(documentParameters.DefaultFilterSettings.FarmIds).Get(documentParameters.DefaultFilterSettings.FarmIds)
                                                .Where(item => item.PurchaseFarm == null)
                                                .Select(item => item.Id)
                                                .ToList();
                    }
                }
            }
            return mainConceptIds;
        }

        /// <summary>
        /// Init document parameters
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            // Overwrites whatever SpecificParameters the base call left; subclasses such as the
            // sale report replace it again.
            this.SpecificParameters = new HarvestSelectionDocumentParameters();
        }
        #endregion
    }
}
