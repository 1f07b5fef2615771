#region Lanlavik.PV.Core.Supply.ActiveSubstance

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.ActiveSubstance.InputActiveSubstance;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
	/// <summary>
	/// Classe principale du module de gestion de la matière active.
	/// </summary>
	public class InputActiveSubstanceModule : PVModule<Common.Supply.ActiveSubstance.ActiveSubstance, InputActiveSubstance.ActiveSubstanceView>
	{
		#region Properties

		/// <summary>
		/// Libellé de l'onglet "Indication" du contrôle <c>ActiveSubstanceControl</c>. ([A04]3-0 #278088)
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition")]
		public string MaxPlotQuantityWithUnitLabel
		{
			get
			{
				// The label embeds the unit symbol, so it is recomputed whenever the current
				// position changes.
				return ApplicationResources.Instance.GetString("Core.Supply.ActiveSubstance.InputActiveSubstanceForm.ActiveSubstanceMaxQuantityWithUnitLabel", MaxPlotQuantityUnitSymbol);
			}
		}

		/// <summary>
		/// Symbole de l'unité du libellé de l'onglet "Indication" du contrôle <c>ActiveSubstanceControl</c>. ([A04]3-0 #278088)
		/// </summary>
		[DependOn("CurrentItems.CurrentPosition")]
		public string MaxPlotQuantityUnitSymbol
		{
			get
			{
				// [A04]3-0 #278088
				var plotKindSurfaceUnitSetting = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.DoseSurface).Value;
                
                // When the configured dose-surface unit is not found, the symbol falls back to an
                // empty string.
                var unit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plotKindSurfaceUnitSetting.UnitId);

				return ApplicationResources.Instance.GetString("Core.Supply.ActiveSubstance.InputActiveSubstanceForm.ActiveSubstanceMaxQuantityUnitLabel", unit != null ? unit.Symbol : string.Empty);
			}
		}

		/// <summary>
		/// Type de droit à utiliser pour le code Sandre (processus SIEX pour les données espagnoles). ([A04]3-0 #280767)
		/// </summary>
		public static RightType SiexCodeOverrideRightType
		{
			get
			{
				// The creation right is returned only for a Spanish licence whose function "13"
				// has creation rights. Any other case, including a missing context or licence,
				// gives RightType.None.
				if (ClientContext.Current?.InstalledLicence?.Country == "ES")
				{
					if (FunctionManager.Instance.GetFunction("13")?.RightType == RightType.Creation)
					{
						return RightType.Creation;
					}
				}

				return RightType.None;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Initialise la nouvelle instance de la classe <c>InputActiveSubstanceModule</c>.
		/// </summary>
		public InputActiveSubstanceModule()
			: base(
				  UIListModuleOptions.ItemSaveMode,
				  UIModuleBaseOptions.ValidationScopeStable)
		{
			// Lookup and notifier handlers are attached once here, for the lifetime of the module.
			LookupActiveSubstanceModule.LookupEvents[ActiveSubstanceView.ReferentialActiveSubstanceIdProperty].Initialize += LookupReferentialActiveSubstance_Initialize;
			LookupReferentialActiveSubstanceNameModule.LookupEvents[ActiveSubstanceView.NameProperty].Initialize += LookupActiveSubstanceName_Initialize;
			Manager.SaveExecuted += Manager_SaveExecuted;

			CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
			LookupAllCropModule.LookupEvents[ActiveSubstanceCeilingView.CropIdProperty].Initialize += LookupEventsManager_Initialize;
			InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += UINotifier_Notified;
			ActiveSubstanceView.CeilingsProperty.AddItem += CeilingsProperty_AddItem;
		}

		#endregion

		#region Methods

		private void CeilingsProperty_AddItem(object sender, AddItemEventArgs<ActiveSubstanceCeilingView> e)
		{
			// The edit is opened on the new ceiling before defaults are set, so the values are
			// held as pending edits. ApplicationMaxNumber ends at 0 for every new ceiling.
			e.NewItem.BeginEdit();
            // je met une valeur par défaut pour eviter qu'il ne prenne la valeur dans les
            // préférences sinon je passe dans le delgate dans l'event ActiveSubstanceCeilingControl_IsVisibleChanged
            // il y a un bug que je ne maitrise pas visifire.

            e.NewItem.ApplicationMaxNumber = 1;

            // on met 0 par défaut selon demande client #292947 #291959
            e.NewItem.ApplicationMaxNumber = 0;
		}

		/// <summary>
		/// Initialise les filtres de la lookup culture.
		/// </summary>
		private void LookupEventsManager_Initialize(object sender, InitializeLookupModuleEventArgs<LookupAllCropFilter> e)
		{
			// 2013 9.2 #407280 On ne charge que les cultures
			e.Params.DataKinds = DataKinds.Operational;
			e.Params.LoadingLevel = LoadingLevel.FilteredLoad;
		  
		  	// 2014 9.3 On ne prend qu'une culture dans une même MA
			e.Params.NotDisplayedCropIds = new List<Guid?>();
			// Crops already used by other ceilings of the same active substance are hidden, so one
			// substance carries each crop at most once. The current ceiling's own crop is kept so
			// the lookup can still display its value. With ceilings A, B and C and B current, only
			// A's and C's crops are hidden.
			if (CurrentItems.CurrentItem != null)
			{
                foreach (ActiveSubstanceCeilingView ceiling in CurrentItems.CurrentItem.Ceilings)
                {
                    // la culture en cours n'est pas de la liste des cultures à ne pas afficher
                    // ( sinon il n'aura pas la valeur )
                    if (CurrentItems.CurrentItem.Ceilings.CurrentItem != ceiling)
                    {
                        e.Params.NotDisplayedCropIds.Add(ceiling.CropId);
                    }
                }

				// Effectue le filtrage
				if (e.FilterParams != null)
				{
                    // Typed text switches to a specific search on that text. Referential crops are
                    // offered only when function "215" grants creation or add-from-referential
                    // rights. Otherwise only operational crops are listed.
                    e.Params.LoadingLevel = LoadingLevel.Specific;
                  
                  
					e.Params.FilterValue = e.FilterParams.Criteria.ToString();
					e.Params.DataKinds = DataKinds.Operational;
					e.Params.CanCreateUserDataFromReferential = false;

                    if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "215") ||
						FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "215"))
					{
						e.Params.DataKinds = DataKinds.Operational | DataKinds.Referential;
						e.Params.CanCreateUserDataFromReferential = true;
					}
				}
				else if (e.CurrentTrigger == InitializeTrigger.LoadVisualContext)
				{
					e.Params.LoadingLevel = LoadingLevel.FilteredLoad;
					e.Params.DataKinds = DataKinds.Operational;
				}
			}
		}

		/// <summary>
		/// Charge les matières actives de type utilisateur et les caches de libellés associés.
		/// </summary>
		/// <returns>True si la méthode s'est bien passée, sinon faux</returns>
		public bool LoadData()
		{
			ActiveSubstanceFilter filter = new ActiveSubstanceFilter();
			var businessResult = LoaderManager.Load<Common.Supply.ActiveSubstance.ActiveSubstance, ActiveSubstanceFilter>(LoadingType.View, ThresholdConcept.InputActiveSubstanceLookup, filter, ServiceProviderHelper<IInputActiveSubstanceService>.Instance);
			if (businessResult.IsSuccess)
			{
				// Entities and label caches are loaded only when the service call succeeds. Errors
				// from the cache load are merged into the same result.
				CurrentEntities.LoadFrom(businessResult.Value);
				businessResult.Merge(InitializeLookupCaches(new ActiveSubstanceCollection(businessResult.Value), this));
			}

			// Runs whether or not loading succeeded, so failures are reported as well.
			CheckBusinessResult(businessResult);

			return businessResult.IsSuccess;
		}

		/// <summary>
		/// Charge les lookups de matières actives de référentiel.
		/// </summary>
		/// <param name="activeSubstances">Liste des matières actives.</param>
		/// <param name="module">Le module actuel.</param>
		/// <returns>Un BusinessResult.</returns>
		internal static BusinessResult InitializeLookupCaches(ActiveSubstanceCollection activeSubstances, IObjectProvider module)
		{
			ParameterHelper.CheckNullParameter(activeSubstances, "activeSubstances");
			ParameterHelper.CheckNullParameter(module, "module");
            
			LoadingListManager loadingManager = null;
			LookupActiveSubstanceFilter activeSubstanceFilter = null;
			LookupUnitFilter unitFilter = null;

			// Referential ids are collected once each; null items and null or empty ids are
			// skipped. When the set ends up empty, no referential substance load is queued.
			HashSet<Guid> referentialActiveSubstanceIds = new HashSet<Guid>();

			foreach (Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance in activeSubstances)
			{
				if (activeSubstance != null
					&& GuidHelper.IsNullOrEmpty(activeSubstance.ReferentialActiveSubstanceId) == false
					&& referentialActiveSubstanceIds.Contains(activeSubstance.ReferentialActiveSubstanceId.Value) == false)
				{
					referentialActiveSubstanceIds.Add(activeSubstance.ReferentialActiveSubstanceId.Value);
				}
			}

			// The loading manager batches the queued filters, and they run together when
			// LoadEntities is called at the end.
			loadingManager = new LoadingListManager(module);

			if (referentialActiveSubstanceIds.Any())
			{
				activeSubstanceFilter = new LookupActiveSubstanceFilter
				{
					LoadingLevel = LoadingLevel.Normal,
					IdsToLoad = referentialActiveSubstanceIds,
					DataKinds = DataKinds.Referential,
				};
				loadingManager.GetEntities(activeSubstanceFilter);
			}

			// Units are limited to absolute dose units, across both visibility kinds.
			unitFilter = new LookupUnitFilter
			{
				LoadingLevel = LoadingLevel.FilteredLoad,
				UnitUsageKinds = UnitUsageKinds.Dose,
				UnitVisibility = UnitVisibilityKind.Both,
				UnitKinds = UnitKinds.Absolute
			};

			loadingManager.GetEntities(unitFilter);

			var filter = new LookupAllCropFilter
			{
				LoadingLevel = LoadingLevel.FilteredLoad, // COQUILLE mais permet de diviser par deux le temps de chargement de la fonction. 
				DataKinds = DataKinds.Operational,
				NotDisplayedCropIds = new List<Guid?>()
			};
			// The crop list is fetched straight through the crop data provider rather than queued
			// on the loading manager.
			LookupAllCropDataProvider _lookupCropLocaleDataProvider = module.InstanceFor<LookupAllCropDataProvider>(LookupAllCropDataProvider.Description);
			BusinessResult bResult;

			_lookupCropLocaleDataProvider.GetEntities(filter, out bResult);


			// The returned result comes from the batched substance and unit loads.
			return loadingManager.LoadEntities();
		}

		/// <summary>
		/// Evènement lever lorsque l'utilisateur sélectionne un élément dans le DropButton
		/// pour AddFromReferential(et aussi pour CreateFromEntity)
		/// </summary>
		/// <param name="sender">objet emetteur de l'évènement</param>
		/// <param name="e">Evènement argument contenant les données</param>
		private void UINotifier_Notified(object sender, FooterNotifierEventArgs e)
		{
			if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
			{
				switch (e.NotifierLevel)
				{
					// Lets the footer go ahead with disabling an entity.
					case FooterNotifierLevel.DisableEntity:
						e.CanExecute = true;
						break;

					// A crop created or added from the referential through the footer is put
					// straight onto the current ceiling.
					case FooterNotifierLevel.EntityAdded:
						AddCrop(e.AddedEntityId);
						break;

					default:
						break;
				}
			}
		}

		private void AddCrop(Guid cropId)
		{
			if (CurrentItems.CurrentItem != null)
			{
				// Holds the crops of the existing ceilings plus the crop just added.
				HashSet<Guid?> notDisplayedCropIds = new HashSet<Guid?>();
				notDisplayedCropIds.UnionWith(CurrentItems.CurrentItem.Ceilings.Select(item => item.CropId)); // #269972 04/10/2010 OPTI (on ne recharge plus tt depuis le serveur)
				notDisplayedCropIds.Add(cropId);

				// The cached crop list is invalidated so the next request reloads it, including
				// the crop just added from the footer.
				this.InstanceFor<LookupAllCropDataProvider>(LookupAllCropDataProvider.Description).Invalidate();

				var filter = new LookupAllCropFilter
				{
					LoadingLevel = LoadingLevel.FilteredLoad,
					DataKinds = DataKinds.Operational,
					NotDisplayedCropIds = new List<Guid?>()
				};
				BusinessResult _bResult;
				this.InstanceFor<LookupAllCropDataProvider>(LookupAllCropDataProvider.Description).GetEntities(filter, out _bResult);

				CheckBusinessResult(_bResult);

				// Assigns the crop picked in the footer to the ceiling being edited. The edit is
				// wrapped in BeginEdit/EndEdit so the change is committed on that ceiling.
				CurrentItems.CurrentItem.Ceilings.CurrentItem.BeginEdit();
				CurrentItems.CurrentItem.Ceilings.CurrentItem.CropId = cropId;
				CurrentItems.CurrentItem.Ceilings.CurrentItem.EndEdit();
			}
		}

		/// <summary>
		/// Initialise le filtre de la lookup des noms de matière active. Ceci doit avoir lieu à l'initialisation de la lookup pour
		/// garantir que le filtre ne soit pas effacé quand il reste un seul élément dans la liste filtrée.
		/// </summary>
		/// <param name="sender">Emetteur</param>
		/// <param name="e">Envoi d'évènement</param>
		private void LookupActiveSubstanceName_Initialize(object sender, InitializeLookupModuleEventArgs<LookupActiveSubstanceFilter> e)
		{
			// The name filter is set up only when a substance is selected. SelectedKeys is
			// recreated each time, so earlier selections do not carry over.
			if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				e.Params.DataKinds = DataKinds.Referential;
				e.Params.SelectedKeys = new HashSet<Guid>();

				// Effectue le filtrage
				if (e.FilterParams != null)
				{
					e.Params.FilterValue = e.FilterParams.Criteria.ToString();
					e.Params.LoadingLevel = LoadingLevel.Specific;
				}
				else
				{
					e.Params.LoadingLevel = LoadingLevel.FilteredLoad;

					if (CurrentItems != null
						&& CurrentItems.CurrentItem != null
						&& !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ReferentialActiveSubstanceId))
					{
						e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.ReferentialActiveSubstanceId.Value);
					}
				}

				// Whether the filter is enabled depends on the current item and its referential
				// id.
				e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.ReferentialActiveSubstanceId);
			}
		}

		/// <summary>
		/// Initialise le filtre de la lookup des matières actives de référentiel.
		/// </summary>
		/// <param name="sender">Emetteur</param>
		/// <param name="e">Envoi d'évènement</param>
		private void LookupReferentialActiveSubstance_Initialize(object sender, InitializeLookupModuleEventArgs<LookupActiveSubstanceFilter> e)
		{
			// Only referential substances are offered here, and typed text is searched as a code.
			e.Params.DataKinds = DataKinds.Referential; // #33314 MAJ (il est impossible de rentrer une réf ds le champ)

			// Effectue le filtrage
			if (e.FilterParams != null)
			{
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.LoadingLevel = LoadingLevel.Specific;// #33314 MAJ (le code va être saisi)
			}
			else
			{
				e.Params.LoadingLevel = LoadingLevel.FilteredLoad;
			}
		}

		/// <summary>
		/// Lancée de l'enregistrement.
		/// </summary>
		/// <param name="sender">Emetteur.</param>
		/// <param name="e">Envoi d'évènement.</param>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			BusinessResult businessResult = new BusinessResult();
			DataChangedNotifierEventArgs notifierArgs = new DataChangedNotifierEventArgs();

			// Only one action runs per save, and pending deletions take precedence over an add or
			// update of the current item. When nothing is deleted, added or modified, the result
			// stays a new empty BusinessResult.
			if (DeletedEntities.Any())
			{
				// suppression
				businessResult = new ActiveSubstanceDeleteManager(this).TryDeleteEntities();
				notifierArgs.Action = StateContextInfoLevel.Deleted;
			}
			else if (CurrentItems.CurrentItem.IsAdded)
			{
				// Ajout
				businessResult = ServiceProviderHelper<IInputActiveSubstanceService>.Instance.AddActiveSubstance(CurrentItems.CurrentItem.Entity);
				notifierArgs.Action = StateContextInfoLevel.Added;
			}
			else if (CurrentItems.CurrentItem.IsModified)
			{
				// Mise à jour
				businessResult = ServiceProviderHelper<IInputActiveSubstanceService>.Instance.UpdateActiveSubstance(CurrentItems.CurrentItem.Entity);
				notifierArgs.Action = StateContextInfoLevel.Modified;
			}

			// besoin pour changer le BusinessState de la fiche
			e.Success = businessResult.IsSuccess;

			if (e.Success)
			{
				// Notification du changement des données pour les visualisations en vue d'un rafraîchissement
				InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(SupplyDataChangedNotifierDescriptions.ActiveSubstanceDataChangedNotifierDescription).Notify(notifierArgs);
			}

			CheckBusinessResult(businessResult);
		}

		/// <summary>
		/// Évènement levé lors de l'appel à UIListModuleManager.DeleteAsync(), s'il y a des entités ActiveSubstance
		/// dans l'état IsDeleted, IsSubmitted ou IsValid.
		/// </summary>
		/// <param name="sender">Sender de l'évènement.</param>
		/// <param name="e">Envoi d'évènement.</param>
		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ActiveSubstanceView> e)
		{
			// The confirmation text comes from the delete manager that also performs the deletion
			// at save time.
			e.Message = new ActiveSubstanceDeleteManager(this).GetDeleteRequestMessage(false);
		}

		#endregion
	}
}
#endregion
