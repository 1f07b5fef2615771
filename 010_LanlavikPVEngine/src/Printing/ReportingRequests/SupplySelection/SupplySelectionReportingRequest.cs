/*
 * Base for supply-selection reports such as the stock-price report. InitIterationParametersDic
 * seeds one parameter set per iteration request name, most bound to the default harvest year.
 * InitSelection resets the reporting data cache and, when the main iteration is the farm list,
 * appends farm ids to SelectedIds. NeedIterationData builds a stock-price or farm request for a
 * root iteration, passes it the shared dictionary, connection and selection, and delegates to it.
 * InitIterationParametersDic reads DocumentParameters and CurrentSelectedIds, so those must be set
 * before it is called.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using PV.Engine.Entities.Printing.IterationParameters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.SupplySelection
{
    public abstract class SupplySelectionReportingRequest : ReportingRequestBase
    {
        #region Iteration
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            base.NeedIterationData(sender, e);

            // Only root iterations create a request. A nested iteration reuses whatever
            // IterationRequest holds after the base call.
            if (e.Iteration.Name == StockPriceSupplyIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new StockPriceSupplyIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                IterationParametersDic.TryGetValue(StockPriceSupplyIterationRequest.StaticName, out IterationParametersBase temp);
                IterationRequest.IterationParameters = (StockPriceSupplyIterationParameters)temp;               
            }
            if (e.Iteration.Name == FarmIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new FarmIterationRequest();
                IterationRequest.SelectedIds = SelectedIds;
                // This class adds no farm entry, so temp stays null unless an override stored one,
                // and the request then gets null parameters.
                IterationParametersDic.TryGetValue(FarmIterationRequest.StaticName, out IterationParametersBase temp);
                IterationRequest.IterationParameters = (FarmIterationParameters)temp;
            }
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
            // Built only when absent, so a derived override can call this first and then replace
            // entries, as the stock-price request does.
            if (IterationParametersDic == null)
            {
                IterationParametersDic = new Dictionary<string, IterationParametersBase>();
                
                // SelectedSupplyIds holds the picked ids, while harvest year and FarmIds come from
                // the default filter.
                IterationParametersDic.Add(
                    StockPriceSupplyIterationRequest.StaticName,
                    new StockPriceSupplyIterationParameters
                    {
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                        SelectedSupplyIds= CurrentSelectedIds,
                        FarmIds = DocumentParameters.DefaultFilterSettings.FarmIds
                    });
                IterationParametersDic.Add(
                    ItemStockPriceSupplyIterationRequest.StaticName,
                    new ItemStockPriceSupplyIterationParameters
                    {
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    });
                IterationParametersDic.Add(
                ActionIterationRequest.StaticName,
                new ActionIterationParameters
                {
                    HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId
                });
                // The status ids are the enum's string values converted with the invariant
                // culture. Convert.ToInt32 throws a FormatException if a value is not an integer
                // string.
                IterationParametersDic.Add(
                    PlotActionIterationRequest.StaticName,
                    new PlotActionIterationParameters
                    {
                        ActionStatusIds = new List<Int32>
                        {
                            Convert.ToInt32(ActionStatuses.Planned.StringValueOf(), CultureInfo.InvariantCulture),
                            Convert.ToInt32(ActionStatuses.Realized.StringValueOf(), CultureInfo.InvariantCulture)
                        },
                        IsUndersownActionIncluded = 0,
                    });
                IterationParametersDic.Add(
                    PlotActionSupportSupplyIterationRequest.StaticName,
                    new PlotActionSupportSupplyIterationParameters
                    {
                        IsUndersownActionIncluded = 0,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    });
                IterationParametersDic.Add(
                    PlotActionSupportSupplyCalculatedPropertiesIterationRequest.StaticName,
                    new PlotActionSupportSupplyCalculatedPropertiesIterationParameters
                    {
                        IsUndersownActionIncluded = 0,
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    });
                IterationParametersDic.Add(
                    PlotIterationRequest.StaticName,
                    new PlotIterationParameters
                    {
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    });
                IterationParametersDic.Add(
                    ActionTotalSupplyCalculatedPropertiesIterationRequest.StaticName,
                    new ActionTotalSupplyCalculatedPropertiesIterationParameters
                    {
                        HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,
                        IsUndersownActionIncluded = 0,
                    });
            }
        }

        public override void InitMainIterationConcept(Iteration iteration)
        {
            // Only a farm main iteration leads GetMainConceptIds to return ids; the other concepts
            // give an empty list.
            if (MainIterationName == StockPriceSupplyIterationRequest.StaticName)
            {
                MainIterationConcept = ReportConceptKinds.Supply;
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
            var currentSelectedIds = InitSelectionBase(documentParameters, iteration);
            // The cache is replaced before the null check, so every call starts with a fresh
            // supply cache even when no selection follows.
            ReportingDataCache = new ReportingDataCache(new SupplyDataCache());

            // A null result from InitSelectionBase leaves SelectedIds untouched.
            if (currentSelectedIds == null)
            {
                return;
            }

            if (iteration.Name == MainIterationName)
            {
                IterationRequestBase.GetOrderBy(iteration.SortDescriptions);
            }

            // Farm ids found here are appended after the ids the base list already holds.
            var mainConceptIds = GetMainConceptIds(MainIterationConcept, CurrentConceptKind, documentParameters, Connect);
            // GetMainConceptIds can return null when the filter's FarmIds is null, and this check
            // guards that case.
            if (mainConceptIds != null)
            {
                currentSelectedIds.AddRange(mainConceptIds);
            }

            SelectedIds = currentSelectedIds;
        }

        public static List<Guid> GetMainConceptIds(
                                                ReportConceptKinds mainConcept,
                                                ReportConceptKinds selectedConcept,
                                                DocumentParametersBase documentParameters,
                                                Connect connect = null)
        {
            var mainConceptIds = new List<Guid>();

            using (var ts = TransactionScopeHelper.GetNewTransactionScope(PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = PV.Common.DalTools.DalHelper.GetConnectLocal(connect);

                // Only a farm main concept with supply as the selected concept yields ids; any
                // other pair returns the empty list created above.
                if (mainConcept == ReportConceptKinds.FarmConcept && selectedConcept == ReportConceptKinds.Supply)
                {
                    if (documentParameters.IsFarmsFilter == false)
                    {
                        // Without the farm filter flag, the default filter's FarmIds list is
                        // returned as the same instance. InitSelection only copies its items, so
                        // the list is not changed there.
                        mainConceptIds = documentParameters.DefaultFilterSettings.FarmIds;
                    }
                    else
                    {
                        // With the flag set, farms are loaded for the filter's ids, and only those
                        // whose PurchaseFarm is null are kept.
                        var farmLoader = new FarmLoader(new BusinessResult(), connectLocal);

                        mainConceptIds = farmLoader.GetFarms(documentParameters.DefaultFilterSettings.FarmIds).Get(documentParameters.DefaultFilterSettings.FarmIds).Where(item => item.PurchaseFarm == null).Select(item => item.Id).ToList();
                    }
                }
            }
            return mainConceptIds;
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            // Replaces whatever the base call set. StockPriceSupplyReportingRequest calls this and
            // then replaces it again with its own type.
            SpecificParameters = new SupplySelectionDocumentParameters();
        }
        #endregion
    }
}
