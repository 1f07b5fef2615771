/*
 * Declares the state, lazily built lookup providers and registered view commands of the input
 * action module, a PVModule over Action entities shown through ActionView that also implements
 * ICropProvider. Each lookup provider property, and DiagnosisManager, builds its object on first
 * read and stores it in a backing field, so later reads on the same module return that stored
 * object. Each command is registered once per type as a static ViewCommandProperty whose two
 * delegates forward to static CanExecute and Execute handlers, and the instance property reads the
 * command back with GetValue. The duplicate handlers reach the module through e.EntityView and
 * allow duplication only for one selected action that is not being edited and not in the Realisee
 * status, with a save run before and after the copy. Value properties hold timeline dates, whether
 * the current item may change and a right type, and the CS0108 warning about members hiding
 * inherited ones is turned off for the whole file.
 */
#pragma warning disable CS0108
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IO;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Document;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core.Settings;
using System.Linq.Expressions;
using Unit = Lanlavik.PV.Common.List.Unit.Unit;
using System.Windows.Input;
using Lanlavik.PV.Common.Equipment;
using Keyboard = System.Windows.Input.Keyboard;

namespace Lanlavik.PV.Core.Action
{
	using Action = Lanlavik.PV.Common.Action.Action;

	/// <summary>
	/// The Input Action Module
	/// </summary>
	public partial class InputActionModule : PVModule<Lanlavik.PV.Common.Action.Action, ActionView>, ICropProvider
	{
		/// <summary>
		/// The private bool fields below start false and the reference fields start null, so any
		/// code that reads them must treat false and null as the state before anything has been
		/// set.
		/// </summary>
		private bool _isActionAddedOrModifiedInBDD;

		private bool _openFromSupport;

		private bool _needToRefreshTotalRatioIfCancelEdit;

		/// <summary>
		/// Nullable, so null stands for no date recorded yet rather than for a default DateTime
		/// value.
		/// </summary>
		private DateTime? _lastInputActionDate;

		/// <summary>
		/// Maps a string key to an optional Guid, so a key can be present with a null value; a
		/// reader has to check both that the key exists and that the value HasValue.
		/// </summary>
		private Dictionary<string, Guid?> _cropNameGrowthStageDictionary;

		/// <summary>
		/// A Guid field defaults to Guid.Empty until it is assigned, which cannot be told apart
		/// from an explicit empty id.
		/// </summary>
		private Guid _lastOperationId;

		private LookupHarvestYear _currentHarvestYear;

		private LookupUnit _plotUnit;

		private OperationKinds _operationKinds;

		private RightType _descriptionRightType;

		/// <summary>
		/// Kept as a private field, while the similar supply burying override right is exposed
		/// below as the SupplyBurryingOverrideRightType value property.
		/// </summary>
		private RightType _plotOverrideRightType;

		/// <summary> The decimal places all surface</summary>
		private string _allDecimalsSurfaceFormat;

		private string _startingDateLabel;

		/// <summary> The surface unit format</summary>
		private string _surfaceFormat;

		private bool _forceRefreshHarvest;

		private bool _isRefreshing;

		private IProcessHelper _processHelper;

		private ActionStockUIHelper _actionStockUIHelper;

		/// <summary>
		/// Holds warning texts as strings; it is null until a list is created, so adding to it
		/// first needs an instance.
		/// </summary>
		private List<string> _negativeStockWarnings;

		/// <summary>
		/// The three id lists keep added, updated and deleted action ids apart, and each starts
		/// null.
		/// </summary>
		private List<Guid> _lastAddedIds;

		private List<Guid> _lastUpdatedIds;

		private List<Guid> _lastDeletedIds;

		/// <summary>
		/// Définie si la collection doit être triée par Colonne de diagnostic
		/// </summary>
		private bool SortByDiagnosisColumn { get; set; }

		/// <summary>
		/// Two separate flags, one per lookup kind, so the agronomist and producer lookups are
		/// tracked independently of each other.
		/// </summary>
		private bool _isAgronomistLookupOpening;

