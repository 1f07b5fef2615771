using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply.OtherSupply.InputOtherSupply;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
	/// <summary>
	/// Implements the bound-presenter module class that app
	/// lication logic uses to work with an entity
	/// of <see cref="T:Lanlavik.PV.Common.Supply.OtherSupply.OtherSupply"/> type.
	/// </summary>
	/// <remarks>
	/// This bound-presenter module naturally handles a collection of OtherSupply
	/// entities and maintains the input view for each of them.
	/// The module is instantiated by the main controller of the application, sharing the same
	/// data context with it. So you can consider it as some kind of sub-module
	/// of the application's module.
	/// This class is the bound-presenter before implementing the MVP pattern.
	///
	/// </remarks>
	public class InputOtherSupplyModule : PVModule<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView>
	{
		#region Attributes

		/// <summary>
		///	Id of the last unit created or modified
		/// </summary>
		private Guid _lastUnitId;

		/// <summary>
		/// Id of the last supplyKind created or modified
		/// </summary>
		private int _lastSupplyKindId;

		/// <summary>
		/// Supply kinds are specified to use a given OtherSupply
		/// </summary>
		private SupplyKinds _supplyKinds;

		/// <summary>
		/// Flag to indicates if ApplicationFilter is loaded.
		/// </summary>
		private bool _isFilterLoaded;

		/// <summary>
		/// Id of the OtherSupply to load.
		/// </summary>
		private Guid _idToLoad;

		#endregion Attributes

		#region Properties

		/// <summary>
		/// Gets or sets the application filter.
		/// </summary>
		/// <value>The application filter.</value>
		public OtherSupplyFilter OtherSupplyFilter
		{
			// The cast with as gives null when the business filter module is a different type, and
			// this getter would then throw.
			get { return (BusinessFilterModule as OtherSupplyBusinessFilterModule).CurrentEntity; }
			set { (BusinessFilterModule as OtherSupplyBusinessFilterModule).CurrentEntity = value; }
		}

		/// <summary>Gets the farm group override right type of the Input OtherSupply module.</summary>
		/// <value>The farmGroup override right type of the Input OtherSupply module.</value>
		public RightType FarmGroupOverrideRightType
		{
			get
			{
				// Rc 142035 : OtherSupply, Search, Create, Modify a other supply in and out of DEMO
				// But the following support functions, Advances, Stock and all its variant etc.are in SEE_ALL within PARTNER and EXPERT solution
				// Hence in SEE_ALL the Farm group is selectable but there is no access to filter on demo content and companies. 
				// This cause some errors when user wants to modify Stock in PARTNER or EXPERT solution.
				// Since the Supply functions are never in SEE_ALL right type we can remove this special case.
				// See in 145572, 145574, 145576, 145578.
				if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.External || FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "112"))
					return RightType.None;
				return RightType.ModificationOrCreation;
			}
		}

		/// <summary>Gets the farmGroup override right type of the Input OtherSupply module.</summary>
		/// <value>The farmGroup override right type of the Input OtherSupply module.</value>
		public RightType LookupFarmGroupOverrideRightType
		{
			get
			{
				// Rc 142035 : OtherSupply, Search, Create, Modify a other supply in and out of DEMO
				// But the following support functions, Advances, Stock and all its variant etc.are in SEE_ALL within PARTNER and EXPERT solution
				// Hence in SEE_ALL the Farm group is selectable but there is no access to filter on demo content and companies. 
				// This cause some errors when user wants to modify Stock in PARTNER or EXPERT solution.
				// Regular customer have to see only their farm groups even in SEE_ALL right type else we can receive inconsistency exception when saving.
				if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.External)
					return RightType.None;
				return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "112").FarmGroupRightType;
			}
		}

		/// <summary>
		/// Gets or sets the header of the farm group buttons depending on the right.
		/// </summary>
		/// <value>The header of the farm group button.</value>
		public string FarmGroupHeaderLabel
		{
			get { return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "112").FarmGroupHeaderLabel; }
		}

		/// <summary>Get a value indicating whether the module has business filter.</summary>
		/// <value>True if the module has business filter.</value>
		public override bool HasBusinessFilterApplied
		{
			get
			{
				// A business filter counts as applied only when a kind or name filter is set. Farm
				// group filters are not taken into account here.
				if (OtherSupplyFilter.OtherFilterSettings.OtherSupplyKinds.IsNotNullOrEmpty() || OtherSupplyFilter.OtherFilterSettings.NameFiltering.IsNotNullOrEmpty())
				{
					return true;
				}

				return false;
			}
			set { base.HasBusinessFilterApplied = value; }
		}

		/// <summary>
		///	The icon displayed by the module's button that enables to access to other supply stock and price.
		/// </summary>
		/// <value>The icon displayed by the import button.</value>
		public ImageSource IconeButtonStockPriceSupply
		{
			get { return GetValue(IconeButtonStockPriceSupplyProperty); }
			set { SetValue(IconeButtonStockPriceSupplyProperty, value); }
		}

		/// <summary>
		///	The header displayed by the module's button that enables to access to other supply stock and price.
		/// </summary>
		/// <value>The header displayed by the import button.</value>
		public string HeaderButtonStockPriceSupply
		{
			get { return GetValue(HeaderButtonStockPriceSupplyProperty); }
			set { SetValue(HeaderButtonStockPriceSupplyProperty, value); }
		}

		/// <summary>
		///	The header group displayed by the module's button that enables to access to other supply stock and price.
		/// </summary>
		/// <value>The header group displayed by the import button.</value>
		public string HeaderGroupStockPriceSupply
		{
			get { return GetValue(HeaderGroupStockPriceSupplyProperty); }
			set { SetValue(HeaderGroupStockPriceSupplyProperty, value); }
		}

		#endregion Properties

		#region View value properties

		/// <summary>
		///	Provides the access to the property view of the module's icon for the button that enables to access to other supply stock and price.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Common.Supply.OtherSupply.OtherSupply>>.ViewValueProperty<InputOtherSupplyModule, ImageSource> IconeButtonStockPriceSupplyProperty =
			new ViewBase<ListOfEntities<Common.Supply.OtherSupply.OtherSupply>>.ViewValueProperty<InputOtherSupplyModule, ImageSource>("IconeButtonStockPriceSupply");

		/// <summary>
		///	Provides the access to the property view of the module's header for the button that enables to access to other supply stock and price.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Common.Supply.OtherSupply.OtherSupply>>.ViewValueProperty<InputOtherSupplyModule, string> HeaderButtonStockPriceSupplyProperty =
			new ViewBase<ListOfEntities<Common.Supply.OtherSupply.OtherSupply>>.ViewValueProperty<InputOtherSupplyModule, string>("HeaderButtonStockPriceSupply");

		/// <summary>
		///	Provides the access to the property view of the module's header group for the button that enables to access to other supply stock and price.
		/// </summary>
		public static readonly ViewBase<ListOfEntities<Common.Supply.OtherSupply.OtherSupply>>.ViewValueProperty<InputOtherSupplyModule, string> HeaderGroupStockPriceSupplyProperty =
			new ViewBase<ListOfEntities<Common.Supply.OtherSupply.OtherSupply>>.ViewValueProperty<InputOtherSupplyModule, string>("HeaderGroupStockPriceSupply");

		#endregion View value properties

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the InputOtherSupplyModule class.
		/// </summary>
		public InputOtherSupplyModule()
			: base(new UIModuleOption[] { UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable })
		{
			// Subscribes to the Manager.SaveExecuted and register attribute behaviors
			Manager.SaveExecuted += Manager_SaveExecuted;
			CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
			Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;

			// Registers behaviors
			OtherSupplyView.OtherSupplyViewInstance.SetDefaultValues += OtherSupplyViewInstance_SetDefaultValues;
			OtherSupplyView.OtherSupplyViewInstance.Initialized += OtherSupplyViewInstance_Initialized;
			SupplyDescriptionView.NameProperty.Changed += NameProperty_Changed;
			SupplyDescriptionView.ReferentialSupplyIdProperty.Changed += ReferentialSupplyIdProperty_Changed;
			SupplyDescriptionView.SupplyKindIdProperty.Changed += SupplyKindIdProperty_Changed;
			OtherSupplyView.OtherSupplyViewInstance.Validating += OtherSupplyViewInstance_Validating;
			SupplyView<Common.Supply.OtherSupply.OtherSupply>.RiskAndSafetyPhrasesDescriptionProperty.LoadingValueOnVisible += RiskAndSafetyPhrasesDescriptionProperty_LoadingValueOnVisible;
			SupplyView<Common.Supply.OtherSupply.OtherSupply>.ToxicityDescriptionProperty.LoadingValueOnVisible += ToxicityDescriptionProperty_LoadingValueOnVisible;
			InstanceFor(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += InputOtherSupplyModule_Notified;
			RiskPhraseView.IdProperty.Changed += RiskPhraseIdProperty_Changed;
			SafetyPhraseView.IdProperty.Changed += SafetyPhraseIdProperty_Changed;
			LookupUnitModule.
				LookupEvents[SupplyDescriptionView.UnitIdProperty].Initialize += InputOtherSupplyModule_Initialize;
			LookupSupplyKindModule.
				LookupEvents[SupplyDescriptionView.SupplyKindIdProperty].Initialize += InputOtherSupplyModule_Initialize;
			LookupSupplyModule.
				LookupEvents[SupplyDescriptionView.ReferentialSupplyIdProperty].Initialize += InputOtherSupplyModule_Initialize;
			LookupSupplyReferentialModule.
				LookupEvents[SupplyDescriptionView.NameProperty].Initialize += InputOtherSupplyModule_Initialize;
			LookupFarmGroupModule.
				LookupEvents[OtherSupplyDescriptionView.FarmGroupIdProperty].Initialize += InputOtherSupplyModule_Initialize;
			LookupRiskPhraseModule.
				LookupEvents[RiskPhraseView.IdProperty].Initialize += InputOtherSupplyModule_Initialize;

			LookupSafetyPhraseModule.
				LookupEvents[SafetyPhraseView.IdProperty].Initialize += InputOtherSupplyModule_Initialize;
			LookupSupplyReferentialModule.
				LookupEvents[SupplyDescriptionView.NameProperty].Initialize += InputReferentialOtherSupplyModule_Initialize;
			LookupUnitModule.
				LookupEvents[SupplyDescriptionView.PurchaseUnitIdProperty].Initialize += InputOtherSupplyModule_Initialize;
			BusinessFilterModule = new OtherSupplyBusinessFilterModule();
			BusinessFilterModule.HostModule = this;

			//Update the icon of the button with OtherSupply stock/price
			UpdateButtonStockPriceSupply();
		}

		#endregion Constructor

		#region Private Methods

		private bool _isFirstInput = true;


		/// <summary>Called by the NameProperty.Changed</summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Supply.SupplyDescription, SupplyDescriptionView, string> e)
		{
			// The name is matched to a referential supply only on the first entry of a name, that
			// is from empty to non-empty, and only when no referential supply is linked yet.
			// Renaming later therefore never overwrites the other fields.
			if (e.EntityView.ReferentialSupplyId.IsNullOrEmpty() && string.IsNullOrEmpty(e.OldValue) && !string.IsNullOrEmpty(e.CurrentValue))
			{
				LookupSupplyDataProvider lookupSupplyDataProvider = InstanceFor(LookupSupplyDataProvider.Description);
				LookupSupplyFilter filter = new LookupSupplyFilter
											{
												LoadingLevel = LoadingLevel.Exact,
												FilterValue = e.CurrentValue
											};

				LookupSupply lookupSupply = lookupSupplyDataProvider.GetEntity(filter);
				if (lookupSupply != null)
				{
					UpdateOtherSupplyView(lookupSupply);

					// The id is assigned after UpdateOtherSupplyView has run.
					// ReferentialSupplyIdProperty_Changed then sees a non-empty name and does not
					// fill the view a second time.
					e.EntityView.ReferentialSupplyId = lookupSupply.Id;
				}
			}
		}

		/// <summary>
		/// Called by the SupplyKindIdProperty.Changed.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void SupplyKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Supply.SupplyDescription, SupplyDescriptionView, int?> e)
		{
			// clear unit id when change supplykind
			SupplyDescriptionView.UnitIdProperty.ClearViolations(e.EntityView);

			LookupSupplyKindDataProvider lookupSupplyKindDataProvider = InstanceFor(LookupSupplyKindDataProvider.ContextDescription);
			// The cast assumes the kind is never null when this fires. It also assumes the lookup
			// returns an entity, because ImageId is read from it without a null check.
			LookupSupplyKind lookupSupplyKind = lookupSupplyKindDataProvider.GetEntity((int)e.CurrentValue);

			if (e.EntityView.ImageId != lookupSupplyKind.ImageId)
			{
				e.EntityView.ImageId = lookupSupplyKind.ImageId;
			}

			// Toxicity and the risk and safety phrases are wiped only when the kind really changes
			// to Toxic or VeryToxic. Setting the same value again leaves them as they are. Other
			// kinds never clear them.
			if ((e.CurrentValue != e.OldValue) && ((e.CurrentValue == (int)SupplyKinds.Toxic) || (e.CurrentValue == (int)SupplyKinds.VeryToxic)))
			{
				// Détruits les garanties
				if (CurrentItems.CurrentItem.ToxicityDescription != null)
				{
					// BeginEdit is called only when no edit is open. This keeps a pending edit
					// from being restarted, so its changes still take part in the modification
					// tracking used on save.
					if (!CurrentItems.CurrentItem.ToxicityDescription.IsEditing)
						CurrentItems.CurrentItem.ToxicityDescription.BeginEdit();

					CurrentItems.CurrentItem.ToxicityDescription.Toxicities = Toxicities.None;
				}

				//Détruit les phrases risques/securité
				if (CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription != null)
				{
					if (!CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.IsEditing)
						CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.BeginEdit();

					CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases.Clear();
					CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases.Clear();
				}
			}
		}

		/// <summary>
		/// Called by the ReferentialSupplyIdProperty.Changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="UpdatablePropertyChangedEventArgs"/> instance containing the event data.</param>
		private void ReferentialSupplyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Supply.SupplyDescription, SupplyDescriptionView, Guid?> e)
		{
			// clear unit id when change referential supply
			SupplyDescriptionView.UnitIdProperty.ClearViolations(e.EntityView);
			// The fields are filled from the referential supply only while the name is still
			// empty. An existing name means the view was filled already or typed by the user, and
			// it must not be overwritten.
			if (!e.CurrentValue.IsNullOrEmpty() && string.IsNullOrEmpty(e.EntityView.Name))
			{
				LookupSupplyDataProvider lookupSupplyDataProvider = InstanceFor(LookupSupplyDataProvider.Description);
				LookupSupply lookupSupply = lookupSupplyDataProvider.GetEntity((Guid)e.CurrentValue);
				if (lookupSupply != null)
				{
					UpdateOtherSupplyView(lookupSupply);
				}
			}
		}

		/// <summary>
		/// Called by the SafetyPhraseIdProperty.Changed.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void SafetyPhraseIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Supply.SafetyPhrase,
			SafetyPhraseView,
			int?> e)
		{
			if (!e.CurrentValue.HasValue)
			{
				return;
			}

			LookupSafetyPhraseDataProvider lookupSafetyPhraseDataProvider = InstanceFor(LookupSafetyPhraseDataProvider.ContextDescription);
			LookupSafetyPhrase lookupSafetyPhrase = lookupSafetyPhraseDataProvider.GetEntity((int)e.CurrentValue);
			// The phrase may not be in the context cache yet. In that case only this id is loaded
			// at Complete level, and the cache is read again. If the load yields nothing, the code
			// that follows would throw on null.
			if (lookupSafetyPhrase == null)
			{
				LookupSafetyPhraseFilter safetyPhraseFilter = new LookupSafetyPhraseFilter();
				safetyPhraseFilter.IdsToLoad = new HashSet<int> { (int)e.CurrentValue };
				safetyPhraseFilter.LoadingLevel = LoadingLevel.Complete;
				BusinessResult businessResult;
				InstanceFor(LookupSafetyPhraseDataProvider.ContextDescription).InitEntities(safetyPhraseFilter, out businessResult);
				CheckBusinessResult(businessResult);
				lookupSafetyPhrase = InstanceFor(LookupSafetyPhraseDataProvider.ContextDescription).GetEntity((int)e.CurrentValue);
			}

			e.EntityView.Code = lookupSafetyPhrase.Code;
			e.EntityView.Phrase = lookupSafetyPhrase.Phrase;
		}

		/// <summary>
		/// Called by the RiskPhraseIdProperty.Changed.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void RiskPhraseIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Supply.RiskPhrase,
			RiskPhraseView,
			int?> e)
		{
			if (!e.CurrentValue.HasValue)
			{
				return;
			}

			LookupRiskPhraseDataProvider lookupRiskPhraseDataProvider = InstanceFor(LookupRiskPhraseDataProvider.ContextDescription);
			LookupRiskPhrase lookupRiskPhrase = lookupRiskPhraseDataProvider.GetEntity((int)e.CurrentValue);
			// This is the same cache-miss reload as for safety phrases, limited to the single risk
			// phrase id.
			if (lookupRiskPhrase == null)
			{
				LookupRiskPhraseFilter riskPhraseFilter = new LookupRiskPhraseFilter();
				riskPhraseFilter.IdsToLoad = new HashSet<int> { (int)e.CurrentValue };
				riskPhraseFilter.LoadingLevel = LoadingLevel.Complete;
				BusinessResult businessResult;
				InstanceFor(LookupRiskPhraseDataProvider.ContextDescription).InitEntities(riskPhraseFilter, out businessResult);
				CheckBusinessResult(businessResult);
				lookupRiskPhrase = InstanceFor(LookupRiskPhraseDataProvider.ContextDescription).GetEntity((int)e.CurrentValue);
			}

			e.EntityView.Code = lookupRiskPhrase.Code;
			e.EntityView.Phrase = lookupRiskPhrase.Phrase;
		}

		/// <summary>
		/// Called by the InitializeLookupModule.Initialize event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs<LookupSafetyPhraseFilter>"/> instance containing the event data.</param>
		private void InputOtherSupplyModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSafetyPhraseFilter> e)
		{
			// The default loading level is set before the branches below. A lookup that is neither
			// filtered nor opened for the first time still gets a loading level this way.
			e.Params.LoadingLevel = LoadingLevel.DockedDialogMain;

			if (CurrentItems.CurrentItem != null)
			{
				List<int> safetyPhrasesEverUsed = new List<int>();
				foreach (SafetyPhraseView safetyPhraseView in CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases)
				{
					if (((SafetyPhraseView)sender).Id != safetyPhraseView.Id)
					{
						safetyPhrasesEverUsed.Add(safetyPhraseView.Id.Value);
					}
				}

				e.Params.SafetyPhrasesEverUsedIds = safetyPhrasesEverUsed;
				e.Params.Version = CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskAndSafetyPhrasesVersion;
			}
			// When the user typed criteria, the proposal level and the typed text take precedence
			// over any level set above.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.ProposalCriteria;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.FirstActivation)
			{
				e.Params.LoadingLevel = LoadingLevel.DockedDialogMain;
			}
		}

		/// <summary>
		/// Called by the InitializeLookupModule.Initialize event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs<LookupRiskPhraseFilter>"/> instance containing the event data.</param>
		private void InputOtherSupplyModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupRiskPhraseFilter> e)
		{
			if (CurrentItems.CurrentItem != null)
			{
				List<int> riskPhrasesEverUsed = new List<int>();
				foreach (RiskPhraseView riskPhraseView in CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases)
				{
					// The same exclusion applies to risk phrases: the row that raised the lookup
					// is left out, so its own phrase is not marked as already used.
					if (((RiskPhraseView)sender).Id != riskPhraseView.Id)
					{
						riskPhrasesEverUsed.Add(riskPhraseView.Id.Value);
					}
				}

				e.Params.RiskPhrasesEverUsedIds = riskPhrasesEverUsed;
				e.Params.Version = CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskAndSafetyPhrasesVersion;
			}

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.ProposalCriteria;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.FirstActivation)
			{
				e.Params.LoadingLevel = LoadingLevel.DockedDialogMain;
			}
		}

		/// <summary>
		/// Called by the InitializeLookupModule.Initialize event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs<LookupFarmGroupFilter>"/> instance containing the event data.</param>
		private void InputOtherSupplyModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.ProposalCriteria;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.FirstActivation)
			{
				e.Params.LoadingLevel = LoadingLevel.DockedDialogMain;
			}

			// The farm group lookup is restricted to the farm groups of the module's default
			// filter, when that filter has them.
			if (OtherSupplyFilter != null && OtherSupplyFilter.DefaultFilterSettings.FarmGroupIds != null)
			{
				e.Params.FarmGroupIds = OtherSupplyFilter.DefaultFilterSettings.FarmGroupIds;
			}

			if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.OtherSupplyDescription.FarmGroupId.IsNullOrEmpty())
			{
				e.Params.SelectedKeys = new HashSet<Guid>();
				e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.OtherSupplyDescription.FarmGroupId.Value);
			}
		}

		/// <summary>
		/// Called by the SupplyKindLookupModule.Initialize event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs<LookupSupplyKindFilter>"/> instance containing the event data.</param>
		private void InputOtherSupplyModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyKindFilter> e)
		{
			e.Params.SupplyCategories = SupplyCategories.OtherSupply;
			// A restriction passed in by NewOtherSupply narrows the kinds that can be chosen. None
			// means no restriction.
			if (_supplyKinds != SupplyKinds.None)
			{
				e.Params.SupplyKinds = _supplyKinds;
			}

			// A SupplyKindId of 0 means no kind is chosen yet, so nothing is preselected in that
			// case.
			if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyDescription != null && CurrentItems.CurrentItem.SupplyDescription.SupplyKindId != 0)
			{
				e.Params.SelectedKeys = new HashSet<int> { (int)CurrentItems.CurrentItem.SupplyDescription.SupplyKindId };
			}

			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.ProposalCriteria;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else if (e.CurrentTrigger == InitializeTrigger.FirstActivation)
			{
				e.Params.LoadingLevel = LoadingLevel.DockedDialogMain;
			}
		}

		/// <summary>
		/// Called by the UnitLookupModule.Initialize event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs<LookupUnitFilter>"/> instance containing the event data.</param>
		private void InputOtherSupplyModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
		{
			if (CurrentItems.CurrentItem != null)
			{
				e.Params.UnitKinds = UnitKinds.Supply | UnitKinds.Radioactivity;
				e.Params.UnitUsageKinds = UnitUsageKinds.AnalysisUnit;
				e.Params.UnitVisibility = UnitVisibilityKind.CurrentUser;
				e.Params.HasFooterNotifier = true;

				// One handler serves both unit combos. The bound property name decides whether the
				// lookup lists supply units or purchase units, so renaming either property changes
				// this behavior.
				if (e.SourceProperty.Name == "PurchaseUnitId")
				{
					e.Params.SupplyUnitKind = SupplyUnitKind.PurchaseUnit;
				}
				else
				{
					e.Params.SupplyUnitKind = SupplyUnitKind.SupplyUnit;
				}

				HashSet<Guid> selectedUnitIds = new HashSet<Guid>();
				switch (e.SourceProperty.Name)
				{
					case "UnitId":
						if (CurrentItems.CurrentItem.SupplyDescription != null && !CurrentItems.CurrentItem.SupplyDescription.UnitId.IsNullOrEmpty())
						{
							selectedUnitIds.Add(CurrentItems.CurrentItem.SupplyDescription.UnitId);
						}

						// The unit of the referential supply is kept selectable next to the
						// current unit. Otherwise the unit proposed by the referential could be
						// filtered out of the list.
						if (CurrentItems.CurrentItem.SupplyDescription != null && !CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.IsNullOrEmpty())
						{
							selectedUnitIds.Add(InstanceFor(LookupSupplyDataProvider.Description).GetEntity((Guid)CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId).UnitId);
						}

						break;
					case "PurchaseUnitId":
						if (CurrentItems.CurrentItem.SupplyDescription != null && !CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitId.IsNullOrEmpty())
						{
							selectedUnitIds.Add((Guid)CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitId);
						}

						if (CurrentItems.CurrentItem.SupplyDescription != null && !CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.IsNullOrEmpty())
						{
							LookupSupply lookupSupply = InstanceFor(LookupSupplyDataProvider.Description).GetEntity((Guid)CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId);

							if (!lookupSupply.PurchaseUnitId.IsNullOrEmpty())
							{
								selectedUnitIds.Add((Guid)lookupSupply.PurchaseUnitId);
							}
						}

						break;
				}

				e.Params.SelectedKeys = selectedUnitIds;

				if (e.FilterParams != null)
				{
					e.Params.LoadingLevel = LoadingLevel.ProposalCriteria;
					e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				}
				else if (e.CurrentTrigger == InitializeTrigger.FirstActivation)
				{
					e.Params.LoadingLevel = LoadingLevel.DockedDialogMain;
				}
			}
		}

		/// <summary>
		/// Called by the SupplyLookupModule.Initialize event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs<LookupSupplyFilter>"/> instance containing the event data.</param>
		private void InputOtherSupplyModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
		{
			if (CurrentItems.CurrentItem != null)
			{
				// When no kind is chosen, the lookup is limited to the OtherSupply category. Once
				// a kind is set, it is narrowed to that kind. A kind restriction coming from
				// NewOtherSupply takes priority over both.
				if (CurrentItems.CurrentItem.SupplyDescription.SupplyKindId == 0)
				{
					e.Params.SupplyCategories = SupplyCategories.OtherSupply;
				}
				else
				{
					e.Params.SupplyKinds = EnumHelperPV.EnumValueOf<SupplyKinds>(CurrentItems.CurrentItem.SupplyDescription.SupplyKindId.ToString());
				}

				if (_supplyKinds != SupplyKinds.None)
				{
					e.Params.SupplyKinds = _supplyKinds;
					e.Params.SupplyKindsToDisplay = _supplyKinds;
				}

				e.Params.SupplyCategoriesToDisplay = SupplyCategories.OtherSupply;
				e.Params.DataKinds = DataKinds.Internal;
				if (CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.HasValue)
				{
					e.Params.SelectedKeys = new HashSet<Guid>()
											{
												CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.Value
											};
				}

				e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(
					CurrentItems.CurrentItem, CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId);

				if (e.FilterParams != null)
				{
					e.Params.LoadingLevel = LoadingLevel.ProposalCriteria;
					e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				}
				else if (e.CurrentTrigger == InitializeTrigger.FirstActivation)
				{
					e.Params.LoadingLevel = LoadingLevel.DockedDialogMain;
				}
			}
		}

		/// <summary>
		/// Called by the InputOtherSupplyModule.Initialize event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs<LookupSupplyFilter>"/> instance containing the event data.</param>
		private void InputReferentialOtherSupplyModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
		{
			// Rc 142035 : OtherSupply, Search, free referential supply in SEE_ALL 
			// Only in this case we don't want to apply the filter (and enable configuration on demo content of combo/lookup)
			if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.External && CurrentItems.CurrentItem != null)
			{
				e.Params.SupplyCategories = SupplyCategories.OtherSupply;
				e.Params.DataKinds = DataKinds.Internal;
				if (e.FilterParams != null)
				{
					e.Params.LoadingLevel = LoadingLevel.ProposalCriteria;
					e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				}
				else if (e.CurrentTrigger == InitializeTrigger.FirstActivation)
				{
					e.Params.LoadingLevel = LoadingLevel.DockedDialogMain;
				}

				if (CurrentItems != null && CurrentItems.CurrentItem != null)
				{
					e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId);
				}
			}
			else
			{
				e.Params.SelectedKeys = new HashSet<Guid>();
				e.Params.SelectedKeys.Add(Guid.Empty);
			}
		}

		/// <summary>
		/// Called by the Manager PreviewCommandCanExecute.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="PreviewCommandEventArgs"/> instance containing the event data.</param>
		private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
		{
			// Without the create/modify right on "111", deletion is blocked unless the default
			// filter has a single non-empty farm group first. An empty first id stands for the
			// no-farm-group or multi-group case.
			if (e.Command.Equals(UIModuleManager.DeleteCommand))
				if (FunctionManager.Instance.GetFunction("111") != null && FunctionManager.Instance.GetFunction("111").RightType != RightType.ModificationOrCreation)
					if (OtherSupplyFilter == null || OtherSupplyFilter.DefaultFilterSettings.FarmGroupIds == null || OtherSupplyFilter.DefaultFilterSettings.FarmGroupIds.FirstOrDefault().IsNullOrEmpty())
						e.CanExecute = false; // If multi farm groups in filterSettings

			if (e.Command.Equals(UIModuleManager.DeleteCommand) && CurrentItems.CurrentItem != null && CurrentItems.SelectedItems.Any())
			{
				// If all selected items are read only even after all checks, no need to ask for code generation check
				if (CurrentItems.SelectedItems.Count == CurrentItems.SelectedItems.Count(item => item.IsReadOnly))
				{
					e.CanExecute = false;
				}
			}
		}

		/// <summary>
		/// Called by the SaveExecuted event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="ExecutedEventArgs"/> instance containing the event data.</param>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult temporaryBusinessResult;
			OtherSupplyInfoLevels otherSupplyInfoLevels = OtherSupplyInfoLevels.None;
			Common.Supply.OtherSupply.OtherSupply otherSupplyToUpdate = null;
			OtherSupplyBusinessFilterNotifierEventArgs otherSupplyBusinessFilterNotifierEventArgs = new OtherSupplyBusinessFilterNotifierEventArgs();
			// This flag is forced to true so that the Search panel always refreshes after a
			// successful save.
			otherSupplyBusinessFilterNotifierEventArgs.IsSupplyKindChanged = true;  // force the refresh of the "Search" panel

			// Deletions take priority: when entities are pending deletion, any add or modify on
			// the current item is not sent during this save.
			if (DeletedEntities.Any())
			{
				new OtherSupplyDeleteManager(this).TryDeleteEntities(out businessResult);
				otherSupplyBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Delete;
			}
			else if (CurrentItems.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.IsAdded)
				{
					// The first call passes true and the confirmed retry passes false. The shown
					// flow uses this flag to separate a first attempt, which can return
					// duplicate-name warnings, from a retry after the user has confirmed.
					temporaryBusinessResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.AddOtherSupply(CurrentItems.CurrentItem.Entity, true);
					businessResult.Merge(temporaryBusinessResult);
					otherSupplyBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Add;

					if (businessResult.IsSuccess)
					{
						// After the first successful add, the next new item reuses this item's
						// farm group, unit and kind as defaults, as handled in
						// OtherSupplyViewInstance_SetDefaultValues.
						_isFirstInput = false;

						if (CurrentItems.CurrentItem.OtherSupplyDescription.FarmGroupId.HasValue)
						{
							DefaultFilterSettingsHelper.SetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings, CurrentItems.CurrentItem.OtherSupplyDescription.FarmGroupId.Value);
						}
						else
						{
							DefaultFilterSettingsHelper.SetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings, Guid.Empty);
						}

						_lastUnitId = CurrentItems.CurrentItem.SupplyDescription.UnitId;
						// The cast throws if the kind is null. Validation is expected to have
						// required a kind before this save.
						_lastSupplyKindId = (int)CurrentItems.CurrentItem.SupplyDescription.SupplyKindId;
					}
				}
				else if (CurrentItems.CurrentItem.IsModified)
				{
					// The toxicity right type is recomputed before the changed parts are worked
					// out, so the update carries the current state.
					CurrentItems.CurrentItem.ComputeToxicitiesRightType();
					otherSupplyInfoLevels = CalculateInfoLevels();
					if (otherSupplyInfoLevels != OtherSupplyInfoLevels.None)
					{
						//Creation of an object which contains only needed informations to update
						otherSupplyToUpdate = new Common.Supply.OtherSupply.OtherSupply();
						otherSupplyToUpdate.Id = CurrentItems.CurrentItem.Entity.Id;
						otherSupplyToUpdate.OtherSupplyDescription = new OtherSupplyDescription
						{
							FarmGroupId = CurrentItems.CurrentItem.OtherSupplyDescription.FarmGroupId
						};
						otherSupplyToUpdate.SupplyDescription = new Common.Supply.SupplyDescription
						{
							Name = CurrentItems.CurrentItem.SupplyDescription.Name
						};
						if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.Supply) == OtherSupplyInfoLevels.Supply)
						{
							otherSupplyToUpdate.SupplyDescription = CurrentItems.CurrentItem.Entity.SupplyDescription;
						}
						if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk) == OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk)
						{
							// RiskAndSafetyPhrasesDescription is not set on this new instance, so
							// this line depends on the OtherSupply constructor creating it.
							otherSupplyToUpdate.RiskAndSafetyPhrasesDescription.RiskPhrases = CurrentItems.CurrentItem.Entity.RiskAndSafetyPhrasesDescription.RiskPhrases;

						}
						if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety) == OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety)
						{
							otherSupplyToUpdate.RiskAndSafetyPhrasesDescription.SafetyPhrases = CurrentItems.CurrentItem.Entity.RiskAndSafetyPhrasesDescription.SafetyPhrases;

						}
						if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.ToxicityDescription) == OtherSupplyInfoLevels.ToxicityDescription)
						{
							otherSupplyToUpdate.ToxicityDescription = CurrentItems.CurrentItem.Entity.ToxicityDescription;
						}

						temporaryBusinessResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.UpdateOtherSupply(otherSupplyToUpdate, otherSupplyInfoLevels, true);
						businessResult.Merge(temporaryBusinessResult);
						otherSupplyBusinessFilterNotifierEventArgs.Action = StateContextInfoLevel.Modify;
					}
				}
			}

			// Trait the case of an unique name error on save
			if (businessResult.AllErrors() != null && businessResult.AllErrors().Any())
			{
				// When there are errors, duplicate-name warnings are dropped. Only the errors are
				// shown and the user is not asked to confirm.
				if (businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
				{
					businessResult.AllWarnings().Clear();
				}

				CheckBusinessResult(businessResult);
				e.Success = false;
			}
			else if (CurrentItems.CurrentItem != null && businessResult.AllWarnings() != null && businessResult.AllWarnings().Any())
			{
				// The duplicate-name warning shows the name and the company of the item's farm
				// group. FarmGroupId.Value throws if the item has no farm group, so this path
				// assumes such warnings only come with a farm group set.
				if (DialogBox.Warning(
						ApplicationResources.Instance.GetString(
							"Core.Supply.OtherSupply.Message.OtherSupplySaveWarning",
							new[]
							{
								CurrentItems.CurrentItem.SupplyDescription.Name,
								InstanceFor(LookupCompanyDataProvider.ApplicationDescription).GetEntity(InstanceFor(LookupFarmGroupDataProvider.Description).GetEntity(CurrentItems.CurrentItem.OtherSupplyDescription.FarmGroupId.Value).CompanyId).Name
							}),
						MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					// Clean "duplicate names" warnings
					businessResult = BusinessResultManager.CleanBusinessResultViolations(businessResult, "Name", BusinessViolationLevel.Warning);
					if (CurrentItems.CurrentItem.IsAdded)
					{
						temporaryBusinessResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.AddOtherSupply(CurrentItems.CurrentItem.Entity, false);
						businessResult.Merge(temporaryBusinessResult);
					}
					else if (CurrentItems.CurrentItem.IsModified && otherSupplyInfoLevels != OtherSupplyInfoLevels.None)
					{
						temporaryBusinessResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.UpdateOtherSupply(otherSupplyToUpdate, otherSupplyInfoLevels, false);
						businessResult.Merge(temporaryBusinessResult);
					}

					CheckBusinessResult(businessResult);
					e.Success = !businessResult.HasViolations();
				}
				else
				{
					CheckBusinessResult(businessResult);
					e.Success = false;
				}
			}
			else
			{
				e.Success = true;
				// The search panel is notified only on a clean save. A save confirmed through the
				// warning dialog does not notify it.
				InstanceFor(SupplyBusinessFilterNotifierDescriptions.OtherSupplyBusinessFilterNotifierDescription).Notify(otherSupplyBusinessFilterNotifierEventArgs);
			}
		}

		/// <summary>
		/// Called by the OtherSupplyViewInstance.SetDefaultValues
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="EntityInstancePropertySetDefaultValuesEventArgs<OtherSupply,OtherSupplyView> "/> instance containing the event data.</param>
		private void OtherSupplyViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView> e)
		{
			BusinessResult businessResult = new BusinessResult();
			IEnumerable<Guid> farmGroupIds;
			// The first new item of the session takes its default farm group from the filter, but
			// only when exactly one non-empty group is selected. Otherwise no group is set. The
			// remembered unit and kind are reset as well.
			if (_isFirstInput)
			{
				//Rule to not choose a unique FarmGroup by default, if no a selected FarmGroup in the multi farm groups filter
				if (FunctionManager.Instance.GetFunction("111") != null && FunctionManager.Instance.GetFunction("111").RightType == RightType.ModificationOrCreation
					&& FunctionManager.Instance.GetFunction("112") != null && FunctionManager.Instance.GetFunction("112").RightType != RightType.ModificationOrCreation)
					DefaultFilterSettingsHelper.SetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings, Guid.Empty);
				else
				{
					farmGroupIds = OtherSupplyFilter.DefaultFilterSettings.FarmGroupIds;
					if (farmGroupIds != null && farmGroupIds.Count() == 1
						&& !farmGroupIds.FirstOrDefault().IsNullOrEmpty())
						DefaultFilterSettingsHelper.SetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings, farmGroupIds.FirstOrDefault());
					else
						DefaultFilterSettingsHelper.SetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings, Guid.Empty);
				}

				_lastUnitId = Guid.Empty;
				_lastSupplyKindId = 0;
			}
			else
			{
				// OtherSupply module can create/modify without FarmGroup managment 
				// So we can create, no farm group assoc to other supply even with several farm group in the filter
				if (FunctionManager.Instance.GetFunction("111") != null && FunctionManager.Instance.GetFunction("111").RightType == RightType.ModificationOrCreation
					&& FunctionManager.Instance.GetFunction("112") != null && FunctionManager.Instance.GetFunction("112").RightType != RightType.ModificationOrCreation)
					DefaultFilterSettingsHelper.SetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings, Guid.Empty);
				else
				{
					farmGroupIds = OtherSupplyFilter.DefaultFilterSettings.FarmGroupIds;
					// After a first save, the previously used farm group is kept as default unless
					// it is no longer in the filter. In that case the single remaining group is
					// used, or none when several are selected.
					if (!DefaultFilterSettingsHelper.GetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings).IsNullOrEmpty()
						&& farmGroupIds.IsNotNullOrEmpty()
						&& !farmGroupIds.Contains(DefaultFilterSettingsHelper.GetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings)))
					{
						if (farmGroupIds.Count() == 1)
							DefaultFilterSettingsHelper.SetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings, farmGroupIds.FirstOrDefault());
						else
							DefaultFilterSettingsHelper.SetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings, Guid.Empty);
					}
				}
			}

			// businessResult is never filled in this method, so this check always passes.
			if (CheckBusinessResult(businessResult))
			{
				new OtherSupplyRule().InitializeDefaultValues(e.NewEntity, _lastSupplyKindId, _lastUnitId, DefaultFilterSettingsHelper.GetDefaultFarmGroupId(OtherSupplyFilter.DefaultFilterSettings));

				// The kind lookup may not know the default kind, for example 0 on the first input.
				// The image id then falls back to empty instead of throwing.
				if (InstanceFor(LookupSupplyKindDataProvider.ContextDescription).GetEntity(e.NewEntity.SupplyDescription.SupplyKindId) != null)
				{
					e.NewEntity.SupplyDescription.ImageId = InstanceFor(LookupSupplyKindDataProvider.ContextDescription).GetEntity(e.NewEntity.SupplyDescription.SupplyKindId).ImageId;
				}
				else
				{
					e.NewEntity.SupplyDescription.ImageId = Guid.Empty;
				}
			}
		}

		/// <summary>
		/// Called by the OtherSupplyViewInstance.Initialized
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="EntityInstancePropertyInitializedEventArgs<OtherSupply,OtherSupplyView> "/> instance containing the event data.</param>
		private void OtherSupplyViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView> e)
		{
			// The read-only state is set only when an item is loaded, not on each modification.
			// Added or adding items are always left editable.
			if (e.Trigger is EntityInstancePropertyInitializedTrigger.Modification)
			{
				return;
			}

			if (!e.EntityView.IsAdded && !e.EntityView.IsAdding)
			{
				// read only management using rights
				if (e.EntityView.OtherSupplyDescription.FarmGroupId.IsNullOrEmpty())
				{
					if (FunctionManager.Instance.GetFunction("111") != null)
					{
						if (FunctionManager.Instance.GetFunction("111").RightType == RightType.ModificationOrCreation)
						{
							e.EntityView.IsReadOnly = false;
						}
						else if (FunctionManager.Instance.GetFunction("111").RightType == RightType.Consultation)
						{
							e.EntityView.IsReadOnly = true;
						}
					}
				}
				else
				{
					if (FunctionManager.Instance.GetFunction("112") != null)
					{
						if (FunctionManager.Instance.GetFunction("112").RightType == RightType.ModificationOrCreation)
						{
							e.EntityView.IsReadOnly = false;
						}
						else if (FunctionManager.Instance.GetFunction("112").RightType == RightType.Consultation)
						{
							e.EntityView.IsReadOnly = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Called by the OtherSupplyViewInstance.Validating
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="EntityInstancePropertyValidatingEventArgs<OtherSupply,OtherSupplyView> "/> instance containing the event data.</param>
		private void OtherSupplyViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Supply.OtherSupply.OtherSupply, OtherSupplyView> e)
		{
			OtherSupplyRule otherSupplyRule = new OtherSupplyRule();
			BusinessResult businessResult = otherSupplyRule.CheckOtherSupply(e.EntityView.UpdatingEntity);

			e.BusinessResult.Merge(businessResult);

			businessResult = otherSupplyRule.CheckUnitsConsistency(e.EntityView.UpdatingEntity);

			e.BusinessResult.Merge(businessResult);

			// Rule 4041769: An unit of FarmGroup (which isn't not manager) must have an assigned farm group
			if (FunctionManager.Instance.GetFunction("19") != null && FunctionManager.Instance.GetFunction("19").RightType != RightType.None)
				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112") || FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "112"))
					if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "111") || FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "111"))
						if (e.EntityView.OtherSupplyDescription.FarmGroupId.IsNullOrEmpty())
						{
							string errorLabel = "Core.Supply.OtherSupply.Message." + FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "112").FarmGroupResourceKind + "OtherSupplyError";

							e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["OtherSupplyDescription"].EntityChildRef[e.EntityView.Entity.OtherSupplyDescription].PropertiesRef["FarmGroupId"]
									.Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, errorLabel);
						}
		}

		/// <summary>
		/// Called by the CurrentItemsProperty.DeleteRequestMessage
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="DeleteRequestMessageEventArgs<OtherSupplyView> "/> instance containing the event data.</param>
		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<OtherSupplyView> e)
		{
			// The delete manager is told whether any selected item is read only, so it can choose
			// the matching confirmation message.
			if (CurrentItems != null && CurrentItems.SelectedItems != null && CurrentItems.SelectedItems.Any())
			{
				if (CurrentItems.SelectedItems.Any(item => item.IsReadOnly))
				{
					e.Message = new OtherSupplyDeleteManager(this).GetDeleteRequestMessage(true);
				}
				else
				{
					e.Message = new OtherSupplyDeleteManager(this).GetDeleteRequestMessage(false);
				}
			}
			else // If current item null do nothing (CanDelete seems useless). The side effect were  an error message when hidden (ex multi not allowed) was deleting
			{
				e.Message = new OtherSupplyDeleteManager(this).GetDeleteRequestMessage(false);
			}
		}

		/// <summary>
		/// Called by the UnitFooterNotifier Notified.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="UnitFooterNotifierEventArgs "/> instance containing the event data.</param>
		private void InputOtherSupplyModule_Notified(object sender, UnitFooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				// nothing to do if Manager Notifier NotifierLevel.
				if (e.NotifierLevel == FooterNotifierLevel.Manager)
				{
					e.CanExecute = true;
					return;
				}

				if (e.NotifierLevel == FooterNotifierLevel.Consultation)
				{
					return;
				}

				// nothing to do if Manager
				if (e.NotifierLevel == FooterNotifierLevel.Creation)
				{
					AddUnit(e.AddedEntityId, e.SupplyUnitKind);
				}
			}
		}

		/// <summary>Called by the RiskAndSafetyPhrasesDescriptionProperty.LoadingValueOnVisible event.</summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="LoadingOnVisibleEventArgs{SupplyView}"/> instance containing the event data.</param>
		private void RiskAndSafetyPhrasesDescriptionProperty_LoadingValueOnVisible(
			object sender, LoadingOnVisibleEventArgs<SupplyView<Common.Supply.OtherSupply.OtherSupply>> e)
		{
			// The phrases are loaded lazily the first time the tab is shown. LoadData leaves them
			// null when the grid is loaded without them.
			if (e.ParentView.Entity.RiskAndSafetyPhrasesDescription == null)
			{
				// Load the header.
				LoadData(OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety | OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk);
			}
		}

		/// <summary>Called by the ToxicityDescriptionProperty.LoadingValueOnVisible event.</summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="LoadingOnVisibleEventArgs{SupplyView}"/> instance containing the event data.</param>
		private void ToxicityDescriptionProperty_LoadingValueOnVisible(
			object sender, LoadingOnVisibleEventArgs<SupplyView<Common.Supply.OtherSupply.OtherSupply>> e)
		{
			if (e.ParentView.Entity.ToxicityDescription == null)
			{
				// Load the header.
				LoadData(OtherSupplyInfoLevels.ToxicityDescription);
			}
		}


		#endregion Private Methods

		#region Methods

		/// <summary>Load data by filter.</summary>
		/// <param name="otherSupplyInfoLevels">OtherSupply info level to load.</param>
		/// <returns>True if the grid has been filled.</returns>
		public bool LoadData(OtherSupplyInfoLevels otherSupplyInfoLevels)
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult<OtherSupplyCollection> filterResult;
			HashSet<Guid> referentialSupplyIds = new HashSet<Guid>();
			HashSet<int> riskPhrasesIds = new HashSet<int>();
			HashSet<int> safetyPhrasesIds = new HashSet<int>();
			Common.Supply.OtherSupply.OtherSupplyCollection otherSupplies;
			bool hasTooManyItems = false;
			// The filter must be loaded before it is used. It cannot be loaded in the constructor,
			// so it is loaded here on first use.
			LoadBusinessFilterModule();
			if (((otherSupplyInfoLevels & OtherSupplyInfoLevels.Id) == OtherSupplyInfoLevels.Id) &&
				((otherSupplyInfoLevels & OtherSupplyInfoLevels.Supply) == OtherSupplyInfoLevels.Supply))
			{
				// search for all objects selected in the selectiongrid, without parts
				OtherSupplyFilter.DataKinds = DataKinds.All;
				OtherSupplyFilter.InfoLevels = OtherSupplyInfoLevels.Id | OtherSupplyInfoLevels.Supply;

				// With an id to load, that single supply is fetched completely and appended to the
				// current entities. Otherwise the whole filtered list replaces them.
				if (_idToLoad != Guid.Empty)
				{
					OtherSupplyFilter.LoadingLevel = LoadingLevel.Complete;
					OtherSupplyFilter.Ids = new HashSet<Guid>() { _idToLoad };
				}
				else
				{
					OtherSupplyFilter.LoadingLevel = LoadingLevel.DockedDialogMain;
				}

				filterResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.LoadOtherSupplies(OtherSupplyFilter);
				otherSupplies = filterResult.Value;
				businessResult.Merge(filterResult);

				if (!businessResult.HasViolations())
				{
					if (otherSupplies != null)
					{
						// clear OtherSupply parts
						foreach (Common.Supply.OtherSupply.OtherSupply otherSupply in otherSupplies)
						{
							// The list only keeps the parts that were asked for. A null part is
							// what later triggers its lazy load when its tab is shown. Both phrase
							// flags are needed to keep the phrases.
							if (((otherSupplyInfoLevels & OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk) != OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk) ||
								((otherSupplyInfoLevels & OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety) != OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety))
							{
								otherSupply.RiskAndSafetyPhrasesDescription = null;
							}

							if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.ToxicityDescription) != OtherSupplyInfoLevels.ToxicityDescription)
							{
								otherSupply.ToxicityDescription = null;
							}

							if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.Supply) == OtherSupplyInfoLevels.Supply)
							{
								if (otherSupply.SupplyDescription.ReferentialSupplyId != null && otherSupply.SupplyDescription.ReferentialSupplyId != Guid.Empty)
								{
									referentialSupplyIds.Add((Guid)otherSupply.SupplyDescription.ReferentialSupplyId);
								}
							}
						}
					}

					// Referential supplies and units are preloaded so the lookups can show the
					// values linked to the loaded rows.
					LoadContentLookup(referentialSupplyIds, null, null);

					if (_idToLoad != Guid.Empty)
					{
						CurrentEntities.AddRange(otherSupplies);
					}
					else
					{
						CurrentEntities.LoadFrom(otherSupplies);
					}
				}
				else
				{
					// "TooManyItems" should not be displayed
					if (businessResult.HasViolations(BusinessErrorKindsPV.Rule.HasTooManyItems))
					{
						hasTooManyItems = true;

						businessResult.Clear(BusinessErrorKindsPV.Rule.HasTooManyItems);
					}

					CheckBusinessResult(businessResult);
				}
			}

			// Loading the phrase and toxicity parts needs a current item. Without one the method
			// stops here.
			if (CurrentItems.CurrentItem is null)
			{
				return !hasTooManyItems;
			}

			if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk) == OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk ||
				((otherSupplyInfoLevels & OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety) == OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety))
			{
				// The shared filter is repointed at the current item only. Its Ids and InfoLevels
				// stay changed for later calls.
				OtherSupplyFilter.Ids = new HashSet<Guid>();
				OtherSupplyFilter.Ids.Add(CurrentItems.CurrentItem.Id);
				OtherSupplyFilter.DataKinds = DataKinds.All;
				OtherSupplyFilter.LoadingLevel = LoadingLevel.Complete;
				OtherSupplyFilter.InfoLevels = OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety | OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk;
				filterResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.LoadOtherSupplies(OtherSupplyFilter);

				otherSupplies = filterResult.Value;
				businessResult.Merge(filterResult);

				if (!businessResult.HasViolations())
				{
					// FirstOrDefault is called before the null check on otherSupplies, so a null
					// collection would throw here.
					Common.Supply.OtherSupply.OtherSupply otherSupply = otherSupplies.FirstOrDefault();
					if (otherSupplies != null && otherSupply != null)
					{
						if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk) == OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk)
						{
							foreach (Common.Supply.RiskPhrase riskPhrase in otherSupply.RiskAndSafetyPhrasesDescription.RiskPhrases)
							{
								riskPhrasesIds.Add(riskPhrase.Id);
							}
						}

						if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety) == OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety)
						{
							foreach (Common.Supply.SafetyPhrase safetyPhrase in otherSupply.RiskAndSafetyPhrasesDescription.SafetyPhrases)
							{
								safetyPhrasesIds.Add(safetyPhrase.Id);
							}
						}

						// The lookup entries for the phrases are loaded before the description is
						// attached, so the codes and texts can be resolved when the rows are
						// bound.
						LoadContentLookup(null, riskPhrasesIds, safetyPhrasesIds);
						CurrentItems.CurrentItem.Entity.RiskAndSafetyPhrasesDescription = otherSupply.RiskAndSafetyPhrasesDescription;
					}
				}
				else
				{
					// "TooManyItems" should not be displayed
					if (businessResult.HasViolations(BusinessErrorKindsPV.Rule.HasTooManyItems))
					{
						hasTooManyItems = true;

						businessResult.Clear(BusinessErrorKindsPV.Rule.HasTooManyItems);
					}

					CheckBusinessResult(businessResult);
				}
			}

			if ((otherSupplyInfoLevels & OtherSupplyInfoLevels.ToxicityDescription) == OtherSupplyInfoLevels.ToxicityDescription)
			{
				OtherSupplyFilter.Ids = new HashSet<Guid>();
				OtherSupplyFilter.Ids.Add(CurrentItems.CurrentItem.Id);
				OtherSupplyFilter.DataKinds = DataKinds.All;
				OtherSupplyFilter.LoadingLevel = LoadingLevel.Complete;
				OtherSupplyFilter.InfoLevels = OtherSupplyInfoLevels.ToxicityDescription;
				filterResult = ServiceProviderHelper<IInputOtherSupplyService>.Instance.LoadOtherSupplies(OtherSupplyFilter);

				otherSupplies = filterResult.Value;
				businessResult.Merge(filterResult);

				if (!businessResult.HasViolations())
				{
					Common.Supply.OtherSupply.OtherSupply otherSupply = otherSupplies.FirstOrDefault();
					if (otherSupplies != null && otherSupply != null)
					{
						CurrentItems.CurrentItem.Entity.ToxicityDescription = otherSupply.ToxicityDescription;
					}
				}
				else
				{
					// "TooManyItems" should not be displayed
					if (businessResult.HasViolations(BusinessErrorKindsPV.Rule.HasTooManyItems))
					{
						hasTooManyItems = true;

						businessResult.Clear(BusinessErrorKindsPV.Rule.HasTooManyItems);
					}

					CheckBusinessResult(businessResult);
				}
			}

			return !hasTooManyItems;
		}


		/// <summary>Loads the business filter module.</summary>
		public void LoadBusinessFilterModule()
		{
			// Don't call it in constructor because the business filter module is created after
			// (else we get an error, because CurrentBusinessFilter is still null at this point)
			if (!_isFilterLoaded)
			{
				BusinessFilterModule.LoadFilter();
				OtherSupplyFilter.FilterInfoLevels = FilterInfoLevels.All;
				_isFilterLoaded = true;
			}
		}

		/// <summary>
		/// Loads the given OtherSupply and switch in Othersupply panel.
		/// </summary>
		/// <param name="otherId">The id of the OtherSupply to load.</param>
		internal void LoadOther(Guid otherId)
		{
			_idToLoad = otherId;
			LoadData(
				OtherSupplyInfoLevels.Id | OtherSupplyInfoLevels.Supply |
				OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk |
				OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety |
				OtherSupplyInfoLevels.ToxicityDescription);
			_idToLoad = Guid.Empty;
			// Tab index 3 is assumed to be the other supply panel. Changing the tab order breaks
			// this navigation.
			CurrentTabControlIndex = 3;
		}

		/// <summary>
		/// Adds a unit.
		/// </summary>
		/// <param name="unitId">The unit id to add.</param>
		/// <param name="supplyUnitKind">Kind of unit (unit or purchase unit).</param>
		private void AddUnit(Guid unitId, SupplyUnitKind supplyUnitKind)
		{
			if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyDescription != null)
			{
				// The unit cache is invalidated so that a unit created from the footer can be
				// found. The unit is assigned only if the lookup then returns it.
				InstanceFor(LookupUnitDataProvider.ApplicationDescription).Invalidate();
				if (InstanceFor(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId) != null)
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
		/// Calculate OtherSupplyInfoLevels in according to what has been modified
		/// </summary>
		/// <returns>OtherSupplyInfoLevels to update</returns>
		private OtherSupplyInfoLevels CalculateInfoLevels()
		{
			OtherSupplyInfoLevels otherSupplyInfoLevels = OtherSupplyInfoLevels.None;

			if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				//Always update OtherSupplyDescription ==> Only one information modified
				if (CurrentItems.CurrentItem.OtherSupplyDescription.IsModified)
				{
					otherSupplyInfoLevels |= OtherSupplyInfoLevels.Id;
				}
				//Always update Supply ==> Important object with many states
				if (CurrentItems.CurrentItem.SupplyDescription != null && CurrentItems.CurrentItem.SupplyDescription.IsModified)
				{
					otherSupplyInfoLevels |= OtherSupplyInfoLevels.Supply;
				}

				//There is a focus on RiskPhrase and SafetyPhrase
				if (CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription != null)
				{
					if (CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases != null &&
						CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases.IsModified)
					{
						otherSupplyInfoLevels |= OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfRisk;
					}

					if (CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases != null &&
						CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases.IsModified)
					{
						otherSupplyInfoLevels |= OtherSupplyInfoLevels.RiskAndSafetyPhrasesDescriptionOfSafety;
					}
				}

				//There is a focus on ToxicityDescription
				if (CurrentItems.CurrentItem.ToxicityDescription != null &&
					CurrentItems.CurrentItem.ToxicityDescription.IsModified)
				{
					otherSupplyInfoLevels |= OtherSupplyInfoLevels.ToxicityDescription;
				}
			}

			return otherSupplyInfoLevels;
		}

		/// <summary>Update OtherSupply in according to lookupSupply</summary>
		/// <param name="lookupSupply">LookupSupply to use</param>
		private void UpdateOtherSupplyView(LookupSupply lookupSupply)
		{
			if (!CurrentItems.CurrentItem.SupplyDescription.IsEditing)
				CurrentItems.CurrentItem.SupplyDescription.BeginEdit();

			CurrentItems.CurrentItem.SupplyDescription.Name = lookupSupply.Name;

			// Units are always reloaded so the referential's unit and purchase unit can be found
			// before they are assigned below.
			LoadContentLookup(null, null, null);

			CurrentItems.CurrentItem.SupplyDescription.SupplyKindId = lookupSupply.SupplyKindId;
			CurrentItems.CurrentItem.SupplyDescription.UnitId = lookupSupply.UnitId;
			CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitId = lookupSupply.PurchaseUnitId;
			CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitConversion = lookupSupply.PurchaseUnitConversion;

			HashSet<int> riskPhrasesIds = new HashSet<int>();
			HashSet<int> safetyPhrasesIds = new HashSet<int>();

			foreach (Common.Supply.RiskPhrase riskPhrase in lookupSupply.RiskPhrases)
			{
				riskPhrasesIds.Add(riskPhrase.Id);
			}

			foreach (Common.Supply.SafetyPhrase safetyPhrase in lookupSupply.SafetyPhrases)
			{
				safetyPhrasesIds.Add(safetyPhrase.Id);
			}

			// The phrase lookups are filled before the phrases are copied, so their codes and
			// texts can be resolved.
			LoadContentLookup(null, riskPhrasesIds, safetyPhrasesIds);


			// The first time it is necessary to create a RiskAndSafetyPhrasesDescription because
			// it is not always to create a new other supply.
			RiskAndSafetyPhrasesDescription riskAndSafetyPhrasesDescription = new RiskAndSafetyPhrasesDescription
			{
				RiskPhrases = lookupSupply.RiskPhrases,
				SafetyPhrases = lookupSupply.SafetyPhrases
			};

			// Parts that were never loaded are created empty, so the referential values have a
			// target to be copied into.
			if (CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription == null)
			{
				CurrentItems.CurrentItem.Entity.RiskAndSafetyPhrasesDescription = new RiskAndSafetyPhrasesDescription();
			}

			CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SetValues(riskAndSafetyPhrasesDescription, true);

			// The first time it is necessary to create a ToxicityDescription because the ToxicityDescription must
			// exist in OtherSupply
			if (CurrentItems.CurrentItem.ToxicityDescription == null)
			{
				CurrentItems.CurrentItem.Entity.ToxicityDescription = new ToxicityDescription();
			}

			CurrentItems.CurrentItem.ToxicityDescription.BeginEdit();
			CurrentItems.CurrentItem.ToxicityDescription.Toxicities = lookupSupply.ToxicityDescription.Toxicities;
			CurrentItems.CurrentItem.ToxicityDescription.EndEdit();

			// The right type is recomputed after the toxicities change. Refresh then updates the
			// toxicity display.
			CurrentItems.CurrentItem.ComputeToxicitiesRightType();
			CurrentItems.CurrentItem.ToxicityDescription.Refresh();
		}

		/// <summary>
		/// Loads content lookup.
		/// </summary>
		/// <param name="referentialSupplyIds">Ids of ReferentialSupply to load ; "null" if no data</param>
		/// <param name="riskPhraseIds">Ids of the RiskPhrase to load; "null" if no data</param>
		/// <param name="safetyPhraseIds">Ids of the SafetyPhrase to load; "null" if no data</param>
		private void LoadContentLookup(HashSet<Guid> referentialSupplyIds, HashSet<int> riskPhraseIds, HashSet<int> safetyPhraseIds)
		{
			BusinessResult businessResult = new BusinessResult();

			if (referentialSupplyIds != null && referentialSupplyIds.Any())
			{
				BusinessResult lookupBusinessResult;
				LookupSupplyDataProvider lookupSupplyDataProvider = InstanceFor(LookupSupplyDataProvider.Description);
				LookupSupplyFilter lookupSupplyFilter = new LookupSupplyFilter
				{
					DataKinds = DataKinds.Internal,
					SupplyCategories = SupplyCategories.OtherSupply,
					IdsToLoad = referentialSupplyIds,
					LoadingLevel = LoadingLevel.Complete
				};
				lookupSupplyDataProvider.GetEntities(lookupSupplyFilter, out lookupBusinessResult);

				if (lookupBusinessResult.HasViolations())
				{
					businessResult.Merge(lookupBusinessResult);
				}
			}

			//because of the Lookup2 we need to use byDefaultFilterSettings (all unit) and not null (current unit) in the ddl of LookupModule, so we need to load this Loakup content here (else there are none and no items to select for the default value of FarmGroupId or ListOfSelected items
			LookupUnitDataProvider lookupUnitDataProvider = InstanceFor(LookupUnitDataProvider.ApplicationDescription);
			LookupUnitFilter lookupUnitFilter = new LookupUnitFilter()
			{
				UnitUsageKinds = UnitUsageKinds.None,
				UnitVisibility = UnitVisibilityKind.AllUsers,
				UnitKinds = UnitKinds.None
			};
			lookupUnitFilter.LoadingLevel = LoadingLevel.DockedDialogMain;
			BusinessResult lookupBussinesResult;
			lookupUnitDataProvider.GetEntities(lookupUnitFilter, out lookupBussinesResult);
			businessResult.Merge(lookupBussinesResult);

			if (riskPhraseIds != null && riskPhraseIds.Any())
			{
				BusinessResult lookupBusinessResult;
				LookupRiskPhraseDataProvider lookupRiskPhraseDataProvider = InstanceFor(LookupRiskPhraseDataProvider.ContextDescription);
				LookupRiskPhraseFilter lookupRiskPhraseFilter = new LookupRiskPhraseFilter();
				lookupRiskPhraseFilter.IdsToLoad = new HashSet<int>(riskPhraseIds);
				lookupRiskPhraseFilter.LoadingLevel = LoadingLevel.Complete;
				lookupRiskPhraseDataProvider.InitEntities(lookupRiskPhraseFilter, out lookupBusinessResult);

				if (lookupBusinessResult.HasViolations())
				{
					businessResult.Merge(lookupBusinessResult);
				}
			}

			if (safetyPhraseIds != null && safetyPhraseIds.Any())
			{
				BusinessResult lookupBusinessResult;
				LookupSafetyPhraseDataProvider lookupSafetyPhraseDataProvider = InstanceFor(LookupSafetyPhraseDataProvider.ContextDescription);
				LookupSafetyPhraseFilter lookupSafetyPhraseFilter = new LookupSafetyPhraseFilter();
				lookupSafetyPhraseFilter.IdsToLoad = safetyPhraseIds;
				lookupSafetyPhraseFilter.LoadingLevel = LoadingLevel.Complete;
				lookupSafetyPhraseDataProvider.InitEntities(lookupSafetyPhraseFilter, out lookupBusinessResult);

				if (lookupBusinessResult.HasViolations())
				{
					businessResult.Merge(lookupBusinessResult);
				}
			}

			// Only violations are gathered from the referential and phrase loads, while the unit
			// load is always merged. The result is checked once, at the end.
			CheckBusinessResult(businessResult);
		}

		/// <summary>Initializes a new OtherSupply.</summary>
		/// <param name="eventArgs">The event arguments.</param>
		internal void NewOtherSupply(SupplyFooterNotifierEventArgs eventArgs)
		{
			// The item is added before the kind restriction is stored. The restriction then
			// applies to the kind and supply lookups opened afterwards, and it stays in place for
			// later items because nothing here clears it.
			CurrentItems.Add();
			if (eventArgs != null)
			{
				_supplyKinds = eventArgs.SupplyKinds;
			}
		}

		/// <summary>Update Icon and headers of the button to access to other supply stock/price</summary>
		private void UpdateButtonStockPriceSupply()
		{
			IconeButtonStockPriceSupply = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeStockAppro");
			HeaderButtonStockPriceSupply = ApplicationResources.Instance.GetString("Ribbon.StockSupply");
			HeaderGroupStockPriceSupply = ApplicationResources.Instance.GetString("Ribbon.Stocks");

			// The "10245" right takes priority and shows the stock and price button. Without it,
			// the "143" right shows the price button. With neither, the stock-only button set at
			// the start is kept.
			if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "10245"))
			{
				IconeButtonStockPriceSupply = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconePrixStockAppro");
				HeaderButtonStockPriceSupply = ApplicationResources.Instance.GetString("Ribbon.StockPriceSupply");
				HeaderGroupStockPriceSupply = ApplicationResources.Instance.GetString("Ribbon.StocksPricesGroupe");
			}
			else
			{
				if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143"))
				{
					IconeButtonStockPriceSupply = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeTarif");
					HeaderButtonStockPriceSupply = ApplicationResources.Instance.GetString("Ribbon.SupplyPrice");
					HeaderGroupStockPriceSupply = ApplicationResources.Instance.GetString("Ribbon.StocksPricesGroupe");
				}
			}
		}
		#endregion Methods
	}
}
