/*
 * Drives the seed list screen: it loads seed records through the input-seed service, edits them in
 * a list bound to SeedView rows and saves, adds or deletes them item by item. The constructor
 * wires lookup initializers, property Changing/Changed handlers, row lifecycle events and save,
 * delete and command hooks, so almost all behaviour runs as event callbacks. Access rights from
 * FunctionManager decide which rows are read-only, which lookups may create user data and which
 * ribbon icon and labels are shown. The business filter module holds the filter settings and
 * remembered default farm group that loading, defaulting and saving all read. Two fields pass
 * state between callbacks: the supply kind of the last added seed and a flag marking a row that is
 * being created.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Lanlavik.PV.Core.Supply.Seed.InputSeed;

namespace Lanlavik.PV.Core.Supply.Seed
{
	public class InputSeedModule : PVModule<Common.Supply.Seed.Seed, SeedView>
	{
		/// <summary>
		/// Set by SeedViewInstance_SetDefaultValues just before a new row is initialized, so that
		/// the next SeedViewInstance_Initialized call skips the rights-based read-only decision
		/// once and then clears the flag.
		/// </summary>
		private bool _isAddingPV;
		/// <summary>
		/// Supply kind given to each new seed by SeedRule.InitializeDefaultValues. It starts from
		/// the seed-feed kind, parsed as an invariant integer, and is replaced by the kind of every
		/// seed added through a save, so a following new row reuses it.
		/// </summary>
		private int _lastSupplyKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.SeedFeed), CultureInfo.InvariantCulture);

		#region Propriétés et Vues

		/// <summary>
		/// View-level properties backing the stock/price ribbon button icon, button header and
		/// group header, registered once in the static constructor.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Common.Supply.Seed.Seed>>.ViewValueProperty<InputSeedModule, ImageSource> IconeButtonStockPriceSupplyProperty;
		public static readonly ViewBase<ListOfEntities<Common.Supply.Seed.Seed>>.ViewValueProperty<InputSeedModule, string> HeaderButtonStockPriceSupplyProperty;
		public static readonly ViewBase<ListOfEntities<Common.Supply.Seed.Seed>>.ViewValueProperty<InputSeedModule, string> HeaderGroupStockPriceSupplyProperty;

		/// <summary>
		/// Reads and writes the filter entity of the business filter module. The cast requires
		/// BusinessFilterModule to be a SeedBusinessFilterModule; with any other module the cast
		/// yields null and the access throws.
		/// </summary>
		public SeedFilter SeedFilter
		{
			get { return (BusinessFilterModule as SeedBusinessFilterModule).CurrentEntity; }
			set { (BusinessFilterModule as SeedBusinessFilterModule).CurrentEntity = value; }
		}

		/// <summary>
		/// Override right for the farm group column: None for technical customer installations or
		/// when the user has no right on the input-seed function, otherwise WriteOverride.
		/// </summary>
		public RightType FarmGroupOverrideRightType
		{
			get
			{
				if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Technical ||
					FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, CommonValues.INPUTSEEDFUNCTIONCODE))
				{
					return RightType.None;
				}

				return RightType.WriteOverride;
			}
		}

		/// <summary>
		/// Right used by the farm group lookup: None for technical customer installations,
		/// otherwise the farm group right reported by the display info for the input-seed function.
		/// </summary>
		public RightType LookupFarmGroupOverrideRightType
		{
			get
			{
				if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Technical)
				{
					return RightType.None;
				}

				return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, CommonValues.INPUTSEEDFUNCTIONCODE).FarmGroupRightType;
			}
		}

		public string FarmGroupHeaderLabel
		{
			get { return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, CommonValues.INPUTSEEDFUNCTIONCODE).FarmGroupHeaderLabel; }
		}

		/// <summary>
		/// Counts as filtered only when botanical species ids or name filtering are set; other
		/// filter settings, such as farm groups, do not make this true. The setter only forwards to
		/// the base class and does not change what the getter returns.
		/// </summary>
		public override bool HasBusinessFilterApplied
		{
			get
			{
				if (SeedFilter.SeedFilterSettings.BotanicalSpeciesIds.IsNotNullOrEmpty() || SeedFilter.SeedFilterSettings.NameFiltering.IsNotNullOrEmpty())
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			set
			{
				base.HasBusinessFilterApplied = value;
			}
		}

		/// <summary>
		/// Wrappers over the view properties declared above; their values are set once, by
		/// UpdateButtonStockPriceSupply in the constructor.
		/// </summary>
		public ImageSource IconeButtonStockPriceSupply
		{
			get { return GetValue(IconeButtonStockPriceSupplyProperty); }
			set { SetValue(IconeButtonStockPriceSupplyProperty, value); }
		}

		public string HeaderButtonStockPriceSupply
		{
			get { return GetValue(HeaderButtonStockPriceSupplyProperty); }
			set { SetValue(HeaderButtonStockPriceSupplyProperty, value); }
		}

		public string HeaderGroupStockPriceSupply
		{
			get { return GetValue(HeaderGroupStockPriceSupplyProperty); }
			set { SetValue(HeaderGroupStockPriceSupplyProperty, value); }
		}

		#endregion

		/// <summary>
		/// Registers the view properties by name, so the strings must match the wrapper property
		/// names.
		/// </summary>
		static InputSeedModule()
		{
			IconeButtonStockPriceSupplyProperty = new ViewValueProperty<InputSeedModule, ImageSource>("IconeButtonStockPriceSupply");
			HeaderButtonStockPriceSupplyProperty = new ViewValueProperty<InputSeedModule, string>("HeaderButtonStockPriceSupply");
			HeaderGroupStockPriceSupplyProperty = new ViewValueProperty<InputSeedModule, string>("HeaderGroupStockPriceSupply");

			// Fonctionnalité "Signe moins" :
			SeedView.DoseSeedNumberProperty.FilterCharMode = FilterCharMode.ReplaceByPlusMinusChar;
			// Together with ReplaceByPlusMinusChar this makes a typed plus/minus character in the
			// dose field be replaced by "-".
			SeedView.DoseSeedNumberProperty.FilterChar = "-";
		}

		/// <summary>
		/// Item save mode means each row is saved on its own through Manager_SaveExecuted rather
		/// than as a batch.
		/// </summary>
		public InputSeedModule()
			: base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
		{
			// Evènements LookupModule
			LookupFarmGroupModule.LookupEvents[SeedView.FarmGroupIdProperty].Initialize += InputSeedModule_Initialize;
			// The farm group, variety, supply kind and unit lookups all point at overloads named
			// InputSeedModule_Initialize; the compiler picks the overload from each lookup's
			// filter type.
			LookupVarietyModule.LookupEvents[SeedView.VarietyHarvestIdProperty].Initialize += InputSeedModule_Initialize;
			// The TmpName lookup, a variety lookup filled through the crop list, gets its own
			// handler with the same parameter setup as the variety overload.
			LookupVarietyCropModule.LookupEvents[SupplyDescriptionView.TmpNameProperty].Initialize += InputSeedModuleVarietyCrop_Initialize;
            LookupSupplyKindModule.LookupEvents[SupplyDescriptionView.SupplyKindIdProperty].Initialize += InputSeedModule_Initialize;
			LookupUnitModule.LookupEvents[SupplyDescriptionView.UnitIdProperty].Initialize += InputSeedModule_Initialize;
			LookupUnitModule.LookupEvents[SupplyDescriptionView.PurchaseUnitIdProperty].Initialize += InputSeedModule_Initialize;

			// Evènements View
			SupplyDescriptionView.UnitIdProperty.Changing += UnitIdProperty_Changing;
			// Changing handlers reset the matching seed count when a unit is chosen; the Changed
			// handler on the variety copies species data into the description.
			SupplyDescriptionView.PurchaseUnitIdProperty.Changing += PurchaseUnitIdProperty_Changing;

			SeedView.VarietyHarvestIdProperty.Changed += VarietyHarvestIdProperty_Changed;

			// Evènements ViewValueInstance
			SeedView.SeedViewInstance.Initialized += SeedViewInstance_Initialized;
			SeedView.SeedViewInstance.SetDefaultValues += SeedViewInstance_SetDefaultValues;
			SeedView.SeedViewInstance.Validating += SeedViewInstance_Validating;

			// Evènements UIModuleManager
			Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
			Manager.SaveExecuted += Manager_SaveExecuted;

			// Evènement Suppression
			CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

			// Footer notifiers raise these handlers when the user adds a unit or a variety from a
			// lookup footer; the unit lookups opt in through HasFooterNotifier.
			InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += InputSeedModule_Notified;
			InstanceFor<UINotifier<VarietyFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.VarietyFooterNotifierDescription).Notified += InputSeedModule_Notified;

			// Called before the business filter module is created; it reads only rights and
			// resources.
			UpdateButtonStockPriceSupply();

			BusinessFilterModule = new SeedBusinessFilterModule();

			// The host link is set after construction so the filter module can reach this module.
			BusinessFilterModule.HostModule = this;
		}

		/// <summary>
		/// Fills the variety lookup parameters. With typed criteria (FilterParams present) it loads
		/// a light filtered list and widens the data kinds to include user data when the user may
		/// create varieties or add them from the referential. Without criteria it loads the full
		/// list and preselects the current row's variety.
		/// </summary>
		private void InputSeedModuleVarietyCrop_Initialize(object sender, InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
		{
			e.Params.BotanicalSpeciesOverrideRightType = RightType.Read;
			e.Params.DataKinds = DataKinds.ReferentialData;
			e.Params.CropRightType = RightType.WriteOverride;
			e.Params.AddSeed = false;

			// The data kinds set just above are only defaults; this branch overwrites them
			// depending on the variety-seed rights.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.LightListWithFilter;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();

				if (CurrentItems != null && CurrentItems.CurrentItem != null)
				{
					// Only evaluated when a row is current; otherwise IsFilterEnable keeps
					// whatever the params already hold.
					e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.VarietyHarvestId);
				}

				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, CommonValues.VARIETYSEEDFUNCTIONCODE) ||
					FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, CommonValues.VARIETYSEEDFUNCTIONCODE))
				{
					e.Params.DataKinds = DataKinds.ReferentialData | DataKinds.UserData;
					e.Params.CanCreateUserDataFromReferential = true;
				}
				else
				{
					e.Params.DataKinds = DataKinds.ReferentialData;
					e.Params.CanCreateUserDataFromReferential = false;
				}
			}
			else
			{
				e.Params.LoadingLevel = LoadingLevel.FullListWithoutFilter;

				// This branch dereferences CurrentItems without a null check, so it expects the
				// list to exist.
				if (CurrentItems.CurrentItem != null)
				{
					e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.VarietyHarvestId };
				}
			}
		}

		/// <summary>
		/// Fired before the usage unit changes. It looks up the unit id currently stored on the
		/// row, not e.ProposedValue, and if that unit has the plant code the dose seed number is
		/// set to 0. A missing unit leaves the dose untouched.
		/// </summary>
		private void UnitIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Supply.SupplyDescription, SupplyDescriptionView, Guid> e)
		{
			LookupUnit lu = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(CurrentItems.CurrentItem.SupplyDescription.UnitId);
			if (lu.IsNotNull() && lu.Code == EnumHelperPV.StringValueOf(UnitCodes.Plant))
			{
				CurrentItems.CurrentItem.DoseSeedNumber = 0;
			}
		}

		/// <summary>
		/// Uses the proposed purchase unit: a plant unit gives a purchase seed count of 0, while
		/// any other unit or a cleared value (null) resets the count to null. Example: switching
		/// from a plant unit to a weight unit changes the count from 0 to null.
		/// </summary>
		private void PurchaseUnitIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Supply.SupplyDescription, SupplyDescriptionView, Guid?> e)
		{
			Guid? value = e.ProposedValue;
			LookupUnit lu = null;

			if (value.HasValue)
			{
				lu = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(value.Value);
			}

			if (lu.IsNotNull() && lu.Code == EnumHelperPV.StringValueOf(UnitCodes.Plant))
			{
				CurrentItems.CurrentItem.PurchaseDoseSeedNumber = 0;
			}
			else
			{
				CurrentItems.CurrentItem.PurchaseDoseSeedNumber = null;
			}
		}

		/// <summary>
		/// When the variety resolves and has a botanical species, the species is stored on the
		/// entity and its supply kind, unit and image plus the variety name and code are copied
		/// onto the description, inside an edit opened on the description. The image is only
		/// assigned when it differs.
		/// </summary>
		private void VarietyHarvestIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Supply.Seed.Seed, SeedView, Guid> e)
		{
			LookupVariety lv = InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity(e.CurrentValue);

			if (lv.IsNotNull() && lv.BotanicalSpecies.IsNotNull())
			{
				BotanicalSpecies bs = lv.BotanicalSpecies;

				e.EntityView.SupplyDescription.BeginEdit();
				e.EntityView.Entity.BotanicalSpecies = bs;

				e.EntityView.VarietyName = lv.Name;

				e.EntityView.SupplyDescription.Code = lv.Code;
				e.EntityView.SupplyDescription.SupplyKindId = bs.SupplyKindId;
				e.EntityView.SupplyDescription.UnitId = bs.UnitId;
				if (e.EntityView.SupplyDescription.ImageId != bs.ImageId)
				{
					e.EntityView.SupplyDescription.ImageId = bs.ImageId;
				}
			}

			// Independent of the species block: a resolved variety gives its name to an empty
			// TmpName, and an existing TmpName is never overwritten.
			if (lv.IsNotNull() && string.IsNullOrEmpty(e.EntityView.SupplyDescription.TmpName))
			{
				e.EntityView.SupplyDescription.BeginEdit();
				e.EntityView.SupplyDescription.TmpName = lv.Name;
			}
		}

		/// <summary>
		/// Farm group lookup: typed criteria load a light filtered list, an external trigger
		/// without criteria loads the full list, and any other trigger leaves the loading level as
		/// the params hold it.
		/// </summary>
		private void InputSeedModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.LightListWithFilter;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Externally)
			{
				e.Params.LoadingLevel = LoadingLevel.FullListWithoutFilter;
			}

			// Limits the lookup to the farm groups held in the default filter settings when that
			// list exists.
			if (SeedFilter != null && SeedFilter.DefaultFilterSettings.FarmGroupIds != null)
			{
				e.Params.FarmGroupIds = SeedFilter.DefaultFilterSettings.FarmGroupIds;
			}

			// Preselects the row's farm group; a null or empty id leaves nothing selected.
			if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.FarmGroupId.IsNullOrEmpty())
			{
				e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.FarmGroupId.Value };
			}
		}

		/// <summary>
		/// Restricts supply kinds to the seed category. A null kind reads as 0 through
		/// GetValueOrDefault, so a row without a kind gets no preselection.
		/// </summary>
		private void InputSeedModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyKindFilter> e)
		{
			e.Params.SupplyCategories = SupplyCategories.Seed;
			if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyDescription != null && CurrentItems.CurrentItem.SupplyDescription.SupplyKindId.GetValueOrDefault() != 0)
			{
				e.Params.SelectedKeys = new HashSet<int>() { CurrentItems.CurrentItem.SupplyDescription.SupplyKindId.Value };
			}

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.LightListWithFilter;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Externally)
			{
				e.Params.LoadingLevel = LoadingLevel.FullListWithoutFilter;
			}
		}

		/// <summary>
		/// Same parameter setup as InputSeedModuleVarietyCrop_Initialize, here for the
		/// VarietyHarvestId lookup.
		/// </summary>
		private void InputSeedModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
		{
			e.Params.BotanicalSpeciesOverrideRightType = RightType.Read;
			e.Params.DataKinds = DataKinds.ReferentialData;
			e.Params.CropRightType = RightType.WriteOverride;
			e.Params.AddSeed = false;

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.LightListWithFilter;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();

				if (CurrentItems != null && CurrentItems.CurrentItem != null)
				{
					e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.VarietyHarvestId);
				}

				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, CommonValues.VARIETYSEEDFUNCTIONCODE) ||
					FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, CommonValues.VARIETYSEEDFUNCTIONCODE))
				{
					e.Params.DataKinds = DataKinds.ReferentialData | DataKinds.UserData;
					e.Params.CanCreateUserDataFromReferential = true;
				}
				else
				{
					e.Params.DataKinds = DataKinds.ReferentialData;
					e.Params.CanCreateUserDataFromReferential = false;
				}
			}
			else
			{
				e.Params.LoadingLevel = LoadingLevel.FullListWithoutFilter;

				if (CurrentItems.CurrentItem != null)
				{
					e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.VarietyHarvestId };
				}
			}
		}

		/// <summary>
		/// Shared by the usage unit and purchase unit lookups. The source property name tells them
		/// apart: "PurchaseUnitId" asks for purchase units, every other property for usage units.
		/// HasFooterNotifier enables the footer that later reaches the unit Notified handler.
		/// </summary>
		private static void InputSeedModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
		{
			e.Params.UnitVisibility = UnitVisibilityKind.SupplyUsageAndVisible;
			e.Params.UnitUsageKinds = UnitUsageKinds.Manual;
			e.Params.HasFooterNotifier = true;
			if (e.SourceProperty.Name == "PurchaseUnitId")
			{
				e.Params.SupplyUnitKind = SupplyUnitKind.PurchaseUnit;
			}
			else
			{
				e.Params.SupplyUnitKind = SupplyUnitKind.Unit;
			}

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.LightListWithFilter;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.Externally)
			{
				e.Params.LoadingLevel = LoadingLevel.FullListWithoutFilter;
			}
		}

		/// <summary>
		/// Only the delete command is examined, and the handler only ever turns CanExecute off. One
		/// selected row disables delete if it is read-only. No selection falls back to the current
		/// row: none, or a read-only one, disables delete. With several rows, delete stays
		/// available while at least one is editable; for example, three selected rows with two
		/// read-only keep it enabled, and three read-only rows disable it.
		/// </summary>
		private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
		{
			if (e.Command.Equals(UIModuleManager.DeleteCommand))
			{
				if (CurrentItems.SelectedItems.Count == 1)
				{
					if (CurrentItems.SelectedItems[0].IsReadOnly)
					{
						e.CanExecute = false;
					}
				}
				else if (CurrentItems.SelectedItems.Count == 0)
				{
					if (CurrentItems.CurrentItem == null)
					{
						e.CanExecute = false;
					}
					else if (!CurrentItems.CurrentItem.IsReadOnly)
					{
						return;
					}
					else
					{
						e.CanExecute = false;
					}
				}
				else
				{
					foreach (SeedView item in CurrentItems.SelectedItems)
					{
						if (!item.IsReadOnly)
						{
							return;
						}
					}
					e.CanExecute = false;
				}
			}
		}

		/// <summary>
		/// Saves one change per call, and pending deletions take precedence over the current row.
		/// Adds and updates are first sent with the second argument true, which is where warnings
		/// can come back. Errors abort the save. Warnings alone trigger a confirmation and a resend
		/// with false. Only a save with neither errors nor warnings notifies the seed data and seed
		/// filter listeners.
		/// </summary>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult currentBusinessResult;

			DataChangedNotifierEventArgs notifierArgs = new DataChangedNotifierEventArgs();
			SeedBusinessFilterNotifierEventArgs seedFilterNotifierArgs = new SeedBusinessFilterNotifierEventArgs();
			// Every save marks the botanical species as changed for seed filter listeners.
			seedFilterNotifierArgs.IsBotanicalSpeciesChanged = true;

			Guid varietySeedId;
			LookupVariety newVariety;

			if (DeletedEntities.Count > 0)
			{
				// SeedDeleteManager performs the deletions and fills businessResult, replacing the
				// empty result created above; the ids of every deleted entity are collected for
				// the notification.
				new SeedDeleteManager(this).TryDeleteEntities(out businessResult);

				notifierArgs.Action = StateContextInfoLevel.Delete;
				notifierArgs.Ids = new List<Guid>();
				seedFilterNotifierArgs.Action = StateContextInfoLevel.Delete;

				foreach (Common.Supply.Seed.Seed item in DeletedEntities)
				{
					notifierArgs.Ids.Add(item.Id);
				}
			}
			else if (CurrentItems.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.IsAdded)
				{
					// Remembered so the next new row starts with the same supply kind.
					_lastSupplyKindId = CurrentItems.CurrentItem.Entity.SupplyDescription.SupplyKindId;

					if (CurrentItems.CurrentItem.FarmGroupId.HasValue)
					{
						// Stores the saved farm group as the default for later new rows; a row
						// without one stores Guid.Empty, which SetDefaultValues turns back into no
						// default.
						DefaultFilterSettingsHelper.SetDefaultFarmGroupId(SeedFilter.DefaultFilterSettings, CurrentItems.CurrentItem.FarmGroupId.Value);
					}
					else
					{
						DefaultFilterSettingsHelper.SetDefaultFarmGroupId(SeedFilter.DefaultFilterSettings, Guid.Empty);
					}

					// The service returns the variety id it actually used for the seed; a
					// different id means a new user variety was created from the chosen
					// referential one.
					currentBusinessResult = ServiceProviderHelper<IInputSeedService>.Instance.AddSeed(CurrentItems.CurrentItem.Entity, true, out varietySeedId);
					businessResult.Merge(currentBusinessResult);

					if (varietySeedId != CurrentItems.CurrentItem.Entity.VarietyHarvestId)
					{
						// The chosen variety is copied from the lookup cache and registered under
						// the returned id as non-referential data, so the row can display the new
						// variety without a reload.
						newVariety = InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity(CurrentItems.CurrentItem.Entity.VarietyHarvestId).DeepCopy();
						if (!varietySeedId.IsNullOrEmpty())
						{
							newVariety.Id = varietySeedId;
							newVariety.IsReferential = 0;
							InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Add(newVariety.Yield());

							CurrentItems.CurrentItem.BeginEdit();
							CurrentItems.CurrentItem.VarietyHarvestId = varietySeedId;
							// Changing VarietyHarvestId can run the Changed handler above, which
							// sets UnitId from the species; this line puts the entity's own unit
							// back before the edit is committed.
							CurrentItems.CurrentItem.SupplyDescription.UnitId = CurrentItems.CurrentItem.Entity.SupplyDescription.UnitId;
							CurrentItems.CurrentItem.EndEdit();
						}
					}

					notifierArgs.Action = StateContextInfoLevel.Add;
					notifierArgs.Ids = new List<Guid>();
					notifierArgs.Ids.Add(CurrentItems.CurrentItem.Id);
					seedFilterNotifierArgs.Action = StateContextInfoLevel.Add;
				}
				else if (CurrentItems.CurrentItem.IsModified)
				{
					currentBusinessResult = ServiceProviderHelper<IInputSeedService>.Instance.UpdateSeed(CurrentItems.CurrentItem.Entity, true);
					businessResult.Merge(currentBusinessResult);

					notifierArgs.Action = StateContextInfoLevel.Update;
					notifierArgs.Ids = new List<Guid>();
					notifierArgs.Ids.Add(CurrentItems.CurrentItem.Id);
					seedFilterNotifierArgs.Action = StateContextInfoLevel.Update;
				}
			}

			// With errors, warnings are cleared first so only the errors are shown, and the save
			// is marked failed.
			if (businessResult.AllErrors() != null && businessResult.AllErrors().Any())
			{
				if (businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
				{
					businessResult.AllWarnings().Clear();
				}

				CheckBusinessResult(businessResult);
				e.Success = false;
			}
			else
			{
				Guid modifyIndex;
				// Warnings without errors need a current row. The (Guid) cast requires FarmGroupId
				// to hold a value, and the farm group's company supplies the farm name shown in
				// the confirmation.
				if (CurrentItems.CurrentItem != null && businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
				{
					string farmGroupName = CurrentItems.CurrentItem.SupplyDescription.Name;
					LookupFarmGroup farmGroup = InstanceFor<LookupFarmGroupDataProvider>(QueryBusinessDataProviderBase<LookupFarmGroupDataProvider, Guid, LookupFarmGroup, LookupFarmGroupFilter, LookupFarmGroupFilter>.Description).GetEntity((Guid) CurrentItems.CurrentItem.FarmGroupId);
					Common.Third.Company.LookupCompany farm = InstanceFor<Core.Third.Company.LookupCompanyDataProvider>(Core.Third.Company.LookupCompanyDataProvider.ApplicationDescription).GetEntity(farmGroup.CompanyId);

					// Yes clears the warnings and resends the add or update with false, merging
					// its result into the same object; No shows the warnings and fails the save.
					if (Lanlavik.Windows.DialogBox.Warning(ResourcesString.GetString("Core.Supply.Seed.%Activity%.Message.ConfirmSeedName", farmGroupName, farm.Name), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						businessResult.AllWarnings().Clear();

						if (CurrentItems.CurrentItem.IsAdded)
						{
							currentBusinessResult = ServiceProviderHelper<IInputSeedService>.Instance.AddSeed(CurrentItems.CurrentItem.Entity, false, out modifyIndex);
							businessResult.Merge(currentBusinessResult);
						}
						else if (CurrentItems.CurrentItem.IsModified)
						{
							currentBusinessResult = ServiceProviderHelper<IInputSeedService>.Instance.UpdateSeed(CurrentItems.CurrentItem.Entity, false);
							businessResult.Merge(currentBusinessResult);
						}
					}
					else
					{
						CheckBusinessResult(businessResult);
						e.Success = false;
						return;
					}
				}
				else
				{
					InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.SeedDataChangedNotifierDescription).Notify(notifierArgs);
					InstanceFor<UINotifier<SeedBusinessFilterNotifierEventArgs>>(SupplyBusinessFilterNotifierDescriptions.SeedBusinessFilterNotifierDescription).Notify(seedFilterNotifierArgs);
				}

			}
		}

		/// <summary>
		/// Runs on each validation of a row and merges every rule result into e.BusinessResult.
		/// Required fields depend on whether the dose number is visible for the chosen unit, then
		/// units are checked for consistency.
		/// </summary>
		private void SeedViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Supply.Seed.Seed, SeedView> e)
		{
			SeedRule rule = new SeedRule();
			BusinessResult businessResult = rule.CheckRequiredFields(e.EntityView.UpdatingEntity, e.EntityView.IsDoseNumberVisible(e.EntityView.SupplyDescription.UnitId));
			e.BusinessResult.Merge(businessResult);

			businessResult = rule.CheckUnitsConsistency(e.EntityView.UpdatingEntity);
			e.BusinessResult.Merge(businessResult);

			// A farm group becomes mandatory only when the block function is granted, the user may
			// create or modify seeds, and the permit function is consultation-only or absent.
			if (FunctionManager.Instance.GetFunction(CommonValues.BLOCKFUNCTIONCODE) != null && FunctionManager.Instance.GetFunction(CommonValues.BLOCKFUNCTIONCODE).RightType != RightType.None)
			{
				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, CommonValues.INPUTSEEDFUNCTIONCODE) ||
					FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, CommonValues.INPUTSEEDFUNCTIONCODE))
				{
					if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, CommonValues.INPUTSEEDPERMITFUNCTIONCODE) ||
						FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, CommonValues.INPUTSEEDPERMITFUNCTIONCODE))
					{
						if (e.EntityView.FarmGroupId.IsNullOrEmpty())
						{
							// The resource key is built from the farm group resource kind: a kind
							// named Kind gives "Core.Supply.Seed.Message.KindRequiredError".
							string resourceCode = "Core.Supply.Seed.Message." + FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, CommonValues.INPUTSEEDFUNCTIONCODE).FarmGroupResourceKind.ToString() + "RequiredError";
							e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef[PVFunctionBase.FarmGroupIdName].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, resourceCode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Decides read-only state for each initialized row from rights. Rows without a farm group
		/// follow the permit function and rows with one follow the input-seed function;
		/// WriteOverride makes the row editable and Read makes it read-only. Any other right, or a
		/// missing function, leaves IsReadOnly as it was.
		/// </summary>
		private void SeedViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Common.Supply.Seed.Seed, SeedView> e)
		{
			// Initializations with an Unknown trigger are ignored and do not consume the adding
			// flag.
			if (e.Trigger == EntityInstancePropertyInitializedTrigger.Unknown)
			{
				return;
			}

			if (!_isAddingPV)
			{
				if (e.EntityView.FarmGroupId.IsNullOrEmpty())
				{
					if (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDPERMITFUNCTIONCODE) != null)
					{
						if (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDPERMITFUNCTIONCODE).RightType == RightType.WriteOverride)
						{
							e.EntityView.IsReadOnly = false;
							return;
						}
						else if (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDPERMITFUNCTIONCODE).RightType == RightType.Read)
						{
							e.EntityView.IsReadOnly = true;
							return;
						}
					}
				}
				else
				{
					if (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDFUNCTIONCODE) != null)
					{
						if (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDFUNCTIONCODE).RightType == RightType.WriteOverride)
						{
							e.EntityView.IsReadOnly = false;
							return;
						}
						else if (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDFUNCTIONCODE).RightType == RightType.Read)
						{
							e.EntityView.IsReadOnly = true;
							return;
						}
					}
				}
			}
			else
			{
				// A row created through SetDefaultValues skips the rights check once; the flag is
				// cleared here for later rows.
				_isAddingPV = false;
			}
		}

		/// <summary>
		/// Chooses the default farm group for a new row, initializes the row through SeedRule and
		/// preloads the default farm groups into the lookup cache. Example: with the permit right
		/// WriteOverride and the seed right Read, the stored default is cleared permanently; with
		/// both WriteOverride, only this row gets no default.
		/// </summary>
		private void SeedViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Supply.Seed.Seed, SeedView> e)
		{
			BusinessResult businessResult = new BusinessResult();
			SeedRule rule = new SeedRule();
			if (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDPERMITFUNCTIONCODE) != null && FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDPERMITFUNCTIONCODE).RightType == RightType.WriteOverride &&
			   (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDFUNCTIONCODE) != null && FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDFUNCTIONCODE).RightType != RightType.WriteOverride))
			{
				DefaultFilterSettingsHelper.SetDefaultFarmGroupId(SeedFilter.DefaultFilterSettings, Guid.Empty);
			}

			Guid? defaultFarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(SeedFilter.DefaultFilterSettings);
			if (FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDPERMITFUNCTIONCODE) != null && FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDPERMITFUNCTIONCODE).RightType == RightType.WriteOverride &&
				(FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDFUNCTIONCODE) != null && FunctionManager.Instance.GetFunction(CommonValues.INPUTSEEDFUNCTIONCODE).RightType == RightType.WriteOverride))
			{
				defaultFarmGroupId = Guid.Empty;
			}

			// Guid.Empty and null both mean no default farm group for InitializeDefaultValues.
			defaultFarmGroupId = (defaultFarmGroupId == Guid.Empty) ? null : defaultFarmGroupId;
			// On passe ici car car l'on est en train d'ajouter
			this._isAddingPV = true;
			rule.InitializeDefaultValues(e.NewEntity, _lastSupplyKindId, defaultFarmGroupId);

			// The result checked here is the one created at the top of the method, since
			// InitializeDefaultValues does not write into it; Handled is set when the check
			// returns false.
			if (CheckBusinessResult(businessResult))
			{
				HashSet<Guid> lookupValues = new HashSet<Guid>();
				// Copies the default farm group ids into a set before building the lookup filter.
				foreach (Guid val in SeedFilter.DefaultFilterSettings.FarmGroupIds)
				{
					if (!lookupValues.Contains(val))
					{
						lookupValues.Add(val);
					}
				}

				var lookup = InstanceFor<LookupFarmGroupDataProvider>(QueryBusinessDataProviderBase<LookupFarmGroupDataProvider, Guid, LookupFarmGroup, LookupFarmGroupFilter, LookupFarmGroupFilter>.Description);
				var f = new LookupFarmGroupFilter();
				f.IdsToLoad = lookupValues;
				f.LoadingLevel = LoadingLevel.All;
				// Loads those farm groups at full level; a failed load marks the event handled.
				lookup.GetEntities(f, out businessResult);

				if (!CheckBusinessResult(businessResult))
				{
					e.Handled = true;
					return;
				}
			}
			else
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Tells SeedDeleteManager whether any selected row is read-only so it can word the
		/// confirmation. With no selection, the message is built as for editable rows.
		/// </summary>
		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<SeedView> e)
		{
			if (CurrentItems != null && CurrentItems.SelectedItems != null && CurrentItems.SelectedItems.Any())
			{
				if (CurrentItems.SelectedItems.Any(item => item.IsReadOnly))
				{
					e.Message = new SeedDeleteManager(this).GetDeleteRequestMessage(true);
					return;
				}
				else
				{
					e.Message = new SeedDeleteManager(this).GetDeleteRequestMessage(false);
					return;
				}
			}

			e.Message = new SeedDeleteManager(this).GetDeleteRequestMessage(false);
		}

		/// <summary>
		/// OnlyAdd asks whether the footer's add button may run, which follows the variety-seed
		/// creation right. All means a variety was added or the dialog closed: the variety cache is
		/// invalidated, the new variety is loaded as a light referential entry, and the current row
		/// takes its id, or Guid.Empty when no id came back.
		/// </summary>
		private void InputSeedModule_Notified(object sender, VarietyFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.OnlyAdd:
						e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, CommonValues.VARIETYSEEDFUNCTIONCODE);
						break;
					case FooterNotifierLevel.All:
						// Mise à jour du UIEntityList.
						InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Invalidate();

						if (!e.AddedEntityId.IsNullOrEmpty())
						{
							// Attribution de la nouvel entrée de liste.
							HashSet<Guid> idsToLoad = new HashSet<Guid>();
							idsToLoad.Add(e.AddedEntityId);
							LookupVarietyDataProvider lookup = InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description);
							LookupVarietyFilter lookupFilter = new LookupVarietyFilter();
							lookupFilter.IdsToLoad = idsToLoad;
							lookupFilter.LoadingLevel = LoadingLevel.LightList;
							lookupFilter.DataKinds = DataKinds.ReferentialData;
							lookup.GetEntities(lookupFilter);
							// The id is assigned inside an edit of the current row, which must
							// exist at this point.
							this.CurrentItems.CurrentItem.BeginEdit();
							CurrentItems.CurrentItem.VarietyHarvestId = e.AddedEntityId;
						}
						else
						{
							this.CurrentItems.CurrentItem.BeginEdit();
							CurrentItems.CurrentItem.VarietyHarvestId = Guid.Empty;
						}
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Adding units from the footer is always allowed; once a unit has been added it is passed
		/// with its unit kind to AddUnit.
		/// </summary>
		private void InputSeedModule_Notified(object sender, UnitFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					case FooterNotifierLevel.OnlyAdd:
						e.CanExecute = true;
						break;
					case FooterNotifierLevel.All:
						AddUnit(e.AddedEntityId, e.SupplyUnitKind);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Returns false only when the service reports too many items; that violation is removed
		/// before the remaining violations are shown. With _idToLoad set, only that seed is loaded
		/// as a light list and appended to the current entities; otherwise the whole list is
		/// replaced.
		/// </summary>
		public bool LoadData()
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult<SeedCollection> businessResults;
			Common.Supply.Seed.SeedCollection seedCollection;

			bool isTooManyItems = false;

			LoadBusinessFilterModule();

			if (_idToLoad != Guid.Empty)
			{
				SeedFilter.Ids = new HashSet<Guid>() { _idToLoad };
				SeedFilter.LoadingLevel = LoadingLevel.LightList;
			}

			businessResults = Lanlavik.ServiceModel.ServiceProviderHelper<IInputSeedService>.Instance.LoadSeeds(SeedFilter);
			seedCollection = businessResults.Value;
			businessResult.Merge(businessResults);

			if (!businessResult.HasViolations())
			{
				// Preloads the varieties of all loaded seeds and every visible unit so the lookup
				// columns can resolve their ids; a set keeps repeated variety ids from being
				// requested twice.
				HashSet<Guid> lookupValues = new HashSet<Guid>();
				foreach (Common.Supply.Seed.Seed seed in seedCollection)
				{
					lookupValues.Add(seed.VarietyHarvestId);
				}

				LookupVarietyFilter lookupFilter = new LookupVarietyFilter() { IdsToLoad = lookupValues, DataKinds = DataKinds.ReferentialData, LoadingLevel = LoadingLevel.LightList };
				InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntities(lookupFilter, out businessResult);
				CheckBusinessResult(businessResult);

				LookupUnitDataProvider lookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
				LookupUnitFilter lookupUnitFilter = new LookupUnitFilter() { UnitUsageKinds = UnitUsageKinds.All, UnitVisibility = UnitVisibilityKind.Visible, UnitKinds = UnitKinds.All, LoadingLevel = LoadingLevel.FullListWithoutFilter };
				lookupUnit.GetEntities(lookupUnitFilter, out businessResult);
				CheckBusinessResult(businessResult);

				if (_idToLoad != Guid.Empty)
				{
					CurrentEntities.AddRange(seedCollection);
				}
				else
				{
					CurrentEntities.LoadFrom(seedCollection);
				}
			}
			else
			{
				if (businessResult.HasViolations(Lanlavik.Data.BusinessErrorKindsPV.Rule.HasTooManyItems))
				{
					isTooManyItems = true;
					businessResult.Clear(Lanlavik.Data.BusinessErrorKindsPV.Rule.HasTooManyItems);
				}
				CheckBusinessResult(businessResult);
			}

			return !isTooManyItems;
		}

		/// <summary>
		/// The filter is loaded only on the first call for each module instance.
		/// </summary>
		public void LoadBusinessFilterModule()
		{
			if (!_isFilterLoaded)
			{
				this.BusinessFilterModule.LoadFilter();
				_isFilterLoaded = true;
			}
		}

		/// <summary>
		/// Refreshes the unit cache so the newly created unit can be found, then assigns it to the
		/// purchase unit or usage unit field according to the kind. An id that still does not
		/// resolve assigns nothing.
		/// </summary>
		private void AddUnit(Guid unitId, SupplyUnitKind supplyUnitKind)
		{
			if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyDescription != null)
			{
				InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Invalidate();

				LookupUnitFilter lookupFilter = new LookupUnitFilter();
				lookupFilter.UnitUsageKinds = UnitUsageKinds.All;
				lookupFilter.UnitVisibility = UnitVisibilityKind.Visible;
				lookupFilter.UnitKinds = UnitKinds.All;
				lookupFilter.LoadingLevel = LoadingLevel.FullListWithoutFilter;

				BusinessResult businessResut1;
				InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(lookupFilter, out businessResut1);
				CheckBusinessResult(businessResut1);

				// Setting UnitId or PurchaseUnitId here also runs the Changing handlers above,
				// which reset the matching seed count.
				LookupUnit unit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);

				if (unit != null)
				{
					CurrentItems.CurrentItem.SupplyDescription.BeginEdit();

					if (supplyUnitKind == SupplyUnitKind.PurchaseUnit)
					{
						CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitId = unitId;
					}
					else
					{
						CurrentItems.CurrentItem.SupplyDescription.UnitId = unitId;
					}
				}
			}
		}

		/// <summary>
		/// Adds a row and presets its supply kind only when the footer names exactly one kind: All,
		/// or a combination of two flags, leaves the default from SetDefaultValues.
		/// SetValueWithoutEdit writes the value without opening an edit.
		/// </summary>
		internal void NewSeed(SupplyFooterNotifierEventArgs eventArgs)
		{
			CurrentItems.Add();

			if (eventArgs.SupplyKinds != SupplyKinds.All && EnumHelperPV.CountValuesOf<SupplyKinds>(eventArgs.SupplyKinds) == 1)
			{
				CurrentItems.CurrentItem.SupplyDescription.SetValueWithoutEdit(SupplyDescriptionView.SupplyKindIdProperty, int.Parse(Lanlavik.Data.EnumHelper.GetDataValue(eventArgs.SupplyKinds)));
			}
		}

		#region Mise à jour Icône et entête boutons prix et stock d'appro

		/// <summary>
		/// Precedence of the ribbon button: the stock price view when the stock-price right is not
		/// None, otherwise the supply price view when the seed price right is not None, otherwise
		/// the stock view set first.
		/// </summary>
		private void UpdateButtonStockPriceSupply()
		{
			// Par défaut, on met l'affichage "Stock d'appro".
			IconeButtonStockPriceSupply = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeStockAppro");
			HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StockSupply");
			HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.Stocks");

			if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, CommonValues.STOCKPRICESUPPLY))
			{
				IconeButtonStockPriceSupply = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconePrixStockAppro");
				HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StockPriceSupply");
				HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StocksPricesGroupe");
			}
			else
			{
				if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, CommonValues.PRICEINPUTSEEDFUNCTION))
				{
					IconeButtonStockPriceSupply = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeTarif");
					HeaderButtonStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.SupplyPrice");
					HeaderGroupStockPriceSupply = Lanlavik.ApplicationResources.Instance.GetString("Ribbon.StocksPricesGroupe");
				}
			}
		}

		#endregion

		#region FOND_PENSIONS

		/// <summary>
		/// Id of a single seed to load; while it is not empty, LoadData loads only that seed and
		/// appends it instead of replacing the list.
		/// </summary>
		private Guid _idToLoad = Guid.Empty;
		private bool _isFilterLoaded = false;

		/// <summary>
		/// Loads one seed into the list and switches to the tab at index 1.
		/// </summary>
		internal void LoadSeed(Guid seedId)
		{
			_idToLoad = seedId;
			LoadData();

			CurrentTabControlIndex = 1;
		}

		#endregion
	}
}