		private bool _isProducerLookupOpening;

		/// <summary>
		/// Backing field for DiagnosisManager; it stays null until the property is first read.
		/// </summary>
		private DiagnosisManager _diagnosisManager;

		/// <summary>
		/// Built with new DiagnosisManager() rather than through InstanceFor like the lookup
		/// providers, so each module instance gets its own manager.
		/// </summary>
		public DiagnosisManager DiagnosisManager
		{
			get
			{
				// After the first read the field is set, so this branch is skipped and the same
				// manager object is returned on each later read.
				if (this._diagnosisManager == null)
				{
					this._diagnosisManager = new DiagnosisManager();
				}
				return this._diagnosisManager;
			}
		}

		/// <summary>
		/// Résumé du diagnostic sur les parcelles du module action passé en résultat de la méthode 
		/// <see cref="ProcessCurrentDiagnosisResult"/>
		/// </summary>
		public DiagnosisSummary DiagSummary { get; private set; }

		/// <summary>
		/// Each provider field below is null until its property is first read.
		/// </summary>
		private LookupActionSupplyTargetDataProvider _lookupActionSupplyTargetDataProviderDescription;

		public LookupActionSupplyTargetDataProvider LookupActionSupplyTargetDataProviderDescription
		{
			// The ?? operator returns the stored provider, or else calls InstanceFor with
			// LookupActionSupplyTargetDataProvider.Description, stores the result in the field and
			// returns it, so later reads skip InstanceFor.
			get { return _lookupActionSupplyTargetDataProviderDescription ?? (_lookupActionSupplyTargetDataProviderDescription = InstanceFor<LookupActionSupplyTargetDataProvider>(LookupActionSupplyTargetDataProvider.Description)); }
		}

		private LookupBotanicalSpeciesDataProvider _lookupBotanicalSpeciesDataProviderDescription;

		public LookupBotanicalSpeciesDataProvider LookupBotanicalSpeciesDataProviderDescription
		{
			// Same lazy pattern, but resolved with ContextDescription instead of Description.
			get { return _lookupBotanicalSpeciesDataProviderDescription ?? (_lookupBotanicalSpeciesDataProviderDescription = InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription)); }
		}

		private LookupBurryingDelayDataProvider _lookupBurryingDelayDataProviderContextDescription;

