/*
 * Runs the phyto entry screen. Phytos are loaded through IInputPhytoService by LoaderManager, the
 * lookup caches their rows display are filled, and added or partly modified phytos are saved back,
 * with other screens notified after a successful save. The heavier parts of an item, its uses and
 * compositions, are fetched lazily by LoadData when their list becomes visible or when an edit
 * needs them, so many handlers first test for a null collection and call LoadData. Locking an item
 * to a national referential product copies its content through UpdatePhytoView. Lookup Initialize
 * handlers shape each lookup's filter, and footer notifiers feed newly created units, targets and
 * active substances back into the current row.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.PV.Core.Supply.Phyto.EPhy;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Supply.Phyto
{
	/// <summary>
	/// The generic arguments pair the phyto entity with its PhytoView; CurrentItems,
	/// CurrentEntities and DeletedEntities used throughout come from this base and hold views of
	/// that entity.
	/// </summary>
	public class InputPhytoModule : PVModule<Lanlavik.PV.Common.Supply.Phyto.Phyto, InputPhyto.PhytoView>
	{
		/// <summary>
		/// Supply kind of the last phyto saved as a new item, set in Manager_SaveExecuted.
		/// PhytoViewInstance_SetDefaultValues uses it, with the kind's image, to pre-fill the next
		/// new phyto; it stays null until a first add is saved by this instance.
		/// </summary>
		private int? _lastSupplyKindId;

		/// <summary>
		/// Unit most recently set on a supply description, recorded by UnitIdProperty_Changed and
		/// passed as the default unit when a new phyto is created.
		/// </summary>
		private Guid? _lastUnitId;

		/// <summary>
		/// Reads and writes the filter owned by BusinessFilterModule, so it relies on the
		/// constructor having set that module to a PhytoBusinessFilterModule. LoadData clears and
		/// rebuilds this filter's fields before every load.
		/// </summary>
		public PhytoFilter PhytoFilter
		{
			get
			{
				return (this.BusinessFilterModule as PhytoBusinessFilterModule).CurrentEntity;
			}
			set
			{
				(this.BusinessFilterModule as PhytoBusinessFilterModule).CurrentEntity = value;
			}
		}

		/// <summary>
		/// Fetched from SettingsManager on each access. Its IsZNTManaged value switches the two ZNT
		/// right types and the surface lookup flags, a value of 0 meaning ZNT is not managed.
		/// </summary>
		public static PlotSettings PlotSettings
		{
			get
			{
				return SettingsManager.GetSettings<PlotSettings>();
			}
		}

		public static RightType RetoRightType
		{
			get
			{
				// The country code is upper-cased with the invariant culture before the compare,
				// so "es" matches as well as "ES"; every other code gives None.
				if (FunctionManagerClientHelper.GetSolutionCountryCode().ToUpperInvariant() == "ES")
				{
					return RightType.FullAccess;
				}
				return RightType.None;
			}
		}

		public RightType ActiveSubstanceTabRightType
		{
			get
			{
				// None when function "216" has the None right type; any other right on that
				// function gives full access.
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "216"))
				{
					return RightType.None;
				}
				return RightType.FullAccess;
			}
		}

		public RightType ZNTAquaKindOverrideRightType
		{
			get
			{
				// Computed on the first read and cached in the field; later reads do not look at
				// the rights or settings again unless the setter has replaced the cached value.
				if (!this._zntKAquaKindOverrideRightType.HasValue)
				{
					RightType rightType = FunctionManager.Instance.GetFunction("95").RightType;
					this._zntKAquaKindOverrideRightType = RightType.FullAccess;
					// Starts from full access and drops to None when ZNT management is off
					// (IsZNTManaged equal to 0) or when function "95" grants no right.
					if (InputPhytoModule.PlotSettings.IsZNTManaged == 0 || rightType == RightType.None)
					{
						this._zntKAquaKindOverrideRightType = RightType.None;
					}
				}
				return this._zntKAquaKindOverrideRightType.Value;
			}
			set
			{
				this._zntKAquaKindOverrideRightType = value;
			}
		}

		public static RightType MinimalDoseRightType
		{
			get
			{
				// None when function "320" has the None right type, full access otherwise;
				// evaluated on every read, with no cache.
				if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "320"))
				{
					return RightType.None;
				}
				return RightType.FullAccess;
			}
		}

		public RightType ZNTResidentKindOverrideRightType
		{
			get
			{
				// Cached on first read like the aqua right type; the setter can overwrite the
				// cached value.
				if (!this._zntKResidentKindOverrideRightType.HasValue)
				{
					RightType rightType = FunctionManager.Instance.GetFunction("95").RightType;
					this._zntKResidentKindOverrideRightType = RightType.FullAccess;
					// Same rule as the aqua right type plus a country check: the code must equal
					// "FR" exactly as returned, with no upper-casing as RetoRightType applies.
					if (InputPhytoModule.PlotSettings.IsZNTManaged == 0 || rightType == RightType.None || FunctionManagerClientHelper.GetSolutionCountryCode() != "FR")
					{
						this._zntKResidentKindOverrideRightType = RightType.None;
					}
				}
				return this._zntKResidentKindOverrideRightType.Value;
			}
			set
			{
				this._zntKResidentKindOverrideRightType = value;
			}
		}

		/// <summary>
		/// Re-evaluated when the current item's lock flag changes. A lock value of 1 makes the
		/// cells read-only; 0 and null both give full access.
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.SupplyDescription.IsLocked")]
		public RightType IsLockedCellOverrideRightType
		{
			get
			{
				short? num = base.CurrentItems.CurrentItem.SupplyDescription.IsLocked;
				if (num == 1)
				{
					return RightType.ReadOnly;
				}
				return RightType.FullAccess;
			}
		}

		public static RightType ImportOverrideRightType
		{
			get
			{
				// Full access comes either from function "13" alone or from functions "127" and
				// "44" together, each at full access; any other mix of rights gives None.
				if (FunctionManager.Instance.GetFunction("13").RightType == RightType.FullAccess)
				{
					return RightType.FullAccess;
				}
				if (FunctionManager.Instance.GetFunction("127").RightType == RightType.FullAccess && FunctionManager.Instance.GetFunction("44").RightType == RightType.FullAccess)
				{
					return RightType.FullAccess;
				}
				return RightType.None;
			}
		}

		public override bool HasBusinessFilterApplied
		{
			set
			{
				base.HasBusinessFilterApplied = value;
			}
			get
			{
				// The getter does not read what the setter stores: it reports a filter as applied
				// when the filter settings hold at least one phyto kind or a non-empty name
				// filter.
				return this.PhytoFilter.PhytoFilterSettings.PhytoKinds.IsNotNullOrEmpty<int>() || this.PhytoFilter.PhytoFilterSettings.NameFiltering.IsNotNullOrEmpty<char>();
			}
		}

		public ImageSource IconeButtonStockPriceSupply
		{
			get
			{
				return base.GetValue<ImageSource>(InputPhytoModule.IconeButtonStockPriceSupplyProperty);
			}
			set
			{
				base.SetValue<ImageSource>(InputPhytoModule.IconeButtonStockPriceSupplyProperty, value);
			}
		}

		public string HeaderButtonStockPriceSupply
		{
			get
			{
				return base.GetValue<string>(InputPhytoModule.HeaderButtonStockPriceSupplyProperty);
			}
			set
			{
				base.SetValue<string>(InputPhytoModule.HeaderButtonStockPriceSupplyProperty, value);
			}
		}

		public string HeaderGroupStockPriceSupply
		{
			get
			{
				return base.GetValue<string>(InputPhytoModule.HeaderGroupStockPriceSupplyProperty);
			}
			set
			{
				base.SetValue<string>(InputPhytoModule.HeaderGroupStockPriceSupplyProperty, value);
			}
		}

		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.SupplyDescription.UnitSymbol")]
		public string CompositionUnitSymbol
		{
			get
			{
				// Returns an empty string when no item is current or its unit symbol is null or
				// empty; otherwise the symbol is inserted into the localized format read from the
				// resources with the current culture.
				if (base.CurrentItems.CurrentItem != null && !string.IsNullOrEmpty(base.CurrentItems.CurrentItem.SupplyDescription.UnitSymbol))
				{
					return string.Format(CultureInfo.CurrentCulture, (Lanlavik.ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.UnitSymbolBaseLabel")), new object[]
					{
						base.CurrentItems.CurrentItem.SupplyDescription.UnitSymbol
					});
				}
				return string.Empty;
			}
		}

		public static string PhytoUseCautionsTitle
		{
			get
			{
				return Lanlavik.ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.Cautions");
			}
		}

		/// <summary>
		/// Each handler is attached once per module instance. Lookup Initialize events are keyed by
		/// the view property that opens the lookup, and the InputPhytoModule_Initialize overload is
		/// chosen by the filter type carried in each event's arguments.
		/// </summary>
		public InputPhytoModule() : base(new UIModuleOption[]
		{
			UIListModuleOptions.ItemSaveMode,
			UIModuleBaseOptions.ValidationScopeStable
		})
		{
			// Supply unit and purchase unit share one handler, which tells them apart by the
			// source property name and gives both sender id 1.
			global::Lanlavik.PV.Core.List.Unit.LookupUnitModule.LookupEvents[SupplyDescriptionView.UnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(this.InputPhytoModule_Initialize);
			global::Lanlavik.PV.Core.List.Unit.LookupUnitModule.LookupEvents[SupplyDescriptionView.PurchaseUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(this.InputPhytoModule_Initialize);
			// The use denominator unit has its own handler, which restricts unit kinds and sets
			// sender id 2 so AddUnit routes a unit created from the footer into the use row.
			global::Lanlavik.PV.Core.List.Unit.LookupUnitModule.LookupEvents[InputPhyto.PhytoUseView.DenominatorUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(this.InputPhytoUseModule_Initialize);
			Lanlavik.PV.Core.Supply.LookupSupplyKindModule.LookupEvents[SupplyDescriptionView.SupplyKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyKindFilter>>(this.InputPhytoModule_Initialize);
			global::Lanlavik.PV.Core.Supply.Phyto.LookupPhytoUseSupportModule.LookupEvents[InputPhyto.PhytoUseView.PhytoUseSupportIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseSupportFilter>>(this.InputPhytoModule_Initialize);
			global::Lanlavik.PV.Core.Supply.Phyto.LookupPhytoUseTargetModule.LookupEvents[InputPhyto.PhytoUseView.PhytoUseTargetIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter>>(this.InputPhytoModule_Initialize);
			global::Lanlavik.PV.Core.Supply.LookupSupplyModule.LookupEvents[SupplyDescriptionView.ReferentialSupplyIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.LookupSupplyFilter>>(this.InputPhytoModule_Initialize);
			// The Name field opens the referential supply lookup through its own handler, while
			// ReferentialSupplyId goes through the LookupSupplyFilter overload.
			global::Lanlavik.PV.Core.Supply.LookupSupplyReferentialModule.LookupEvents[SupplyDescriptionView.NameProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.LookupSupplyFilter>>(this.InputReferentialPhytoModule_Initialize);
			global::Lanlavik.PV.Core.Parcels.Plot.LookupSurfaceModule.LookupEvents[InputPhyto.PhytoUseView.ZNTAquaKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter>>(this.InputPhytoModule_Initialize);
			// The resident ZNT lookup gets a separate handler because its resident flag also
			// depends on the country, while the aqua flag depends only on the plot settings.
			global::Lanlavik.PV.Core.Parcels.Plot.LookupSurfaceModule.LookupEvents[InputPhyto.PhytoUseView.ZNTResidentKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter>>(this.InputPhytoModule_InitializeZNTResidentLookup);
			Lanlavik.PV.Core.Supply.LookupRiskPhraseModule.LookupEvents[RiskPhraseView.IdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter>>(this.LookupRiskPhrase_Initialize);
			Lanlavik.PV.Core.Supply.LookupSafetyPhraseModule.LookupEvents[SafetyPhraseView.IdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.LookupSafetyPhraseFilter>>(this.LookupSafetyPhrase_Initialize);
			Lanlavik.PV.Core.Supply.ActiveSubstance.LookupActiveSubstanceModule.LookupEvents[InputPhyto.PhytoCompositionView.ActiveSubstanceIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter>>(this.LookupActiveSubstanceInitialize);
			// Saving runs through Manager_SaveExecuted, which handles deletions, then either an
			// add or a partial update of the current item.
			this.Manager.SaveExecuted += this.Manager_SaveExecuted;
			SupplyDescriptionView.UnitIdProperty.Changed += this.UnitIdProperty_Changed;
			SupplyDescriptionView.SupplyKindIdProperty.Changed += this.SupplyKindIdProperty_Changed;
			SupplyDescriptionView.IsLockedProperty.Changing += this.IsLockedProperty_Changing;
			SupplyDescriptionView.IsLockedProperty.Changed += this.IsLockedProperty_Changed;
			SupplyDescriptionView.NameProperty.Changed += this.NameProperty_Changed;
			RiskPhraseView.IdProperty.Changed += this.RiskPhraseIdProperty_Changed;
			SafetyPhraseView.IdProperty.Changed += this.SafetyPhraseIdProperty_Changed;
			// The three footer notifiers deliver entities created from lookup footers (targets,
			// units, active substances) to the matching InputPhytoModule_Notified overload.
			base.InstanceFor<UINotifier<TargetFooterNotifierEventArgs>>(global::Lanlavik.PV.Core.Supply.SupplyFooterNotifierDescriptions.TargetFooterNotifierDescription).Notified += this.InputPhytoModule_Notified;
			base.InstanceFor<UINotifier<Lanlavik.PV.Core.List.UnitFooterNotifierEventArgs>>(global::Lanlavik.PV.Core.List.ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += this.InputPhytoModule_Notified;
			base.InstanceFor<UINotifier<ActiveSubstanceFooterNotifierEventArgs>>(global::Lanlavik.PV.Core.Supply.SupplyFooterNotifierDescriptions.ActiveSubstanceFooterNotifierDescription).Notified += this.InputPhytoModule_Notified;
			InputPhyto.PhytoView.PhytoViewInstance.SetDefaultValues += this.PhytoViewInstance_SetDefaultValues;
			InputPhyto.PhytoView.PhytoViewInstance.Validating += this.PhytoViewInstance_Validating;
			CurrentItemsProperty.DeleteRequestMessage += this.CurrentItemsProperty_DeleteRequestMessage;
			// Uses and compositions load lazily: these two handlers fetch them the first time
			// their list is shown.
			InputPhyto.PhytoView.PhytoUsesProperty.LoadingValueOnVisible += this.PhytoUsesProperty_LoadingValueOnVisible;
			RiskAndSafetyPhrasesDescriptionView.RiskPhrasesProperty.PreviewAddItem += this.RiskPhrasesProperty_PreviewAddItem;
			RiskAndSafetyPhrasesDescriptionView.SafetyPhrasesProperty.PreviewAddItem += this.SafetyPhrasesProperty_PreviewAddItem;
			InputPhyto.PhytoView.PhytoCompositionsProperty.LoadingValueOnVisible += this.PhytoCompositionsProperty_LoadingValueOnVisible;
			// The filter module must exist before PhytoFilter or LoadData is used, since both cast
			// it to PhytoBusinessFilterModule.
			this.BusinessFilterModule = new PhytoBusinessFilterModule();
			this.BusinessFilterModule.HostModule = this;
			this.UpdateButtonStockPriceSupply();
		}

		[SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "On souhaite avoir les propriétés qui se suivent")]
		private void IsLockedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.SupplyDescription, SupplyDescriptionView, short?> e)
		{
			// Uses are loaded first because unlocking edits every use row, and an item whose uses
			// were never displayed still has a null list.
			if (base.CurrentItems.CurrentItem.PhytoUses == null)
			{
				this.LoadData(PhytoInfoLevels.Uses, null);
			}
			// When the lock is removed (value 0), each use loses its NationalId, the link
			// UpdatePhytoView set to the national use it was copied from; each row gets its own
			// BeginEdit and EndEdit pair.
			if (e.CurrentValue.Value == 0 && base.CurrentItems.CurrentItem.PhytoUses != null)
			{
				foreach (InputPhyto.PhytoUseView phytoUseView in base.CurrentItems.CurrentItem.PhytoUses)
				{
					phytoUseView.BeginEdit();
					phytoUseView.NationalId = null;
					phytoUseView.EndEdit();
				}
			}
		}

		private void SafetyPhraseIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.SafetyPhrase, SafetyPhraseView, int?> e)
		{
			// A cleared id leaves the code and text as they were.
			if (!e.CurrentValue.HasValue)
			{
				return;
			}
			Lanlavik.PV.Common.Supply.LookupSafetyPhrase entity = base.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
			// The phrase is read from the context cache first; if absent, only that id is loaded
			// at OneDetails level and the cache is read again before the code and text are copied
			// onto the row.
			if (entity == null)
			{
				Lanlavik.PV.Common.Supply.LookupSafetyPhraseFilter lookupSafetyPhraseFilter = new Lanlavik.PV.Common.Supply.LookupSafetyPhraseFilter();
				lookupSafetyPhraseFilter.IdsToLoad = new HashSet<int>
				{
					e.CurrentValue.Value
				};
				lookupSafetyPhraseFilter.LoadingLevel = LoadingLevel.OneDetails;
				BusinessResult businessResult;
				base.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).InitEntities(lookupSafetyPhraseFilter, out businessResult);
				base.CheckBusinessResult(businessResult);
				entity = base.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
			}
			e.EntityView.Code = entity.Code;
			e.EntityView.Phrase = entity.Phrase;
		}

		/// <summary>
		/// Same cache-then-load steps as SafetyPhraseIdProperty_Changed, here for risk phrases: a
		/// null id returns at once, a missing cache entry triggers a one-id load.
		/// </summary>
		private void RiskPhraseIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.RiskPhrase, RiskPhraseView, int?> e)
		{
			if (!e.CurrentValue.HasValue)
			{
				return;
			}
			Lanlavik.PV.Common.Supply.LookupRiskPhrase entity = base.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
			if (entity == null)
			{
				Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter lookupRiskPhraseFilter = new Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter();
				lookupRiskPhraseFilter.IdsToLoad = new HashSet<int>
				{
					e.CurrentValue.Value
				};
				lookupRiskPhraseFilter.LoadingLevel = LoadingLevel.OneDetails;
				BusinessResult businessResult;
				base.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).InitEntities(lookupRiskPhraseFilter, out businessResult);
				base.CheckBusinessResult(businessResult);
				entity = base.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
			}
			e.EntityView.Code = entity.Code;
			e.EntityView.Phrase = entity.Phrase;
		}

		private void SupplyKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.SupplyDescription, SupplyDescriptionView, int?> e)
		{
			// The supply kind is read from the cache without any load, so the code expects the
			// kind lookup to have put it there. Its image is copied only when it differs from the
			// current one, so no needless change is raised.
			Lanlavik.PV.Common.Supply.LookupSupplyKind entity = base.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
			if (e.EntityView.ImageId != entity.ImageId)
			{
				e.EntityView.ImageId = entity.ImageId;
			}
		}

		[SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "On désire regrouper l'implémentation de UnitIdProperty.")]
		private void UnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.SupplyDescription, SupplyDescriptionView, Guid> e)
		{
			// flag and flag2 record whether lazy loading of uses and compositions succeeded;
			// LoadData returns false when the load hit too many items, and then those rows are not
			// converted.
			bool flag = true;
			bool flag2 = true;
			// Remembered so a phyto created later in this module starts with this unit.
			this._lastUnitId = e.CurrentValue;
			global::Lanlavik.PV.Common.List.Unit.LookupUnit entity = base.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.CurrentValue);
			global::Lanlavik.PV.Common.List.Unit.LookupUnit entity2 = base.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.OldValue);
			decimal num = decimal.One;
			// Conversion factor is old conversion divided by new. Example: moving from a unit with
			// conversion 1000 to one with conversion 1 gives 1000, so an approved dose of 2
			// becomes 2000 and a concentration of 500 becomes 0.5. An unknown unit on either side
			// or a zero conversion keeps the factor at 1, leaving all values unchanged.
			if (entity != null && entity.Conversion != decimal.Zero && entity2 != null && entity2.Conversion != decimal.Zero)
			{
				num = entity2.Conversion / entity.Conversion;
			}
			if (base.CurrentItems.CurrentItem.PhytoUses == null)
			{
				flag = this.LoadData(PhytoInfoLevels.Uses, null);
			}
			if (flag && base.CurrentItems.CurrentItem.PhytoUses != null)
			{
				foreach (InputPhyto.PhytoUseView phytoUseView in base.CurrentItems.CurrentItem.PhytoUses)
				{
					// The unit symbol shown on each use follows the supply unit, so it is
					// refreshed on every row even when the dose is not scaled.
					InputPhyto.PhytoUseView.UnitSymbolValueProperty.RaiseProperty(phytoUseView);
					decimal? approvedDose = phytoUseView.ApprovedDose;
					// Only positive doses are scaled; null, zero and negative doses are left as
					// they are.
					if (approvedDose > 0)
					{
						phytoUseView.BeginEdit();
						approvedDose = phytoUseView.ApprovedDose;
						phytoUseView.ApprovedDose = ((approvedDose == null) ? null : new decimal?(num * approvedDose.GetValueOrDefault()));
						phytoUseView.EndEdit();
						InputPhyto.PhytoUseView.ApprovedDoseProperty.RaiseProperty(phytoUseView);
					}
				}
			}
			// Violations recorded on the referential supply field are removed from the description
			// view once the unit has changed.
			SupplyDescriptionView.ReferentialSupplyIdProperty.ClearViolations(e.EntityView);
			if (base.CurrentItems.CurrentItem.PhytoCompositions == null)
			{
				flag2 = this.LoadData(PhytoInfoLevels.Compositions, null);
			}
			// Compositions are converted only when the list holds rows and the lazy load, if one
			// was needed, did not stop on too many items.
			if (base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.PhytoCompositions != null && base.CurrentItems.CurrentItem.PhytoCompositions.Any<InputPhyto.PhytoCompositionView>() && flag2)
			{
				foreach (InputPhyto.PhytoCompositionView phytoCompositionView in base.CurrentItems.CurrentItem.PhytoCompositions)
				{
					decimal? concentration = phytoCompositionView.Concentration;
					if (concentration != null)
					{
						phytoCompositionView.BeginEdit();
						concentration = phytoCompositionView.Concentration;
						// Concentrations move the opposite way to doses: they are divided by the
						// factor, and null concentrations are skipped.
						phytoCompositionView.Concentration = ((concentration == null) ? null : new decimal?(concentration.GetValueOrDefault() / num));
						phytoCompositionView.EndEdit();
					}
				}
			}
		}

		private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.SupplyDescription, SupplyDescriptionView, string> e)
		{
			// Only when no referential supply is linked yet and the new name is non-empty does the
			// supply lookup get searched with that name at Code level; a match links its id, a
			// miss leaves the link empty.
			if (GuidHelper.IsNullOrEmpty(e.EntityView.ReferentialSupplyId) && !string.IsNullOrEmpty(e.CurrentValue))
			{
				LookupSupplyDataProvider lookupSupplyDataProvider = e.EntityView.Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
				global::Lanlavik.PV.Common.Supply.LookupSupplyFilter lookupSupplyFilter = new global::Lanlavik.PV.Common.Supply.LookupSupplyFilter();
				lookupSupplyFilter.LoadingLevel = LoadingLevel.Code;
				lookupSupplyFilter.FilterValue = e.CurrentValue;
				global::Lanlavik.PV.Common.Supply.LookupSupply entity = lookupSupplyDataProvider.GetEntity(lookupSupplyFilter);
				if (entity != null)
				{
					e.EntityView.ReferentialSupplyId = entity.Id;
				}
			}
		}

		[SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "On désire regrouper l'implémentation de IsLockedProperty.")]
		private void IsLockedProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Supply.SupplyDescription, SupplyDescriptionView, short?> e)
		{
			// Locking (proposed value 1) asks for confirmation only when an existing phyto is
			// changed through a setter; new phytos and other triggers lock without a dialog.
			if (e.ProposedValue.Value == 1)
			{
				string value = Lanlavik.ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.ConfirmLockPhyto");
				bool flag = true;
				if (!((Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoView)e.EntityView.ParentView).IsAdding && e.PropertyChangeTrigger == PropertyChangeTrigger.Setter)
				{
					flag = (Lanlavik.Windows.DialogBox.Confirm(value) == System.Windows.MessageBoxResult.OK);
				}
				if (flag)
				{
					BusinessResult businessResult = new BusinessResult();
					// Clearing the unit first makes UpdatePhytoView take the national product's
					// unit, since it copies a unit only when the current one is empty.
					e.EntityView.UnitId = Guid.Empty;
					// The isLocked argument is true here, so UpdatePhytoView copies the whole
					// national content and not only the missing fields; its violations are then
					// shown by CheckBusinessResult.
					this.UpdatePhytoView(e.EntityView, flag, businessResult);
					base.CheckBusinessResult(businessResult);
					return;
				}
				// If the user declines, the lock is forced back to 0 and the proposed change is
				// cancelled.
				e.EntityView.IsLocked = 0;
				e.CancelValue = true;
				return;
			}
			else
			{
				// Unlocking an existing, saved item that is linked to a referential supply loads
				// its compositions if they were never loaded.
				if (e.ProposedValue.Value == 0 && !GuidHelper.IsNullOrEmpty(e.EntityView.ReferentialSupplyId) && !e.EntityView.IsAdding && base.CurrentItems.CurrentItem.PhytoCompositions == null)
				{
					this.LoadData(PhytoInfoLevels.Compositions, null);
					return;
				}
				return;
			}
		}

		private void LookupSafetyPhrase_Initialize(object sender, InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.LookupSafetyPhraseFilter> e)
		{
			if (base.CurrentItems.CurrentItem != null)
			{
				// Collects the ids of the item's other safety phrases, skipping any row whose id
				// equals the sender's, and hands them to the lookup as SafetyPhrasesEverUsedIds
				// together with the phrases version.
				List<int> list = new List<int>();
				using (IEnumerator<Lanlavik.PV.Core.Supply.SafetyPhraseView> enumerator = base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Lanlavik.PV.Core.Supply.SafetyPhraseView safetyPhraseView = enumerator.Current;
						if (((Lanlavik.PV.Core.Supply.SafetyPhraseView)sender).Id != safetyPhraseView.Id)
						{
							int? id = safetyPhraseView.Id;
							list.Add(id.Value);
						}
					}
				}
				e.Params.SafetyPhrasesEverUsedIds = list;
				e.Params.Version = base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskAndSafetyPhrasesVersion;
			}
			// A typed search (FilterParams set) asks for Equals loading on the typed criteria and
			// stops; otherwise a property-change trigger switches to autocomplete loading, and
			// other triggers keep the level already in the params. Most lookup handlers below
			// repeat this pattern.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				return;
			}
			if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
			{
				e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
			}
		}

		private void LookupRiskPhrase_Initialize(object sender, InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter> e)
		{
			if (base.CurrentItems.CurrentItem != null)
			{
				// Same exclusion list as for safety phrases, built from the item's risk phrases
				// and passed as RiskPhrasesEverUsedIds with the same version.
				List<int> list = new List<int>();
				using (IEnumerator<Lanlavik.PV.Core.Supply.RiskPhraseView> enumerator = base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Lanlavik.PV.Core.Supply.RiskPhraseView riskPhraseView = enumerator.Current;
						int? id = ((Lanlavik.PV.Core.Supply.RiskPhraseView)sender).Id;
						int? id2 = riskPhraseView.Id;
						// This is the nullable equality, with null equal to null.
						if (id != id2)
						{
							id2 = riskPhraseView.Id;
							list.Add(id2.Value);
						}
					}
				}
				e.Params.RiskPhrasesEverUsedIds = list;
				e.Params.Version = base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskAndSafetyPhrasesVersion;
			}
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				return;
			}
			if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
			{
				e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
			}
		}

		private void LookupActiveSubstanceInitialize(object sender, InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter> e)
		{
			Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoCompositionView phytoCompositionView = (Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoCompositionView)sender;
			// The active substances of the item's other compositions are passed as
			// AffectedActiveSubstanceIds; the row whose id matches the sender's is left out, so
			// its own substance is not counted.
			if (base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.PhytoCompositions != null)
			{
				List<Guid> list = new List<Guid>();
				using (IEnumerator<Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoCompositionView> enumerator = base.CurrentItems.CurrentItem.PhytoCompositions.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoCompositionView phytoCompositionView2 = enumerator.Current;
						if (phytoCompositionView.Id != phytoCompositionView2.Id)
						{
							list.Add(phytoCompositionView2.ActiveSubstanceId);
						}
					}
				}
				e.Params.AffectedActiveSubstanceIds = list;
			}
			// A row that already has a substance gets it as the single preselected key.
			if (!GuidHelper.IsNullOrEmpty(phytoCompositionView.ActiveSubstanceId))
			{
				e.Params.SelectedKeys = new HashSet<Guid>
				{
					phytoCompositionView.ActiveSubstanceId
				};
			}
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				// A typed search starts restricted to user data with no creation from the
				// referential; creation or add-from-referential rights on function "215" widen it
				// to referential plus user data and allow creating user data from the referential.
				e.Params.DataKinds = DataKinds.User;
				e.Params.CanCreateUserDataFromReferential = false;
				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "215") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "215"))
				{
					e.Params.DataKinds = (DataKinds.Referential | DataKinds.User);
					e.Params.CanCreateUserDataFromReferential = true;
					return;
				}
			}
			else if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
			{
				e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
				e.Params.DataKinds = DataKinds.User;
				// Autocomplete searches user data, except for the NordeDor customer kind, which
				// searches referential data only.
				if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.NordeDor)
				{
					e.Params.DataKinds = DataKinds.Referential;
				}
			}
		}

		private void InputPhytoModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyKindFilter> e)
		{
			// Supply kinds are always limited to the phyto category; the current item's kind, when
			// not 0, becomes the single preselected key.
			e.Params.SupplyCategories = SupplyCategories.Phyto;
			if (base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.SupplyDescription != null)
			{
				int? supplyKindId = base.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId;
				if (supplyKindId != 0)
				{
					LookupSupplyKindFilter lookupSupplyKindFilter = e.Params;
					HashSet<int> hashSet = new HashSet<int>();
					supplyKindId = base.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId;
					hashSet.Add(supplyKindId.Value);
					lookupSupplyKindFilter.SelectedKeys = hashSet;
				}
			}
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				return;
			}
			if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
			{
				e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
			}
		}

		private void InputPhytoModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
		{
			if (base.CurrentItems.CurrentItem != null)
			{
				int? supplyKindId = base.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId;
				// Kind 0 filters by the phyto category; any other kind id is turned into a
				// SupplyKinds value through its string form and filters by that kind instead.
				if (supplyKindId == 0)
				{
					e.Params.SupplyCategories = SupplyCategories.Phyto;
				}
				else
				{
					LookupSupplyFilter lookupSupplyFilter = e.Params;
					supplyKindId = base.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId;
					lookupSupplyFilter.SupplyKinds = EnumHelperPV.EnumValueOf<SupplyKinds>(supplyKindId.ToString());
				}
				e.Params.SupplyCategoriesToDisplay = SupplyCategories.Phyto;
				// Unapproved phytos are shown but the user may not switch that display; the search
				// covers referential data only, dated today, with the linked referential supply
				// preselected when there is one.
				e.Params.AllowDisplayUnapprovedPhytos = false;
				e.Params.DisplayUnapprovedPhytos = true;
				e.Params.DataKinds = DataKinds.Referential;
				e.Params.ActionDate = DateTime.Today;
				if (base.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId != null)
				{
					e.Params.SelectedKeys = new HashSet<Guid>(new Guid[]
					{
						base.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.Value
					});
				}
				if (e.FilterParams != null)
				{
					e.Params.LoadingLevel = LoadingLevel.Equals;
					e.Params.FilterValue = e.FilterParams.Criteria.ToString();
					return;
				}
				if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
				{
					e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
				}
			}
		}

		private void InputReferentialPhytoModule_Initialize(object sender, InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.LookupSupplyFilter> e)
		{
			// The referential lookup on the name is configured only outside the NordeDor customer
			// kind and while an item is current; IsFilterEnable comes from PVLookupHelper using
			// the item and its referential id.
			if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.NordeDor && base.CurrentItems.CurrentItem != null)
			{
				e.Params.SupplyCategories = SupplyCategories.Phyto;
				e.Params.DataKinds = DataKinds.Referential;
				if (e.FilterParams != null)
				{
					e.Params.LoadingLevel = LoadingLevel.Equals;
					e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				}
				else if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
				{
					e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
				}
				if (base.CurrentItems != null && base.CurrentItems.CurrentItem != null)
				{
					e.Params.IsFilterEnable = Lanlavik.PV.Common.Lookup.PVLookupHelper.GetIsFilterEnable(base.CurrentItems.CurrentItem, base.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId);
				}
				return;
			}
			// Otherwise the only selected key is Guid.Empty and none of the category, data kind or
			// loading settings above are applied.
			e.Params.SelectedKeys = new HashSet<Guid>();
			e.Params.SelectedKeys.Add(Guid.Empty);
		}

		private void InputPhytoModule_Initialize(object sender, InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseSupportFilter> e)
		{
			// Typed search: referential plus user data with creation from the referential when
			// function "91" grants creation or add-from-referential rights, otherwise user data
			// only. Autocomplete searches user data; any other trigger changes nothing.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				e.Params.CanCreateUserDataFromReferential = false;
				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91"))
				{
					e.Params.DataKinds = (DataKinds.Referential | DataKinds.User);
					e.Params.CanCreateUserDataFromReferential = true;
					return;
				}
				e.Params.DataKinds = DataKinds.User;
				return;
			}
			else
			{
				if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
				{
					e.Params.DataKinds = DataKinds.User;
					e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
					return;
				}
				return;
			}
		}

		private void InputPhytoModule_Initialize(object sender, InitializeLookupModuleEventArgs<global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter> e)
		{
			// Same rules as the use support lookup, with the rights read from function "83".
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				e.Params.CanCreateUserDataFromReferential = false;
				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "83") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "83"))
				{
					e.Params.DataKinds = (DataKinds.Referential | DataKinds.User);
					e.Params.CanCreateUserDataFromReferential = true;
					return;
				}
				e.Params.DataKinds = DataKinds.User;
				return;
			}
			else
			{
				if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
				{
					e.Params.DataKinds = DataKinds.User;
					e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
					return;
				}
				return;
			}
		}

		private void InputPhytoModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
		{
			// Supply and purchase units share this setup: supply-usage units of every visibility,
			// footer notifier on, and sender id 1 so AddUnit routes a unit created from the footer
			// back to the supply description.
			e.Params.UnitUsageKinds = global::Lanlavik.PV.Common.List.Unit.UnitUsageKinds.Supply;
			e.Params.UnitVisibility = global::Lanlavik.PV.Common.List.Unit.UnitVisibilityKind.All;
			e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
			e.Params.HasFooterNotifier = true;
			e.Params.SenderId = 1;
			// The property name picks the unit kind; the footer returns it, and AddUnit uses it to
			// choose between PurchaseUnitId and UnitId.
			if (e.SourceProperty.Name == "PurchaseUnitId")
			{
				e.Params.SupplyUnitKind = SupplyUnitKind.Purchase;
			}
			else
			{
				e.Params.SupplyUnitKind = SupplyUnitKind.Supply;
			}
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				return;
			}
			if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
			{
				// For autocomplete the selected keys are rebuilt from the current item: UnitId
				// adds the current unit and PurchaseUnitId adds the purchase unit, each only when
				// not empty; any other property leaves the set empty.
				e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
				e.Params.SelectedKeys = new HashSet<Guid>();
				string name = e.SourceProperty.Name;
				if (!(name == "UnitId"))
				{
					if (!(name == "PurchaseUnitId"))
					{
						return;
					}
				}
				else
				{
					if (GuidHelper.IsNullOrEmpty(base.CurrentItems.CurrentItem.SupplyDescription.UnitId))
					{
						return;
					}
					e.Params.SelectedKeys.Add(base.CurrentItems.CurrentItem.SupplyDescription.UnitId);
					return;
				}
				if (!GuidHelper.IsNullOrEmpty(base.CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitId))
				{
					e.Params.SelectedKeys.Add(base.CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitId.Value);
				}
			}
		}

		private void InputPhytoUseModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
		{
			// The denominator unit of a use is limited to volume-per-surface or weight units of
			// local visibility, with sender id 2 so AddUnit writes a created unit into the current
			// use row. Typed searches get no special handling in this handler.
			e.Params.UnitKinds = (global::Lanlavik.PV.Common.List.Unit.UnitKinds.VolumePerSurface | global::Lanlavik.PV.Common.List.Unit.UnitKinds.Weight);
			e.Params.UnitUsageKinds = global::Lanlavik.PV.Common.List.Unit.UnitUsageKinds.Supply;
			e.Params.UnitVisibility = UnitVisibilityKind.Local;
			e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
			e.Params.HasFooterNotifier = true;
			e.Params.SenderId = 2;
		}

		private void InputPhytoModule_Initialize(object sender, InitializeLookupModuleEventArgs<Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter> e)
		{
			// The aqua ZNT lookup lists user zones by name only, searching from one typed
			// character; its aqua flag follows IsZNTManaged and its resident flag stays off.
			e.Params.SurfaceKinds = SurfaceKinds.Zones;
			e.Params.DataKinds = DataKinds.User;
			e.Params.IsOnlyNameDisplayed = true;
			e.Params.FilterValueMinLength = 1;
			e.Params.IsZntAquaManaged = (InputPhytoModule.PlotSettings.IsZNTManaged != 0);
			e.Params.IsZntResidentManaged = false;
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				return;
			}
			if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
			{
				e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
			}
		}

		private void InputPhytoModule_InitializeZNTResidentLookup(object sender, InitializeLookupModuleEventArgs<Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter> e)
		{
			e.Params.SurfaceKinds = SurfaceKinds.Zones;
			e.Params.DataKinds = DataKinds.User;
			e.Params.IsOnlyNameDisplayed = true;
			e.Params.FilterValueMinLength = 1;
			e.Params.IsZntAquaManaged = false;
			// The resident flag needs ZNT management on and a country code equal to "FR"; the aqua
			// flag stays off, mirroring the aqua handler.
			e.Params.IsZntResidentManaged = (InputPhytoModule.PlotSettings.IsZNTManaged != 0 && FunctionManagerClientHelper.GetSolutionCountryCode().Equals("FR"));
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Equals;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				return;
			}
			if (e.CurrentTrigger == (InitializeTrigger.PropertyChanged))
			{
				e.Params.LoadingLevel = LoadingLevel.ForAutoComplete;
			}
		}

		private void InitializePhytoUseLookups(HashSet<Guid> treatmentKindIds, HashSet<Guid> phytoUseSupportIds, HashSet<Guid> phytoUseTargetIds, HashSet<Guid> zntIds, BusinessResult businessResult)
		{
			// Queues one lookup load per non-empty id set and runs them together in a single
			// LoadEntities call; null or empty sets are skipped. If businessResult is null, the
			// load result goes into a local object the caller never sees.
			LoadingListManager<Lanlavik.PV.Common.Supply.Phyto.Phyto> loadingListManager = new LoadingListManager<Lanlavik.PV.Common.Supply.Phyto.Phyto>();
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}
			if (treatmentKindIds != null && treatmentKindIds.Any<Guid>())
			{
				global::Lanlavik.PV.Common.List.TreatmentKind.LookupTreatmentKindFilter lookupTreatmentKindFilter = new global::Lanlavik.PV.Common.List.TreatmentKind.LookupTreatmentKindFilter();
				lookupTreatmentKindFilter.IdsToLoad = treatmentKindIds;
				lookupTreatmentKindFilter.LoadingLevel = LoadingLevel.OneDetails;
				global::Lanlavik.PV.Common.List.TreatmentKind.LookupTreatmentKindFilter filterToLoad = lookupTreatmentKindFilter;
				loadingListManager.GetEntities(filterToLoad);
			}
			if (phytoUseSupportIds != null && phytoUseSupportIds.Any<Guid>())
			{
				global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseSupportFilter lookupPhytoUseSupportFilter = new global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseSupportFilter();
				lookupPhytoUseSupportFilter.IdsToLoad = phytoUseSupportIds;
				lookupPhytoUseSupportFilter.LoadingLevel = LoadingLevel.OneDetails;
				global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseSupportFilter filterToLoad2 = lookupPhytoUseSupportFilter;
				loadingListManager.GetEntities(filterToLoad2);
			}
			if (phytoUseTargetIds != null && phytoUseTargetIds.Any<Guid>())
			{
				global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter lookupPhytoUseTargetFilter = new global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter();
				lookupPhytoUseTargetFilter.IdsToLoad = phytoUseTargetIds;
				lookupPhytoUseTargetFilter.LoadingLevel = LoadingLevel.OneDetails;
				global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter filterToLoad3 = lookupPhytoUseTargetFilter;
				loadingListManager.GetEntities(filterToLoad3);
			}
			if (zntIds != null && zntIds.Any<Guid>())
			{
				Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter lookupSurfaceFilter = new Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter();
				lookupSurfaceFilter.IdsToLoad = zntIds;
				lookupSurfaceFilter.IsOnlyNameDisplayed = true;
				lookupSurfaceFilter.LoadingLevel = LoadingLevel.OneDetails;
				Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter filterToLoad4 = lookupSurfaceFilter;
				loadingListManager.GetEntities(filterToLoad4);
			}
			BusinessResult loadResult;
			loadingListManager.LoadEntities(this, out loadResult);
			businessResult.Merge(loadResult);
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = ".")]
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			// businessResult may be replaced by the delete manager's out result, so deletion runs
			// before any add or update merges into it.
			BusinessResult businessResult = new BusinessResult();
			BusinessResult other;
			PhytoUseCollection phytoUseCollection = null;
			PhytoUseCollection phytoUseCollection2 = null;
			PhytoUseCollection phytoUseCollection3 = null;
			PhytoBusinessFilterNotifierEventArgs phytoBusinessFilterNotifierEventArgs = new PhytoBusinessFilterNotifierEventArgs();
			// Every save tells the business filter listeners that supply kinds may have changed,
			// whatever the action.
			phytoBusinessFilterNotifierEventArgs.IsSupplyKindChanged = true;
			DataChangedNotifierEventArgs dataChangedNotifierEventArgs = new DataChangedNotifierEventArgs();
			// Pending deletions go through PhytoDeleteManager, and their ids are sent in the
			// data-changed notification.
			if (base.DeletedEntities.Count > 0)
			{
				new PhytoDeleteManager(this).TryDeleteEntities(out businessResult);
				phytoBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Delete;
				dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Delete;
				dataChangedNotifierEventArgs.Ids = base.DeletedEntities.Select((Lanlavik.PV.Common.Supply.Phyto.Phyto s) => s.Id).ToList<Guid>();
			}
			if (base.CurrentItems.CurrentItem != null)
			{
				// A new item is sent whole with AddPhyto; its supply kind is remembered so the
				// next new phyto starts with the same kind.
				if (base.CurrentItems.CurrentItem.IsAdded)
				{
					this._lastSupplyKindId = base.CurrentItems.CurrentItem.Entity.SupplyDescription.SupplyKindId;
					other = ServiceProviderHelper<IInputPhytoService>.Instance.AddPhyto(base.CurrentItems.CurrentItem.Entity);
					businessResult.Merge(other);
					phytoBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Added;
					dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Added;
					dataChangedNotifierEventArgs.Ids = new List<Guid>();
					dataChangedNotifierEventArgs.Ids.Add(base.CurrentItems.CurrentItem.Id);
				}
				else if (base.CurrentItems.CurrentItem.IsModified)
				{
					base.CurrentItems.CurrentItem.ComputeToxicitiesRightType();
					// Modified items send only the parts flagged by CalculatePhytoInfoLevel, after
					// the toxicity rights are recomputed; with no part flagged, nothing is sent
					// and the notification actions keep their defaults.
					PhytoInfoLevels phytoInfoLevels = this.CalculatePhytoInfoLevel();
					if (phytoInfoLevels != PhytoInfoLevels.None)
					{
						// The update always carries id, supply description and old lock status.
						// Other parts are copied only when flagged: for example, a change to
						// toxicity alone, with compositions loaded, gives Toxicity plus
						// Compositions, so PhytoDescription stays null and phrases are not sent.
						Lanlavik.PV.Common.Supply.Phyto.Phyto phyto = new Lanlavik.PV.Common.Supply.Phyto.Phyto();
						phyto.Id = base.CurrentItems.CurrentItem.Entity.Id;
						phyto.SupplyDescription = base.CurrentItems.CurrentItem.Entity.SupplyDescription;
						phyto.PhytoDescription = null;
						phyto.OldLockStatus = base.CurrentItems.CurrentItem.Entity.OldLockStatus;
						Lanlavik.PV.Common.Supply.Phyto.Phyto phyto2 = phyto;
						if ((phytoInfoLevels & PhytoInfoLevels.Description) == PhytoInfoLevels.Description)
						{
							phyto2.PhytoDescription = base.CurrentItems.CurrentItem.Entity.PhytoDescription;
						}
						if ((phytoInfoLevels & PhytoInfoLevels.Toxicity) == PhytoInfoLevels.Toxicity)
						{
							phyto2.ToxicityDescription = base.CurrentItems.CurrentItem.Entity.ToxicityDescription;
						}
						if ((phytoInfoLevels & PhytoInfoLevels.RiskPhrase) == PhytoInfoLevels.RiskPhrase)
						{
							phyto2.RiskAndSafetyPhrasesDescription.RiskPhrases = base.CurrentItems.CurrentItem.Entity.RiskAndSafetyPhrasesDescription.RiskPhrases;
						}
						if ((phytoInfoLevels & PhytoInfoLevels.SafetyPhrase) == PhytoInfoLevels.SafetyPhrase)
						{
							phyto2.RiskAndSafetyPhrasesDescription.SafetyPhrases = base.CurrentItems.CurrentItem.Entity.RiskAndSafetyPhrasesDescription.SafetyPhrases;
						}
						if ((phytoInfoLevels & PhytoInfoLevels.Compositions) == PhytoInfoLevels.Compositions)
						{
							phyto2.PhytoCompositions = base.CurrentItems.CurrentItem.Entity.PhytoCompositions;
						}
						if ((phytoInfoLevels & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
						{
							// Uses travel as three separate collections of added, modified and
							// removed rows taken from the view list, while the uses on the sent
							// phyto are an empty collection.
							phyto2.PhytoUses = new PhytoUseCollection();
							phytoUseCollection = new PhytoUseCollection(InputPhyto.PhytoView.PhytoUsesProperty.GetAddedItems(base.CurrentItems.CurrentItem.PhytoUses));
							phytoUseCollection2 = new PhytoUseCollection(InputPhyto.PhytoView.PhytoUsesProperty.GetModifiedItems(base.CurrentItems.CurrentItem.PhytoUses));
							phytoUseCollection3 = new PhytoUseCollection(InputPhyto.PhytoView.PhytoUsesProperty.GetRemovedItems(base.CurrentItems.CurrentItem.PhytoUses));
						}
						other = ServiceProviderHelper<IInputPhytoService>.Instance.UpdatePhyto(phyto2, phytoUseCollection, phytoUseCollection2, phytoUseCollection3, phytoInfoLevels);
						businessResult.Merge(other);
						// A MultiUserPotentialError leads to the first such violation being
						// dropped and the update being sent again with the full entity and every
						// info level; both results stay merged.
						if (businessResult.HasViolations(BusinessErrorKindsPV.EntityRef.MultiUserPotentialError))
						{
							businessResult.Violations.Remove(businessResult.Violations.First((BusinessViolation item) => item.ErrorKind == BusinessErrorKindsPV.EntityRef.MultiUserPotentialError));
							phyto2 = base.CurrentItems.CurrentItem.Entity;
							other = ServiceProviderHelper<IInputPhytoService>.Instance.UpdatePhyto(phyto2, phytoUseCollection, phytoUseCollection2, phytoUseCollection3, PhytoInfoLevels.All);
							businessResult.Merge(other);
						}
						phytoBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Modified;
						dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Modified;
						dataChangedNotifierEventArgs.Ids = new List<Guid>();
						dataChangedNotifierEventArgs.Ids.Add(phyto2.Id);
					}
				}
			}
			// Notifications go out only when CheckBusinessResult reports success: the business
			// filter notifier, the active substance data-changed channel carrying only the action,
			// and the phyto data-changed channel carrying ids.
			e.Success = base.CheckBusinessResult(businessResult);
			if (e.Success)
			{
				base.InstanceFor<UINotifier<PhytoBusinessFilterNotifierEventArgs>>(global::Lanlavik.PV.Core.Supply.SupplyBusinessFilterNotifierDescriptions.PhytoBusinessNotifierDescription).Notify(phytoBusinessFilterNotifierEventArgs);
				base.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(global::Lanlavik.PV.Core.Supply.SupplyDataChangedNotifierDescriptions.ActiveSubstanceDataChangedNotifierDescription).Notify(new DataChangedNotifierEventArgs
				{
					Action = phytoBusinessFilterNotifierEventArgs.Action
				});
				base.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(global::Lanlavik.PV.Core.Supply.SupplyDataChangedNotifierDescriptions.PhytoDataChangedNotifierDescription).Notify(dataChangedNotifierEventArgs);
			}
		}

		private void PhytoViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Supply.Phyto.Phyto, InputPhyto.PhytoView> e)
		{
			PhytoRule phytoRule = new PhytoRule();
			Guid? urlPictogram = null;
			Lanlavik.PV.Common.Supply.LookupSupplyKind lookupSupplyKind = null;
			// The kind and unit remembered from earlier saves and unit changes, plus the kind's
			// image when the kind is found in the cache, become the defaults PhytoRule applies to
			// the new entity.
			if (this._lastSupplyKindId.HasValue)
			{
				lookupSupplyKind = base.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(this._lastSupplyKindId.Value);
			}
			if (lookupSupplyKind != null)
			{
				urlPictogram = lookupSupplyKind.ImageId;
			}
			phytoRule.InitializeDefaultValues(e.NewEntity, this._lastUnitId, this._lastSupplyKindId, urlPictogram);
		}

		private void PhytoViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Supply.Phyto.Phyto, InputPhyto.PhytoView> e)
		{
			PhytoRule phytoRule = new PhytoRule();
			// Both the required-field check and the unit-consistency check run on the updating
			// entity, and both results are merged into the validation result.
			e.BusinessResult.Merge(phytoRule.CheckPhytoRequiredFields(e.EntityView.UpdatingEntity));
			e.BusinessResult.Merge(phytoRule.CheckUnitsConsistency(e.EntityView.UpdatingEntity));
		}

		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputPhyto.PhytoView> e)
		{
			// The confirmation text shown before deleting comes from PhytoDeleteManager.
			e.Message = new PhytoDeleteManager(this).GetDeleteRequestMessage(false);
		}

		private void RiskPhrasesProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<Lanlavik.PV.Core.Supply.RiskPhraseView> e)
		{
			// Looks at the last row, at index Count - 1 (2 for three rows); if that row's id is 0
			// the add is marked handled. An empty list skips the check, and in every case the last
			// row becomes current.
			int num = 0;
			if (e.ListView.Count > 0)
			{
				num = e.ListView.Count - 1;
			}
			if (e.ListView.Count > 0)
			{
				int? id = e.ListView[num].Id;
				if (id == 0)
				{
					e.Handled = true;
				}
			}
			e.ListView.MoveCurrentToLast();
		}

		private void SafetyPhrasesProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<Lanlavik.PV.Core.Supply.SafetyPhraseView> e)
		{
			// Same rule as RiskPhrasesProperty_PreviewAddItem, applied to the safety phrase list.
			int num = 0;
			if (e.ListView.Count > 0)
			{
				num = e.ListView.Count - 1;
			}
			if (e.ListView.Count > 0)
			{
				int? id = e.ListView[num].Id;
				if (id == 0)
				{
					e.Handled = true;
				}
			}
			e.ListView.MoveCurrentToLast();
		}

		private void InputPhytoModule_Notified(object sender, ActiveSubstanceFooterNotifierEventArgs e)
		{
			// A null event, level None and ValidateNotifier do nothing. HighlightReferentialRow
			// only sets CanExecute; EntityAdded puts the new active substance on the current
			// composition row, then reloads the cache for every substance of the item.
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				FooterNotifierLevel notifierLevel = e.NotifierLevel;
				switch (notifierLevel)
				{
					case FooterNotifierLevel.ValidateNotifier:
						break;
					default:
						switch (notifierLevel)
						{
							case FooterNotifierLevel.HighlightReferentialRow:
								e.CanExecute = true;
								break;
							case FooterNotifierLevel.EntityAdded:
								this.AddActiveSubstance(e.AddedEntityId);
								this.UpdateLookupActiveSubstanceDataProvider();
								break;
						}
						return;
				}
			}
		}

		private void InputPhytoModule_Notified(object sender, TargetFooterNotifierEventArgs e)
		{
			// Same dispatch as the active substance overload; EntityAdded hands the created target
			// to AddTarget.
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				FooterNotifierLevel notifierLevel = e.NotifierLevel;
				switch (notifierLevel)
				{
					case FooterNotifierLevel.ValidateNotifier:
						break;
					default:
						switch (notifierLevel)
						{
							case FooterNotifierLevel.HighlightReferentialRow:
								e.CanExecute = true;
								break;
							case FooterNotifierLevel.EntityAdded:
								this.AddTarget(e.AddedEntityId);
								break;
						}
						return;
				}
			}
		}

		private void InputPhytoModule_Notified(object sender, Lanlavik.PV.Core.List.UnitFooterNotifierEventArgs e)
		{
			// Same dispatch; EntityAdded passes the unit together with the sender id and unit kind
			// the unit lookup handler set, so AddUnit knows which field to fill.
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				FooterNotifierLevel notifierLevel = e.NotifierLevel;
				switch (notifierLevel)
				{
					case FooterNotifierLevel.ValidateNotifier:
						break;
					default:
						switch (notifierLevel)
						{
							case FooterNotifierLevel.HighlightReferentialRow:
								e.CanExecute = true;
								break;
							case FooterNotifierLevel.EntityAdded:
								this.AddUnit(e.AddedEntityId, e.SenderId, e.SupplyUnitKind);
								break;
						}
						return;
				}
			}
		}

		private void PhytoUsesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputPhyto.PhytoView> e)
		{
			// First display of the uses list triggers the lazy load of uses only.
			if (e.ParentView.PhytoUses == null)
			{
				this.LoadData(PhytoInfoLevels.Uses, null);
			}
		}

		private void PhytoCompositionsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputPhyto.PhytoView> e)
		{
			// First display of the compositions list triggers the lazy load of compositions only.
			if (e.ParentView.PhytoCompositions == null)
			{
				this.LoadData(PhytoInfoLevels.Compositions, null);
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Méthode longue mais peu complexe")]
		public bool LoadData(PhytoInfoLevels phytoInfoLevel, PhytoFilter customPhytoFilter = null)
		{
			// now times the whole call and now2 only the loader call; both durations go to
			// TraceLoad.
			DateTime now = DateTime.Now;
			BusinessResult businessResult = new BusinessResult();
			Lanlavik.PV.Common.Supply.Phyto.PhytoCollection phytoCollection = null;
			bool flag = false;
			bool flag2 = false;
			this.LoadBusinessFilterModule();
			// flag marks a lazy load: uses or compositions requested while no single phyto id is
			// targeted. Such a load then asks only for the current item and fills it, instead of
			// replacing the list.
			if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Uses) || phytoInfoLevel.HasFlag(PhytoInfoLevels.Compositions))
			{
				if (this._idToLoad == Guid.Empty)
				{
					flag = true;
				}
			}
			// The filter is reset and rebuilt before each load so ids, lock state and national id
			// from a previous load do not carry over; a custom filter from the caller then
			// replaces it entirely.
			this.ClearPhytoFilter();
			this.ConfigureLoadPhytoFilter(phytoInfoLevel, flag);
			if (customPhytoFilter != null)
			{
				this.PhytoFilter = customPhytoFilter;
			}
			DateTime now2 = DateTime.Now;
			// Lazy loads use ByPage loading; list loads and single-id loads use AllDatas.
			global::Lanlavik.PV.Common.Loader.LoadingType loadingType = (!flag) ? global::Lanlavik.PV.Common.Loader.LoadingType.AllDatas : global::Lanlavik.PV.Common.Loader.LoadingType.ByPage;
			BusinessResult<List<Lanlavik.PV.Common.Supply.Phyto.Phyto>> businessResult2 = LoaderManager.Load<Lanlavik.PV.Common.Supply.Phyto.Phyto, PhytoFilter>(loadingType, ThresholdConcept.PhytoInput, this.PhytoFilter, ServiceProviderHelper<IInputPhytoService>.Instance);
			if (businessResult2.Value != null)
			{
				phytoCollection = new PhytoCollection(businessResult2.Value);
			}
			double totalMilliseconds = (DateTime.Now - now2).TotalMilliseconds;
			businessResult.Merge(businessResult2);
			// On success, the lookup caches are filled from the loaded ids before the items are
			// placed into the current items or the current entity list.
			if (!businessResult.HasViolations())
			{
				this.InitializeLookups(phytoInfoLevel, businessResult, phytoCollection);
				phytoCollection = this.InitializeCurrentItems(phytoInfoLevel, phytoCollection, flag);
			}
			else if (businessResult.HasViolations(BusinessErrorKindsPV.Rule.HasTooManyItems))
			{
				flag2 = true;
				businessResult.Clear(BusinessErrorKindsPV.Rule.HasTooManyItems);
			}
			base.CheckBusinessResult(businessResult);
			InputPhytoModule.TraceLoad((DateTime.Now - now).TotalMilliseconds, totalMilliseconds, (phytoCollection != null) ? phytoCollection.Count : ((int?)null), flag2, flag, phytoInfoLevel);
			return !flag2;
		}

		private Lanlavik.PV.Common.Supply.Phyto.PhytoCollection InitializeCurrentItems(PhytoInfoLevels phytoInfoLevel, Lanlavik.PV.Common.Supply.Phyto.PhytoCollection phytos, bool isLoadOnVisible)
		{
			if (phytos != null)
			{
				// Lazy or modal loads copy parts into the current item; a single-id load appends
				// to the existing entities; a full list load replaces them. A null result becomes
				// an empty collection that is returned to the caller.
				if (isLoadOnVisible || this._isPhytoLoadedModal)
				{
					this.InitializeCurrentItemData(phytoInfoLevel, phytos);
				}
				else if (this._idToLoad != Guid.Empty)
				{
					base.CurrentEntities.AddRange(phytos);
				}
				else
				{
					base.CurrentEntities.LoadFrom(phytos);
				}
			}
			else
			{
				phytos = new Lanlavik.PV.Common.Supply.Phyto.PhytoCollection();
			}
			return phytos;
		}

		private void InitializeCurrentItemData(PhytoInfoLevels phytoInfoLevel, Lanlavik.PV.Common.Supply.Phyto.PhytoCollection phytos)
		{
			// Only the first loaded phyto is used, matching the single-id filter
			// ConfigureLoadPhytoFilter builds. Uses replace the entity's list directly;
			// compositions go through SetValues while the item is editing, otherwise through
			// SetValueWithoutEdit.
			if (phytos.Count > 0)
			{
				if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Uses))
				{
					base.CurrentItems.CurrentItem.Entity.PhytoUses = phytos.First<Lanlavik.PV.Common.Supply.Phyto.Phyto>().PhytoUses;
				}
				if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Compositions))
				{
					if (base.CurrentItems.CurrentItem.IsEditing)
					{
						if (base.CurrentItems.CurrentItem.PhytoCompositions == null)
						{
							base.CurrentItems.CurrentItem.Entity.PhytoCompositions = new Lanlavik.PV.Common.Supply.Phyto.PhytoCompositionCollection();
						}
						base.CurrentItems.CurrentItem.PhytoCompositions.SetValues(phytos.First<Lanlavik.PV.Common.Supply.Phyto.Phyto>().PhytoCompositions, true);
						return;
					}
					base.CurrentItems.CurrentItem.SetValueWithoutEdit<Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoView, Lanlavik.PV.Common.Supply.Phyto.PhytoComposition, InputPhyto.PhytoCompositionView, Lanlavik.Windows.Data.ListView<InputPhyto.PhytoCompositionView>>(InputPhyto.PhytoView.PhytoCompositionsProperty, phytos.First<Lanlavik.PV.Common.Supply.Phyto.Phyto>().PhytoCompositions);
				}
			}
		}

		private void ConfigureLoadPhytoFilter(PhytoInfoLevels phytoInfoLevel, bool isLoadOnVisible)
		{
			// A lazy load targets the current entity's id at OneDetails level and passes its lock
			// flag and referential id to the service.
			if (isLoadOnVisible)
			{
				this.PhytoFilter.Ids = new HashSet<Guid>
				{
					base.CurrentItems.CurrentItem.Entity.Id
				};
				this.PhytoFilter.LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails;
				this.PhytoFilter.DataKinds = DataKinds.User;
				this.PhytoFilter.PhytoInfoLevels = phytoInfoLevel;
				this.PhytoFilter.IsLocked = base.CurrentItems.CurrentItem.Entity.SupplyDescription.IsLocked;
				this.PhytoFilter.NationalSupplyId = base.CurrentItems.CurrentItem.Entity.SupplyDescription.ReferentialSupplyId;
				return;
			}
			// A single-id load asks for that phyto in detail; otherwise every user phyto is listed
			// at autocomplete level.
			if (this._idToLoad != Guid.Empty)
			{
				this.PhytoFilter.Ids = new HashSet<Guid>
				{
					this._idToLoad
				};
				this.PhytoFilter.LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails;
			}
			else
			{
				this.PhytoFilter.Ids = null;
				this.PhytoFilter.LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.ForAutoComplete;
			}
			this.PhytoFilter.DataKinds = DataKinds.User;
			this.PhytoFilter.PhytoInfoLevels = phytoInfoLevel;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Méthode longue mais peu complexe")]
		private void InitializeLookups(PhytoInfoLevels phytoInfoLevel, BusinessResult businessResult, Lanlavik.PV.Common.Supply.Phyto.PhytoCollection phytos)
		{
			// The numbered sets map onto InitializeLookupCache: hashSet zones, hashSet2 use
			// supports, hashSet3 use targets, hashSet4 treatment kinds, hashSet5 risk phrases,
			// hashSet6 safety phrases, hashSet7 active substances. Ids are gathered across all
			// loaded phytos so each lookup loads once.
			HashSet<Guid> referentialSupplyIds = new HashSet<Guid>();
			HashSet<Guid> hashSet = new HashSet<Guid>();
			HashSet<Guid> hashSet2 = new HashSet<Guid>();
			HashSet<Guid> hashSet3 = new HashSet<Guid>();
			HashSet<Guid> hashSet4 = new HashSet<Guid>();
			HashSet<int> hashSet5 = new HashSet<int>();
			HashSet<int> hashSet6 = new HashSet<int>();
			HashSet<Guid> hashSet7 = new HashSet<Guid>();
			foreach (Lanlavik.PV.Common.Supply.Phyto.Phyto phyto in phytos)
			{
				if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Description))
				{
					InputPhytoModule.InitializePhytoInfoLists(referentialSupplyIds, phyto);
				}
				if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.RiskPhrase))
				{
					InputPhytoModule.InitializeRiskPhraseInfoLists(hashSet5, phyto);
				}
				if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.SafetyPhrase))
				{
					InputPhytoModule.InitializeSafetyPhraseInfoLists(hashSet6, phyto);
				}
				if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Uses))
				{
					InputPhytoModule.InitializeUsageInfoLists(hashSet, hashSet2, hashSet3, hashSet4, phyto);
				}
				if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Compositions))
				{
					InputPhytoModule.InitializePhytoCompositionInfoLists(hashSet7, phyto);
				}
			}
			this.InitializeLookupCache(phytoInfoLevel, businessResult, referentialSupplyIds, hashSet, hashSet2, hashSet3, hashSet4, hashSet5, hashSet6, hashSet7);
		}

		private static void InitializePhytoCompositionInfoLists(HashSet<Guid> activeSubstanceIds, Lanlavik.PV.Common.Supply.Phyto.Phyto phyto)
		{
			// A null or empty composition list adds nothing; duplicates collapse in the set.
			if (phyto.PhytoCompositions.IsNotNullOrEmpty<Lanlavik.PV.Common.Supply.Phyto.PhytoComposition>())
			{
				activeSubstanceIds.UnionWith(from composition in phyto.PhytoCompositions
				select composition.ActiveSubstanceId);
			}
		}

		private static void InitializeUsageInfoLists(HashSet<Guid> zntIds, HashSet<Guid> phytoUseSupportIds, HashSet<Guid> phytoUseTargetIds, HashSet<Guid> treatmentKindIds, Lanlavik.PV.Common.Supply.Phyto.Phyto phyto)
		{
			// Both ZNT kinds go into the same zone set; null or empty ids of any kind are skipped.
			if (phyto.PhytoUses != null)
			{
				using (List<Lanlavik.PV.Common.Supply.Phyto.PhytoUse>.Enumerator enumerator = phyto.PhytoUses.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Lanlavik.PV.Common.Supply.Phyto.PhytoUse phytoUse = enumerator.Current;
						if (!GuidHelper.IsNullOrEmpty(phytoUse.TreatmentKindId))
						{
							treatmentKindIds.Add(phytoUse.TreatmentKindId.Value);
						}
						if (!GuidHelper.IsNullOrEmpty(phytoUse.ZNTAquaKindId))
						{
							zntIds.Add(phytoUse.ZNTAquaKindId.Value);
						}
						if (!GuidHelper.IsNullOrEmpty(phytoUse.ZNTResidentKindId))
						{
							zntIds.Add(phytoUse.ZNTResidentKindId.Value);
						}
						if (!GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseSupportId))
						{
							phytoUseSupportIds.Add(phytoUse.PhytoUseSupportId);
						}
						if (!GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseTargetId))
						{
							phytoUseTargetIds.Add(phytoUse.PhytoUseTargetId);
						}
					}
				}
			}
		}

		private static void InitializeSafetyPhraseInfoLists(HashSet<int> safetyPhraseIds, Lanlavik.PV.Common.Supply.Phyto.Phyto phyto)
		{
			foreach (Lanlavik.PV.Common.Supply.SafetyPhrase safetyPhrase in phyto.RiskAndSafetyPhrasesDescription.SafetyPhrases)
			{
				// Only positive ids are collected; 0 and negative ids are left out.
				if (safetyPhrase.Id > 0)
				{
					safetyPhraseIds.Add(safetyPhrase.Id);
				}
			}
		}

		private static void InitializeRiskPhraseInfoLists(HashSet<int> riskPhraseIds, Lanlavik.PV.Common.Supply.Phyto.Phyto phyto)
		{
			foreach (Lanlavik.PV.Common.Supply.RiskPhrase riskPhrase in ((List<Lanlavik.PV.Common.Supply.RiskPhrase>)phyto.RiskAndSafetyPhrasesDescription.RiskPhrases))
			{
				// Same positive-id rule as for safety phrases.
				if (riskPhrase.Id > 0)
				{
					riskPhraseIds.Add(riskPhrase.Id);
				}
			}
		}

		private static void InitializePhytoInfoLists(HashSet<Guid> referentialSupplyIds, Lanlavik.PV.Common.Supply.Phyto.Phyto phyto)
		{
			// Only a non-empty referential id is added, so the referential supply lookup loads
			// just linked products.
			if (!GuidHelper.IsNullOrEmpty(phyto.SupplyDescription.ReferentialSupplyId))
			{
				referentialSupplyIds.Add(phyto.SupplyDescription.ReferentialSupplyId.Value);
			}
		}

		private void InitializeLookupCache(PhytoInfoLevels phytoInfoLevel, BusinessResult businessResult, HashSet<Guid> referentialSupplyIds, HashSet<Guid> zntIds, HashSet<Guid> phytoUseSupportIds, HashSet<Guid> phytoUseTargetIds, HashSet<Guid> treatmentKindIds, HashSet<int> riskPhraseIds, HashSet<int> safetyPhraseIds, HashSet<Guid> activeSubstanceIds)
		{
			// DVP kinds and local units load on every call whatever the levels; the other lookups
			// depend on the flags set in phytoInfoLevel.
			businessResult.Merge(base.InstanceFor<LookupDvpKindDataProvider>(LookupDvpKindDataProvider.Description).GetEntities(new global::Lanlavik.PV.Common.Supply.Phyto.LookupDvpKindFilter()));
			LookupUnitDataProvider lookupUnitDataProvider = base.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
			BusinessResult businessResult2;
			lookupUnitDataProvider.GetEntities(new global::Lanlavik.PV.Common.List.Unit.LookupUnitFilter
			{
				LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.ForAutoComplete,
				UnitUsageKinds = global::Lanlavik.PV.Common.List.Unit.UnitUsageKinds.None,
				UnitVisibility = UnitVisibilityKind.Local,
				UnitKinds = global::Lanlavik.PV.Common.List.Unit.UnitKinds.None
			}, out businessResult2);
			businessResult.Merge(businessResult2);
			if ((phytoInfoLevel & PhytoInfoLevels.Description) == PhytoInfoLevels.Description)
			{
				base.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntities(new global::Lanlavik.PV.Common.Supply.LookupSupplyFilter
				{
					DataKinds = DataKinds.Referential,
					SupplyCategories = SupplyCategories.Phyto,
					IdsToLoad = referentialSupplyIds,
					LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails
				}, out businessResult2);
				businessResult.Merge(businessResult2);
			}
			if ((phytoInfoLevel & PhytoInfoLevels.RiskPhrase) == PhytoInfoLevels.RiskPhrase)
			{
				base.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).InitEntities(new global::Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter
				{
					IdsToLoad = riskPhraseIds,
					LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails
				}, out businessResult2);
				businessResult.Merge(businessResult2);
			}
			if ((phytoInfoLevel & PhytoInfoLevels.SafetyPhrase) == PhytoInfoLevels.SafetyPhrase)
			{
				base.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).InitEntities(new global::Lanlavik.PV.Common.Supply.LookupSafetyPhraseFilter
				{
					IdsToLoad = safetyPhraseIds,
					LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails
				}, out businessResult2);
				businessResult.Merge(businessResult2);
			}
			if ((phytoInfoLevel & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
			{
				// InitializePhytoUseLookups merges its load result into businessResult2, the
				// object the previous load returned, before that object is merged here.
				this.InitializePhytoUseLookups(treatmentKindIds, phytoUseSupportIds, phytoUseTargetIds, zntIds, businessResult2);
				businessResult.Merge(businessResult2);
			}
			if (phytoInfoLevel.HasFlag(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Compositions))
			{
				base.InstanceFor<LookupActiveSubstanceDataProvider>(LookupActiveSubstanceDataProvider.Description).GetEntities(new LookupActiveSubstanceFilter
				{
					IdsToLoad = activeSubstanceIds,
					LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
					DataKinds = DataKinds.User
				}, out businessResult2);
				businessResult.Merge(businessResult2);
			}
			// Violations from any of these loads are shown here, before LoadData checks the same
			// result once more.
			base.CheckBusinessResult(businessResult);
		}

		private static void TraceLoad(double totalTime, double loadTime, int? phytoCount, bool hasTooManyItems, bool isLoadOnVisible, PhytoInfoLevels phytoInfoLevel)
		{
			TraceMetricParameters traceMetricParameters = new TraceMetricParameters();
			// A null count is traced as "0", flags are written as "O" or "N", and the metric value
			// is the total load time in milliseconds.
			traceMetricParameters.SetProperty("Nombre_phytos", (phytoCount != null) ? phytoCount.Value.ToString() : "0");
			traceMetricParameters.SetProperty("Temps_chargement_entites", loadTime.ToString(CultureInfo.CurrentCulture));
			traceMetricParameters.SetProperty("Trop_de_donnees", hasTooManyItems ? "O" : "N");
			traceMetricParameters.SetProperty("Chargement_tardif", isLoadOnVisible ? "O" : "N");
			traceMetricParameters.SetProperty("Niveaux_chargement", phytoInfoLevel.ToString());
			Lanlavik.Diagnostics.Trace.TrackMetric("Phyto_Chargement_Saisie", totalTime, traceMetricParameters);
		}

		public void LoadBusinessFilterModule()
		{
			// The business filter is loaded only on the first call; later calls reuse the filter
			// already in the module.
			if (!this._isFilterLoaded)
			{
				this.BusinessFilterModule.LoadFilter();
				this._isFilterLoaded = true;
			}
		}

		private void ClearPhytoFilter()
		{
			// Puts every field ConfigureLoadPhytoFilter may set back to empty, so each load starts
			// from the same state.
			this.PhytoFilter.Ids = null;
			this.PhytoFilter.LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.None;
			this.PhytoFilter.DataKinds = DataKinds.None;
			this.PhytoFilter.PhytoInfoLevels = PhytoInfoLevels.None;
			this.PhytoFilter.IsLocked = null;
			this.PhytoFilter.NationalSupplyId = null;
		}

		private void AddTarget(Guid targetId)
		{
			if (base.CurrentItems.CurrentItem != null)
			{
				// Gathers the new target id plus every target used by any loaded item's uses, then
				// invalidates the target cache and reloads them all, so the new target shows next
				// to the existing ones.
				HashSet<Guid> hashSet = new HashSet<Guid>();
				hashSet.Add(targetId);
				foreach (InputPhyto.PhytoView phytoView in base.CurrentItems)
				{
					if (phytoView.PhytoUses != null)
					{
						foreach (InputPhyto.PhytoUseView phytoUseView in phytoView.PhytoUses)
						{
							if (!GuidHelper.IsNullOrEmpty(phytoUseView.PhytoUseTargetId))
							{
								hashSet.Add(phytoUseView.PhytoUseTargetId);
							}
						}
					}
				}
				if (hashSet.IsNotNullOrEmpty<Guid>())
				{
					base.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).Invalidate();
					Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter filter = new Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter
					{
						IdsToLoad = hashSet,
						LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
						DataKinds = DataKinds.User
					};
					BusinessResult businessResult;
					base.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).InitEntities(filter, out businessResult);
					base.CheckBusinessResult(businessResult);
				}
				// The current use row is left in edit with a national target kind pointing at the
				// new id; the code assumes the uses list has a current row.
				base.CurrentItems.CurrentItem.PhytoUses.CurrentItem.BeginEdit();
				base.CurrentItems.CurrentItem.PhytoUses.CurrentItem.Entity.PhytoUseTargetKind = PhytoUseTargetKinds.NationalTarget;
				base.CurrentItems.CurrentItem.PhytoUses.CurrentItem.PhytoUseTargetId = targetId;
			}
		}

		public void UpdatePhytoView(SupplyDescriptionView view, bool isLocked, BusinessResult businessResult)
		{
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}
			// True when a single phyto was loaded by id; InitializeCurrentItems then merges later
			// lazy loads into the current item.
			this._isPhytoLoadedModal = (this._idToLoad != Guid.Empty);
			BusinessResult<Lanlavik.PV.Common.Supply.Phyto.Phyto> businessResult2 = ServiceProviderHelper<IInputPhytoService>.Instance.LoadPhytoFromNationalPhyto(view.ReferentialSupplyId.Value, PhytoInfoLevels.All);
			Lanlavik.PV.Common.Supply.Phyto.Phyto value = businessResult2.Value;
			businessResult.Merge(businessResult2);
			// Any violation, including earlier ones already in the passed result, or a missing
			// national phyto ends the method without changes.
			if (businessResult.HasViolations() || value == null)
			{
				return;
			}
			// An empty name or an empty unit is filled from the national product and forces a full
			// copy even when the caller passed false.
			if (string.IsNullOrEmpty(view.Name))
			{
				view.Name = value.SupplyDescription.Name;
				isLocked = true;
			}
			if (GuidHelper.IsNullOrEmpty(view.UnitId))
			{
				view.UnitId = value.SupplyDescription.UnitId;
				isLocked = true;
			}
			int? supplyKindId = view.SupplyKindId;
			// A null kind fails this comparison, so the kind and its image are copied only when
			// the current kind is set and not negative.
			if (supplyKindId >= 0)
			{
				LookupSupplyKind entity = base.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).GetEntity(value.SupplyDescription.SupplyKindId);
				view.SupplyKindId = value.SupplyDescription.SupplyKindId;
				view.ImageId = entity.ImageId;
			}
			if (isLocked)
			{
				// When function "241" is not None, PhytoRule.CheckLockedPhytoName decides the
				// final name from the current name and the national phyto, and its messages join
				// the result.
				if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "241"))
				{
					BusinessResult<string> valueBusinessResult = PhytoRule.CheckLockedPhytoName(view.Name, value);
					view.Name = valueBusinessResult.Value;
					businessResult.Merge(valueBusinessResult);
				}
				view.Code = value.SupplyDescription.Code;
				base.CurrentItems.CurrentItem.PhytoDescription.BeginEdit();
				base.CurrentItems.CurrentItem.PhytoDescription.IsAvailableForBioTreatment = value.PhytoDescription.IsAvailableForBioTreatment;
				base.CurrentItems.CurrentItem.PhytoDescription.IsAvailableForSeedTreatment = value.PhytoDescription.IsAvailableForSeedTreatment;
				base.CurrentItems.CurrentItem.PhytoDescription.IndoorReentryDelay = value.PhytoDescription.IndoorReentryDelay;
				base.CurrentItems.CurrentItem.PhytoDescription.OutdoorReentryDelay = value.PhytoDescription.OutdoorReentryDelay;
				base.CurrentItems.CurrentItem.PhytoDescription.LastDateForUse = value.PhytoDescription.LastDateForUse;
				base.CurrentItems.CurrentItem.PhytoDescription.Url = value.PhytoDescription.Url;
				base.CurrentItems.CurrentItem.PhytoDescription.IsParallelImport = value.PhytoDescription.IsParallelImport;
				base.CurrentItems.CurrentItem.PhytoDescription.IsCommonName = value.PhytoDescription.IsCommonName;
				// A missing toxicity description is created on the entity before the view is
				// edited.
				if (base.CurrentItems.CurrentItem.ToxicityDescription == null)
				{
					base.CurrentItems.CurrentItem.Entity.ToxicityDescription = new Lanlavik.PV.Common.Supply.ToxicityDescription();
				}
				base.CurrentItems.CurrentItem.ToxicityDescription.BeginEdit();
				base.CurrentItems.CurrentItem.ToxicityDescription.Toxicities = value.ToxicityDescription.Toxicities;
				base.CurrentItems.CurrentItem.ToxicityDescription.EndEdit();
				base.CurrentItems.CurrentItem.ComputeToxicitiesRightType();
				base.CurrentItems.CurrentItem.ToxicityDescription.Refresh();
				// Existing phrases are cleared and the description is left in edit while the
				// national phrases are added.
				if (base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription != null)
				{
					base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.BeginEdit();
					if (base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases != null)
					{
						base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases.Clear();
					}
					if (base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases != null)
					{
						base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases.Clear();
					}
				}
				if (value.RiskAndSafetyPhrasesDescription != null)
				{
					if (value.RiskAndSafetyPhrasesDescription.RiskPhrases != null)
					{
						// The phrase lookups are loaded for the national ids before the rows are
						// added, so each added row finds its code and text; afterwards no row is
						// left current.
						HashSet<int> hashSet = new HashSet<int>();
						foreach (Lanlavik.PV.Common.Supply.RiskPhrase riskPhrase in ((List<Lanlavik.PV.Common.Supply.RiskPhrase>)value.RiskAndSafetyPhrasesDescription.RiskPhrases))
						{
							hashSet.Add(riskPhrase.Id);
						}
						BusinessResult businessResult3;
						base.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).InitEntities(new global::Lanlavik.PV.Common.Supply.LookupRiskPhraseFilter
						{
							LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
							IdsToLoad = hashSet
						}, out businessResult3);
						businessResult.Merge(businessResult3);
						foreach (Lanlavik.PV.Common.Supply.RiskPhrase phrase in ((List<Lanlavik.PV.Common.Supply.RiskPhrase>)value.RiskAndSafetyPhrasesDescription.RiskPhrases))
						{
							base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases.AddEntity(phrase);
						}
						base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases.MoveCurrentToPosition(-1);
					}
					if (value.RiskAndSafetyPhrasesDescription.SafetyPhrases != null)
					{
						HashSet<int> hashSet2 = new HashSet<int>();
						foreach (Lanlavik.PV.Common.Supply.SafetyPhrase safetyPhrase in value.RiskAndSafetyPhrasesDescription.SafetyPhrases)
						{
							hashSet2.Add(safetyPhrase.Id);
						}
						BusinessResult businessResult4;
						base.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).InitEntities(new global::Lanlavik.PV.Common.Supply.LookupSafetyPhraseFilter
						{
							LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
							IdsToLoad = hashSet2
						}, out businessResult4);
						businessResult.Merge(businessResult4);
						foreach (Lanlavik.PV.Common.Supply.SafetyPhrase phrase2 in value.RiskAndSafetyPhrasesDescription.SafetyPhrases)
						{
							base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases.AddEntity(phrase2);
						}
						base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases.MoveCurrentToPosition(-1);
					}
				}
				// Uses must be loaded or at least present before they are replaced; a load that
				// left them null is replaced by an empty collection.
				if (base.CurrentItems.CurrentItem.PhytoUses == null || base.CurrentItems.CurrentItem.PhytoUses.Count == 0)
				{
					this.LoadData(PhytoInfoLevels.Uses, null);
				}
				if (base.CurrentItems.CurrentItem.PhytoUses == null)
				{
					base.CurrentItems.CurrentItem.Entity.PhytoUses = new PhytoUseCollection();
				}
				if (base.CurrentItems.CurrentItem.PhytoUses != null && base.CurrentItems.CurrentItem.PhytoUses.Count > 0)
				{
					base.CurrentItems.CurrentItem.PhytoUses.BeginEdit();
					base.CurrentItems.CurrentItem.PhytoUses.Clear();
				}
				if (value.PhytoUses != null && value.PhytoUses.Count > 0)
				{
					// Ids of supports, targets and non-empty ZNT zones are collected to prefetch
					// their lookups; the target cache is invalidated first so entries loaded
					// earlier are read again.
					HashSet<Guid> hashSet3 = new HashSet<Guid>();
					HashSet<Guid> hashSet4 = new HashSet<Guid>();
					HashSet<Guid> hashSet5 = new HashSet<Guid>();
					foreach (Lanlavik.PV.Common.Supply.Phyto.PhytoUse phytoUse in value.PhytoUses)
					{
						hashSet3.Add(phytoUse.PhytoUseSupportId);
						hashSet4.Add(phytoUse.PhytoUseTargetId);
						Guid? zntaquaKindId = phytoUse.ZNTAquaKindId;
						if (zntaquaKindId != null)
						{
							Guid? zntaquaKindId2 = phytoUse.ZNTAquaKindId;
							if (!GuidHelper.IsEqual(zntaquaKindId2, Guid.Empty))
							{
								hashSet5.Add(phytoUse.ZNTAquaKindId.Value);
							}
						}
						zntaquaKindId = phytoUse.ZNTResidentKindId;
						if (zntaquaKindId != null)
						{
							Guid? zntresidentKindId = phytoUse.ZNTResidentKindId;
							if (!GuidHelper.IsEqual(zntresidentKindId, Guid.Empty))
							{
								hashSet5.Add(phytoUse.ZNTResidentKindId.Value);
							}
						}
					}
					BusinessResult businessResult5;
					base.InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription).InitEntities(new global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseSupportFilter
					{
						LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
						IdsToLoad = hashSet3
					}, out businessResult5);
					businessResult.Merge(businessResult5);
					base.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).Invalidate();
					base.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).InitEntities(new global::Lanlavik.PV.Common.Supply.Phyto.LookupPhytoUseTargetFilter
					{
						LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
						IdsToLoad = hashSet4
					}, out businessResult5);
					businessResult.Merge(businessResult5);
					base.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).GetEntities(new Lanlavik.PV.Common.Parcels.Plot.LookupSurfaceFilter
					{
						LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
						IdsToLoad = hashSet5,
						IsOnlyNameDisplayed = true
					}, out businessResult5);
					businessResult.Merge(businessResult5);
					List<Lanlavik.PV.Common.Supply.Phyto.PhytoUse> list = new List<Lanlavik.PV.Common.Supply.Phyto.PhytoUse>();
					// Each national use becomes a new row: NationalId keeps the national row's id,
					// Id gets a fresh Guid and PhytoId points at the current item. NationalId is
					// what IsLockedProperty_Changed clears on unlock.
					foreach (Lanlavik.PV.Common.Supply.Phyto.PhytoUse phytoUse2 in value.PhytoUses)
					{
						phytoUse2.NationalId = phytoUse2.Id;
						phytoUse2.Id = Guid.NewGuid();
						phytoUse2.PhytoId = base.CurrentItems.CurrentItem.Id;
						list.Add(phytoUse2);
					}
					base.CurrentItems.CurrentItem.PhytoUses.SetValues(list, true);
					base.CurrentItems.CurrentItem.PhytoUses.MoveCurrentToPosition(-1);
				}
				if (value.PhytoCompositions != null && base.CurrentItems.CurrentItem != null)
				{
					LookupActiveSubstanceFilter filterToLoad = new LookupActiveSubstanceFilter
					{
						DataKinds = DataKinds.User,
						LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
						IdsToLoad = new HashSet<Guid>(from composition in value.PhytoCompositions
						select composition.ActiveSubstanceId)
					};
					// An empty set of substance ids skips the lookup load.
					if (filterToLoad.IdsToLoad.Any<Guid>())
					{
						BusinessResult businessResult5;
						base.InstanceFor<LookupActiveSubstanceDataProvider>(LookupActiveSubstanceDataProvider.Description).GetEntities(filterToLoad, out businessResult5);
						businessResult.Merge(businessResult5);
					}
					// Compositions are copied only when the whole result so far is a success; the
					// violations are shown either way.
					if (businessResult.IsSuccess)
					{
						if (base.CurrentItems.CurrentItem.PhytoCompositions == null)
						{
							base.CurrentItems.CurrentItem.Entity.PhytoCompositions = new Lanlavik.PV.Common.Supply.Phyto.PhytoCompositionCollection();
						}
						base.CurrentItems.CurrentItem.PhytoCompositions.SetValues(value.PhytoCompositions, true);
					}
					base.CheckBusinessResult(businessResult);
				}
			}
			// The purchase unit and its conversion are filled from the national product whenever
			// empty, whether or not the full copy ran.
			if (GuidHelper.IsNullOrEmpty(view.PurchaseUnitId))
			{
				view.PurchaseUnitId = value.SupplyDescription.PurchaseUnitId;
				view.PurchaseUnitConversion = value.SupplyDescription.PurchaseUnitConversion;
			}
		}

		private PhytoInfoLevels CalculatePhytoInfoLevel()
		{
			// Builds the flags for a partial update. Example: a risk phrase added with
			// compositions loaded gives RiskPhrase together with Compositions.
			PhytoInfoLevels phytoInfoLevels = PhytoInfoLevels.None;
			if (base.CurrentItems.CurrentItem.PhytoDescription.IsModified || base.CurrentItems.CurrentItem.SupplyDescription.IsModified)
			{
				phytoInfoLevels |= PhytoInfoLevels.Description;
			}
			if (base.CurrentItems.CurrentItem.ToxicityDescription.IsModified)
			{
				phytoInfoLevels |= PhytoInfoLevels.Toxicity;
			}
			if (base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases != null && base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases.IsModified)
			{
				phytoInfoLevels |= PhytoInfoLevels.RiskPhrase;
			}
			if (base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases != null && base.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases.IsModified)
			{
				phytoInfoLevels |= PhytoInfoLevels.SafetyPhrase;
			}
			if (base.CurrentItems.CurrentItem.PhytoUses != null && base.CurrentItems.CurrentItem.PhytoUses.IsModified)
			{
				phytoInfoLevels |= PhytoInfoLevels.Uses;
			}
			if (base.CurrentItems.CurrentItem.PhytoCompositions != null)
			{
				// Compositions are flagged whenever they are loaded, modified or not.
				phytoInfoLevels |= PhytoInfoLevels.Compositions;
			}
			return phytoInfoLevels;
		}

		internal void NewPhyto(SupplyFooterNotifierEventArgs eventArgs)
		{
			base.CurrentItems.Add();
		}

		internal void LoadPhyto(Guid phytoId, HashSet<Guid> cropIds, Guid? targetId, Guid? treatmentKindId)
		{
			// The id makes LoadData load that phyto in detail and append it; crop, target and
			// treatment kind are then set on the current item before switching to the tab at index
			// 5.
			this._idToLoad = phytoId;
			this.LoadData(PhytoInfoLevels.All, null);
			base.CurrentItems.CurrentItem.CropIds = cropIds;
			base.CurrentItems.CurrentItem.TargetId = targetId;
			base.CurrentItems.CurrentItem.TreatmentKindId = treatmentKindId;
			this.CurrentTabControlIndex = 5;
		}

		private void AddActiveSubstance(Guid activeSubstanceId)
		{
			// Needs a current composition row; the new substance is loaded into the cache, then
			// the row enters edit and receives the id.
			if (base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.PhytoCompositions != null && base.CurrentItems.CurrentItem.PhytoCompositions.Any<InputPhyto.PhytoCompositionView>() && base.CurrentItems.CurrentItem.PhytoCompositions.CurrentItem != null)
			{
				Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter filterToLoad = new Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter
				{
					DataKinds = DataKinds.User,
					LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails,
					IdsToLoad = new HashSet<Guid>
					{
						activeSubstanceId
					}
				};
				base.InstanceFor<LookupActiveSubstanceDataProvider>(LookupActiveSubstanceDataProvider.Description).GetEntities(filterToLoad);
				base.CurrentItems.CurrentItem.PhytoCompositions.CurrentItem.BeginEdit();
				base.CurrentItems.CurrentItem.PhytoCompositions.CurrentItem.ActiveSubstanceId = activeSubstanceId;
			}
		}

		private void UpdateLookupActiveSubstanceDataProvider()
		{
			Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter lookupActiveSubstanceFilter = new Lanlavik.PV.Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter();
			// Reloads every non-empty substance id of the item's compositions; a failure is thrown
			// through ThrowBusinessResult.
			lookupActiveSubstanceFilter.IdsToLoad = new HashSet<Guid>(from phytoComposition in base.CurrentItems.CurrentItem.PhytoCompositions
			where phytoComposition != null && !GuidHelper.IsNullOrEmpty(phytoComposition.ActiveSubstanceId)
			select phytoComposition.ActiveSubstanceId);
			lookupActiveSubstanceFilter.LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.OneDetails;
			lookupActiveSubstanceFilter.DataKinds = DataKinds.User;
			BusinessResult businessResult;
			base.InstanceFor<LookupActiveSubstanceDataProvider>(LookupActiveSubstanceDataProvider.Description).GetEntities(lookupActiveSubstanceFilter, out businessResult);
			base.ThrowBusinessResult(businessResult);
		}

		private void AddUnit(Guid unitId, int senderId, SupplyUnitKind supplyUnitKind)
		{
			if (base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.SupplyDescription != null)
			{
				// The unit cache is invalidated so a unit just created from a footer can be found;
				// an id that is still unknown changes nothing.
				base.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Invalidate();
				if (base.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId) != null)
				{
					// Sender 1 is the supply or purchase unit lookup and sender 2 the use
					// denominator lookup, as set in the unit lookup Initialize handlers.
					if (senderId == 1)
					{
						base.CurrentItems.CurrentItem.SupplyDescription.BeginEdit();
						if (supplyUnitKind == SupplyUnitKind.Purchase)
						{
							base.CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitId = unitId;
						}
						else
						{
							base.CurrentItems.CurrentItem.SupplyDescription.UnitId = unitId;
						}
					}
					if (senderId == 2)
					{
						base.CurrentItems.CurrentItem.PhytoUses.CurrentItem.BeginEdit();
						base.CurrentItems.CurrentItem.PhytoUses.CurrentItem.DenominatorUnitId = unitId;
					}
				}
			}
		}

		private void UpdateButtonStockPriceSupply()
		{
			// Stock defaults come first; right "10245" replaces them with the stock-price set and
			// takes precedence; failing that, right "143" gives the price set; with neither, the
			// defaults remain.
			this.IconeButtonStockPriceSupply = (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeStockAppro");
			this.HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StockSupply");
			this.HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.Stocks");
			if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "10245"))
			{
				this.IconeButtonStockPriceSupply = (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconePrixStockAppro");
				this.HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StockPriceSupply");
				this.HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StocksPricesGroupe");
				return;
			}
			if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143"))
			{
				this.IconeButtonStockPriceSupply = (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeTarif");
				this.HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.SupplyPrice");
				this.HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StocksPricesGroupe");
			}
		}

		public DelegateCommand ConsultEPhyCommand
		{
			get
			{
				// Created on first read and reused afterwards.
				if (this._consultEPhyCommand == null)
				{
					this._consultEPhyCommand = new DelegateCommand("ConsultEPhyCommand", typeof(InputPhyto.PhytoView), new Action<object>(this.ConsultEPhyCommandExecute));
				}
				return this._consultEPhyCommand;
			}
		}

		private void ConsultEPhyCommandExecute(object parameter)
		{
			string ePhyUrl = base.CurrentItems.CurrentItem.EPhyUrl;
			string code = base.CurrentItems.CurrentItem.SupplyDescription.Code;
			// Opens the viewer with the item's EPhyUrl and code plus the installed licence's
			// country and language.
			EPhyViewerManager ePhyViewerManager = new EPhyViewerManager(ePhyUrl, code, Lanlavik.Progiciel.ServiceModel.ClientContext.Current.InstalledLicence.Country, Lanlavik.Progiciel.ServiceModel.ClientContext.Current.InstalledLicence.Language);
			ePhyViewerManager.View();
		}

		/// <summary>
		/// These value properties back the three ribbon fields; their getters and setters go
		/// through GetValue and SetValue.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<Lanlavik.PV.Common.Supply.Phyto.Phyto>>.ViewValueProperty<InputPhytoModule, ImageSource> IconeButtonStockPriceSupplyProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<Lanlavik.PV.Common.Supply.Phyto.Phyto>>.ViewValueProperty<InputPhytoModule, ImageSource>("IconeButtonStockPriceSupply");

		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<Lanlavik.PV.Common.Supply.Phyto.Phyto>>.ViewValueProperty<InputPhytoModule, string> HeaderButtonStockPriceSupplyProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<Lanlavik.PV.Common.Supply.Phyto.Phyto>>.ViewValueProperty<InputPhytoModule, string>("HeaderButtonStockPriceSupply");

		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<Lanlavik.PV.Common.Supply.Phyto.Phyto>>.ViewValueProperty<InputPhytoModule, string> HeaderGroupStockPriceSupplyProperty = new Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<Lanlavik.PV.Common.Supply.Phyto.Phyto>>.ViewValueProperty<InputPhytoModule, string>("HeaderGroupStockPriceSupply");

		/// <summary>
		/// Set once LoadBusinessFilterModule has loaded the filter, so later loads skip it.
		/// </summary>
		private bool _isFilterLoaded;

		/// <summary>
		/// Set by LoadPhyto; while it equals Guid.Empty, LoadData treats uses or compositions
		/// requests as lazy loads and other requests as list loads.
		/// </summary>
		private Guid _idToLoad;

		/// <summary>
		/// Set by UpdatePhytoView; makes InitializeCurrentItems copy loaded parts into the current
		/// item.
		/// </summary>
		private bool _isPhytoLoadedModal;

		/// <summary>
		/// Cache behind ZNTAquaKindOverrideRightType; null until first read.
		/// </summary>
		private RightType? _zntKAquaKindOverrideRightType;

		/// <summary>
		/// Cache behind ZNTResidentKindOverrideRightType; null until first read.
		/// </summary>
		private RightType? _zntKResidentKindOverrideRightType;

		/// <summary>
		/// Backing field of ConsultEPhyCommand, created on first access.
		/// </summary>
		private DelegateCommand _consultEPhyCommand;
	}
}
