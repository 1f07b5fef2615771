/*
 * Computes the cost of a field action, split into operation, equipment (material), farm labor and
 * supply (input) cost items, either for one action or as one total per action for a single
 * support. Each Execute call loads settings, economic item ids and unit conversions, then
 * supports, plots, farms and the per-support action rows, then prices for the ids found in those
 * rows. Only after all that do the Compute methods sum quantity times price over the rows. The
 * steps share state through instance fields: _actionId, _fromAction and _supportIds decide which
 * rows a filtered pass keeps, so loading must precede pricing and pricing must precede computing.
 * In action mode, stored rows of the selected action are removed and rebuilt from the action
 * object passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Action;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Economic.Margin;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Action
{
    /// <summary>
    /// Keeps all intermediate data in instance fields that every Execute call overwrites, so
    /// results depend on the calls running one after another on an instance.
    /// </summary>
    public class ActionCostComputer
    {
        /// <summary>
        /// Shared result handed to every loader; settings and conversion results are merged into
        /// it, so errors gather here rather than in the value Execute returns.
        /// </summary>
        private readonly BusinessResult _businessResult;
        /// <summary>
        /// Connection passed unchanged to every loader and DAL service.
        /// </summary>
        private readonly Connect _connect;

        /// <summary>
        /// Action whose rows a filtered pass keeps; set once by the single-action Execute and once
        /// per loop iteration by the column Execute.
        /// </summary>
        private Guid _actionId;
        /// <summary>
        /// Null in column mode; loaders test it to decide whether stored rows are replaced by rows
        /// built from this action and whether plots are recomputed.
        /// </summary>
        private Common.Action.Action _selectedAction;
        /// <summary>
        /// True when no support id is given: filters then match on action id only, otherwise a
        /// row's support must also be in _supportIds.
        /// </summary>
        private bool _fromAction;

        private EconomicParams _ecoParams;
        private List<Common.Economic.Action.Plot> _plots;
        private Farms _farms;
        private Supports _supports;
        /// <summary>
        /// Supports in scope: in action mode those loaded for the action's plots, otherwise just
        /// the one given support id.
        /// </summary>
        private HashSet<Guid> _supportIds;

        /// <summary>
        /// Maps prod fact ids to economic item ids; the Complete methods build rows only for prod
        /// facts present in these maps.
        /// </summary>
        private ActionCostEconomicItem _actionCostEconomicItem;

        private readonly EconomicItemHierarchy _economicItemHierarchy;
        private ActionSupports _actionSupports;
        private ActionSupportEquipments _actionSupportEquipments;
        private ActionSupportThirds _actionSupportThirds;
        private ActionSupportSupplys _actionSupportSupplys;

        private OperationPrices _operationPrices;
        private EquipmentPrices _equipmentPrices;
        private ThirdPrices _thirdPrices;
        private SupplyPrices _supplyPrices;

        private Dictionary<Guid, string> _equipmentNames;
        private Dictionary<Guid, string> _supplyNames;
        private Dictionary<Guid, string> _farmLaborNames;

        /// <summary>
        /// Conversion table used to bring supply quantities from action rows into the reference
        /// product unit before they are priced.
        /// </summary>
        private Dictionary<Guid, decimal> _unitConversions;
        /// <summary>
        /// Multiplier applied to every worked surface taken from action plots; stays 1 when no plot
        /// surface unit is loaded. With ratio 0.5, a worked surface of 8 becomes 4.
        /// </summary>
        private decimal _surfaceUnitRatio = 1m;

        public ActionCostComputer(BusinessResult businessResult, Connect connect)
        {
            _economicItemHierarchy = new EconomicItemHierarchy();
            _businessResult = businessResult;
            _connect = connect;
        }

        /// <summary>
        /// A missing or empty supportId selects action mode over all supports of the action's
        /// plots; a value restricts the scope to that support. An action without plots gets empty
        /// collections and nothing is loaded. Otherwise the filtered selection cost is always
        /// computed, and the unfiltered global cost over every row of the supports only for status
        /// 1 or 2; other statuses get an empty GlobalCost.
        /// </summary>
        public BusinessResult<ActionCostItemValue> Execute(Common.Action.Action action, Guid? supportId)
        {
            _actionId = action.Id;
            _selectedAction = action;
            _fromAction = supportId.IsNullOrEmpty();

            var result = new BusinessResult<ActionCostItemValue>();
            if (_selectedAction.ActionPlots == null || _selectedAction.ActionPlots.Count == 0)
            {
                result.Value = new ActionCostItemValue
                {
                    Plots = new List<Common.Economic.Action.Plot>(),
                    EquipmentNames = new Dictionary<Guid, string>(),
                    SupplyNames = new Dictionary<Guid, string>(),
                    FarmLaborNames = new Dictionary<Guid, string>(),
                    SelectionCost = new CostEconomicItemCollection(),
                    SelectionEquipmentCostDetail = new Dictionary<Guid, decimal>(),
                    SelectionFarmLaborCostDetail = new Dictionary<Guid, decimal>(),
                    SelectionSupplyCostDetail = new Dictionary<Guid, decimal>(),
                    GlobalCost = new CostEconomicItemCollection()
                };
            }
            else
            {
                // Order matters: settings feed equipment pricing, economic item ids, the surface
                // ratio and unit conversions are read while rows are built, and prices are loaded
                // only for ids present in the loaded rows.
                LoadSettings();
                LoadEconomicItemIds();
                LoadConversionInfos();
                LoadDataComplete(supportId);
                LoadPrices();

                result.Value = new ActionCostItemValue
                {
                    Plots = _plots,
                    EquipmentNames = _equipmentNames,
                    SupplyNames = _supplyNames,
                    FarmLaborNames = _farmLaborNames
                };

                if (_selectedAction.ActionDescription.ActionStatusId == 1 || _selectedAction.ActionDescription.ActionStatusId == 2)
                {
                    // Unfiltered pass: every row loaded for the supports in scope counts, whatever
                    // action it belongs to.
                    Compute(result.Value, false);
                }
                else
                {
                    result.Value.GlobalCost = new CostEconomicItemCollection();
                }
                // Filtered pass restricted to _actionId, filling SelectionCost and the three
                // per-item detail dictionaries.
                Compute(result.Value, true);
            }

            return result;
        }

        /// <summary>
        /// Collects the selected action's operation id and the prod fact ids of its supplies,
        /// equipments and farm labor into sets, so duplicates collapse; a null list yields an empty
        /// set. The loaded map is what the Complete methods check before building a row.
        /// </summary>
        private void LoadEconomicItemIds()
        {
            var loader = new ActionCostEconomicItemLoader(_businessResult, _connect);

            var operationIds = _selectedAction.ActionDescription.OperationId.IsNullOrEmpty()
                                   ? new HashSet<Guid>()
                                   : new HashSet<Guid> { _selectedAction.ActionDescription.OperationId };

            var productIds = _selectedAction.ActionSupplies != null
                                 ? new HashSet<Guid>(_selectedAction.ActionSupplies
                                                                    .SelectMany(item => item.ActionSupportProdFacts)
                                                                    .Select(item => item.ProdFactId))
                                 : new HashSet<Guid>();

            var materialIds = _selectedAction.ActionEquipments != null
                                 ? new HashSet<Guid>(_selectedAction.ActionEquipments
                                                                    .SelectMany(item => item.ActionSupportProdFacts)
                                                                    .Select(item => item.ProdFactId))
                                 : new HashSet<Guid>();

            var farmLaborIds = _selectedAction.ActionThirds != null
                                 ? new HashSet<Guid>(_selectedAction.ActionThirds
                                                                    .SelectMany(item => item.ActionSupportProdFacts)
                                                                    .Select(item => item.ProdFactId))
                                 : new HashSet<Guid>();

            _actionCostEconomicItem = loader.Load(operationIds, productIds, materialIds, farmLaborIds);
        }

        /// <summary>
        /// Advice variant: gathers operation and supply ids over all given actions and passes empty
        /// sets for equipment and farm labor, matching LoadDataReduce, which builds rows from
        /// advice actions only for operations and supplies.
        /// </summary>
        private void LoadEconomicItemIds(List<Common.Action.Action> actions)
        {
            var loader = new ActionCostEconomicItemLoader(_businessResult, _connect);

            var operationIds = new HashSet<Guid>();
            var productIds = new HashSet<Guid>();
            foreach (var action in actions)
            {
                if (!action.ActionDescription.OperationId.IsNullOrEmpty())
                {
                    operationIds.Add(action.ActionDescription.OperationId);
                }

                if (action.ActionSupplies != null)
                {
                    foreach (var productId in action.ActionSupplies
                                                    .SelectMany(item => item.ActionSupportProdFacts)
                                                    .Select(item => item.ProdFactId))
                    {
                        productIds.Add(productId);
                    }
                }
            }

            _actionCostEconomicItem = loader.Load(operationIds, productIds, new HashSet<Guid>(), new HashSet<Guid>());
        }

        /// <summary>
        /// Returns one total per action id for a single support. With no ids or an empty support
        /// id, the result holds an empty dictionary and plot list and nothing is loaded. The advice
        /// actions' plots and supply prod facts are pruned in place to that support, so the
        /// caller's action objects are changed.
        /// </summary>
        public BusinessResult<ActionCostColumnValue> Execute(HashSet<Guid> actionIds, List<Common.Action.Action> adviceActions, Guid supportId)
        {
            var result = new BusinessResult<ActionCostColumnValue>();
            result.Value = new ActionCostColumnValue { ColumnCosts = new Dictionary<Guid, decimal>(), Plots = new List<Common.Economic.Action.Plot>() };
            if (actionIds.Any() && !supportId.IsNullOrEmpty())
            {
                // With no selected action, loaders keep every stored row and LoadPlots skips plot
                // recomputation; LoadDataReduce recomputes plots itself.
                _selectedAction = null;
                _fromAction = false;
                LoadSettings();
                LoadEconomicItemIds(adviceActions);
                LoadConversionInfos();
                LoadDataReduce(supportId, adviceActions);
                LoadPrices();

                // Data and prices are loaded once and then filtered per action id. _fromAction was
                // reset to false above, so every row is also restricted to the given support.
                foreach (var actionId in actionIds)
                {
                    _actionId = actionId;
                    var actionCost = new ActionCostItemValue();
                    Compute(actionCost, true);
                    // Total is the sum of the four cost items; actionIds is a set, so Add never
                    // meets a duplicate key.
                    result.Value.ColumnCosts.Add(actionId, actionCost.SelectionCost.Sum(item => item.Value));
                }

                result.Value.Plots = _plots;
            }

            return result;
        }

        /// <summary>
        /// A filtered pass resets SelectionCost and the three detail dictionaries, an unfiltered
        /// pass resets GlobalCost. Then exactly one item per kind is added, in the order operation,
        /// material, farm labor, input, each with value 0 when no row or price exists.
        /// </summary>
        private void Compute(ActionCostItemValue actionCost, bool isFiltered)
        {
            if (isFiltered)
            {
                actionCost.SelectionCost = new CostEconomicItemCollection();
                actionCost.SelectionEquipmentCostDetail = new Dictionary<Guid, decimal>();
                actionCost.SelectionFarmLaborCostDetail = new Dictionary<Guid, decimal>();
                actionCost.SelectionSupplyCostDetail = new Dictionary<Guid, decimal>();
            }
            else
            {
                actionCost.GlobalCost = new CostEconomicItemCollection();
            }

            ComputeOperationCost(actionCost, isFiltered);
            ComputeEquipmentCost(actionCost, isFiltered);
            ComputeFarmLaborCost(actionCost, isFiltered);
            ComputeSupplyCost(actionCost, isFiltered);
        }

        /// <summary>
        /// Each row costs Duration × HourlyPrice plus WorkedSurface × SurfacePrice, with the price
        /// found by operation, harvest year and farm group; rows without a price add nothing.
        /// Duration 2 at 30 plus surface 5 at 10 gives 60 + 50 = 110.
        /// </summary>
        private void ComputeOperationCost(ActionCostItemValue actionCost, bool isFiltered)
        {
            var operationEconomicItemCode = new CostEconomicItem
            {
                EconomicItemId = _economicItemHierarchy.EconomicItemId(CalculatedEconomicKind.OPERATION),
                Kind = CalculatedEconomicKind.OPERATION,
                Value = 0
            };

            // Null rows still yield an operation item, valued at 0.
            if (_actionSupports != null)
            {
                IEnumerable<Margin.Loader.ActionSupport> iterator;
                if (_fromAction)
                {
                    iterator = isFiltered
                                   ? _actionSupports.Content.Where(item => item.ActionId == _actionId)
                                   : _actionSupports.Content;
                }
                else
                {
                    iterator = isFiltered
                                   ? _actionSupports.Content.Where(item => item.ActionId == _actionId && _supportIds.Contains(item.Support.Id))
                                   : _actionSupports.Content;
                }

                // Prices were loaded for every operation, year and farm group in the row set, so
                // rows kept by either pass can find their price.
                foreach (var actionSupport in iterator)
                {
                    var operationPrice = _operationPrices.Get(actionSupport.OperationId, actionSupport.Support.HarvestYearId, actionSupport.Support.FarmGroupId);
                    if (operationPrice != null)
                    {
                        operationEconomicItemCode.Value += actionSupport.Duration * operationPrice.HourlyPrice + actionSupport.WorkedSurface * operationPrice.SurfacePrice;
                    }
                }
            }

            if (isFiltered)
            {
                actionCost.SelectionCost.Add(operationEconomicItemCode);
            }
            else
            {
                actionCost.GlobalCost.Add(operationEconomicItemCode);
            }
        }

        /// <summary>
        /// Price is found by equipment and harvest year; IsHourUnit selects duration as the
        /// quantity, otherwise worked surface. Price 40 with duration 3 gives 120, or surface 2.5
        /// gives 100. Per-equipment detail is filled only on a filtered pass, but the kind total is
        /// summed on both.
        /// </summary>
        private void ComputeEquipmentCost(ActionCostItemValue actionCost, bool isFiltered)
        {
            var equipmentEconomicItemCode = new CostEconomicItem
            {
                EconomicItemId = _economicItemHierarchy.EconomicItemId(CalculatedEconomicKind.MATERIAL),
                Kind = CalculatedEconomicKind.MATERIAL,
                Value = 0
            };

            if (_actionSupportEquipments != null)
            {
                IEnumerable<Margin.Loader.ActionSupportEquipment> iterator;
                if(_fromAction)
                {
                    iterator = isFiltered
                                   ? _actionSupportEquipments.Content.Where(item => item.ActionId == _actionId)
                                   : _actionSupportEquipments.Content;
                }
                else
                {
                    iterator = isFiltered
                                   ? _actionSupportEquipments.Content.Where(item => item.ActionId == _actionId && _supportIds.Contains(item.Support.Id))
                                   : _actionSupportEquipments.Content;
                }


                foreach (var actionSupportEquipment in iterator)
                {
                    decimal detailValue = 0;

                    var equipmentPrice = _equipmentPrices.Get(actionSupportEquipment.EquipmentId, actionSupportEquipment.Support.HarvestYearId);
                    if (equipmentPrice != null)
                    {
                        detailValue = equipmentPrice.IsHourUnit
                                          ? actionSupportEquipment.Duration * equipmentPrice.Price
                                          : actionSupportEquipment.WorkedSurface * equipmentPrice.Price;
                    }

                    if (isFiltered)
                    {
                        // First occurrence creates the key with 0, so one equipment used on
                        // several supports accumulates into a single entry.
                        if (!actionCost.SelectionEquipmentCostDetail.ContainsKey(actionSupportEquipment.EquipmentId))
                        {
                            actionCost.SelectionEquipmentCostDetail.Add(actionSupportEquipment.EquipmentId, 0);
                        }

                        actionCost.SelectionEquipmentCostDetail[actionSupportEquipment.EquipmentId] += detailValue;
                    }
                    equipmentEconomicItemCode.Value += detailValue;
                }
            }

            if (isFiltered)
            {
                actionCost.SelectionCost.Add(equipmentEconomicItemCode);
            }
            else
            {
                actionCost.GlobalCost.Add(equipmentEconomicItemCode);
            }
        }

        /// <summary>
        /// A row's cost has a time part, Duration × the third's price valid on the action date, and
        /// a piece-work part, Quantity × PieceWorkPrice. When the operation price is marked piece
        /// work, only the second part applies, otherwise only the first. Piece work with quantity
        /// 100 at 0.2 gives 20; duration 8 at 15 gives 120 without piece work.
        /// </summary>
        private void ComputeFarmLaborCost(ActionCostItemValue actionCost, bool isFiltered)
        {
            var farmLaborEconomicItemCode = new CostEconomicItem
            {
                EconomicItemId = _economicItemHierarchy.EconomicItemId(CalculatedEconomicKind.FARMLABOR),
                Kind = CalculatedEconomicKind.FARMLABOR,
                Value = 0
            };

            if (_actionSupportThirds != null)
            {
                IEnumerable<Margin.Loader.ActionSupportThird> iterator;
                if(_fromAction)
                {
                    iterator = isFiltered
                                   ? _actionSupportThirds.Content.Where(item => item.ActionId == _actionId)
                                   : _actionSupportThirds.Content;
                }
                else
                {
                    iterator = isFiltered
                                   ? _actionSupportThirds.Content.Where(item => item.ActionId == _actionId && _supportIds.Contains(item.Support.Id))
                                   : _actionSupportThirds.Content;
                }

                foreach (var actionSupportThird in iterator)
                {
                    decimal detailValue = 0;

                    var thirdPrice = _thirdPrices.Get(actionSupportThird.ThirdId);
                    var operationPrice = _operationPrices.Get(actionSupportThird.OperationId, actionSupportThird.Support.HarvestYearId, actionSupportThird.Support.FarmGroupId);
                    // A missing operation price counts as not piece work, so the time-based rate
                    // is used.
                    if (operationPrice == null || !operationPrice.PieceWorkPayement)
                    {
                        if (thirdPrice != null)
                        {
                            // Picks the price interval that matches the action date; no matching
                            // interval leaves the time part at 0.
                            var thirdPriceInterval = thirdPrice.Get(actionSupportThird.ActionDate);
                            if (thirdPriceInterval != null)
                            {
                                detailValue = actionSupportThird.Duration * thirdPriceInterval.Price;
                            }
                        }
                    }
                    // A quantity of 0 or less adds no piece-work cost even when the operation is
                    // paid by the piece.
                    if (actionSupportThird.Quantity > 0 && operationPrice != null && operationPrice.PieceWorkPayement)
                    {
                        detailValue += actionSupportThird.Quantity * operationPrice.PieceWorkPrice;
                    }

                    if (isFiltered)
                    {
                        if (!actionCost.SelectionFarmLaborCostDetail.ContainsKey(actionSupportThird.ThirdId))
                        {
                            actionCost.SelectionFarmLaborCostDetail.Add(actionSupportThird.ThirdId, 0);
                        }

                        actionCost.SelectionFarmLaborCostDetail[actionSupportThird.ThirdId] += detailValue;
                    }
                    farmLaborEconomicItemCode.Value += detailValue;
                }
            }

            if (isFiltered)
            {
                actionCost.SelectionCost.Add(farmLaborEconomicItemCode);
            }
            else
            {
                actionCost.GlobalCost.Add(farmLaborEconomicItemCode);
            }
        }

        /// <summary>
        /// Price is found by supply, harvest year and the purchase farm of the support's farm, not
        /// the farm itself. The settings' SupplyCostKind selects the computed price or the recorded
        /// unit purchase price; any other kind leaves the row at 0. Quantity 50 at computed price
        /// 1.2 gives 60.
        /// </summary>
        private void ComputeSupplyCost(ActionCostItemValue actionCost, bool isFiltered)
        {
            var supplyEconomicItemCode = new CostEconomicItem
            {
                EconomicItemId = _economicItemHierarchy.EconomicItemId(CalculatedEconomicKind.INPUT),
                Kind = CalculatedEconomicKind.INPUT,
                Value = 0
            };

            // The input item joins the collection before its rows are summed into its Value.
            if (isFiltered)
            {
                actionCost.SelectionCost.Add(supplyEconomicItemCode);
            }
            else
            {
                actionCost.GlobalCost.Add(supplyEconomicItemCode);
            }

            if (_actionSupportSupplys != null)
            {
                IEnumerable<Margin.Loader.ActionSupportSupply> iterator = _actionSupportSupplys.Content;
                // Starts from all rows and narrows them only on a filtered pass, giving the same
                // selection as the other three cost methods.
                if (isFiltered)
                {
                    iterator = _fromAction ? iterator.Where(item => item.ActionId == _actionId)
                                           : iterator.Where(item => item.ActionId == _actionId && _supportIds.Contains(item.Support.Id));
                }

                foreach (var actionSupportSupply in iterator)
                {
                    decimal detailValue = 0;

                    // Relies on _farms holding the farm of each row's support, as LoadFarms loads
                    // the farms of _supports.
                    var farm = _farms.Get(actionSupportSupply.Support.FarmId);
                    var supplyPrice = _supplyPrices.Get(actionSupportSupply.SupplyId, actionSupportSupply.Support.HarvestYearId, farm.PurchaseFarmId);
                    if (supplyPrice != null)
                    {
                        // Reads _ecoParams, which is only set when settings loaded successfully.
                        switch (_ecoParams.SupplyCostKind)
                        {
                            case SupplyCostKind.ComputedPrice:
                                detailValue = actionSupportSupply.Quantity * supplyPrice.ComputedPrice;

                                break;
                            case SupplyCostKind.RecordedUnitPurchasePrice:
                                detailValue = actionSupportSupply.Quantity * supplyPrice.Price;

                                break;
                        }
                    }

                    if (isFiltered)
                    {
                        if (!actionCost.SelectionSupplyCostDetail.ContainsKey(actionSupportSupply.SupplyId))
                        {
                            actionCost.SelectionSupplyCostDetail.Add(actionSupportSupply.SupplyId, 0);
                        }

                        actionCost.SelectionSupplyCostDetail[actionSupportSupply.SupplyId] += detailValue;
                    }
                    supplyEconomicItemCode.Value += detailValue;
                }
            }
        }

        /// <summary>
        /// Loads action-level economic user settings and merges their result into the shared
        /// result. On failure or null settings, _ecoParams keeps its previous value, which is null
        /// on a fresh instance.
        /// </summary>
        private void LoadSettings()
        {
            BusinessResult businessResult;
            var settingsDalService = new EconomicUserSettingsDalService();
            var settings = (EconomicUserSettings)settingsDalService.LoadSettings(PVContextLevel.Action, _connect, out businessResult);
            _businessResult.Merge(businessResult);

            if (businessResult.IsSuccess && settings != null)
            {
                _ecoParams = new EconomicParams(settings);
            }
        }

        /// <summary>
        /// Supports come first because they define _supportIds and _supports; farms depend on the
        /// supports, and names are read from the four row sets, so they load last.
        /// </summary>
        private void LoadDataComplete(Guid? supportId)
        {
            LoadSupports(supportId);
            LoadPlots();
            LoadFarms();

            LoadActionSupports();
            LoadActionSupportSupplies();
            LoadActionSupportEquipments();
            LoadActionSupportThirds();

            LoadProdFactNames();
        }

        /// <summary>
        /// For advice actions, plots are recomputed from plot data and the actions are pruned to
        /// the support. Their operation and supply rows are then appended to the stored rows
        /// without removing any; equipment and farm labor come only from stored rows.
        /// </summary>
        private void LoadDataReduce(Guid supportId, List<Common.Action.Action> adviceActions)
        {
            LoadSupports(supportId);
            LoadPlots();
            ComputePlotsFromPlot();
            var actions = FilterAdviceActions(adviceActions);

            LoadFarms();
            LoadActionSupports();
            CompleteActionSupports(actions, false);
            LoadActionSupportSupplies();
            CompleteActionSupportSupplies(actions, false);
            LoadActionSupportEquipments();
            LoadActionSupportThirds();
        }

        /// <summary>
        /// The list is new, but the action objects in it are the caller's, so removing plots and
        /// supply prod facts outside _supportIds alters them in place.
        /// </summary>
        private List<Common.Action.Action> FilterAdviceActions(List<Common.Action.Action> adviceActions)
        {
            var actions = new List<Common.Action.Action>(adviceActions);
            foreach (var action in actions)
            {
                action.ActionPlots.RemoveAll(item => !_supportIds.Contains(item.SupportId));

                if (action.ActionSupplies != null)
                {
                    foreach (var actionSupply in action.ActionSupplies)
                    {
                        actionSupply.ActionSupportProdFacts.RemoveAll(item => !_supportIds.Contains(item.SupportId));
                    }
                }
            }

            return actions;
        }

        /// <summary>
        /// Each price loader returns early when its row set is null, leaving the matching price
        /// field unset.
        /// </summary>
        private void LoadPrices()
        {
            LoadOperationPrices();
            LoadSupplyPrices();
            LoadEquipmentPrices();
            LoadThirdPrices();
        }

        private void LoadOperationPrices()
        {
            if (_actionSupports == null)
            {
                return;
            }

            var loader = new OperationPriceLoader(_businessResult, _connect, _economicItemHierarchy);
            // Ids come from all rows, not just the selected action's, so the unfiltered global
            // pass finds prices too.
            var operationIds = new HashSet<Guid>(_actionSupports.Content.Select(item => item.OperationId));
            var farmGroupIds = new HashSet<Guid>(_actionSupports.Content.Select(item => item.Support.FarmGroupId));
            var harvestYearIds = new HashSet<Guid>(_actionSupports.Content.Select(item => item.Support.HarvestYearId));
            _operationPrices = loader.Load(operationIds, harvestYearIds, farmGroupIds);
        }

        private void LoadSupplyPrices()
        {
            if (_actionSupportSupplys == null)
            {
                return;
            }

            var loader = new SupplyPriceLoader(_businessResult, _connect);
            var supplyIds = new HashSet<Guid>(_actionSupportSupplys.Content.Select(item => item.SupplyId));
            var farmIds = new HashSet<Guid>(_actionSupportSupplys.Content.Select(item => item.Support.FarmId));
            var harvestYearIds = new HashSet<Guid>(_actionSupportSupplys.Content.Select(item => item.Support.HarvestYearId));
            // Several farms may share one purchase farm; the set keeps each purchase farm id once.
            var purchaseFarmIds = new HashSet<Guid>();
            foreach (var farmId in farmIds)
            {
                var farm = _farms.Get(farmId);
                purchaseFarmIds.Add(farm.PurchaseFarmId);
            }
            _supplyPrices = loader.Load(supplyIds, purchaseFarmIds, harvestYearIds);
        }

        private void LoadEquipmentPrices()
        {
            if (_actionSupportEquipments == null)
            {
                return;
            }

            var loader = new EquipmentPriceLoader(_businessResult, _connect);
            var harvestYearIds = new HashSet<Guid>(_actionSupportEquipments.Content.Select(item => item.Support.HarvestYearId));
            var equipmentIds = new HashSet<Guid>(_actionSupportEquipments.Content.Select(item => item.EquipmentId));
            // The economic settings are passed on, so they affect how equipment prices are
            // determined.
            _equipmentPrices = loader.Load(equipmentIds, harvestYearIds, _ecoParams);
        }

        private void LoadThirdPrices()
        {
            if (_actionSupportThirds == null)
            {
                return;
            }

            var loader = new ThirdPriceLoader(_businessResult, _connect);
            var thirdIds = new HashSet<Guid>(_actionSupportThirds.Content.Select(item => item.ThirdId));
            _thirdPrices = loader.Load(thirdIds);
        }

        /// <summary>
        /// Loads stored operation rows for all supports in scope. In action mode, or for status 4,
        /// the selected action's stored rows are dropped and rebuilt from the action object; for
        /// status 4, supports are reloaded from its plots.
        /// </summary>
        private void LoadActionSupports()
        {
            var loader = new ActionSupportLoader(_businessResult, _connect);
            _actionSupports = loader.Load(_supportIds, _supports, true, null);
            if (_selectedAction != null)
            {
                if (_fromAction || _selectedAction.ActionDescription.ActionStatusId == 4)
                {
                    _actionSupports.Remove(_actionId);
                    // Rebuilt rows may reference supports outside _supportIds; in support mode the
                    // filtered pass drops them through the _supportIds check.
                    CompleteActionSupports(new List<Common.Action.Action>{ _selectedAction }, _selectedAction.ActionDescription.ActionStatusId == 4);
                }
            }
        }

        /// <summary>
        /// Builds one operation row per plot for each action that has plots and an operation id.
        /// Every row carries the action-level duration (0 when absent) and the plot's worked
        /// surface times the ratio, and TotalWorkedSurface is the converted sum over all the
        /// action's plots. Plots of 3 and 5 at ratio 1 give rows of 3 and 5, each with a total of
        /// 8.
        /// </summary>
        private void CompleteActionSupports(List<Common.Action.Action> actions, bool haveToLoadSupport)
        {
            var supports = _supports;
            if (haveToLoadSupport)
            {
                var supportIds = new HashSet<Guid>(actions.SelectMany(item => item.ActionPlots).Select(item => item.SupportId));
                // With no plot supports, the already loaded _supports are used.
                if (supportIds.Any())
                {
                    var loader = new SupportLoader(_businessResult, _connect);
                    supports = loader.Load(supportIds);
                }
            }

            foreach (var action in actions)
            {
                if (action.ActionPlots != null && action.ActionPlots.Any() && !action.ActionDescription.OperationId.IsNullOrEmpty())
                {
                    foreach (var actionPlot in action.ActionPlots)
                    {
                        var actionSupport = ActionSupportLoader.CreateActionSupport(action.Id, action.ActionDescription.Duration.HasValue ? action.ActionDescription.Duration.Value : 0, 
                                                                                    action.ActionDescription.OperationId, actionPlot.WorkedSurface * _surfaceUnitRatio, supports.Get(actionPlot.SupportId));
                        actionSupport.TotalWorkedSurface = action.ActionPlots.Sum(item => item.WorkedSurface * _surfaceUnitRatio);
                        _actionSupports.Add(actionSupport);
                    }
                }
            }
        }

        /// <summary>
        /// The surface ratio comes from the plot surface unit's conversion, and the conversion
        /// table is for the reference product unit; both results go to the shared result.
        /// </summary>
        private void LoadConversionInfos()
        {
            BusinessResult businessResult;
            var surfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.PlotSurfaceUnit, _connect, out businessResult);
            if (surfaceUnit != null)
            {
                _surfaceUnitRatio = surfaceUnit.Conversion;
            }
            _businessResult.Merge(businessResult);

            _unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.ReferenceProductUnit, _connect, _businessResult);
        }

        /// <summary>
        /// In action mode, _supportIds is taken from the supports actually loaded, so ids that do
        /// not load fall out of scope. In support mode, the given id is used as is.
        /// </summary>
        private void LoadSupports(Guid? supportId)
        {
            var loader = new SupportLoader(_businessResult, _connect);
            if (supportId.IsNullOrEmpty())
            {
                _supports = loader.Load(new HashSet<Guid>(_selectedAction.ActionPlots.Select(item => item.SupportId)));
                _supportIds = new HashSet<Guid>(_supports.Content.Select(item => item.Id));
            }
            else
            {
                _supportIds = new HashSet<Guid> { supportId.Value };
                _supports = loader.Load(_supportIds);
            }
        }

        private void LoadPlots()
        {
            var loader = new PlotLoader(_businessResult, _connect);
            // Passes the action id only in action mode and Guid.Empty otherwise.
            _plots = loader.Load(_supportIds, _fromAction ? _actionId : Guid.Empty);
            if (_selectedAction != null)
            {
                if (_fromAction)
                {
                    ComputePlotsFromAction();
                }
                else
                {
                    ComputePlotsFromPlot();
                }
            }
        }

        /// <summary>
        /// Fills in a missing harvest quantity: an existing quantity is kept and takes the realized
        /// yield unit. Otherwise it is Surface × RealizedYield / 10000, or Surface × ObjectiveYield
        /// / 10000, leaving YieldUnitId unchanged. Surface 25000 with realized yield 60 gives 150.
        /// </summary>
        private void ComputePlotsFromPlot()
        {
            var scaleFactory = 10000;
            foreach (var plot in _plots)
            {
                if (plot.HarvestQuantity != null)
                {
                    plot.YieldUnitId = plot.RealizedYieldUnitId;
                }
                else if (plot.RealizedYield != null)
                {
                    plot.HarvestQuantity = plot.Surface * (plot.RealizedYield.Value) / 10000;
                    plot.YieldUnitId = plot.RealizedYieldUnitId;
                }
                else
                {
                    plot.HarvestQuantity = plot.Surface * plot.ObjectiveYield / scaleFactory;
                }
            }
        }

        /// <summary>
        /// Adds the harvested quantities of the selected action's harvest prod facts on each plot's
        /// support and flags plots whose harvest units mix unit kinds. It then chooses the yield
        /// unit: the largest-conversion harvest unit, unless the realized yield unit converts
        /// larger. Plots without harvested quantity fall back to the yield estimate.
        /// </summary>
        private void ComputePlotsFromAction()
        {
            const int scaleFactory = 10000;
            Units unitList;
            Utility.Unit topUnitId;
            LoadHarvestUnits(out unitList, out topUnitId);

            foreach (var plot in _plots)
            {
                bool isDifferentUnitKindCode = false;
                var unitKindCode = plot.UnitKindCode;
                if (_selectedAction.ActionHarvests != null && _selectedAction.ActionHarvests.Any())
                {
                    isDifferentUnitKindCode = plot.IsDifferentUnitKindCode;
                    unitKindCode = plot.UnitKindCode;

                    foreach (var actionSupportHarvest in _selectedAction.ActionHarvests.SelectMany(item => item.ActionSupportProdFacts).Where(item => item.SupportId == plot.SupportId))
                    {
                        // A null quantity starts at 0 so the first harvested quantity can be added
                        // to it.
                        plot.HarvestQuantity = plot.HarvestQuantity ?? default(decimal);
                        plot.HarvestQuantity += actionSupportHarvest.Quantity;

                        // Once a plot is flagged as mixing unit kinds, the flag stays. A plot
                        // without a unit kind takes the kind of its first harvest unit.
                        if (!isDifferentUnitKindCode)
                        {
                            if (string.IsNullOrEmpty(unitKindCode))
                            {
                                unitKindCode = unitList.Get(actionSupportHarvest.UnitId).UnitKindCode;
                            }
                            else
                            {
                                isDifferentUnitKindCode = unitList.Get(actionSupportHarvest.UnitId).UnitKindCode != unitKindCode;
                            }
                        }
                    }

                    plot.IsDifferentUnitKindCode = isDifferentUnitKindCode;
                }

                if (plot.HarvestQuantity != null)
                {
                    if (topUnitId != null)
                    {
                        if (plot.RealizedYieldUnitId != null)
                        {
                            // A realized yield unit with conversion 1000 beats a top harvest unit
                            // with conversion 100 and is kept.
                            if (unitList.Get(plot.RealizedYieldUnitId.Value).Conversion > topUnitId.Conversion)
                            {
                                plot.YieldUnitId = plot.RealizedYieldUnitId.Value;
                                continue;
                            }
                        }
                        plot.YieldUnitId = topUnitId.Id;
                    }
                    else
                    {
                        plot.YieldUnitId = plot.RealizedYieldUnitId;
                    }
                }
                else if (plot.RealizedYield != null)
                {
                    plot.HarvestQuantity = plot.Surface * (plot.RealizedYield.Value) / 10000;
                    plot.YieldUnitId = plot.RealizedYieldUnitId;
                }
                else
                {
                    plot.HarvestQuantity = plot.Surface * plot.ObjectiveYield / scaleFactory;
                }
            }
        }

        /// <summary>
        /// Loads the units of the plots' realized yields and of the selected action's harvests. The
        /// top unit is the harvest unit with the largest conversion, the first one winning ties
        /// because the comparison is strict; it stays null when the action has no harvests.
        /// </summary>
        private void LoadHarvestUnits(out Units units, out Utility.Unit topUnitId)
        {
            var unitIds = new HashSet<Guid>(_plots.Where(item => item.RealizedYieldUnitId.HasValue).Select(item => item.RealizedYieldUnitId.Value));
            if (_selectedAction.ActionHarvests != null && _selectedAction.ActionHarvests.Any())
            {
                foreach (var unitId in _selectedAction.ActionHarvests.Select(item => item.UnitId))
                {
                    unitIds.Add(unitId);
                }
            }

            var unitLoader = new UnitLoader(_businessResult, _connect);
            units = unitLoader.Load(unitIds);

            topUnitId = null;
            if (_selectedAction.ActionHarvests != null && _selectedAction.ActionHarvests.Any())
            {
                foreach (var actionHarvest in _selectedAction.ActionHarvests)
                {
                    if (topUnitId == null)
                    {
                        topUnitId = units.Get(actionHarvest.UnitId);
                    }
                    else if (units.Get(actionHarvest.UnitId).Conversion > topUnitId.Conversion)
                    {
                        topUnitId = units.Get(actionHarvest.UnitId);
                    }
                }
            }
        }

        private void LoadFarms()
        {
            var loader = new FarmLoader(_businessResult, _connect);
            // Each farm of the loaded supports is requested once.
            _farms = loader.GetFarms(_supports.Content.Select(item => item.FarmId).Distinct().ToList());
        }

        /// <summary>
        /// Follows the same replacement rule as LoadActionSupports: action mode or status 4 drops
        /// the selected action's stored supply rows and rebuilds them.
        /// </summary>
        private void LoadActionSupportSupplies()
        {
            var loader = new ActionSupportSupplyLoader(_businessResult, _connect, _economicItemHierarchy);
            _actionSupportSupplys = loader.Load(_supportIds, _supports, true, null);
            if (_selectedAction != null)
            {
                if (_fromAction || _selectedAction.ActionDescription.ActionStatusId == 4)
                {
                    _actionSupportSupplys.Remove(_actionId);
                    CompleteActionSupportSupplies(new List<Common.Action.Action> { _selectedAction }, _selectedAction.ActionDescription.ActionStatusId == 4);
                }
            }
        }

        /// <summary>
        /// Builds one supply row per supply prod fact listed in the supply economic item map,
        /// skipping the others. The quantity is converted to the reference unit with
        /// _unitConversions and the conversion's Value is used. Supports come from _supports or,
        /// when asked, from a reload of the actions' plot supports.
        /// </summary>
        private void CompleteActionSupportSupplies(List<Common.Action.Action> actions, bool haveToLoadSupport)
        {
            var supports = _supports;
            if (haveToLoadSupport)
            {
                var loader = new SupportLoader(_businessResult, _connect);
                supports = loader.Load(new HashSet<Guid>(actions.SelectMany(item => item.ActionPlots).Select(item => item.SupportId)));
            }

            foreach (var action in actions)
            {
                if (action.ActionSupplies != null && action.ActionSupplies.Any())
                {
                    foreach (var actionSupply in action.ActionSupplies)
                    {
                        foreach (var actionSupportSupply in actionSupply.ActionSupportProdFacts)
                        {
                            if (_actionCostEconomicItem.SupplyEconomicItemIds.ContainsKey(actionSupportSupply.ProdFactId))
                            {
                                var actionSupportEquipment = ActionSupportSupplyLoader.CreateActionSupportSupply(CommonUnitRuleDalService.ConvertToReferenceUnit(actionSupportSupply.UnitId, actionSupportSupply.Quantity, _unitConversions).Value, 
                                                                                                                 actionSupportSupply.ProdFactId, 
                                                                                                                 supports.Get(actionSupportSupply.SupportId), 
                                                                                                                 _economicItemHierarchy.Get(_actionCostEconomicItem.SupplyEconomicItemIds[actionSupportSupply.ProdFactId]), 
                                                                                                                 action.Id);
                                _actionSupportSupplys.Add(actionSupportEquipment);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike operations and supplies, stored equipment rows are replaced only in action mode;
        /// status 4 alone does not trigger a rebuild.
        /// </summary>
        private void LoadActionSupportEquipments()
        {
            var loader = new ActionSupportEquipmentLoader(_businessResult, _connect, _economicItemHierarchy);
            _actionSupportEquipments = loader.Load(_supportIds, _supports, true, null);
            if (_fromAction && _selectedAction != null)
            {
                _actionSupportEquipments.Remove(_actionId);
                CompleteActionSupportEquipments(new List<Common.Action.Action> { _selectedAction });
            }
        }

        /// <summary>
        /// Builds a row for each equipment prod fact listed in the equipment economic item map. The
        /// worked surface comes from the action plot on the same support, times the ratio, and
        /// supports are read from _supports.
        /// </summary>
        private void CompleteActionSupportEquipments(List<Common.Action.Action> actions)
        {
            foreach (var action in actions)
            {
                if (action.ActionEquipments != null && action.ActionEquipments.Any())
                {
                    foreach (var actionEquipment in action.ActionEquipments)
                    {
                        foreach (var supportEquipment in actionEquipment.ActionSupportProdFacts)
                        {
                            if (_actionCostEconomicItem.EquipmentEconomicItemIds.ContainsKey(supportEquipment.ProdFactId))
                            {
                                var actionSupportEquipment = ActionSupportEquipmentLoader.CreateActionSupportEquipment(
                                    action.ActionPlots.FirstOrDefault(item => item.SupportId == supportEquipment.SupportId).WorkedSurface * _surfaceUnitRatio,
                                    supportEquipment.Quantity, supportEquipment.ProdFactId, _economicItemHierarchy.Get(_actionCostEconomicItem.EquipmentEconomicItemIds[supportEquipment.ProdFactId]), _supports.Get(supportEquipment.SupportId), action.Id);
                                _actionSupportEquipments.Add(actionSupportEquipment);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as for equipment: only action mode with a selected action replaces the stored
        /// farm labor rows.
        /// </summary>
        private void LoadActionSupportThirds()
        {
            var loader = new ActionSupportThirdLoader(_businessResult, _connect, _economicItemHierarchy);
            _actionSupportThirds = loader.Load(_supportIds, _supports, true, null);
            if (_fromAction && _selectedAction != null)
            {
                _actionSupportThirds.Remove(_actionId);
                CompleteActionSupportThirds(new List<Common.Action.Action> { _selectedAction });
            }
        }

        /// <summary>
        /// Farm labor rows use the action's ending date as their date, so the time-based price is
        /// looked up by that date. They are built only for prod facts listed in the third economic
        /// item map, with the action's operation id so the piece-work setting can be found.
        /// </summary>
        private void CompleteActionSupportThirds(List<Common.Action.Action> actions)
        {
            foreach (var action in actions)
            {
                if (action.ActionThirds != null && action.ActionThirds.Any())
                {
                    foreach (var actionThird in _selectedAction.ActionThirds)
                    {
                        foreach (var supportThird in actionThird.ActionSupportProdFacts)
                        {
                            if (_actionCostEconomicItem.ThirdEconomicItemIds.ContainsKey(supportThird.ProdFactId))
                            {
                                var actionSupportThird = ActionSupportThirdLoader.CreateActionSupportThird(
                                    action.ActionDescription.EndingDate.Value, supportThird.Quantity, supportThird.PieceWorkQuantity,
                                    supportThird.ProdFactId, _economicItemHierarchy.Get(_actionCostEconomicItem.ThirdEconomicItemIds[supportThird.ProdFactId]), _supports.Get(supportThird.SupportId), action.Id, action.ActionDescription.OperationId);
                                _actionSupportThirds.Add(actionSupportThird);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the equipment, supply and farm labor ids of the selected action's rows after
        /// they are rebuilt. In support mode, only rows on _supportIds count. The names loaded for
        /// them fill the three dictionaries returned in the result.
        /// </summary>
        private void LoadProdFactNames()
        {
            HashSet<Guid> equipmentIds;
            HashSet<Guid> supplyIds;
            HashSet<Guid> thirdIds;

            if (_fromAction)
            {
                equipmentIds = new HashSet<Guid>(_actionSupportEquipments.Content.Where(item => item.ActionId == _actionId).Select(item => item.EquipmentId));
                supplyIds = new HashSet<Guid>(_actionSupportSupplys.Content.Where(item => item.ActionId == _actionId).Select(item => item.SupplyId));
                thirdIds = new HashSet<Guid>(_actionSupportThirds.Content.Where(item => item.ActionId == _actionId).Select(item => item.ThirdId));
            }
            else
            {
                equipmentIds = new HashSet<Guid>(_actionSupportEquipments.Content.Where(item => item.ActionId == _actionId && _supportIds.Contains(item.Support.Id)).Select(item => item.EquipmentId));
                supplyIds = new HashSet<Guid>(_actionSupportSupplys.Content.Where(item => item.ActionId == _actionId && _supportIds.Contains(item.Support.Id)).Select(item => item.SupplyId));
                thirdIds = new HashSet<Guid>(_actionSupportThirds.Content.Where(item => item.ActionId == _actionId && _supportIds.Contains(item.Support.Id)).Select(item => item.ThirdId));
            }

            var prodFactNameLoader = new ProdFactNameLoader(_businessResult, _connect);
            prodFactNameLoader.Load(equipmentIds, supplyIds, thirdIds);
            _equipmentNames = prodFactNameLoader.Equipments;
            _supplyNames = prodFactNameLoader.Supplies;
            _farmLaborNames = prodFactNameLoader.FarmLabors;
        }
    }
}