		public LookupBurryingDelayDataProvider LookupBurryingDelayDataProviderContextDescription
		{
			// Resolved with the provider's ContextDescription.
			get { return _lookupBurryingDelayDataProviderContextDescription ?? (_lookupBurryingDelayDataProviderContextDescription = InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription)); }
		}

		private LookupBurryingModeDataProvider _lookupBurryingModeDataProviderContextDescription;

		public LookupBurryingModeDataProvider LookupBurryingModeDataProviderContextDescription
		{
			// Resolved with the provider's ContextDescription.
			get { return _lookupBurryingModeDataProviderContextDescription ?? (_lookupBurryingModeDataProviderContextDescription = InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription)); }
		}

		private LookupEfficiencyDataProvider _lookupEfficiencyDataProviderDescription;

		public LookupEfficiencyDataProvider LookupEfficiencyDataProviderDescription
		{
			// Resolved with the provider's Description.
			get { return _lookupEfficiencyDataProviderDescription ?? (_lookupEfficiencyDataProviderDescription = InstanceFor<LookupEfficiencyDataProvider>(LookupEfficiencyDataProvider.Description)); }
		}

		private LookupEquipmentDataProvider _lookupEquipmentDataProviderDescription;

		public LookupEquipmentDataProvider LookupEquipmentDataProviderDescription
		{
			// Resolved with the provider's Description.
			get { return _lookupEquipmentDataProviderDescription ?? (_lookupEquipmentDataProviderDescription = InstanceFor<LookupEquipmentDataProvider>(LookupEquipmentDataProvider.Description)); }
		}

		private LookupHarvestDataProvider _lookupHarvestDataProviderDescription;

		public LookupHarvestDataProvider LookupHarvestDataProviderDescription
		{
			// Resolved with the provider's Description.
			get { return _lookupHarvestDataProviderDescription ?? (_lookupHarvestDataProviderDescription = InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description)); }
		}

		private LookupHarvestYearDataProvider _lookupHarvestYearDataProviderApplicationDescription;

		public LookupHarvestYearDataProvider LookupHarvestYearDataProviderApplicationDescription
		{
			// Resolved with ApplicationDescription, the same kind of description used for the unit
			// provider below.
			get { return _lookupHarvestYearDataProviderApplicationDescription ?? (_lookupHarvestYearDataProviderApplicationDescription = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)); }
		}

		private LookupMotivationDataProvider _lookupMotivationDataProviderContextDescription;

		public LookupMotivationDataProvider LookupMotivationDataProviderContextDescription
		{
			// Resolved with the provider's ContextDescription.
			get { return _lookupMotivationDataProviderContextDescription ?? (_lookupMotivationDataProviderContextDescription = InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription)); }
		}

		private LookupOperationDataProvider _lookupOperationDataProviderDescription;

		public LookupOperationDataProvider LookupOperationDataProviderDescription
		{
			// Resolved with the provider's Description.
			get { return _lookupOperationDataProviderDescription ?? (_lookupOperationDataProviderDescription = InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description)); }
		}

		private LookupGoodPracticeDataProvider _lookupGoodPracticeDataProviderDescription;

		public LookupGoodPracticeDataProvider LookupGoodPracticeDataProviderDescription
		{
			// Resolved with the provider's Description.
			get { return _lookupGoodPracticeDataProviderDescription ?? (_lookupGoodPracticeDataProviderDescription = InstanceFor<LookupGoodPracticeDataProvider>(LookupGoodPracticeDataProvider.Description)); }
		}

		private LookupPlotDataProvider _lookupPlotDataProviderDescription;

		public LookupPlotDataProvider LookupPlotDataProviderDescription
		{
			// Resolved with the provider's Description.
			get { return _lookupPlotDataProviderDescription ?? (_lookupPlotDataProviderDescription = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description)); }
		}

		private LookupPlotSurfaceKindDataProvider _lookupPlotSurfaceKindDataProviderContextDescription;

		public LookupPlotSurfaceKindDataProvider LookupPlotSurfaceKindDataProviderContextDescription
		{
			// Resolved with the provider's ContextDescription.
			get { return _lookupPlotSurfaceKindDataProviderContextDescription ?? (_lookupPlotSurfaceKindDataProviderContextDescription = InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription)); }
		}

		private LookupSupplyDataProvider _lookupSupplyDataProviderDescription;

		public LookupSupplyDataProvider LookupSupplyDataProviderDescription
		{
			// Resolved with the provider's Description.
			get { return _lookupSupplyDataProviderDescription ?? (_lookupSupplyDataProviderDescription = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description)); }
		}

		private LookupThirdDataProvider _lookupThirdDataProviderDescription;

		public LookupThirdDataProvider LookupThirdDataProviderDescription
		{
			// Resolved with the provider's Description.
			get { return _lookupThirdDataProviderDescription ?? (_lookupThirdDataProviderDescription = InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description)); }
		}

		private LookupUnitDataProvider _lookupUnitDataProviderApplicationDescription;

		public LookupUnitDataProvider LookupUnitDataProviderApplicationDescription
		{
			// Resolved with ApplicationDescription.
			get { return _lookupUnitDataProviderApplicationDescription ?? (_lookupUnitDataProviderApplicationDescription = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription)); }
		}

		private LookupServiceProviderDataProvider _lookupServiceProviderDataProvider;

		/// <summary>
		/// Unlike the other provider properties, its name carries no description suffix, though it
		/// is resolved with the provider's Description.
		/// </summary>
		public LookupServiceProviderDataProvider LookupServiceProviderDataProvider
		{
			get { return _lookupServiceProviderDataProvider ?? (_lookupServiceProviderDataProvider = InstanceFor<LookupServiceProviderDataProvider>(LookupServiceProviderDataProvider.Description)); }
		}

		/// <summary>
		/// Registers DuplicateActionCommand for the type; the first delegate forwards the
		/// can-execute query and the second the execution to the static handlers below, passing on
		/// the module and its event arguments.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> DuplicateActionCommandProperty = RegisterCommand<InputActionModule>("DuplicateActionCommand", delegate(InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> e)
		{
			DuplicateActionCommandProperty_CanExecute(module, e);
		}, delegate(InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> e)
		{
			DuplicateActionCommandProperty_Execute(module, e);
		});

		/// <summary>
		/// These paths cover what the can-execute handler reads: whether the list is empty, which
		/// item is current, that item's editing, modified and added state, and the selection of any
		/// item.
		/// </summary>
		[DependOn("CurrentItems.IsEmpty")]
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.IsEditing")]
		[DependOn("CurrentItems.CurrentItem.IsModified")]
		[DependOn("CurrentItems.CurrentItem.IsAdded")]
		[DependOn("CurrentItems[AnyItems].IsSelected")]
		public ViewCommand DuplicateActionCommand
		{
			get
			{
				// Returns the command stored under DuplicateActionCommandProperty for this module
				// instance.
				return base.GetValue<ViewCommand>(DuplicateActionCommandProperty);
			}
		}

		/// <summary>
		/// The handler is static, so it works on the module through e.EntityView; it enables the
		/// command only when the current action is not Realisee, the user may add actions, and
		/// exactly one selected item is neither editing nor modifying.
		/// </summary>
		private static void DuplicateActionCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputActionModule> e)
		{
			// Starting from false means every path that does not reach the success branch leaves
			// the command disabled, including the case where no item is current.
			e.CanExecute = false;
			if (e.EntityView.CurrentItems.CurrentItem != null)
			{
				var modifiedAction = e.EntityView.CurrentItems.CurrentItem;

				// The Realisee status is held as a string value, so it is converted to an int with
				// the invariant culture before the comparison with ActionStatusId; both this test
				// and CanUserAddAction must pass to go on.
				if (modifiedAction.ActionDescription.ActionStatusId != Convert.ToInt32(ActionStatuses.Realisee.StringValueOf(), CultureInfo.InvariantCulture) && e.EntityView.CanUserAddAction)
				{
					// Example: with two selected actions Count is 2 and the command stays
					// disabled; with one selected action whose IsEditing is true it also stays
					// disabled.
					if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.SelectedItems != null && e.EntityView.CurrentItems.SelectedItems.Count == 1 && (!e.EntityView.CurrentItems.SelectedItems[0].IsEditing && !e.EntityView.CurrentItems.SelectedItems[0].IsModifying))
					{
						// Enabling ends the check here, so the line setting false below runs only
						// when the selection test fails.
						e.CanExecute = true;
						return;
					}

					// Reached when status and right pass but the selection test fails; CanExecute
					// is already false at this point.
					e.CanExecute = false;
				}
			}

		}

		/// <summary>
		/// Saves pending changes, duplicates the current action only if that save succeeded, then
		/// saves again; the BusinessResult is handed to DuplicateAction and not read afterwards
		/// here.
		/// </summary>
		private static void DuplicateActionCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
		{
			var bResult = new BusinessResult();
			// The params ask for saves at the start and end of the duplication and for no lookup
			// initialization on the copy, with the current entity as the action to duplicate.
			var duplicateActionParams = new DuplicateActionParams();
			// With no current item nothing is saved or duplicated and e.Handled is left as it was.
			if (e.EntityView.CurrentItems.CurrentItem != null)
			{
				duplicateActionParams.BeginSave = true;
				duplicateActionParams.DuplicatedAction = e.EntityView.CurrentItems.CurrentItem.Entity;
				duplicateActionParams.EndSave = true;
				duplicateActionParams.InitializeActionLookups = false;

				// This first save decides whether duplication happens at all, so a failed save
				// skips DuplicateAction.
				if (e.EntityView.Manager.SaveExecutedDefault(sender))
				{
					// No date is given (a null DateTime?), and the current view item is passed
					// along with the params that already hold its entity.
					e.EntityView.DuplicateAction(duplicateActionParams, e.EntityView.CurrentItems.CurrentItem, default(DateTime?), bResult);
					// A second save follows the copy; Handled becomes true only when that save
					// returns false, and false when it succeeds.
					e.Handled = !e.EntityView.Manager.SaveExecutedDefault(sender);
				}
			}
		}

		/// <summary>
		/// Registered like the duplicate command, with the can-execute and execute delegates
		/// forwarding to handlers named after the property.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> RealizeActionCommandProperty = RegisterCommand<InputActionModule>("RealizeActionCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
		{
			RealizeActionCommandProperty_CanExecute(sender, args);
		}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
		{
			RealizeActionCommandProperty_Execute(sender, args);
		});
		
		/// <summary>
		/// Same dependency paths as DuplicateActionCommand, plus the ActionStatusId of any item, so
		/// a status change on any action is listed as well.
		/// </summary>
		[DependOn("CurrentItems.IsEmpty")]
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.IsEditing")]
		[DependOn("CurrentItems.CurrentItem.IsModified")]
		[DependOn("CurrentItems.CurrentItem.IsAdded")]
		[DependOn("CurrentItems[AnyItems].IsSelected")]
		[DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
		public ViewCommand RealizeActionCommand
		{
			get
			{
				// Returns the command stored under RealizeActionCommandProperty.
				return base.GetValue<ViewCommand>(RealizeActionCommandProperty);
			}
		}
		
		/// <summary>
		/// The lookup commands from here on each pair their own CanExecute and Execute handlers,
		/// named after the command property.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> ShowTargetLookupCommandProperty = RegisterCommand<InputActionModule>("ShowTargetLookupCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
				{
					ShowTargetLookupCommandProperty_CanExecute(sender, args);
				}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
				{
					ShowTargetLookupCommandProperty_Execute(sender, args);
				});
		
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> ShowPlotLookupCommandProperty = RegisterCommand<InputActionModule>("ShowPlotLookupCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
				{
					ShowPlotLookupCommandProperty_CanExecute(sender, args);
				}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
				{
					ShowPlotLookupCommandProperty_Execute(sender, args);
				});
		
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> ShowPlotsGroupLookupCommandProperty = RegisterCommand<InputActionModule>("ShowPlotsGroupLookupCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
				{
					ShowPlotsGroupLookupCommandProperty_CanExecute(sender, args);
				}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
				{
					ShowPlotsGroupLookupCommandProperty_Execute(sender, args);
				});

		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> ShowEquipmentLookupCommandProperty = RegisterCommand<InputActionModule>("ShowEquipmentLookupCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
		{
			ShowEquipmentLookupCommandProperty_CanExecute(sender, args);
		}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
		{
			ShowEquipmentLookupCommandProperty_Execute(sender, args);
		});

		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> ShowFarmLaborLookupCommandProperty = RegisterCommand<InputActionModule>("ShowFarmLaborLookupCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
		{
			ShowFarmLaborLookupCommandProperty_CanExecute(sender, args);
		}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
		{
			ShowFarmLaborLookupCommandProperty_Execute(sender, args);
		});

		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> ShowSuppliesLookupCommandProperty = RegisterCommand<InputActionModule>("ShowSuppliesLookupCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
		{
			ShowSuppliesLookupCommandProperty_CanExecute(sender, args);
		}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
		{
			ShowSuppliesLookupCommandProperty_Execute(sender, args);
		});
		
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> ShowHarvestLookupCommandProperty = RegisterCommand<InputActionModule>("ShowHarvestLookupCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
		{
			ShowHarvestLookupCommandProperty_CanExecute(sender, args);
		}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
		{
			ShowHarvestLookupCommandProperty_Execute(sender, args);
		});

		/// <summary>
		/// The can-execute side uses DiagnosisColumnCommandProperty_CanExecute while execution goes
		/// to DiagnosisCommandProperty_Execute, so the two handler names differ.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> DiagnosisCommandProperty = RegisterCommand<InputActionModule>("DiagnosisCommand", delegate(InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> e)
		{
			DiagnosisColumnCommandProperty_CanExecute(module, e);
		}, delegate(InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> e)
		{
			DiagnosisCommandProperty_Execute(module, e);
		});

		/// <summary>
		/// Likewise pairs ActionTrackerDiagnosisColumnCommandProperty_CanExecute with
		/// ActionTrackerDiagnosisCommand_Execute.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> ActionTrackerDiagnosisCommandProperty = RegisterCommand<InputActionModule>("ActionTrackerDiagnosisCommand", delegate (InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> e)
		{
			ActionTrackerDiagnosisColumnCommandProperty_CanExecute(module, e);
		}, delegate (InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> e)
		{
			ActionTrackerDiagnosisCommand_Execute(module, e);
		});

		/// <summary>
		/// Written with fully qualified names, but this is the same
		/// ViewBase&lt;ListOfEntities&lt;Action&gt;&gt;.ViewCommandProperty type as the other
		/// registrations, since Action is aliased to Lanlavik.PV.Common.Action.Action.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<Lanlavik.PV.Common.Action.Action>>.ViewCommandProperty<InputActionModule> UpdateFertilizerEquivalenceCoeffCommandProperty = RegisterCommand<InputActionModule>("UpdateFertilizerEquivalenceCoeffCommand", delegate(InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> e)
		{
			UpdateFertilizerEquivalenceCoeffCommandProperty_CanExecute(module, e);
		}, delegate(InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> e)
		{
			UpdateFertilizerEquivalenceCoeffCommandProperty_Execute(module, e);
		});


		/// <summary>
		/// Plain DelegateCommand fields, apart from the registered view commands; each is null
		/// until assigned.
		/// </summary>
		private DelegateCommand _updateWeatherDataCommand;
		
		private DelegateCommand _showHarvestMovementCommand;

		private DelegateCommand _showDocumentCommand;

		private DelegateCommand _showOpenFileDialogDocumentCommand;

		private DelegateCommand _showGroupingMovementCommand;

		private DelegateCommand _showSupplyInputCommand;
		
		/// <summary>
		/// Registered under the string "SplitActionCommandProperty", which keeps the Property
		/// suffix that the other registration names leave out, so anything resolving this command
		/// by name must use that exact string.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> SplitActionCommandProperty = RegisterCommand<InputActionModule>("SplitActionCommandProperty", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
				{
					SplitActionCommandProperty_CanExecute(sender, args);
				}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
				{
					SplitActionCommandProperty_Execute(sender, args);
				});

		private DelegateCommand _farmtrackImportCommand;

		/// <summary>
		/// Registered under "FertiComputeCommand" with the same forwarding pattern.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> FertiComputeCommandProperty = RegisterCommand<InputActionModule>("FertiComputeCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
		{
			FertiComputeCommandProperty_CanExecute(sender, args);
		}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
		{
			FertiComputeCommandProperty_Execute(sender, args);
		});

		#region Attributs liés au diagnostic


		/// <summary>
		/// Stocke le contexte de diagnostic courant.
		/// </summary>
		private DiagnosisContext _currentDiagnosisContext;
		
		/// <summary>
		/// Droit sur la colonne de diagnostic
		/// </summary>
		private RightType _displayDiagnosisColumn;

		/// <summary>
		/// Si vrai, le dispatcheur de diagnostic sera utilisé
		/// </summary>
		private bool _useDiagnosisDispatcher;

		/// <summary>
		/// Si vrai, am avec une alerte rédhibitoire sur un intrant
		/// </summary>
		private bool _hasSupplyWarning;
		
		/// <summary>
		/// Resultat diagnostic courant
		/// </summary>
		private BusinessResult _diagnosisBusinessResult;

		/// <summary>
		/// Dictionnaire des resultats diagnostic par action
		/// </summary>
		private Dictionary<Guid, BusinessResult> _dicDiagnosisBrByAction;
		#endregion Attributs liés au diagnostic

		/// <remarks>En vérification des droits d'edition sur les entetes d'actions de l'intrant, la mise à jour 
		/// des doses minimums sur les bandeaux d'intrants n'est pas possible. Restreindre cette mise à jour uniquement
		/// lors de l'affichage des resultats du diagnostic d'intrants</remarks>
		private bool _isSupplyDiagnosisActive;
		
		/// <summary>
		/// Registered under "CloseCurrentDiagnosis" with no Command suffix, and its execute handler
		/// is CloseCurrentDiagnosisExecute rather than the _Execute form most handlers use.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> CloseCurrentDiagnosisCommandProperty = RegisterCommand<InputActionModule>("CloseCurrentDiagnosis", delegate(InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> args)
		{ CloseCurrentDiagnosisCommandProperty_CanExecute(module, args); },
		delegate(InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> args)
		{ CloseCurrentDiagnosisExecute(module, args); });

		/// <summary>
		/// TimeLineMinDate and TimeLineMaxDate are nullable, so either bound can be left empty,
		/// while the central, start and end dates below are non-nullable DateTime values.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Action>, InputActionModule, DateTime?> TimeLineMinDateProperty = RegisterValue<InputActionModule, DateTime?>("TimeLineMinDate");
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Action>, InputActionModule, DateTime?> TimeLineMaxDateProperty = RegisterValue<InputActionModule, DateTime?>("TimeLineMaxDate");
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Action>, InputActionModule, DateTime> TimeLineCentralDateProperty = RegisterValue<InputActionModule, DateTime>("TimeLineCentralDate");
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Action>, InputActionModule, DateTime> TimeLineStartDateProperty = RegisterValue<InputActionModule, DateTime>("TimeLineStartDate");
		public static readonly Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<ListOfEntities<Action>, InputActionModule, DateTime> TimeLineEndDateProperty = RegisterValue<InputActionModule, DateTime>("TimeLineEndDate");

		/// <summary>
		/// Bool value property registered under "CanCurrentItemChange".
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewValueProperty<InputActionModule, bool> CanCurrentItemChangeProperty = RegisterValue<InputActionModule, bool>("CanCurrentItemChange");

		/// <summary>
		/// Flag de synthèse des actions d'intrants à mettre à jour.
		/// </summary>
		private int _supplySynthesisRefreshFlag;

		/// <summary>
		/// Définie si les actions intrants modifiées doivent avoir leur liste d'écart de pulvérisation réinitialisée.
		/// </summary>
		private HashSet<Guid> _modifiedSupplyIds;

		/// <summary>
		/// The operation prices
		/// </summary>
		private ActionOperationPrices _operationPrices;

		/// <summary>
		/// Exposes a RightType through the view's value properties, registered under
		/// "SupplyBurryingOverrideRightType".
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewValueProperty<InputActionModule, RightType> SupplyBurryingOverrideRightTypeProperty = RegisterValue<InputActionModule, RightType>("SupplyBurryingOverrideRightType");

		#region Solution manuelle pour eviter la double protection après ouverture depuis le suivi des actions

		/// <summary>
		/// Both open-form commands use the same forwarding pattern; the tracker variant below has
		/// its own pair of handlers.
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<Lanlavik.PV.Common.Action.Action>>.ViewCommandProperty<InputActionModule> OpenInputActionFormCommandProperty = RegisterCommand<InputActionModule>("OpenInputActionFormCommand", delegate (InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> e)
		{
			OpenInputActionFormCommandProperty_CanExecute(module, e);
		},
		delegate (InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> e)
		{
			OpenInputActionFormCommandPropertyExecute(module, e);
		});

		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> OpenInputActionTrackerFormCommandProperty = RegisterCommand<InputActionModule>("OpenInputActionTrackerFormCommand", delegate (InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> e)
		{
			OpenInputActionTrackerFormCommandProperty_CanExecute(module, e);
		},
		delegate (InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> e)
		{
			OpenInputActionTrackerFormCommandPropertyExecute(module, e);
		});

		#endregion

		private IMeteoWebClient _meteoWebClient;
		private Lanlavik.PV.Core.Mileos.MileosUIHelper _mileosUIHelper;
		/// <summary>
		/// Guid.Empty until assigned, so an empty Guid cannot be told apart from an unset plot id.
		/// </summary>
		private Guid _currentChangingPlotId;
		/// <summary>
		/// Internal rather than private, so other types in the same assembly can read and set it.
		/// </summary>
		internal bool IsFilterLoaded;

		#region Envoi actions vers Mileos

		/// <summary>
		/// The two specification alert commands use different name styles:
		/// "SpecificationDiagnosisAlertCommand" and "ReLaunchSpecificationDiagnosisAlert".
		/// </summary>
		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<Lanlavik.PV.Common.Action.Action>>.ViewCommandProperty<InputActionModule> SpecificationDiagnosisAlertCommandProperty = RegisterCommand<InputActionModule>("SpecificationDiagnosisAlertCommand",
				delegate (InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> e) { SpecificationDiagnosisAlertCommandProperty_CanExecute(module, e); },
				delegate (InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> e) { SpecificationDiagnosisAlertCommandProperty_Execute(module, e); });

		public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.Windows.Data.ListOfEntities<Lanlavik.PV.Common.Action.Action>>.ViewCommandProperty<InputActionModule> ReLaunchSpecificationDiagnosisAlertCommandProperty = RegisterCommand<InputActionModule>("ReLaunchSpecificationDiagnosisAlert",
				delegate (InputActionModule module, ViewCommandPropertyEventArgs<InputActionModule> e) { ReLaunchSpecificationDiagnosisAlertCommandProperty_CanExecute(module, e); },
				delegate(InputActionModule module, ViewCommandExecutedEventArgs<InputActionModule> e) { ReLaunchSpecificationDiagnosisAlertCommandProperty_Execute(module, e); });


		#endregion

		/// <summary>
		/// Object description of this module, one instance per use.
		/// </summary>
		internal static readonly ObjectDescription<InputActionModule> ModaleDescription = new ObjectDescription<InputActionModule>(ObjectScope.Transient);

		/// <summary>
		/// bouton permettant de relancer le temps de travail par parcelle pour les actions cochées dans le module ProcessAction
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> RefreshWorkedSurfaceCommandProperty = RegisterCommand<InputActionModule>("RefreshWorkedSurfaceCommand", delegate(InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
		{
			// Forwards the can-execute query for the command registered as
			// "RefreshWorkedSurfaceCommand".
			RefreshWorkedSurfaceCommandProperty_CanExecute(sender, args);
		}, delegate(InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
		{
			RefreshWorkedSurfaceCommandProperty_Execute(sender, args);
		});

		/// <summary>
		/// relance le calcul du temps de travail par parcelle pour les actions cochées dans le module ProcessAction
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Action>>.ViewCommandProperty<InputActionModule> RefreshWorkedSurfaceGlobalCommandProperty = RegisterCommand<InputActionModule>("RefreshWorkedSurfaceGlobalCommand", delegate (InputActionModule sender, ViewCommandPropertyEventArgs<InputActionModule> args)
		{
			// Forwards the can-execute query for the global variant, registered as
			// "RefreshWorkedSurfaceGlobalCommand" with its own handler pair.
			RefreshWorkedSurfaceGlobalCommandProperty_CanExecute(sender, args);
		}, delegate (InputActionModule sender, ViewCommandExecutedEventArgs<InputActionModule> args)
		{
			RefreshWorkedSurfaceGlobalCommandProperty_Execute(sender, args);
		});
	}
}
#pragma warning restore CS0108
