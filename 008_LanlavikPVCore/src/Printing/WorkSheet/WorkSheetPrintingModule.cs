/*
 * Backs the print options of a work sheet document. It keeps the sheet-specific choices (external
 * third, decision maker, supply, filling, nozzle, rinsing, EVPP and work practice values) as view
 * properties. It reloads them from the printing settings service each time the selected document
 * changes, and writes them back through the same service on save. The constructor that takes a
 * master module wires two lookups and a footer notifier so that their queries are scoped by
 * company and farm group. That scope comes from _workSheetPrintingParameters once
 * InitSpecificParameters has run. Before that, it comes from the master module's default filter
 * settings, and only when they hold exactly one company or farm group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Printing.ActionSelection;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Printing.WorkSheet
{
	/// <summary>
	/// Module d'impression d'un fiche de travaux
	/// </summary>
	public class WorkSheetPrintingModule : ActionSelectionPrintingModule
	{
		/// <summary>
		/// Propriété de <see cref="ExternalThirdId" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, Nullable<Guid>> ExternalThirdIdProperty = new ViewValueProperty<WorkSheetPrintingModule, Nullable<Guid>>(nameof(ExternalThirdId));

		/// <summary>
		/// Propriété de <see cref="SupplyProvider" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, SupplyProvider> SupplyProviderProperty = new ViewValueProperty<WorkSheetPrintingModule, SupplyProvider>(nameof(SupplyProvider));

		/// <summary>
		/// Propriété de <see cref="SupplyTakePlace" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, SupplyTakePlace> SupplyTakePlaceProperty = new ViewValueProperty<WorkSheetPrintingModule, SupplyTakePlace>(nameof(SupplyTakePlace));

		/// <summary>
		/// Propriété de <see cref="FillingPlace" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, FillingPlace> FillingPlaceProperty = new ViewValueProperty<WorkSheetPrintingModule, FillingPlace>(nameof(FillingPlace));

		/// <summary>
		/// Propriété de <see cref="UsingAntiDriftNozzles" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, UsingAntiDriftNozzles> UsingAntiDriftNozzlesProperty = new ViewValueProperty<WorkSheetPrintingModule, UsingAntiDriftNozzles>(nameof(UsingAntiDriftNozzles));

		/// <summary>
		/// Propriété de <see cref="PulveRinsingPlace" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, PulveRinsingPlace> PulveRinsingPlaceProperty = new ViewValueProperty<WorkSheetPrintingModule, PulveRinsingPlace>(nameof(PulveRinsingPlace));

		/// <summary>
		/// Propriété de <see cref="EVPPDestination" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, EVPPDestination> EVPPDestinationProperty = new ViewValueProperty<WorkSheetPrintingModule, EVPPDestination>(nameof(EVPPDestination));

		/// <summary>
		/// Propriété de <see cref="GoodProgressWork" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, GoodProgressWork> GoodProgressWorkProperty = new ViewValueProperty<WorkSheetPrintingModule, GoodProgressWork>(nameof(GoodProgressWork));

		/// <summary>
		/// Propriété de <see cref="DecisionMakerId" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, Nullable<Guid>> DecisionMakerIdProperty = new ViewValueProperty<WorkSheetPrintingModule, Nullable<Guid>>(nameof(DecisionMakerId));

		/// <summary>
		/// Propriété de <see cref="ParametersOverrideRightType" />
		/// </summary>
		public static readonly ViewValueProperty<WorkSheetPrintingModule, RightType> ParametersOverrideRightTypeProperty = new ViewValueProperty<WorkSheetPrintingModule, RightType>(nameof(ParametersOverrideRightType));

		// champs

		private WorkSheetPrintingParameters _workSheetPrintingParameters;

		// constructeurs

		/// <summary>
		/// Constructeur
		/// </summary>
		public WorkSheetPrintingModule()
			: base()
		{
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		/// <param name="module">Module maître</param>
		public WorkSheetPrintingModule(SelectedActionPrintingModule module)
			: base()
		{
			// Only this constructor sets the document kind and the master module and subscribes
			// the handlers below; the parameterless constructor leaves all of them unset.
			DocumentKind = DocumentKinds.WorkSheet;
			SelectedActionPrintingModule = module;

			// The lookup modules raise Initialize before querying, which lets these handlers fill
			// in the third kinds, loading level and company or farm group scope of each filter.
			LookupWorkProviderModule.LookupEvents[ExternalThirdIdProperty].Initialize += WorkSheetPrintingModule_Initialize;
			LookupThirdModule.LookupEvents[DecisionMakerIdProperty].Initialize += InitializeLookupDecisionMaker;
			// A change of DocumentId is what triggers the reload of the saved work sheet settings
			// in DocumentIdProperty_Changed.
			DocumentIdProperty.Changed += DocumentIdProperty_Changed;
			// The footer notifier is raised at several levels while a new third is being created;
			// the handler constrains each level and then selects the result.
			InstanceFor(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += WorkSheetPrintingModule_Notified;
		}

		// événements

		private void WorkSheetPrintingModule_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
		{
			// A null argument carries no level to act on, so nothing is changed.
			if (e is null)
			{
				return;
			}
			// Each level gets its own treatment: the third level is simply allowed, the company
			// level is constrained, and the external third level selects the created entity.
			switch (e.NotifierLevel)
			{
				case FooterNotifierLevel.Third:
					// At the third level nothing is restricted, so the action is just enabled.
					e.CanExecute = true;
					break;
				case FooterNotifierLevel.Company:
					//Verrouillage de la ferme et du conseiller
					if (_workSheetPrintingParameters is not null)
					{
						// The farm group is pinned to the one chosen for the print selection; with
						// no parameters yet, it stays free.
						e.FarmGroupId = _workSheetPrintingParameters.SelectionFarmGroupId;
						e.LockFarmGroup = true;
					}
					//Verrouillage du type de tierce externe, pour être sur d'avoir un conseiller dans la tierce externe
					e.ThirdKind.IsWorkProvider = true;
					// Forcing and locking the work provider kind means that the created external
					// third can later be found by the work provider lookup.
					e.LockWorkProviderKind = true;
					break;
				default:
				// Because default shares this branch, any level not listed above is handled as a
				// newly added external third.
				case FooterNotifierLevel.ExternalThird:
					//Récupérer la tierce nouvelle tierce externe
					BusinessResult businessResult;
					// The new entity is reloaded by its id with the BookBySupplier kind, the same
					// kind the external third lookup filters on.
					LookupExternalThirdFilter lookupExternalThirdFilter = new LookupExternalThirdFilter();
					lookupExternalThirdFilter.IdsToLoad = new HashSet<Guid>() { e.AddedEntityId };
					lookupExternalThirdFilter.LoadingLevel = LoadingLevel.Default;
					lookupExternalThirdFilter.ThirdKinds = ThirdKinds.BookBySupplier;
					var externaThird = InstanceFor<Lanlavik.PV.Core.Third.ExternalThird.LookupExternalThirdDataProvider>().GetEntities(lookupExternalThirdFilter, out businessResult);
					ThrowBusinessResult(businessResult);
					//Sélection comme tierce externe de la nouvelle tierce
					if (!businessResult.HasViolations())
					{
						// ExternalThirdId changes only when the reload reported no violations, so
						// a failed load keeps the previous selection.
						ExternalThirdId = e.AddedEntityId;
					}
					break;
			}
		}

		/// <summary>
		/// Prepares the external third (work provider) lookup: BookBySupplier kind, farm-level
		/// loading, and companies themselves excluded from the results.
		/// </summary>
		private void WorkSheetPrintingModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupWorkProviderFilter> e)
		{
			//Par défaut, je suis un PA
			e.Params.ThirdKinds = ThirdKinds.BookBySupplier;
			e.Params.LoadingLevel = LoadingLevel.FarmForLookup;
			e.Params.IsCompanyIncluded = false;
			// Once InitSpecificParameters has stored the work sheet parameters, their company and
			// farm group win over the master module's defaults.
			if (_workSheetPrintingParameters is not null)
			{
				e.Params.CompanyId = _workSheetPrintingParameters.SelectionCompanyId;
				e.Params.FarmGroupId = _workSheetPrintingParameters.SelectionFarmGroupId;
				// AffectedIds is taken from the default farm ids only in this branch; the fallback
				// branch leaves it untouched.
				e.Params.AffectedIds = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;
			}
			else
			{
				// A default is applied only when it is unambiguous: with CompanyIds holding one
				// id, that id is used; with two ids or a null list, CompanyId is left unset and
				// the lookup is not narrowed by company.
				if (this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds != null
					&& this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds.Count == 1)
				{
					e.Params.CompanyId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds[0];
				}

				if (this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds != null
					&& this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count == 1)
				{
					e.Params.FarmGroupId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0];
				}
			}
		}

		/// <summary>
		/// Prepares the decision maker lookup: work provider category, farm external thirds, not in
		/// farmer mode, with the same company and farm group scoping rules as the external third
		/// lookup.
		/// </summary>
		private void InitializeLookupDecisionMaker(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
		{
			e.Params.LoadingLevel = LoadingLevel.FarmForLookup;
			e.Params.ThirdCategories = ThirdCategories.WorkProvider;
			e.Params.FarmExternalThird = true;
			e.Params.FarmerMode = false;

			// The selection parameters take precedence, exactly as in the external third lookup.
			if (_workSheetPrintingParameters is not null)
			{
				e.Params.CompanyId = _workSheetPrintingParameters.SelectionCompanyId;
				e.Params.FarmGroupId = _workSheetPrintingParameters.SelectionFarmGroupId;
			}
			else
			{
				// Again, only a single default company or farm group id is copied; several ids or
				// none leave the scope open.
				if (this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds != null
					&& this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds.Count == 1)
				{
					e.Params.CompanyId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds[0];
				}
				if (this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds != null
					&& this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count == 1)
				{
					e.Params.FarmGroupId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0];
				}
			}
		}

		/// <summary>
		/// Tierce externe
		/// </summary>
		public Nullable<Guid> ExternalThirdId
		{
			get { return GetValue(ExternalThirdIdProperty); }
			set { SetValue(ExternalThirdIdProperty, value); }
		}

		/// <summary>
		/// Fournitures des phytosanitaires
		/// </summary>
		public SupplyProvider SupplyProvider
		{
			get { return GetValue(SupplyProviderProperty); }
			set { SetValue(SupplyProviderProperty, value); }
		}
		/// <summary>
		/// Lieu de prélèvement des fournitures phyto
		/// </summary>
		public SupplyTakePlace SupplyTakePlace
		{
			get { return GetValue(SupplyTakePlaceProperty); }
			set { SetValue(SupplyTakePlaceProperty, value); }
		}
		/// <summary>
		/// Remplissage EVPP
		/// </summary>
		public FillingPlace FillingPlace
		{
			get { return GetValue(FillingPlaceProperty); }
			set { SetValue(FillingPlaceProperty, value); }
		}
		/// <summary>
		/// Utilisation des buses anti drift
		/// </summary>
		public UsingAntiDriftNozzles UsingAntiDriftNozzles
		{
			get { return GetValue(UsingAntiDriftNozzlesProperty); }
			set { SetValue(UsingAntiDriftNozzlesProperty, value); }
		}
		/// <summary>
		/// Lieu du rinçage du pulvérisateur
		/// </summary>
		public PulveRinsingPlace PulveRinsingPlace
		{
			get { return GetValue(PulveRinsingPlaceProperty); }
			set { SetValue(PulveRinsingPlaceProperty, value); }
		}
		/// <summary>
		/// Destination de l'EVPP
		/// </summary>
		public EVPPDestination EVPPDestination
		{
			get { return GetValue(EVPPDestinationProperty); }
			set { SetValue(EVPPDestinationProperty, value); }
		}
		/// <summary>
		/// Bonne marche de travail
		/// </summary>
		public GoodProgressWork GoodProgressWork
		{
			get { return GetValue(GoodProgressWorkProperty); }
			set { SetValue(GoodProgressWorkProperty, value); }
		}
		/// <summary>
		/// Id décisionnaire
		/// </summary>
		public Nullable<Guid> DecisionMakerId
		{
			get { return GetValue(DecisionMakerIdProperty); }
			set { SetValue(DecisionMakerIdProperty, value); }
		}

		/// <summary>
		/// Set by DocumentIdProperty_Changed: None for the safety sign work sheet document, Update
		/// for any other document.
		/// </summary>
		public RightType ParametersOverrideRightType
		{
			get { return GetValue(ParametersOverrideRightTypeProperty); }
			set { SetValue(ParametersOverrideRightTypeProperty, value); }
		}

		// méthodes 

		private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
		{
			// Only changes raised for this module instance are handled; others are ignored.
			if (!object.ReferenceEquals(sender, this))
			{
				return;
			}
			// The document code decides whether the options may be overridden and whether saved
			// settings are loaded.
			LookupDocument lookDocument = InstanceFor<LookupDocumentDataProvider>().GetEntity(e.CurrentValue);
			string code = string.Empty;
			if (lookDocument != null)
			{
				code = lookDocument.Code;
			}

			//(PVECOMOB-309) Dans le cas d'une impression de panneau de sécurité la surcharge des paramètres d'impression ne doit être possible que dans le cas des données
			//de démo. On demande donc à la DLL d'impression de nous renvoyer un profil d'utilisateur fictif.
			//Afin de personnaliser l'impression nous utilisons des paramètres fictif sur la ferme et le conseiller.
			if (code == DocumentCodes.WorkSheet_Signs.StringValueOf())
			{
				// In this branch no settings are loaded, so the option properties keep whatever
				// values they already had.
				ParametersOverrideRightType = RightType.None;
			}
			else
			{
				ParametersOverrideRightType = RightType.Update;

				// Settings are read at profile context level for the newly selected document id.
				var businessResult = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadWorkSheetPrintingSettings(e.CurrentValue, PVContextLevel.Profile);

				// Properties are assigned only when the service returned a value and its result
				// passed the check; otherwise every option keeps its current value.
				if (businessResult?.Value is not null && CheckBusinessResult(businessResult))
				{
					var settings = businessResult.Value;
					//Tierce externe
					if (settings.ETAId is not null)
					{
						// Two filters are built: lookupFilter lists the external thirds visible in
						// the current scope, and positionLookupFilter loads the saved work
						// provider by its id.
						var lookupFilter = new LookupExternalThirdFilter();
						lookupFilter.LoadingLevel = LoadingLevel.FarmForLookup;
						lookupFilter.ThirdKinds = ThirdKinds.BookBySupplier;
						lookupFilter.IsCompanyIncluded = false;
						var positionLookupFilter = new LookupWorkProviderFilter();

						positionLookupFilter.IdsToLoad = new HashSet<Guid>() { settings.ETAId.Value };
						positionLookupFilter.LoadingLevel = LoadingLevel.Default;

						// The scope follows the same precedence as the lookup initializers:
						// selection parameters first, then a single default company or farm group.
						if (_workSheetPrintingParameters is not null)
						{
							lookupFilter.CompanyId = _workSheetPrintingParameters.SelectionCompanyId;
							lookupFilter.FarmGroupId = _workSheetPrintingParameters.SelectionFarmGroupId;

							positionLookupFilter.CompanyId = _workSheetPrintingParameters.SelectionCompanyId;
							positionLookupFilter.FarmGroupId = _workSheetPrintingParameters.SelectionFarmGroupId;
						}
						else
						{
							if (this.SelectedActionPrintingModule.DocumentParameters != null && this.SelectedActionPrintingModule.DocumentParameters?.DefaultFilterSettings?.CompanyIds != null
								&& this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds.Count == 1)
							{
								lookupFilter.CompanyId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds[0];
								positionLookupFilter.CompanyId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds[0];
							}

							if (this.SelectedActionPrintingModule.DocumentParameters != null && this.SelectedActionPrintingModule.DocumentParameters?.DefaultFilterSettings?.FarmGroupIds != null
								&& this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count == 1)
							{
								lookupFilter.FarmGroupId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0];
								positionLookupFilter.FarmGroupId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0];
							}
						}
						// Violations from this load are merged into the settings result, so they
						// are reported together by the final check.
						var externaThird = InstanceFor<LookupExternalThirdDataProvider>().GetEntities(lookupFilter, out var businessResultExternaThird);
						businessResult.Merge(businessResultExternaThird);

						//chargement de la tierce externe avec les filtres bien initialisés grace à la valeur renvoyée par WebService
						var externalThird = InstanceFor<LookupWorkProviderDataProvider>().GetEntities(positionLookupFilter, out var businessResultTierce);
						businessResult.Merge(businessResultTierce);

						// The saved id is kept only if it is among the external thirds visible in
						// scope. For example, if ETAId is X but the listed thirds of the selected
						// company do not include X, ExternalThirdId is cleared.
						var extTier = externaThird.FirstOrDefault(externalThird => externalThird.Id == settings.ETAId);
						if (extTier == null)
						{
							ExternalThirdId = null;
						}
						else
						{
							ExternalThirdId = settings.ETAId;
						}
					}
					else
					{
						// With no saved external third, any earlier selection is cleared so that
						// it does not carry over from the previous document.
						ExternalThirdId = null;
					}
					// These option values are copied as stored, without any lookup validation.
					SupplyProvider = settings.SupplyProvider;
					SupplyTakePlace = settings.SupplyTakePlace;
					FillingPlace = settings.FillingPlace;
					UsingAntiDriftNozzles = settings.UsingAntiDriftNozzles;
					PulveRinsingPlace = settings.PulveRinsingPlace;
					EVPPDestination = settings.EVPPDestination;
					GoodProgressWork = settings.GoodProgressWork;

					//Décisionnaire
					if (settings.DecisionMakerId != null)
					{
						// The filter loads just the saved decision maker id, restricted to work
						// providers that are farm external thirds.
						var lookupFilterDecis = new HashSet<Guid>();
						HashSet<Guid> hash = lookupFilterDecis;
						hash.Add(settings.DecisionMakerId.Value);
						LookupThirdFilter thirdLookupFilter = new();
						thirdLookupFilter.LoadingLevel = LoadingLevel.FarmForLookup;
						thirdLookupFilter.IdsToLoad = lookupFilterDecis;
						thirdLookupFilter.ThirdCategories = ThirdCategories.WorkProvider;
						thirdLookupFilter.FarmExternalThird = true;
						thirdLookupFilter.FarmerMode = false;

						if (_workSheetPrintingParameters is not null)
						{
							thirdLookupFilter.CompanyId = _workSheetPrintingParameters.SelectionCompanyId;
							thirdLookupFilter.FarmGroupId = _workSheetPrintingParameters.SelectionFarmGroupId;
						}
						else
						{
							if (this.SelectedActionPrintingModule.DocumentParameters != null && this.SelectedActionPrintingModule.DocumentParameters?.DefaultFilterSettings?.CompanyIds != null
								&& this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds.Count == 1)
							{
								thirdLookupFilter.CompanyId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds[0];
							}

							if (this.SelectedActionPrintingModule.DocumentParameters != null && this.SelectedActionPrintingModule.DocumentParameters?.DefaultFilterSettings?.FarmGroupIds != null
								&& this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count == 1)
							{
								thirdLookupFilter.FarmGroupId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0];
							}
						}

						var third = InstanceFor<LookupThirdDataProvider>().GetEntities(thirdLookupFilter, out var businessResultThird);
						businessResult.Merge(businessResultThird);
						// If the id is not returned within the current company or farm group
						// scope, DecisionMakerId is cleared instead of keeping an unreachable
						// value.
						var decisionnaire = third.FirstOrDefault(decisionThird => decisionThird.Id == settings.DecisionMakerId);
						if (decisionnaire == null)
						{
							DecisionMakerId = null;
						}
						else
						{
							DecisionMakerId = settings.DecisionMakerId;
						}
					}
					else
					{
						// With no saved decision maker, the previous selection is cleared.
						DecisionMakerId = null;
					}
					// This second check reports any violations merged from the lookups, after the
					// properties have already been assigned.
					CheckBusinessResult(businessResult);
				}
			}
		}

		/// <summary>
		/// Sauvegarder les paramétres spécifiques à l'impression de la fiche de travaux
		/// </summary>
		protected override void SaveSpecificParameters()
		{
			// Guid.Empty and null are both stored as null, so an empty lookup selection is never
			// saved as a real id.
			if (ExternalThirdId == Guid.Empty || ExternalThirdId == null)
			{
				ExternalThirdId = null;
			}
			// The decision maker gets the same normalization as the external third.
			if (DecisionMakerId == Guid.Empty || DecisionMakerId == null)
			{
				DecisionMakerId = null;
			}

			// The settings record uses the current DocumentId as its key, matching what
			// DocumentIdProperty_Changed loads for that document.
			var settings = new WorkSheetPrintingSettings()
			{
				DocumentId = DocumentId,
				ETAId = ExternalThirdId,
				SupplyProvider = SupplyProvider,
				SupplyTakePlace = SupplyTakePlace,
				FillingPlace = FillingPlace,
				UsingAntiDriftNozzles = UsingAntiDriftNozzles,
				PulveRinsingPlace = PulveRinsingPlace,
				EVPPDestination = EVPPDestination,
				GoodProgressWork = GoodProgressWork,
				DecisionMakerId = DecisionMakerId,

			};
			BusinessResult businessResult = default;

			// The save goes through the same printing settings service that loads these settings
			// when the document changes.
			ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveWorkSheetPrintingSettings(settings, out businessResult);
		}

		/// <summary>
		/// Stores the work sheet parameters that scope both lookups and the settings reload; until
		/// this runs, those paths fall back to the master module's default filter settings.
		/// </summary>
		protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
		{
			// The base initialization runs first, before the detail parameters are captured.
			base.InitSpecificParameters(documentPrintingParameters);
			// The direct cast requires DetailPrintingParameters to be a
			// WorkSheetPrintingParameters; another type throws InvalidCastException, while null is
			// stored as null.
			this._workSheetPrintingParameters = (Lanlavik.PV.Common.Printing.WorkSheetPrintingParameters)documentPrintingParameters.DetailPrintingParameters;
		}
	}
}
