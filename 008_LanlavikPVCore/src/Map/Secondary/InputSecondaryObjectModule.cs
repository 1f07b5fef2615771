namespace Lanlavik.PV.Core.Map.Secondary
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.IC.Common;
    using Lanlavik.IC.Common.Collections;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.IC.Core;
    using Lanlavik.IC.Core.Tools;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Secondary;
    using Lanlavik.PV.Common.Parcel;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Map.Representation;
    using Lanlavik.PV.Core.Map.Spreading;
    using Lanlavik.PV.Core.Map.UIMapForm;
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
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

    /// <summary>
    /// Le module de la saisie des objets secondaires.
    /// <para>
    /// Pour obtenir une instance privée du module :
    /// 
    ///       <para>
    ///           <code>
    ///               InputSecondaryObjectModule secondaryObject = InstanceFor{ISecondaryObject};
    ///           </code>
    ///       </para>
    ///       Pour obtenir une instance d'un module déclaré en scope Data :
    /// 
    ///       <para>
    ///           <code>
    ///               InputSecondaryObjectModule secondaryObject = InstanceForData{ISecondaryObject};
    ///           </code>
    ///       </para>
    /// 
    ///       Pour obtenir la seul instance authorisée d'un module déclaré en scope Application :
    /// 
    ///       <para>
    ///           <code>
    ///               InputSecondaryObjectModule secondaryObject = InstanceForApplication{ISecondaryObject};
    ///           </code>
    ///       </para>
    /// </para>
    /// </summary>
    public class InputSecondaryObjectModule : PVModule<SecondaryObject, InputSecondaryObject.SecondaryObjectView>
    {
        private SecondaryObjectFilter _secondaryObjectFilter;

        /// <summary>
        /// Map description.
        /// </summary>
        internal static readonly ObjectDescription<InputSecondaryObjectModule> MapDescription = new ObjectDescription<InputSecondaryObjectModule>(ObjectScope.Private);

        /// <summary>
        /// Obtient les identifiants des éléments sélectionnés.
        /// </summary>
        /// <returns>La liste des identifiants sélectionnés.</returns>
        public override List<Guid> GetSelectedIds()
        {
            var selectedIds = new List<Guid>();
            if (!EnumerableHelper.IsNullOrEmpty(CurrentItems.SelectedItems))
            {
                foreach (InputSecondaryObject.SecondaryObjectView item in CurrentItems.SelectedItems)
                {
                    selectedIds.Add(item.Id);
                }
            }

            return selectedIds;
        }

        /// <summary>
        /// Obtient le concept des éléments sélectionnés.
        /// </summary>
        /// <returns>Le concept.</returns>
        public override Concept GetSelectedConcept()
        {
            if (IsMapMode)
            {
                return Concept.MapObject;
            }

            return Concept.SecondaryObject;
        }

        /// <summary>
        /// Filtre de la recherche.
        /// </summary>
        public SecondaryObjectFilter SecondaryObjectFilter
        {
            get
            {
                // The filter is created lazily, so the getter never returns null, while the setter
                // accepts null and the next read then creates a fresh filter.
                if (_secondaryObjectFilter == null)
                {
                    _secondaryObjectFilter = new SecondaryObjectFilter();
                }

                return _secondaryObjectFilter;
            }

            set
            {
                if (_secondaryObjectFilter == value)
                {
                    return;
                }

                _secondaryObjectFilter = value;
            }
        }

        /// <summary>
        /// Obtient le libellé du groupe d'exploitation
        /// </summary>
        public string FarmGroupLabel
        {
            get
            {
                // The label is computed once and cached, so a later change of rights does not
                // change it.
                if (_farmGroupLabel == null)
                {
                    // Si on a les droits sur le groupe d'exploitation
                    if (FunctionManager.Instance.GetFunction("19") != null &&
                        FunctionManager.Instance.GetFunction("19").RightType == RightType.Write &&
                        FunctionManager.Instance.GetFunction("127") != null &&
                        FunctionManager.Instance.GetFunction("127").RightType == RightType.Write)
                    {
                        _farmGroupLabel = ApplicationResources.Instance.GetString("Core.Map.Secondary.SecondaryObject.FarmGroup");
                    }
                    else
                    {
                        _farmGroupLabel = ApplicationResources.Instance.GetString("Core.Map.Secondary.SecondaryObject.Farm");
                    }
                }

                return _farmGroupLabel;
            }
        }

        /// <summary>
        /// Obtient ou définit les DefaultFilter.
        /// </summary>
        public override DefaultFilterSettings DefaultFilter
        {
            get
            {
                return SecondaryObjectFilter.DefaultFilterSettings;
            }

            set
            {
                SecondaryObjectFilter.DefaultFilterSettings = value;
            }
        }

        /// <summary>
        /// Obtient le type de droit pour la FarmGroup
        /// </summary>
        public RightType FarmGroupOverrideRightType
        {
            get
            {
                // Activation de la colonne Groupe d'exploitation si le client a lié les fonctions TSR 171 (Modifier les objets de tous les groupes TSR) à un droit RW
                // si le client n'a pas les droits en RW, alors on bloque.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.TransferSlurryRecovery &&
                    FunctionManagerClientHelper.GetUserThirdUserKind(FunctionManager.Instance) == ThirdUserKind.FarmProducer &&
                    LookupActiveSheet.RightLinkLevel == RightLinkLevel.FarmGroupTSR)
                {
                    if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.AgronomicSurface ||
                        LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.AgronomicSurfaceTSR)
                    {
                        // Function 171 is read without a null check, unlike functions 19 and 127
                        // in FarmGroupLabel.
                        if (FunctionManager.Instance.GetFunction("171").RightType > RightType.ReadOnly)
                        {
                            return RightType.Write;
                        }
                    }

                    return RightType.ReadOnly;
                }

                return RightType.Invisible;
            }
        }

        /// <summary>
        /// Obtient le type de droit par défaut de l'ecran
        /// </summary>
        public RightType DefaultOverrideRightType
        {
            get
            {
                // The default right follows the function attached to the active sheet. Anything
                // above read-only counts as write.
                string functionId = UIMapHelper.GetFunctionId(LookupActiveSheet);

                // ReSharper disable RedundantNameQualifier
                if (FunctionManager.Instance.GetFunction(functionId).RightType > RightType.ReadOnly)
                // ReSharper restore RedundantNameQualifier
                {
                    return RightType.Write;
                }

                return RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public InputSecondaryObjectModule()
            : base(UIModuleBaseOptions.ValidationScopeStable)
        {
            _entitiesCache = new MemoryCache<Guid, SecondaryObject>();
            InitializeViewInstanceEvents();
            InitializeLookupEvents();
            InitializeCurrentItemsPropertyEvents();
            // The width and length fields share one Changing handler enforcing the 0.5 m minimum,
            // while the area has its own 0.25 minimum.
            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);

            // PU 252
            WidthProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double>>(DimensionProperty_Changing);
            WidthProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double>>(WidthProperty_Changed);
            LengthProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double>>(DimensionProperty_Changing);
            LengthProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double>>(LengthProperty_Changed);
            AreaProperty.Changing += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double>>(AreaProperty_Changing);
            AreaProperty.Changed += new EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double>>(AreaProperty_Changed);
        }

        #region properties, members

        /// <summary>
        /// FarmGroup lable.
        /// </summary>
        private string _farmGroupLabel;

        private MemoryCache<Guid, SecondaryObject> _entitiesCache;

        /// <summary>
        /// Unité de la surface configurée dans les préférences utilisateurs pour la couverture culturale
        /// </summary>
        private LookupUnit _surfaceLookupUnit;
        #endregion

        #region methods

        /// <summary>
        /// Initialisation des événements de la propriété CurrentItems.
        /// </summary>
        private void InitializeCurrentItemsPropertyEvents()
        {
            // Message de demande de suppression.
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

            // Interception de la suppression des éléments.
            CurrentItemsProperty.PreviewDeleteItems += CurrentItemsProperty_PreviewDeleteItems;
        }

        /// <summary>
        /// Récupérer les différentes initialisation des evénements du SecondaryObjectView.SecondaryObjectViewInstance.
        /// </summary>
        private void InitializeViewInstanceEvents()
        {
            // Pour initialiser la valeur des propriétés lors d'une création.
            InputSecondaryObject.SecondaryObjectView.SecondaryObjectViewInstance.SetDefaultValues += SecondaryObjectViewInstance_SetDefaultValues;

            // Validation SecondaryObject.
            InputSecondaryObject.SecondaryObjectView.SecondaryObjectViewInstance.Validating += SecondaryObjectViewInstance_Validating;
        }

        /// <summary>
        /// Intialisation de tous les événements liés aux recherches
        /// </summary>
        private void InitializeLookupEvents()
        {
            // Lookup FarmGroupId
            LookupFarmGroupModule.LookupEvents[InputSecondaryObject.SecondaryObjectView.FarmGroupIdProperty].Initialize += InputSecondaryObjectModule_Initialize;
        }

        /// <summary>
        /// Méthode exécutée quand la suppression des éléments de la sidebar est demandée.
        /// Intercepté pour effectuer le clear de la sélection.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Preview delete items event arguments.</param>
        private void CurrentItemsProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<InputSecondaryObject.SecondaryObjectView> e)
        {
            // Suppression classique de la sidbebar ou bien suppression cause cut-union etc...
            if (!CurrentItems.CurrentItem.IsCancelingEdit &&
                !IsCutting &&
                !IsMerging &&
                !e.Handled &&
                e.DeleteItems.Count > 0)
            {
                BusinessResult businessResult;
                // Deletion is attempted through the delete manager, which marks the event handled
                // when it succeeds. Violations are thrown only when it did not handle the
                // deletion.
                e.Handled = new SecondaryObjectDeleteManager(e.DeleteItems, MapCategorySheetView.LookupSheet.RightLinkLevel).TryDeleteEntities(out businessResult);
                if (e.Handled)
                {
                    return;
                }

                if (businessResult.HasViolations())
                {
                    ThrowBusinessResult(businessResult);
                }
            }
        }

        /// <summary>
        /// Validating sur l'entité SecondaryObject
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Validating.</param>
        private void SecondaryObjectViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<SecondaryObject, InputSecondaryObject.SecondaryObjectView> e)
        {
            var businessResult = new BusinessResult();
            new SecondaryObjectRule().CheckSecondaryObject(e.EntityView.UpdatingEntity, MapCategorySheetView.LookupSheet.RightLinkLevel, businessResult);
            if (businessResult.HasViolations())
            {
                e.BusinessResult.Merge(businessResult);
            }
        }

        private void InputSecondaryObjectModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            // Filtre complexe du composant de recherche.
            if (e.FilterParams != null)
            {
                // On met le chargement au niveau filtré pour pouvoir rechercher dans toutes les raisons sociales disponibles.
                e.Params.LoadingLevel = LoadingLevel.Filtered;
                // With complex criteria present, loading switches to the filtered level so the
                // search covers every available name.
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.LoadOnDemand)
            {
                // Chargement sur le niveau minimal. 
                e.Params.LoadingLevel = LoadingLevel.Minimal;
            }

            // The lookup is always restricted to the farm groups of the default filter, whatever
            // the trigger.
            e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds;

            // Pré chargement de l'élément courant.
            if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.FarmGroupId.IsNullOrEmpty())
            {
                // The current item's farm group is preselected so the lookup can show it even when
                // it falls outside the loaded level.
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.FarmGroupId.Value };
            }
        }

        /// <summary>
        /// Méthode exécutée quand SecondaryObjectView.SecondaryObjectViewInstance passe dans l'état set default values. 
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Entity instance property set default values event arguments.</param>
        private void SecondaryObjectViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<SecondaryObject, InputSecondaryObject.SecondaryObjectView> e)
        {
            Guid? defaultFarmGroupId = null;
            // A default farm group is proposed only when the sheet is linked at FarmGroupTSR
            // level. Otherwise InitializeDefaultValues receives null.
            if (LookupActiveSheet.RightLinkLevel == RightLinkLevel.FarmGroupTSR)
            {
                defaultFarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(SecondaryObjectFilter.DefaultFilterSettings);
            }

            new SecondaryObjectRule().InitializeDefaultValues(e.NewEntity, defaultFarmGroupId, CurrentObjectBusinessKindToAdd);
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            var businessResult = new BusinessResult();
            // While the move tool is active, only the moved geometries are saved, and deletions,
            // additions and updates are skipped.
            if (MoveTool != null)
            {
                SaveMoveGeometries(businessResult);
            }
            else
            {
                // Delete list
                if (DeletedEntities.Count > 0)
                {
                    // Only deletions caused by a cut or a merge are sent from here. Plain
                    // deletions go through the delete path, so sending them here too would delete
                    // them twice.
                    if (IsCutting || IsMerging)
                    {
                        // On traite pas ici les simples suppressions, elles sont dans le "Manager_DeleteExecuted"
                        var filter = new SecondaryObjectFilter();
                        filter.RespectThreshold = false;
                        filter.SheetRightLinkLevel = MapCategorySheetView.LookupSheet.RightLinkLevel;
                        filter.Ids = new HashSet<Guid>(DeletedEntities.Select(item => item.Id));
                        businessResult.Merge(ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Delete(filter));
                    }
                }

                List<SecondaryObjectMapObject> added = GetAdded();
                // Each step runs only if every previous step produced no violation, so a failed
                // delete prevents the add and a failed add prevents the update.
                if (!businessResult.HasViolations() && added.Any())
                {
                    businessResult.Merge(ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Add(added, MapCategorySheetView.LookupSheet.RightLinkLevel));
                }

                // When the modification tool is active, only entities whose map object is among
                // the modified geometries are sent.
                List<SecondaryObjectMapObject> modified = GetModified(PVMapEngine.ActiveTool is ModificationTool);
                if (!businessResult.HasViolations() && modified.Any())
                {
                    businessResult.Merge(ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Update(modified, MapCategorySheetView.LookupSheet.RightLinkLevel));
                }

                // Si le l'ecran est découpé en volet virtuel, on refraichit le cache
                if (!businessResult.HasViolations() && MapCategorySheetView.LookupSheet.SheetBusinessKind.IsVirtualSheet == 1)
                {
                    RefreshEntitiesCache(added.Concat(modified).Select(item => item.SecondaryObject));
                }
            }

            e.Success = !businessResult.HasViolations();
            if (e.Success)
            {
                var mapObjectIds = new List<Guid>();
                // Entities whose MapObjectId is empty have no geometry, so they are left out of
                // the map aspect and label refresh.
                mapObjectIds.AddRange(AddedEntities.Where(field => field.MapObjectId != Guid.Empty).Select(field => field.MapObjectId));
                mapObjectIds.AddRange(ModifiedEntities.Where(field => field.MapObjectId != Guid.Empty).Select(field => field.MapObjectId));
                RefreshMapAspects(mapObjectIds);
                RefreshLabels(mapObjectIds);
                RefreshLegend();
            }
            else
            {
                // Gestion d'erreur de sauvegarde
                CheckBusinessResult(businessResult);
                // After a failed save the pending edit is cancelled once the errors have been
                // reported.
                CancelEdit();
            }
        }

        /// <summary>
        /// Obtient le titre de l'écran lorsque l'on est en mode AddOrInsert.
        /// (Ecran d'ajout d'une objet secondaire).
        /// </summary>
        /// <value>
        /// Titre.
        /// </value>
        public override string TitleAddId
        {
            get
            {
                return "Core.Map.Secondary.SecondaryObject.TitleAdd";
            }
        }

        /// <summary>
        /// Obtient le titre de l'écran lorsque l'on est en mode Modification
        /// </summary>
        /// <value>
        /// Titre.
        /// </value>
        public override string TitleModificationId
        {
            get
            {
                return "Core.Map.Secondary.SecondaryObject.TitleModification";
            }
        }

        /// <summary>
        /// Méthode exécutée lors d'une sélection par carto
        /// </summary>
        /// <param name="e">Un <see cref="Lanlavik.IC.Core.Tools.SelectEventArgs"/> contenant les informations sur la sélection</param>
        public override void MapSelectionChanged(SelectEventArgs e)
        {
            // During a merge the map selection changes as the source objects are removed, and
            // those changes must not alter the sidebar selection.
            if (IsMerging)
            {
                return;
            }

            // On a non-virtual sheet every entity is already loaded, so selection only has to be
            // synchronised with the list.
            if (MapCategorySheetView.LookupSheet.SheetBusinessKind.IsVirtualSheet == 0)
            {
                var unselectMapObjectViews = GetIMapObjectViews(e.IdsUnselect).ToList();
                var selectMapObjectViews = GetIMapObjectViews(e.IdsSelect).ToList();
                CurrentItems.UpdateSelection(selectMapObjectViews, unselectMapObjectViews);
            }
            else
            {
                // Récupération des object non présent dans le cash
                List<Guid> ids = e.IdsSelect.Where(id => !_entitiesCache.Contains(id)).ToList();
                LoadEntitesCache(ids);
                ((UIModuleManager)Manager).SaveExecutedDefault(this);
                // The view is rebuilt from the engine's full selection rather than from IdsSelect,
                // so previously selected objects stay listed.
                LoadDataFromEntitiesCache(MapEngine.Content.Selection.Select(item => item.Id));
                CurrentItems.SelectAll();
            }
        }

        /// <summary>
        /// Méthode exécutée lors d'un clic sur la carte
        /// </summary>
        /// <param name="e">Evenement de clic carto</param>
        /// <param name="isDblClick">Si c'est un doucle clic</param>
        public override void MapClicked(Lanlavik.IC.Core.Tools.ToolSelect.ClickEventArgs e, bool isDblClick)
        {
            // On a virtual sheet a click hitting several objects needs all of them in the list
            // before the base handling runs. A single hit is left to the base class.
            if (MapCategorySheetView.LookupSheet.SheetBusinessKind.IsVirtualSheet == 1 && e.Ids.Count > 1)
            {
                // Récupération des object non présent dans le cash
                List<Guid> ids = e.Ids.Where(id => !_entitiesCache.Contains(id)).ToList();
                LoadEntitesCache(ids);
                LoadDataFromEntitiesCache(e.Ids);
                InitDicMapObjectView();
            }

            base.MapClicked(e, isDblClick);
        }

        /// <summary>
        /// Charge les entités depuis les services.
        /// </summary>
        private void LoadEntitesCache(List<Guid> mapObjectIds)
        {
            // On charge ce qu'il faut charger.
            if (mapObjectIds.Count == 0)
            {
                return;
            }

            // crée un clone du filtre
            var filter = new SecondaryObjectFilter();
            filter.SheetId = MapCategorySheetView.LookupSheet.Id;
            filter.SheetRightLinkLevel = MapCategorySheetView.LookupSheet.RightLinkLevel;
            filter.RespectThreshold = false;

            // Chargement progressif des sections à charger sur une liste de 100 éléments.
            string message = ApplicationResources.Instance.GetString("Core.Map.Secondary.SecondaryObject.LoadingMessage");
            // The wait window is shown only once the number of ids exceeds
            // NumberMaximumBeforeWaiting. Smaller loads run without it.
            using (var wait = new Wait(mapObjectIds.Count, message, mapObjectIds.Count > BusinessConstant.NumberMaximumBeforeWaiting))
            {
                int count = 0;
                // Ids are sent to the service in batches of at most
                // MaximumItemsExportedForOneQuery. With a batch size of 100, 250 ids take three
                // calls of 100, 100 and 50, and the bar advances to 100, 200, 250.
                foreach (var packIds in mapObjectIds.Batch(BusinessConstant.MaximumItemsExportedForOneQuery))
                {
                    filter.MapFilter.MapObjectIds = packIds.ToList();
                    var businessResult = ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Load(filter);
                    CheckBusinessResult(businessResult);

                    if (filter.SheetRightLinkLevel == RightLinkLevel.FarmGroupTSR)
                    {
                        // On crée un filtre qui sert uniquement à charger les FarmGroup des SecondaryObject. 
                        LookupFarmGroupFilter farmGroupFilter = new LookupFarmGroupFilter();
                        // With the FarmGroupTSR link level, the farm groups referenced by the
                        // batch are loaded at Light level. The result is only checked for errors
                        // and is not kept here.
                        farmGroupFilter.IdsToLoad = new HashSet<Guid>(businessResult.Value.Where(item => item.FarmGroupId.HasValue).Select(item => item.FarmGroupId.Value));
                        farmGroupFilter.LoadingLevel = LoadingLevel.Light;
                        BusinessResult<IEnumerable<LookupFarmGroup>> result = InstanceFor<LookupFarmGroupDataProvider>().GetEntities(farmGroupFilter);
                        CheckBusinessResult(result);
                    }

                    foreach (var item in businessResult.Value)
                    {
                        // Entries are keyed by MapObjectId, not by the entity Id, because
                        // selection and click events carry map object ids.
                        _entitiesCache.Add(item.MapObjectId, item);
                    }

                    count += filter.MapFilter.MapObjectIds.Count;
                    wait.Position = Math.Min(count, mapObjectIds.Count);
                }
            }
        }

        /// <summary>
        /// Rafraichit les entites du cache.
        /// </summary>
        private void RefreshEntitiesCache(IEnumerable<SecondaryObject> items)
        {
            foreach (var item in items)
            {
                // The entry is removed first so that Add does not meet an existing key. After a
                // save the cache then holds the saved version of each added or modified object.
                if (_entitiesCache.Contains(item.MapObjectId))
                {
                    _entitiesCache.Remove(item.MapObjectId);
                }

                _entitiesCache.Add(item.MapObjectId, item);
            }
        }

        /// <summary>
        /// Charge les données depuis le cache.
        /// </summary>
        private void LoadDataFromEntitiesCache(IEnumerable<Guid> mapObjectIds)
        {
            var secondaryObjects = new List<SecondaryObject>();
            foreach (Guid mapObjectId in mapObjectIds)
            {
                SecondaryObject item;
                // Ids that have no cache entry, for example because the service did not return
                // them, are silently left out of the view.
                if (_entitiesCache.TryGetValue(mapObjectId, out item))
                {
                    secondaryObjects.Add(item);
                }
            }

            CurrentEntities.LoadFrom(secondaryObjects);
            InitDicMapObjectView();

            // Clean du cache tous les éléments antérieurs à 1 min.
            _entitiesCache.RemoveOlder(DateTime.UtcNow - TimeSpan.FromMinutes(1));
        }

        private List<SecondaryObjectMapObject> GetAdded()
        {
            List<SecondaryObjectMapObject> added = new List<SecondaryObjectMapObject>();
            if (AddedEntities.Count > 0)
            {
                Dictionary<Guid, PVMapObject> mapObjects = GetAddedMapObjects().ToDictionary(item => item.Id);
                added = AddedEntities.Select(item => new SecondaryObjectMapObject() { SecondaryObject = item, MapObject = mapObjects[item.MapObjectId] }).ToList();
                foreach (var item in added)
                {
                    item.MapObject.ObjectBusinessKindId = item.SecondaryObject.ObjectBusinessKindId;
                }
            }

            return added;
        }

        private List<SecondaryObjectMapObject> GetModified(bool onlyGeometryModified)
        {
            List<SecondaryObjectMapObject> modified = new List<SecondaryObjectMapObject>();
            if (ModifiedEntities.Count > 0)
            {
                Dictionary<Guid, PVMapObject> mapObjects = GetModifiedMapObjects().ToDictionary(item => item.Id);
                modified = new List<SecondaryObjectMapObject>(ModifiedEntities.Count);
                foreach (var item in ModifiedEntities)
                {
                    var secondaryObjectMapObject = new SecondaryObjectMapObject();
                    secondaryObjectMapObject.SecondaryObject = item;
                    PVMapObject pvmapObject;
                    mapObjects.TryGetValue(item.MapObjectId, out pvmapObject);
                    secondaryObjectMapObject.MapObject = pvmapObject;
                    if (onlyGeometryModified)
                    {
                        // Dans le cas où on effectue qu'une modification de géometrie on envoi uniquement le PVMapObject du SecondaryObject modifié.
                        if (secondaryObjectMapObject.MapObject != null)
                        {
                            modified.Add(secondaryObjectMapObject);
                        }
                    }
                    else
                    {
                        modified.Add(secondaryObjectMapObject);
                    }
                }
            }

            return modified;
        }

        /// <summary>
        /// Méthode de chargement des données.
        /// </summary>
        public void LoadData()
        {
            BeforeLoadData();
            SecondaryObjectFilter.SheetId = MapCategorySheetView.LookupSheet.Id;
            SecondaryObjectFilter.SheetRightLinkLevel = MapCategorySheetView.LookupSheet.RightLinkLevel;
            // The cache is keyed by map object id and belongs to the previous sheet, so it is
            // emptied before any reload.
            _entitiesCache.Clear();
            // Only non-virtual sheets are loaded in full here. Virtual sheets start empty and are
            // filled from the cache as the user selects or clicks objects on the map.
            if (MapCategorySheetView.LookupSheet.SheetBusinessKind.IsVirtualSheet == 0)
            {
                var resultLoad = new BusinessResult();
                var filter = (SecondaryObjectFilter)SecondaryObjectFilter.Clone();
                filter.RespectThreshold = false;
                BusinessResult<int> businessResultCount = ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Count(filter);
                resultLoad.Merge(businessResultCount);

                // The count above was taken with RespectThreshold off so it covers every object.
                // Paging is then done with the threshold on, starting from an empty cursor.
                filter.RespectThreshold = true;
                filter.LastLoadedId = Guid.Empty;
                var secondaryObjects = new List<SecondaryObject>();

                string message = ApplicationResources.Instance.GetString("Core.Map.Secondary.SecondaryObject.LoadingMessage");
                using (Wait wait = new Wait(businessResultCount.Value, message, true))
                {
                    while (true)
                    {
                        var businessResultLoad = ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Load(filter);
                        resultLoad.Merge(businessResultLoad);

                        // An empty page is the only stop condition. The count obtained earlier
                        // sizes the progress bar and does not bound the loop.
                        if (businessResultLoad.Value.Count == 0)
                        {
                            break;
                        }

                        secondaryObjects.AddRange(businessResultLoad.Value);
                        // Loading pages by keyset: the service returns the page after
                        // LastLoadedId, so the id of the last entity received becomes the cursor
                        // for the next call. The loop ends only when a page comes back empty, so a
                        // service that ignores the cursor would loop forever.
                        filter.LastLoadedId = secondaryObjects[secondaryObjects.Count - 1].Id;
                        // The count can be smaller than what is actually loaded if rows were added
                        // between the two calls, so the position is clamped to the bar's maximum.
                        // For example, 1 050 loaded against a count of 1 000 shows 1 000.
                        wait.Position = Math.Min(secondaryObjects.Count, businessResultCount.Value);
                    }
                }

                // Entities reach the view only when every count and page result passed. On any
                // violation nothing is loaded, even pages that succeeded.
                if (CheckBusinessResult(resultLoad))
                {
                    CurrentEntities.LoadFrom(secondaryObjects);
                }
            }
            else
            {
                CurrentEntities.Clear();
            }

            InitDicMapObjectView();
            if (UnitSettings != null)
            {
                SurfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.PlotSurface);
            }
            else
            {
                SurfaceFormat = string.Empty;
            }
        }

        /// <summary>
        /// Obtient l'unité de la surface configurée dans les préférences utilisateurs pour la couverture culturale
        /// </summary>
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    Guid id = UnitSettings.PlotKindSurfaceUnitCollection.Where(
                        plotKindUnit => plotKindUnit.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.PlotSurface))).Select(
                        plotKindUnit => plotKindUnit.UnitId).First();

                    _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(id);
                }

                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Calcul de la légende associé à ce module
        /// </summary>
        public override void ComputeLegend()
        {
            if (MapEngine == null)
            {
                return;
            }

            UpdateObjectKindLegend();
        }

        /// <summary>
        /// Permet d'obtenir une entité sans valeur de clef
        /// </summary>
        /// <param name="mapObject">The map objet</param>
        /// <param name="cuttingEntity">Entity of the cutting element </param>
        /// <returns>
        /// Le clone de l'entité
        /// </returns>
        protected override SecondaryObject GetCutEntity(GeoObject mapObject, SecondaryObject cuttingEntity)
        {
            SecondaryObject entity = CloneableManager.DeepCopy(cuttingEntity);
            entity.Id = Guid.NewGuid();
            entity.MapObjectId = mapObject.Id;
            return entity;
        }

        /// <summary>
        /// Permet de gérer une demande de suppression dans le détail ou la sidebar
        /// </summary>
        /// <param name="sender">la source</param>
        /// <param name="e">les param pour la demande de message</param>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputSecondaryObject.SecondaryObjectView> e)
        {
            e.Message = new SecondaryObjectDeleteManager((UIListModule<SecondaryObject, InputSecondaryObject.SecondaryObjectView>)this, MapCategorySheetView.LookupSheet.RightLinkLevel).GetDeleteRequestMessage();
        }

        /// <summary>
        /// Permet de fusionner les elements selectionnes de la SideBar <see cref="UIListModule{T,U}.CurrentItems"/>
        /// </summary>
        public override void Merge()
        {
            // A merge needs at least two selected items. With one or none it does nothing.
            if (CurrentItems != null && CurrentItems.SelectedItems.Count > 1)
            {
                InputSecondaryObject.SecondaryObjectView newItem;

                // Gestion du pointeur souris
                // try for the wait pointer
                try
                {
                    // première action, mise du pointer en mode "Sablier"
                    Hourglass.StartWait();

                    var businessResult = new BusinessResult();

                    // On copie la selection pour ne pas modifier la selection etant mise à jour lors de la suppression des items
                    var selectedItemsBeforeMerge = CurrentItems.SelectedItems.ToList();
                    // The merged object takes the farm group of the first selected item and the
                    // business kind of the first copied item. The business check just below
                    // verifies that the items can be merged together.
                    Guid? fgId = CurrentItems.SelectedItems.Select(item => item.FarmGroupId).First();
                    CurrentObjectBusinessKindToAdd = selectedItemsBeforeMerge.First().ObjectBusinessKind;
                    CheckMergeBusinessConstraints(businessResult, selectedItemsBeforeMerge);
                    if (businessResult.HasViolations())
                    {
                        ThrowBusinessResult(businessResult);
                        return;
                    }

                    // The union tool merges the selected geometries and returns the id of the new
                    // map object. It is called only after the business check has passed.
                    Guid mapObjectId = CheckMergeGeoConstraints(businessResult);
                    if (businessResult.HasViolations())
                    {
                        ThrowBusinessResult(businessResult);
                        return;
                    }

                    // Création de l'objet saisie.   
                    newItem = CurrentItems.Add();
                    new SecondaryObjectRule().InitializeDefaultValues(newItem.Entity, fgId, CurrentObjectBusinessKindToAdd);
                    // On lui affecte la geometrie du nouvel item
                    newItem.MapObjectId = mapObjectId;
                    newItem.MapObjectIdOnEntity = mapObjectId;

                    var objs = selectedItemsBeforeMerge.Select(item => item.Comment).Where(item => !String.IsNullOrWhiteSpace(item));
                    newItem.Comment = string.Join("\n", objs);
                    // The merged comment is made of the non-blank source comments, one per line,
                    // cut to 2 000 characters.
                    newItem.Comment = newItem.Comment.Substring(0, Math.Min(newItem.Comment.Length, 2000));
                    string nameObj = string.Empty;
                    double maxArea = 0.0;
                    // The merged object takes the name of the largest source. On equal areas the
                    // first item in selection order wins, because the comparison is strict.
                    foreach (InputSecondaryObject.SecondaryObjectView obj in selectedItemsBeforeMerge)
                    {
                        // Une surface à 0 est possible dans le cas où l'on saisie des objets secondaires sur une unité de Surface Agronomique.
                        if (obj.Area > maxArea)
                        {
                            nameObj = obj.Name;
                            maxArea = obj.Area;
                        }
                    }

                    // Si les surface est 0, on prend par defaut le 1er nom
                    if (maxArea == 0.0)
                    {
                        nameObj = selectedItemsBeforeMerge.OrderBy(obj => obj.Name).First().Name;
                    }

                    newItem.Name = nameObj;

                    // suppression selon selection de la sidebar
                    foreach (var deleteItem in selectedItemsBeforeMerge)
                    {
                        CurrentItems.Remove(deleteItem);
                    }
                }
                finally
                {
                    // stop du sablier
                    Hourglass.StopWait();
                }

                // déplacement sur l'elément courant de la liste.
                CurrentItems.MoveCurrentTo(newItem);

                // Seul pour ce comportement => dans le cadre de la saisie d'une surface agronomique
                if (CurrentModule.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.AgronomicSurface ||
                    CurrentModule.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.AgronomicSurfaceTSR)
                {
                    // On agronomic surface sheets, the merge is saved directly unless the user
                    // must pick among several farm groups, in which case the form opens.
                    if (CurrentModule.LookupActiveSheet.RightLinkLevel == RightLinkLevel.FarmGroupTSR && DefaultFilter.FarmGroupIds.Count > 1)
                    {
                        OpenModale();
                    }
                    else
                    {
                        CurrentModule.Save(true);
                    }
                }
                else
                {
                    OpenModale();
                }
            }
        }

        /// <summary>
        /// Vérification de la contingence des objets à fusionner sur la carto
        /// </summary>
        /// <param name="businessResult">résultat de la validation: il aura des ItemViolation remplies si problème</param>
        /// <returns>L'id del a nouvel objet</returns>
        private Guid CheckMergeGeoConstraints(BusinessResult businessResult)
        {
            Guid mapObjectId = Guid.Empty;
            ToolUnion.Results res = ToolManager.Union.Execute(ref mapObjectId);
            
            // Any other union result leaves businessResult unchanged and the returned id is used
            // as is.
            if (res == ToolUnion.Results.BadGeometry)
            {
                businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.BlockingError, ApplicationResources.Instance.GetString("Core.Map.Secondary.Message.MergeSecondaryObjectBoxMultiPolygonError"));
            }
            else if (res == ToolUnion.Results.BadTopology)
            {
                businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.BlockingError, ApplicationResources.Instance.GetString("Core.Map.Secondary.Message.MergeSecondaryObjectsBoxSelfTouchPolygonError"));
            }   

            return mapObjectId;
        }

        /// <summary>
        /// Vérification de la contingence des objets à fusionner en saisi
        /// </summary>
        /// <param name="businessResult">résultat de la validation: il aura des ItemViolation remplies si problème</param>
        /// <param name="selectedItemsBeforeMerge">The selected item before merge.</param>
        private static void CheckMergeBusinessConstraints(BusinessResult businessResult, List<InputSecondaryObject.SecondaryObjectView> selectedItemsBeforeMerge)
        {
            SecondaryObjectRule rule = new SecondaryObjectRule();
            if (!rule.CheckSecondaryObjectsToMerge(selectedItemsBeforeMerge.Cast<InputSecondaryObject.SecondaryObjectView>().Select(secondaryObjectView => secondaryObjectView.Entity)))
            {
                businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.BlockingError, ApplicationResources.Instance.GetString("Core.Map.Secondary.Message.MergeSecondaryFarmGroupError"));
            }
        }

        /// <summary>
        /// Permet de savoir si on peut activer l'outil associé à l'enum passée en param
        /// </summary>
        /// <param name="tool">l'enum du type de l'outil</param>
        /// <returns>Vrai, si on peut activer l'outil</returns>
        public override bool CanExecuteTool(MapToolKind tool)
        {
            // Act.Ini des outils
            switch (tool)
            {
                // Circle
                case MapToolKind.MapToolInputCircle:
                    return CanAddMapObject;

                // rectangel
                case MapToolKind.MapToolInputRectangle:
                    return CanAddMapObject;

                // sqaure
                case MapToolKind.MapToolInputSquare:
                    return CanAddMapObject;

                // default
                default:
                    return base.CanExecuteTool(tool);
            }
        }

        /// <summary>
        /// Méthode appelé pour executer un outil
        /// </summary>
        /// <param name="tool">le type de l'outil</param>
        /// <param name="param">des parametres en cas de contexte menu</param>
        public override void ExecuteTool(MapToolKind tool, object param)
        {
            // A context menu passes a MapTool carrying the business kind. Without one, the kind
            // currently chosen for additions is used.
            ObjectBusinessKind objectBusinessKind = param != null ? ((MapTool)param).ObjectBusinessKind : CurrentObjectBusinessKindToAdd;

            // Act.Ini des outils
            switch (tool)
            {
                // Circle
                case MapToolKind.MapToolInputCircle:
                    // The drawing tool starts only if a new map object view could be added first,
                    // because Validate needs the current item's MapObjectId.
                    if (AddIMapObjectView(false, objectBusinessKind))
                    {
                        ToolCircleStart();
                    }

                    break;

                // Rectangel
                case MapToolKind.MapToolInputRectangle:
                    if (AddIMapObjectView(false, objectBusinessKind))
                    {
                        ToolRectangleStart();
                    }

                    break;

                // Square
                case MapToolKind.MapToolInputSquare:
                    if (AddIMapObjectView(false, objectBusinessKind))
                    {
                        ToolSquareStart();
                    }

                    break;

                // default
                default:
                    base.ExecuteTool(tool, param);
                    break;
            }
        }

        /// <summary>
        /// Obtient l'objet outil.
        /// </summary>
        public CircleTool CircleTool { get; private set; }

        /// <summary>
        /// Launch circle tool
        /// </summary>
        private void ToolCircleStart()
        {
            IsDistanceAndAreaLocked = false;

            // Lancement de l'outil
            CircleTool = new CircleTool(CurrentModule);

            // Subscribe on the direction Plugin event
            CircleTool.PropertyChanged += Tool_PropertyChanged;
            CircleTool.Start();
        }

        /// <summary>
        /// Stop circle tool
        /// </summary>
        private void ToolCircleStop()
        {
            CircleTool.Stop();

            // Unsubscribe on the direction Plugin event
            CircleTool.PropertyChanged -= Tool_PropertyChanged;
            CircleTool = null;
        }

        /// <summary>
        /// Obtient l'objet outil.
        /// </summary>
        public RectangleTool RectangleTool { get; private set; }

        /// <summary>
        /// Launch Rectangle tool
        /// </summary>
        private void ToolRectangleStart()
        {
            IsDistanceAndAreaLocked = false;

            // Lancement de l'outil
            RectangleTool = new RectangleTool(CurrentModule);

            // Subscribe on the direction Plugin event
            RectangleTool.PropertyChanged += Tool_PropertyChanged;
            RectangleTool.Start();
        }

        /// <summary>
        /// Stop Rectangle tool
        /// </summary>
        private void ToolRectangleStop()
        {
            RectangleTool.Stop();

            // Unsubscribe on the direction Plugin event
            RectangleTool.PropertyChanged -= Tool_PropertyChanged;
            RectangleTool = null;
        }

        /// <summary>
        /// Obtient l'objet outil.
        /// </summary>
        public SquareTool SquareTool { get; private set; }

        /// <summary>
        /// Launch Square tool
        /// </summary>
        private void ToolSquareStart()
        {
            IsDistanceAndAreaLocked = false;

            // Lancement de l'outil
            SquareTool = new SquareTool(CurrentModule);

            // Subscribe on the direction Plugin event
            SquareTool.PropertyChanged += Tool_PropertyChanged;
            SquareTool.Start();
        }

        /// <summary>
        /// Stop Square tool
        /// </summary>
        private void ToolSquareStop()
        {
            SquareTool.Stop();

            // Unsubscribe on the direction Plugin event
            SquareTool.PropertyChanged -= Tool_PropertyChanged;
            SquareTool = null;
        }

        /// <summary>
        /// Indique si l'outil active peut être annulé
        /// </summary>
        /// <returns>Vrai si l'outil actif peut être annulé</returns>
        public override bool CanCancelLastAction()
        {
            if (CircleTool != null && CircleTool.IsActive)
            {
                return CircleTool.CanCancel();
            }

            if (SquareTool != null && SquareTool.IsActive)
            {
                return SquareTool.CanCancel();
            }

            if (RectangleTool != null && RectangleTool.IsActive)
            {
                return RectangleTool.CanCancel();
            }

            return base.CanCancelLastAction();
        }

        /// <summary>
        /// Annule la dernière action active
        /// </summary>
        public override void CancelLastAction()
        {
            if (CircleTool != null && CircleTool.IsActive)
            {
                CircleTool.Cancel();
                return;
            }

            if (SquareTool != null && SquareTool.IsActive)
            {
                SquareTool.Cancel();
                return;
            }

            if (RectangleTool != null && RectangleTool.IsActive)
            {
                RectangleTool.Cancel();
                return;
            }

            base.CancelLastAction();
        }

        /// <summary>
        /// Annule l'outil actif, s'il n'y a aucun outil actif stop l'edition de la geometrie de l'objet sélectionné.
        /// </summary>
        /// <param name="askConfirmation">
        /// Indique si on affiche ou non un message de confirmation si des modifs sur la carte sont détectées
        /// </param>
        public override void CancelTool(bool askConfirmation)
        {
            // Circle tool
            if (CircleTool != null && CircleTool.IsActive)
            {
                CircleTool.CancelAll();
                ToolCircleStop();
                return;
            }

            // Square tool
            if (SquareTool != null && SquareTool.IsActive)
            {
                SquareTool.CancelAll();
                ToolSquareStop();
                return;
            }

            // Rectangle tool
            if (RectangleTool != null && RectangleTool.IsActive)
            {
                RectangleTool.CancelAll();
                ToolRectangleStop();
                return;
            }

            base.CancelTool(askConfirmation);
        }

        /// <summary>
        /// Permet d'indiquer si l'outil actif peut être validé (passé en état EditSelected)
        /// </summary>
        /// <returns>Vrai si l'outil peut être validé, false sinon</returns>
        public override bool CanValidateTool()
        {
            if (CircleTool != null && CircleTool.CanValidate())
            {
                return true;
            }

            if (SquareTool != null && SquareTool.CanValidate())
            {
                return true;
            }

            if (RectangleTool != null && RectangleTool.CanValidate())
            {
                return true;
            }

            return base.CanValidateTool();
        }

        /// <summary>
        /// Permet de passer un outil en état EditSelected
        /// </summary>
        public override void ValidateTool()
        {
            // Circle tool
            if (CircleTool != null && CircleTool.IsActive)
            {
                CircleTool.Validate(CurrentItems.CurrentItem.MapObjectId);
                ShowModale(MapToolKind.MapToolInputCircle);
                return;
            }

            // Square tool
            if (SquareTool != null && SquareTool.IsActive)
            {
                SquareTool.Validate(CurrentItems.CurrentItem.MapObjectId);
                ShowModale(MapToolKind.MapToolInputSquare);
                return;
            }

            // Rectangle tool
            if (RectangleTool != null && RectangleTool.IsActive)
            {
                RectangleTool.Validate(CurrentItems.CurrentItem.MapObjectId);
                ShowModale(MapToolKind.MapToolInputRectangle);
                return;
            }

            base.ValidateTool();
        }

        /// <summary>
        /// Lancement de l'écran de saisie
        /// </summary>
        /// <param name="mapToolKind">
        /// L'enum du type de l'outil
        /// </param>
        private void ShowModale(MapToolKind mapToolKind)
        {
            IMapObjectView i = GetCurrentMapObjectView();
            ShowModaleEventArgs e = new ShowModaleEventArgs();

            // Pour l'appel du service deporté, il faut passer obligatoirement un catalogue de données serialisée, cela fonctionne uniquement avec les LookupObjectBusinessKind et PlotKind
            LookupObjectBusinessKind lookupObjectBusinessKind = null;
            // The form reached through OnShowModale needs a lookup business kind loaded from the
            // data provider. If the kind cannot be loaded, the drawing is cancelled with a
            // warning.
            if(i.ObjectBusinessKind != null)
            {
                LookupObjectBusinessKindFilter filter = new LookupObjectBusinessKindFilter();
                filter.AllType = true;
                filter.IdsToLoad = new HashSet<Guid> { i.ObjectBusinessKind.Id };
                filter.LoadingLevel = LoadingLevel.Light;
                BusinessResult<IEnumerable<LookupObjectBusinessKind>> result = InstanceFor<LookupObjectBusinessKindDataProvider>().GetEntities(filter);
                CheckBusinessResult(result);
                
                if(result.Value != null && result.Value.Any())
                   lookupObjectBusinessKind = result.Value.First();
            }

            if (i.ObjectBusinessKind == null || lookupObjectBusinessKind == null)
            {
                DialogBox.Warning("Core.Map.Config.SheetBusinessKind.Message.MapObjectDalFKObjectBusinessKind");
                CancelTool(false);
                return;
            }

            // Depending on the business kind, the entry form either opens or the object is saved
            // at once, which counts as a Yes.
            if (i.ObjectBusinessKind != null && ShouldOpenModal(i.ObjectBusinessKind.OpenModalAfterCreated))
            {
                OnShowModale(e);
            }
            else
            {
                i.EndEdit();
                Save(true);
                e.DialogResult = DialogResult.Yes;
            }

            // The tool is always stopped once the object is handled. In recursive mode the same
            // tool restarts after a Yes so the user can keep drawing.
            CancelTool(false);

            if (e.DialogResult == DialogResult.Yes)
            {
                if (IsRecursiveMode)
                {
                    ExecuteTool(mapToolKind, null);
                }

                SelectCarto(new List<Guid>() { CurrentItems.CurrentItem.MapObjectId });
            }
        }


        #region Tool validation
        /// <summary>
        /// Permet de valider une entité en cours de saisie
        /// </summary>
        /// <param name="cultureInfo">le culture info</param>
        /// <returns>renvoi si c'est bon</returns>
        protected override bool ValidateInternal(CultureInfo cultureInfo)
        {
            // While any drawing tool exists, validation of the entry in progress is bypassed.
            if (CircleTool != null || SquareTool != null || RectangleTool != null )
            {
                return true;
            }

            return base.ValidateInternal(cultureInfo);
        }

        #endregion
        #region DistanceAndAreaLock property

        /// <summary>
        /// Fields
        /// The Width property can be used for binding.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<SecondaryObject>>.ViewValueProperty<InputSecondaryObjectModule, double> WidthProperty = new ViewBase<ListOfEntities<SecondaryObject>>.ViewValueProperty<InputSecondaryObjectModule, double>("Width");

        /// <summary>
        /// Fields
        /// The Length property can be used for binding.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<SecondaryObject>>.ViewValueProperty<InputSecondaryObjectModule, double> LengthProperty = new ViewBase<ListOfEntities<SecondaryObject>>.ViewValueProperty<InputSecondaryObjectModule, double>("Length");

        /// <summary>
        /// Fields
        /// The Area property can be used for binding.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<SecondaryObject>>.ViewValueProperty<InputSecondaryObjectModule, double> AreaProperty = new ViewBase<ListOfEntities<SecondaryObject>>.ViewValueProperty<InputSecondaryObjectModule, double>("Area");

        /// <summary>
        /// Rights used to determine whether the DistanceAnd Area can be changed 
        /// </summary>
        private RightType _distanceAndAreaLockRightType = RightType.Write;

        /// <summary>
        /// Gets type of the DistanceAndArea lock right.
        /// </summary>
        public RightType DistanceAndAreaLockRightType
        {
            get
            {
                return _distanceAndAreaLockRightType;
            }

            private set
            {
                if (_distanceAndAreaLockRightType == value)
                {
                    return;
                }

                _distanceAndAreaLockRightType = value;
                RaisePropertyChanged("DistanceAndAreaLockRightType");
            }
        }

        private bool _isDistanceAndAreaLocked = false;

        /// <summary>
        /// Gets or sets a value indicating whether DistanceAndArea is locked.
        /// </summary>
        public bool IsDistanceAndAreaLocked
        {
            get
            {
                return _isDistanceAndAreaLocked;
            }

            set
            {
                if (_isDistanceAndAreaLocked == value)
                {
                    return;
                }

                _isDistanceAndAreaLocked = value;
                // Locking makes the dimension fields read-only and stops the active square or
                // rectangle tool from resizing. Unlocking restores both. Circles are not affected.
                if (value)
                {
                    DistanceAndAreaLockRightType = RightType.ReadOnly;
                    if (SquareTool != null && SquareTool.IsActive)
                    {
                        SquareTool.DoResize = false;
                    }

                    if (RectangleTool != null && RectangleTool.IsActive)
                    {
                        RectangleTool.DoResize = false;
                    }
                }
                else
                {
                    DistanceAndAreaLockRightType = RightType.Write;
                    if (SquareTool != null && SquareTool.IsActive)
                    {
                        SquareTool.DoResize = true;
                    }

                    if (RectangleTool != null && RectangleTool.IsActive)
                    {
                        RectangleTool.DoResize = true;
                    }
                }
            }
        }

        /// <summary>
        /// Event Handler for all tool circul property
        /// </summary>
        /// <param name="sender">The direction's drawing plugin object</param>
        /// <param name="e">The event arguments.</param>
        private void Tool_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Radius":
                case "Width":
                    if (CircleTool != null && CircleTool.IsActive)
                    {
                        // For a circle the Width field carries the radius. Writing it goes back
                        // through SetValue, so the 0.5 minimum also applies to values coming from
                        // the tool.
                        Width = CircleTool.Radius;
                    }

                    if (SquareTool != null && SquareTool.IsActive)
                    {
                        Width = SquareTool.Width;
                    }

                    if (RectangleTool != null && RectangleTool.IsActive)
                    {
                        Width = RectangleTool.Width;
                    }

                    break;
                case "Length":
                    if (RectangleTool != null && RectangleTool.IsActive)
                    {
                        Length = RectangleTool.Length;
                    }

                    break;
                case "Area":
                    if (CircleTool != null && CircleTool.IsActive)
                    {
                        Area = CircleTool.Area;
                    }

                    if (SquareTool != null && SquareTool.IsActive)
                    {
                        Area = SquareTool.Area;
                    }

                    if (RectangleTool != null && RectangleTool.IsActive)
                    {
                        Area = RectangleTool.Area;
                    }

                    break;
            }
        }

        /// <summary>
        /// Refuse a dimension (width or length) below 50 cm.
        /// </summary>
        private void DimensionProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double> e)
        {
            // Less than 50 cm cancel operation
            if (e.ProposedValue < 0.5)
            {
                e.CancelValue = true;
            }
        }

        private void WidthProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double> e)
        {
            // IProperty Radius
            if (CircleTool != null && CircleTool.IsActive)
            {
                CircleTool.Radius = e.CurrentValue;
            }

            if (SquareTool != null && SquareTool.IsActive)
            {
                SquareTool.Width = e.CurrentValue;
            }

            if (RectangleTool != null && RectangleTool.IsActive)
            {
                RectangleTool.Width = e.CurrentValue;
            }
        }

        /// <summary>
        /// Gets or sets the width (radius for a circle) in meter.
        /// </summary>
        public double Width
        {
            get
            {
                return GetValue(WidthProperty);
            }

            set
            {
                SetValue(WidthProperty, value);
            }
        }

        private void LengthProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double> e)
        {
            // IProperty Length
            if (RectangleTool != null && RectangleTool.IsActive)
            {
                RectangleTool.Length = e.CurrentValue;
            }
        }

        /// <summary>
        /// Gets or sets the Length in meter.
        /// </summary>
        public double Length
        {
            get
            {
                return GetValue(LengthProperty);
            }

            set
            {
                SetValue(LengthProperty, value);
            }
        }

        /// <summary>
        /// Refuse an area below 0.25.
        /// </summary>
        private void AreaProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double> e)
        {
            // A proposed area under 0.25 is refused, which is 0.5 × 0.5, the smallest square the
            // dimension minimum allows.
            if (e.ProposedValue < 0.25)
            {
                e.CancelValue = true;
            }
        }

        private void AreaProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ListOfEntities<SecondaryObject>, InputSecondaryObjectModule, double> e)
        {
            // IProperty Area
            if (CircleTool != null && CircleTool.IsActive)
            {
                CircleTool.Area = e.CurrentValue;
            }

            if (SquareTool != null && SquareTool.IsActive)
            {
                SquareTool.Area = e.CurrentValue;
            }

            if (RectangleTool != null && RectangleTool.IsActive)
            {
                RectangleTool.Area = e.CurrentValue;
            }
        }

        /// <summary>
        /// Gets or sets the Area.
        /// </summary>
        public double Area
        {
            get
            {
                return GetValue(AreaProperty);
            }

            set
            {
                SetValue(AreaProperty, value);
            }
        }
        #endregion

        /// <summary>
        ///  Retourne le titre indiqué dans le menu 'Outil'
        /// </summary>
        /// <returns>le titre de l'outil en cours</returns>
        public override string ComputeTitleMapToolsSideBar()
        {
            // The title follows whichever tool object exists, checked in the order circle, square,
            // rectangle, whether or not that tool is active.
            if (CircleTool != null)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawCircle");
            }

            if (SquareTool != null)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawSquare");
            }

            if (RectangleTool != null)
            {
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.DrawRectangle");
            }

            return base.ComputeTitleMapToolsSideBar();
        }
        #endregion
    }
}
