/*
 * Shows one row of stock and price figures per farm and harvest, loaded through the harvest
 * stock-price service using the business filter, with each row's movement detail loaded only when
 * it first becomes visible. The constructor subscribes to several notifiers (price kind, actions,
 * invoiced movements, economic data). Those handlers reload only the affected harvests through
 * RefreshData, which swaps rows in place with UpdateStock and then restores the previous selection
 * with SetCurrentStockAfterUpdate. Saving sends the current row's price through
 * Manager_SaveExecuted, which skips any save raised while _lockSave is held during row
 * replacement. The modify command opens either an invoice modal or an action modal, chosen by the
 * detail item's kind and gated by function rights.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Harvest.VegetalProduct;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Harvest.VegetalProduct;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest;
using Lanlavik.PV.Core.Economic.Harvest.StockPriceHarvestBusinessFilter;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;


namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>
	/// Module whose entity is StockPriceHarvest and whose row view is StockPriceHarvestView; the
	/// constructor passes the item save mode and stable validation scope to the base.
	/// </summary>
	public class InputStockPriceHarvestModule : PVModule<StockPriceHarvest, InputStockPriceHarvest.StockPriceHarvestView>
	{
		/// <summary>
		/// Set once by LoadUnits in the constructor to the area surface unit;
		/// WorkedSurfaceDetailLabel, RatioDetailLabel and YieldHeader read its Symbol without a
		/// null check.
		/// </summary>
		public LookupUnit PlotUnit { get; set; }
		/// <summary>
		/// Created on the first invoice modal and reused by every later one.
		/// </summary>
		private InputHarvestInvoiceDetail _invoiceDetail;
		/// <summary>
		/// Created once by InitActionDetail and rebound to each new action module it is given.
		/// </summary>
		private InputActionDetailControl _actionDetail;

		/// <summary>
		/// Define the price type selected
		/// </summary>
		public short HarvestPriceKindId { get; private set; }

		/// <summary>
		/// Gets or sets whether the data must be refreshed.
		/// </summary>
		public bool NeedRefresh { get; set; }

		/// <summary>
		/// Gets or sets the harvest id to select.
		/// </summary>
		public Guid? HarvestIdToSelect { get; set; }

		#region Properties

		/// <summary>
		/// The three function checks run in order and each granted one overwrites the title, so the
		/// last granted wins; with none granted the title is an empty string. For example, if the
		/// first and third functions both have a right, the HarvestPrice resource is returned.
		/// </summary>
		public static string FormTitle
		{
			get
			{
				var formTitle = string.Empty;
				var function = FunctionManager.Instance.GetFunction("10247");
				if (function != null && function.RightType != RightType.None)
				{
					formTitle = ApplicationResources.Instance.GetString("Ribbon.StockPriceHarvest");
				}

				function = FunctionManager.Instance.GetFunction("10469");
				if (function != null && function.RightType != RightType.None)
				{
					formTitle = ApplicationResources.Instance.GetString("Ribbon.StockHarvest");
				}

				function = FunctionManager.Instance.GetFunction("10470");
				if (function != null && function.RightType != RightType.None)
				{
					formTitle = ApplicationResources.Instance.GetString("Ribbon.HarvestPrice");
				}
				return formTitle;
			}
		}

		/// <summary>
		/// Gets the harversst price label with campaigne number corresponding to harvest price kind selected by user
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition", "CurrentItems.IsEmpty")]
		public string HarvestPriceLabel
		{
			get
			{
				// Without a DefaultFilter the year part stays empty; otherwise the harvest year
				// entity for HarvestYearId is looked up and its YearId formatted with the
				// invariant culture, then passed with the main currency symbol as format
				// arguments.
				var yearId = string.Empty;
				if (DefaultFilter != null)
				{
					yearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
							 .GetEntity(DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
				}
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.HarvestPriceLabel",
					FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol,
					yearId);
			}
		}

		/// <summary>
		/// Gets the price label with the currency symbol
		/// </summary>
		public static string HarvestPriceLabelDetail
		{
			get
			{
				// Static, so it depends on nothing in the module; it only inserts the solution's
				// main currency symbol into the resource string.
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.Price",
					FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol);
			}
		}

		/// <summary>
		/// Gets the stock value header label
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition", "CurrentItems.IsEmpty")]
		public static string StockValueHeader
		{
			get
			{
				// Built from the main currency symbol only; the current row does not change its
				// text.
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.StockValueLabel",
					FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol);
			}
		}

		/// <summary>
		///  Gets the stock header label
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition")]
		public string StockHeader
		{
			get
			{
				// Follows the selected row's harvest unit, so the header changes when the
				// selection moves; with no selected row the unit part is empty.
				var unitSymbol = string.Empty;
				if (CurrentItems.CurrentItem != null)
				{
					unitSymbol = CurrentItems.CurrentItem.UnitHarvest;
				}
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.Stock",
					unitSymbol);
			}
		}

		/// <summary>
		/// Gets the begin stock header label
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition", "CurrentItems.IsEmpty")]
		public string BeginStockHeader
		{
			get
			{
				var yearId = string.Empty;
				if (DefaultFilter != null)
				{
					// Same year lookup as HarvestPriceLabel: empty year when there is no
					// DefaultFilter, otherwise the invariant-formatted YearId.
					yearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
							 .GetEntity(DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
				}
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.BeginStockLabel",
					yearId);
			}
		}

		/// <summary>
		/// Gets the ending stock header label
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition", "CurrentItems.IsEmpty")]
		public string EndingStockHeader
		{
			get
			{
				var yearId = string.Empty;
				if (DefaultFilter != null)
				{
					// Same year lookup as BeginStockHeader, inserted into the ending stock
					// resource.
					yearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
							 .GetEntity(DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
				}
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.EndingStockLabel",
					yearId);
			}
		}

		/// <summary>
		/// Carries no DependOn, since PlotUnit does not change after construction.
		/// </summary>
		public string WorkedSurfaceDetailLabel
		{
			get
			{
				return ApplicationResources.Instance.GetString(
				"Core.Economic.Harvest.InputStockPriceHarvestForm.WorkedSurfaceDetailLabel",
				PlotUnit.Symbol);
			}
		}

		/// <summary>
		///  Gets the yield header label
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition")]
		public string YieldHeader
		{
			get
			{
				var unitSymbol = string.Empty;
				if (CurrentItems.CurrentItem != null)
				{
					// The unit is the harvest unit over the plot surface unit; for example a
					// harvest unit "q" and plot unit "ha" give "q/ha". It stays empty when no row
					// is selected.
					unitSymbol = CurrentItems.CurrentItem.UnitHarvest + "/" + PlotUnit.Symbol;
				}
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.Yield",
					unitSymbol);
			}
		}

		/// <summary>
		///  Gets the quantity header label
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition")]
		public string QuantityHeader
		{
			get
			{
				var unitSymbol = string.Empty;
				if (CurrentItems.CurrentItem != null)
				{
					// Uses the selected row's harvest unit only, with no surface part.
					unitSymbol = CurrentItems.CurrentItem.UnitHarvest;
				}
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.Quantity",
					unitSymbol);
			}
		}

		public string RatioDetailLabel
		{
			get
			{
				// Inserts the plot surface unit symbol, which is fixed once LoadUnits has run.
				return ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputStockPriceHarvestForm.RatioDetailLabel", PlotUnit.Symbol);
			}
		}

		/// <summary>
		/// Gets the Average PriceStock header with campaign number corresponding to harvest price kind selected by user
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition", "CurrentItems.IsEmpty")]
		public string AveragePriceHeader
		{
			get
			{
				var yearId = string.Empty;
				if (DefaultFilter != null)
				{
					// Same year lookup as the other headers, combined here with the main currency
					// symbol.
					yearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
							 .GetEntity(DefaultFilter.HarvestYearId).YearId.ToString(CultureInfo.InvariantCulture);
				}
				return ApplicationResources.Instance.GetString(
					"Core.Economic.Harvest.InputStockPriceHarvestForm.AveragePriceLabel",
					FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol,
					yearId);
			}
		}

		/// <summary>
		/// Gets the value of the ImageId property
		/// </summary>
		public static string AveragePriceDetailImageId
		{
			// Constant image id; it never depends on the current data.
			get { return "IconeInformation"; }
		}

		/// <summary>
		/// Reads and writes go straight to the business filter module's CurrentEntity, so this
		/// module keeps no copy of the filter; the `as` cast expects the
		/// StockPriceHarvestBusinessFilterModule created in the constructor.
		/// </summary>
		public StockPriceHarvestFilter StockPriceHarvestFilter
		{
			get { return (BusinessFilterModule as StockPriceHarvestBusinessFilterModule).CurrentEntity; }
			set { (BusinessFilterModule as StockPriceHarvestBusinessFilterModule).CurrentEntity = value; }
		}

		/// <summary>
		/// Gets the RightType HarvestPriceOverrideRightType
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition", "CurrentItems.IsEmpty")]
		public RightType HarvestPriceOverrideRightType
		{
			// Three outcomes: None when function "143" has no right, Filter when the default
			// filter has farms, otherwise Modify. The right check comes first, so a filter with
			// farms still yields None without that right.
			get
			{
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143"))
				{
					return RightType.None;
				}

				if (DefaultFilter != null && DefaultFilter.HaveFarms)
				{
					return RightType.Filter;
				}

				return RightType.Modify;
			}
		}

		/// <summary>
		/// Gets the RightType StockPricemodify right to be able to update stock value
		/// </summary>
		public static RightType HarvestStockOverrideRightType
		{
			get
			{
				// Any right other than None on function "276" grants Modify; there is no finer
				// mapping.
				var function = FunctionManager.Instance.GetFunction("276");
				if (function != null && function.RightType != RightType.None)
				{
					return RightType.Modify;
				}
				return RightType.None;
			}
		}

		/// <summary>
		/// Gets the RightType StockValueRightType to be able to update priceunit for version not free
		/// </summary>
		public static RightType StockValueRightType
		{
			get
			{
				// Needs both function "276" (through HarvestStockOverrideRightType) and function
				// "143"; if either lacks a right, the result is None.
				if (HarvestStockOverrideRightType == RightType.None)
				{
					return RightType.None;
				}
				var function = FunctionManager.Instance.GetFunction("143");
				if (function != null && function.RightType != RightType.None)
				{
					return RightType.Modify;
				}
				return RightType.None;
			}
		}
		#endregion

		#region Constructor
		static InputStockPriceHarvestModule()
		{
			// The command handlers are static and forward to instance methods on e.EntityView, so
			// each module instance answers for its own selection.
			ModifyCommandProperty = new ViewCommandProperty<InputStockPriceHarvestModule>("ModifyCommand",
									(sender, e) => ModifyCommandProperty_Execute(sender, e),
									(sender, e) => ModifyCommandProperty_CanExecute(sender, e));

			// Rows are grouped with totals; the dictionary keys name the row properties whose
			// values are totalled per group.
			IsGroupedWithTotals = true;
			GroupNameTotals = new Dictionary<string, string>
			{
				{ "StrBeginStock","" },
				{ "StrProduction","" },
				{ "StrDelivered","" },
				{ "StrUnStocked","" },
				{ "StrEndingStock","" },
				{ "StockValueDecimal","" }
			};
		}
		public InputStockPriceHarvestModule()
			: base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
		{
			// Runs before anything else so PlotUnit is set before any label getter that reads its
			// Symbol.
			LoadUnits();
			Manager.SaveExecuted += Manager_SaveExecuted;

			// The filter module must exist before StockPriceHarvestFilter is used, because that
			// property casts and dereferences BusinessFilterModule.
			BusinessFilterModule = new StockPriceHarvestBusinessFilterModule();
			BusinessFilterModule.HostModule = this;
			var inputStockPriceHarvestChangedNotifier = InstanceFor<UINotifier<EconomicNotifierEventArgs>>(EconomicDataChangedNotifierDescriptions.EconomicDataChangedNotifierDescription);
			inputStockPriceHarvestChangedNotifier.Notified += InputStockPriceHarvestModule_Notified;

			// ItemsProperty is static, so this subscription hooks the lazy detail loading for the
			// rows shown by this module.
			StockPriceHarvestView.ItemsProperty.LoadingValueOnVisible += ItemsProperty_LoadingValueOnVisible;

			var actionChangedNotifier = InstanceFor<UINotifier<InvalidateActionStockEventArgs>>(StockDataChangedNotifierDescriptions.ActionDataNotifierChangedDescription);
			actionChangedNotifier.Notified += Action_Notified;

			var invoicedMovementChangedNotifier = InstanceFor<UINotifier<HarvestMovementEventArgs>>(StockDataChangedNotifierDescriptions.InvoicedMovementDescription);
			invoicedMovementChangedNotifier.Notified += InvoicedMovementsChange_Notified;

			var harvestPriceKindNotifier = InstanceFor<UINotifier<ChangeHarvestPriceKindEventArgs>>(StockDataChangedNotifierDescriptions.HarvestPriceKindDescription);
			harvestPriceKindNotifier.Notified += HarvestPriceKind_Notified;

		}
		#endregion

		#region Events

		#region EventHandlers

		/// <summary>
		/// Only stores the new kind and asks each loaded row to recompute its figures; nothing is
		/// reloaded from the service.
		/// </summary>
		private void HarvestPriceKind_Notified(object sender, ChangeHarvestPriceKindEventArgs e)
		{
			HarvestPriceKindId = e.HarvestPriceKindId;
			foreach (var stockPriceHarvestView in CurrentItems)
			{
				stockPriceHarvestView.HarvestPriceKindChanged();
			}
		}

		/// <summary>
		/// Handles the Notified event of the action data changed notifier.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Holds the event data of the Notified event</param>
		/// <remarks>
		/// <para>Reloads the stocks of the harvests linked to the changed actions.</para>
		/// </remarks>
		private void Action_Notified(object sender, InvalidateActionStockEventArgs e)
		{
			// A set is used so a harvest with several matching detail lines is refreshed once.
			// Only rows whose detail is already loaded are searched; rows with null Items are
			// covered only when their harvest is also listed in e.HarvestIds.
			var stockHarvestIdsToRefresh = new HashSet<Guid>();
			foreach (var stockPriceHarvestView in CurrentItems)
			{
				if (stockPriceHarvestView.Items != null)
				{
					foreach (var items in stockPriceHarvestView.Items)
					{
						if (e.ActionIds.Contains(items.ItemId))
						{
							stockHarvestIdsToRefresh.Add(stockPriceHarvestView.HarvestId);
						}
					}
				}
			}
			// Harvest ids sent directly by the notifier are merged in, so they are refreshed even
			// when no loaded detail line matched.
			stockHarvestIdsToRefresh.UnionWith(e.HarvestIds);
			RefreshData(stockHarvestIdsToRefresh);
		}

		/// <summary>
		/// Handles the Notified event of the invoiced movement notifier.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Holds the event data of the Notified event</param>
		/// <remarks>
		/// <para>Reloads the stocks of the harvests linked to the changed movements.</para>
		/// </remarks>
		private void InvoicedMovementsChange_Notified(object sender, HarvestMovementEventArgs e)
		{
			// The notifier carries movement ids, so they are first resolved to their harvest ids
			// through the movement lookup provider before refreshing.
			var lookupHarvestMovementDataProvider = InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description);
			var filter = new LookupHarvestMovementFilter { IdsToLoad = e.HarvestMovementIds };
			var result = lookupHarvestMovementDataProvider.GetEntities(filter);
			CheckBusinessResult(result);

			// Several movements of the same harvest collapse into one id in the set, so that
			// harvest is reloaded only once.
			var harvestIdsToRefresh = new HashSet<Guid>(result.Value.Select(item => item.HarvestId));
			RefreshData(harvestIdsToRefresh);
		}

		/// <summary>
		/// Handles the LoadingValueOnVisible event of the <see cref="StockPriceHarvestView.ItemsProperty"/> property.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Holds the event data of the LoadingValueOnVisible event</param>
		/// <remarks>
		/// <para>Call the service for loading the details if they are not already loaded.</para>
		/// </remarks>
		private void ItemsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<StockPriceHarvestView> e)
		{
			// Details already loaded are kept, so showing a row again makes no service call until
			// a refresh replaces its entity.
			if (e.ParentView.Entity.Items != null)
			{
				return;
			}

			// The service returns an entity whose Items replace the parent's; on a failed result,
			// Items stays null and the next time the row is shown the load is tried again.
			var result = ServiceProviderHelper<IInputStockPriceHarvestService>.Instance.LoadDetail(e.ParentView.Entity);
			if (!CheckBusinessResult(result))
			{
				return;
			}

			e.ParentView.Entity.Items = result.Value.Items;
		}
		#endregion EventHandlers

		private void InputStockPriceHarvestModule_Notified(object sender, EconomicNotifierEventArgs e)
		{
			// Only the Action concept sets the flag; this handler itself reloads nothing.
			if (e.EconomicConcept == EconomicConcept.Action)
			{
				NeedRefresh = true;
			}
		}

		/// <summary>
		/// Loads Plot Surface Unit.
		/// </summary>
		private void LoadUnits()
		{
			// First throws InvalidOperationException when the settings hold no surface unit whose
			// PlotKindId equals the Area kind's value converted to an integer.
			var plotKindSurface = UnitSettings.PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == Convert.ToInt32(PlotKindSurfaceUnitType.Area.StringValueOf(), CultureInfo.InvariantCulture));
			PlotUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plotKindSurface.UnitId);
		}

		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			// Held by UpdateStock while rows are removed and re-added, so a save raised during
			// that replacement sends nothing to the service.
			if (_lockSave)
			{
				return;
			}

			var service = ServiceProviderHelper<IInputStockPriceHarvestService>.Instance;
			// Only the current row is sent, as a one-element collection holding its updating
			// entity, so this handler needs a current row.
			var prices = new StockPriceHarvestCollection { CurrentItems.CurrentItem.UpdatingEntity };
			var result = service.UpdatePriceHarvests(prices);
			// On violations the messages are shown on the row and e.Success is set to false so the
			// save counts as failed; without violations the handler leaves e untouched.
			if (result.HasViolations())
			{
				CurrentItems.CurrentItem.CheckBusinessResult(result);
				e.Success = false;
			}
		}

		/// <summary>
		/// Shows the wait status, reads the price kind from the user's economic settings, then
		/// reloads every row for the current filter and keeps the previous selection when the same
		/// farm and harvest come back.
		/// </summary>
		public bool LoadData()
		{
			Wait.ShowWaitStatus();

			var userSettings = SettingsManager.GetSettings<EconomicUserSettings>();

			HarvestPriceKindId = (short)userSettings.HarvestPriceKindId;
			var oldStockView = CurrentItems.CurrentItem;
			// Captured before reloading, because LoadFrom replaces the view objects and
			// SetCurrentStockAfterUpdate matches them again by ids.
			var oldItemStockView = CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Items != null ? CurrentItems.CurrentItem.Items.CurrentItem : null;

			if (StockPriceHarvestFilter == null)
			{
				// The filter is loaded only when none exists yet, so a filter the user has already
				// set is kept between loads.
				BusinessFilterModule.LoadFilter();
			}

			var result = ServiceProviderHelper<IInputStockPriceHarvestService>.Instance.Load(StockPriceHarvestFilter);
			if (result.HasViolations())
			{
				// With violations the existing rows are left as they were and the outcome of
				// CheckBusinessResult is returned.
				return CheckBusinessResult(result);
			}
			// Vegetal products are looked up before the rows are loaded into the list, so they are
			// fetched in one batched call.
			InitLookupCaches(result.Value);
			CurrentEntities.LoadFrom(result.Value);
			SetCurrentStockAfterUpdate(oldStockView, oldItemStockView);
			return true;
		}

		/// <summary>
		/// Init Cache for Harvest
		/// </summary>
		private void InitLookupCaches(StockPriceHarvestCollection stockPriceHarvests)
		{
			// Collects distinct product ids and skips rows with no product; when none are found,
			// no lookup call is made.
			var vegetalProductIds = new HashSet<short>();
			foreach (var stockPriceHarvest in stockPriceHarvests)
			{
				if (stockPriceHarvest.VegetalProductId.HasValue)
				{
					vegetalProductIds.Add(stockPriceHarvest.VegetalProductId.Value);
				}
			}

			if (vegetalProductIds.Count > 0)
			{
				var dataProvider = InstanceFor<LookupVegetalProductDataProvider>(LookupVegetalProductDataProvider.Description);
				var filter = new LookupVegetalProductFilter { IdsToLoad = vegetalProductIds };
				BusinessResult result;
				// The returned entities are discarded; the call is made only so that the provider
				// holds the products, and any failure is reported through CheckBusinessResult.
				dataProvider.GetEntities(filter, out result);
				CheckBusinessResult(result);
			}
		}

		public override bool HasBusinessFilterApplied
		{
			get
			{
				// Because && binds tighter than ||, this reads as (species list non-empty) or
				// (unused harvests shown); for example, an empty species list with
				// IsOnlyHarvestUsed false still reports a filter as applied.
				if (StockPriceHarvestFilter.StockPriceHarvestFilterSettings.BotanicalSpeciesIds != null &&
				StockPriceHarvestFilter.StockPriceHarvestFilterSettings.BotanicalSpeciesIds.Count > 0 ||
				!StockPriceHarvestFilter.StockPriceHarvestFilterSettings.IsOnlyHarvestUsed)
				{
					return true;
				}
				return false;
			}
			set
			{
				// The setter only forwards to the base; the getter ignores the base value and
				// always computes from the filter settings.
				base.HasBusinessFilterApplied = value;
			}
		}
		#endregion

		#region Modify

		public static readonly ViewCommandProperty<InputStockPriceHarvestModule> ModifyCommandProperty;

		private static void ModifyCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputStockPriceHarvestModule> e)
		{
			e.CanExecute = e.EntityView.ModifyCanExecute();
		}

		private bool ModifyCanExecute()
		{
			// The command is disabled unless there is both a current row and a current detail
			// line.
			if (CurrentItems.CurrentItem?.Items?.CurrentItem == null)
			{
				return false;
			}

			Function function;
			switch (CurrentItems.CurrentItem.Items.CurrentItem.ItemKind)
			{
				// Disposal and throughput lines are never editable from this list.
				case ItemKind.Disposal:
				case ItemKind.Throughput:
					return false;

				// Actions and self-consumption need function "99"; the harvest movement kinds
				// below need function "276".
				case ItemKind.Action:
				case ItemKind.SelfConsumption:
					function = FunctionManager.Instance.GetFunction("99");
					return function != null && function.RightType != RightType.None;

				case ItemKind.StockedHarvest:
				case ItemKind.DeliveredHarvest:
				case ItemKind.PickingDelivery:
				case ItemKind.PickingAutoConsumption:
					function = FunctionManager.Instance.GetFunction("276");
					return function != null && function.RightType != RightType.None;

				default:
					// Any item kind not listed here throws, so a new ItemKind has to be added to
					// this switch and to OpenModal together.
					throw new NotSupportedException();
			}
		}
		#endregion Modify

		#region ModifyCommand

		/// <summary>
		/// Re-evaluated when either the row or its detail line selection moves, because
		/// ModifyCanExecute reads both.
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.Items.CurrentPosition", "CurrentItems.CurrentPosition")]
		public ViewCommand ModifyCommand
		{
			get { return GetValue(ModifyCommandProperty); }
		}

		private static void ModifyCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputStockPriceHarvestModule> e)
		{
			e.EntityView.OpenModal();
		}

		private void OpenModal()
		{
			Wait.ShowWaitStatus();

			// Dispatches on the same kinds that ModifyCanExecute enables; any other kind falls
			// through without opening anything.
			switch (CurrentItems.CurrentItem.Items.CurrentItem.ItemKind)
			{
				case ItemKind.StockedHarvest:
				case ItemKind.DeliveredHarvest:
				case ItemKind.PickingDelivery:
				case ItemKind.PickingAutoConsumption:
					OpenInvoiceModal(CurrentItems.CurrentItem.Items.CurrentItem.ItemId);
					break;
				case ItemKind.Action:
				case ItemKind.SelfConsumption:
					OpenActionModal(CurrentItems.CurrentItem.Items.CurrentItem.ItemId, CurrentItems.CurrentItem.HarvestId);
					break;
				default:
					break;
			}
		}

		private void OpenInvoiceModal(Guid invoiceId)
		{
			if (_invoiceDetail == null)
			{
				// The height is fixed at 295 when the control is first created; the same control
				// is reused afterwards.
				_invoiceDetail = new InputHarvestInvoiceDetail { Height = 295 };
			}
			OpenInvoiceModal(this, _invoiceDetail, invoiceId, null);
		}

		/// <summary>
		/// Public and static so other modules can open a harvest invoice. It loads the invoice by
		/// id, picks the titles and form kind from the first invoice's kind, selects the first
		/// invoice on tab 1, optionally moves to the line holding pickingSupplyId, and shows the
		/// form as a modal dialog.
		/// </summary>
		public static void OpenInvoiceModal(Lanlavik.Windows.Data.Internal.IViewBase ownerModule, InputHarvestInvoiceDetail detail, Guid invoiceId, Guid? pickingSupplyId)
		{
			var result = ServiceProviderHelper<IInputHarvestInvoiceService>.Instance.LoadByIds(new List<Guid> { invoiceId });
			ownerModule.CheckBusinessResult(result);
			// When the id no longer matches an invoice, a "movement does not exist" message is
			// shown instead of an empty form.
			if (!result.Value.Any())
			{
				DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.MovementNotExist"), MessageBoxButton.OK);
				return;
			}
			HarvestInvoiceFormKind kind;
			string modalTitle;
			string harvestInvoiceTitle;
			string typeHarvestInvoiceDescription;
			var kindInvoice = result.Value[0].Description.HarvestInvoiceKindId;
			switch (kindInvoice)
			{
				// Delivery and stock invoices share one form kind, while auto-consumption and
				// picking share the other and differ only in their titles and description text.
				// Any other kind throws NotSupportedException.
				case HarvestInvoiceKind.Delivery:
				case HarvestInvoiceKind.Stock:
					modalTitle = ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.UpdateInvoiceModal");
					harvestInvoiceTitle = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.LineTab");
					typeHarvestInvoiceDescription = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceSource");
					kind = HarvestInvoiceFormKind.StockedAndDelivered;
					break;
				case HarvestInvoiceKind.AutoConsumption:
					modalTitle = ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.UpdateAutoConsumptionModal");
					harvestInvoiceTitle = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.LineTabSimple");
					typeHarvestInvoiceDescription = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceSource");
					kind = HarvestInvoiceFormKind.PickingAndAutoConsumption;
					break;
				case HarvestInvoiceKind.Picking:
					modalTitle = ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.UpdatePickingModal");
					harvestInvoiceTitle = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.LineTabSimple");
					typeHarvestInvoiceDescription = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceKind");
					kind = HarvestInvoiceFormKind.PickingAndAutoConsumption;
					break;
				default:
					throw new NotSupportedException();
			}
			var module = new InputHarvestInvoiceModule(kind);
			module.LoadFromEntities(result.Value);
			// If the module ends up with no item, nothing is shown.
			if (!module.CurrentItems.MoveCurrentToFirst())
			{
				return;
			}

			module.CurrentItems.CurrentItem.IsSelected = true;
			module.CurrentTabControlIndex = 1;
			if (pickingSupplyId.HasValue)
			{
				HarvestInvoiceVView invoice = module.CurrentItems.CurrentItem;
				// Picks the first invoice line whose SupplyIds contain the picking supply; when
				// none matches, the line selection is left unchanged.
				StockHarvestInvoiceLineView movement = invoice.StockHarvestInvoiceLines.FirstOrDefault(item => item.SupplyIds != null && item.SupplyIds.Contains(pickingSupplyId.Value));
				if (movement != null)
				{
					invoice.StockHarvestInvoiceLines.MoveCurrentTo(movement);
				}
			}

			detail.DataContext = module.CurrentItems;
			detail.xInputHarvestInvoiceLine.Header = harvestInvoiceTitle;
			detail.xDetailKind.Text = typeHarvestInvoiceDescription;
			// The modal form is disposed once ShowDialog returns, and its minimum width is set
			// before it is shown.
			using (var wf = new UIModalForm(module, detail, modalTitle))
			{
				wf.MinWidth = 950;
				wf.ShowDialog();
			}
		}

		private void OpenActionModal(Guid actionId, Guid harvestId)
		{
			BusinessResult businessResult;
			// The action is loaded at full loading level with its actions, supply targets and
			// plots, plus diagnosis info, so the modal has everything it edits.
			var actions = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(new List<Guid> { actionId }, LoadingLevel.Full, ActionInfoLevels.Actions | ActionInfoLevels.SupplyTarget | ActionInfoLevels.Plots, new ActionFilter { WithDiagnosisInfo = true }, out businessResult);

			// A failed load returns silently here, with no message shown.
			if (!businessResult.IsSuccess)
			{
				return;
			}
			if (!actions.Any())
			{
				DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Economic.Supply.InputStockPriceSupplyForm.MovementNotExist"), MessageBoxButton.OK);
				return;
			}

			// The module has to be built before InitActionDetail, which binds the reused detail
			// control to it.
			var module = GetActionModule(harvestId, actions, businessResult);
			InitActionDetail(module);
			using (var wf = new UIModalForm(module, _actionDetail, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.UpdateActionModalTitle")))
			{
				wf.ShowDialog();
			}
		}
		#endregion ModifyCommand

		#region StocksModification
		/// <summary>
		/// Update the new list of stocks
		/// </summary>
		/// <param name="harvestIdNeedRefresh">
		/// The list of harvest id that need to be updated.
		/// If new, the harvest is added; a harvest that is not used is hidden when the filter only shows used harvests.
		/// </param>
		/// <remarks>
		/// <para>The current stock and current stock detail are kept after the update.</para>
		/// </remarks>
		private void RefreshData(HashSet<Guid> harvestIdNeedRefresh)
		{
			// An empty set returns early without any service call. Otherwise the current filter is
			// deep-copied, limited to the given non-empty ids and widened to unused harvests. For
			// example, with ids {A, B} where B is no longer used and the list shows only used
			// harvests, A's row is replaced and B's row is removed.
			if (harvestIdNeedRefresh.Count == 0)
			{
				return;
			}
			var previousCount = CurrentItems.Count;
			var filter = new StockPriceHarvestFilter();
			// Deep-copied so that narrowing HarvestIds and clearing IsOnlyHarvestUsed do not
			// change the user's filter.
			CloneableManager.DeepCopy(StockPriceHarvestFilter, filter);
			filter.HarvestIds = harvestIdNeedRefresh.Where(id => !GuidHelper.IsNullOrEmpty(id)).ToList();
			// Unused harvests are loaded too, so UpdateStock can see them and drop rows that the
			// user's filter would hide.
			filter.StockPriceHarvestFilterSettings.IsOnlyHarvestUsed = false;

			var result = ServiceProviderHelper<IInputStockPriceHarvestService>.Instance.Load(filter);

			if (!CheckBusinessResult(result))
			{
				return;
			}

			var oldStockView = CurrentItems.CurrentItem;
			var oldItemStockView = CurrentItems.CurrentItem != null
								   && CurrentItems.CurrentItem.Items !=
								   null
				? CurrentItems.CurrentItem.Items.CurrentItem
				: null;
			InitLookupCaches(result.Value);
			foreach (var stock in result.Value)
			{
				UpdateStock(stock);
			}
			SetCurrentStockAfterUpdate(oldStockView, oldItemStockView);
			// Group totals are set up only when the list goes from empty to non-empty; otherwise
			// the existing totals setup is kept.
			if (previousCount == 0 && CurrentItems.Count > 0)
			{
				InitGroupDataTotals();
			}
			CurrentItems.Refresh();
			Manager.SaveExecutedDefault(this);
		}

		/// <summary>
		/// Restores the current stock and the current stock detail after the list was updated
		/// </summary>
		private void SetCurrentStockAfterUpdate(StockPriceHarvestView currentStockView, ItemStockPriceHarvestView currentItemStockView)
		{
			// Rows are matched by farm and harvest, because UpdateStock and LoadFrom replace the
			// view objects. The detail line is then matched by ItemId within whichever row is now
			// current.
			if (currentStockView != null)
			{
				StockPriceHarvestView newCurrentStockView =
					this.CurrentItems.FirstOrDefault(
						stock =>
						stock.FarmId == currentStockView.FarmId && stock.HarvestId == currentStockView.HarvestId);
				if (newCurrentStockView != null)
				{
					CurrentItems.MoveCurrentTo(newCurrentStockView);
				}
				// The detail selection is restored only when the new current row already has its
				// Items loaded; otherwise it is left unset.
				if (CurrentItems.CurrentItem != null && currentItemStockView != null
					&& CurrentItems.CurrentItem.Items != null)
				{
					ItemStockPriceHarvestView newCurrentItemStockView =
						CurrentItems.CurrentItem.Items.FirstOrDefault(
							itemStock => itemStock.ItemId == currentItemStockView.ItemId);
					if (newCurrentItemStockView != null)
					{
						CurrentItems.CurrentItem.Items.MoveCurrentTo(newCurrentItemStockView);
					}
				}
			}
		}

		/// <summary>
		/// Get the action module
		/// </summary>
		/// <param name="harvestId">The harvest to select</param>
		/// <param name="actions">The action loaded</param>
		/// <param name="businessResult">The result of action loading</param>
		/// <returns>the action module</returns>
		private InputActionModule GetActionModule(Guid harvestId, ActionCollection actions, BusinessResult businessResult)
		{
			// Reuses the modal action module instance and clears its supply target lookup, so
			// targets from a previous action are dropped before new ones are loaded.
			var module = InstanceFor<InputActionModule>(InputActionModule.ModaleDescription);
			module.InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description).Clear();
			if (module.ActionFilter == null)
			{
				module.ActionFilter = new ActionFilter();
			}
			// The action module shares this module's default filter, so both work in the same
			// context.
			module.DefaultFilter = DefaultFilter;
			module.LoadFromEntities(actions);
			module.InitializeActionLookups(actions, businessResult);
			module.CurrentItems.MoveCurrentToFirst();
			// Opens on tab index 4 and then moves to the harvest whose ProdFactId equals
			// harvestId; if none matches, the harvest selection is left as loaded.
			module.CurrentTabControlIndex = 4;

			//Go to the current harvest
			var actionHarvest = module.CurrentItems.CurrentItem.ActionHarvests.FirstOrDefault(harvest => harvest.ProdFactId == harvestId);
			if (actionHarvest != null)
			{
				module.CurrentItems.CurrentItem.ActionHarvests.MoveCurrentTo(actionHarvest);
			}

			return module;
		}

		/// <summary>
		/// Reuses one detail control and points it at the given module, adding the modal form state
		/// before it is bound.
		/// </summary>
		private void InitActionDetail(InputActionModule inputActionModule)
		{
			if (_actionDetail == null)
			{
				_actionDetail = new InputActionDetailControl();
			}
			_actionDetail.Module = inputActionModule;
			_actionDetail.Module.States.Include(CommonStates.UIModaleFormState);
			_actionDetail.DataContext = inputActionModule.CurrentItems;
		}

		/// <summary>
		/// True only while UpdateStock is replacing a row; it is read by Manager_SaveExecuted.
		/// </summary>
		private bool _lockSave;

		/// <summary>
		/// Update stock with the "new" stock
		/// </summary>
		/// <param name="newStock">"New" stock</param>
		/// <remarks>
		/// <para>If the harvest is not used and the filter only shows used harvests, the stock isn't shown in the list, else it is shown.</para>
		/// </remarks>
		public void UpdateStock(StockPriceHarvest newStock)
		{
			// Removes any existing row for the same harvest and farm, then adds the new one
			// without moving the current position. For example, when the list shows only used
			// harvests and newStock.IsHarvestUsed is false, the row is only removed.
			_lockSave = true;
			var stockIndex = GetStockIndex(newStock.HarvestId, newStock.FarmId);
			var show = (!StockPriceHarvestFilter.StockPriceHarvestFilterSettings.IsOnlyHarvestUsed || newStock.IsHarvestUsed);

			if (stockIndex != -1)
			{
				CurrentItems.RemoveAt(stockIndex);
			}

			if (show)
			{
				CurrentItems.AddEntityWithoutMove(newStock);
			}
			_lockSave = false;
		}

		/// <summary>
		/// Both harvest id and farm id must match; it returns -1 when no row matches.
		/// </summary>
		private int GetStockIndex(Guid harvestId, Guid farmId)
		{
			var stock = CurrentItems.FirstOrDefault(stock1 => stock1.HarvestId == harvestId && stock1.FarmId == farmId);
			if (stock != null)
			{
				return CurrentItems.IndexOf(stock);
			}
			return -1;
		}
		#endregion
		/// <summary>
		/// GetSelectedEntitiesIds for printing
		/// </summary>
		/// <returns>List of the harvest ids of the selected stocks</returns>
		public List<Guid> PrintingSelectedIds()
		{
			// Uses the selected rows when any are selected and all rows otherwise; duplicate
			// harvest ids from different farms are kept in the list.
			IEnumerable<StockPriceHarvestView> stockPriceHarvestSource = CurrentItems;
			if (CurrentItems.SelectedItems.Count > 0)
			{
				stockPriceHarvestSource = CurrentItems.SelectedItems;
			}
			return stockPriceHarvestSource.Select(item => item.HarvestId).ToList();
		}
	}
}
