using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Data.Licence;
using System.Linq;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Classe monitrice de filtres des intrants
    /// </summary>
    public class LookupSupplyFilterView : LookupReferentialFilterBaseView<LookupSupplyFilter, Guid>
    {

        #region Membres de Lanlavik.PV.Core.LookupSupplyFilterView

        /// <summary>Identifiant de la fonction des intrants</summary>
        private const string SupplyFunctionId = "44";

        /// <summary>Est utilisé pour éviter que l'on ajoute tous les items d'une catégorie dans le filtre
        /// alors que qu'on est juste en train d'initialiser la liste</summary>
        bool _isInitializing;

        /// <summary>Gestion des droits pour les autres critères</summary>
        [DependOn("DisplayReferentialItemsRightType")]
        [DependOn("DisplayUnapprovedPhytosRightType")]
        public RightType OtherCriteriasRightType
        {
            get
            {
                // The other-criteria section is hidden only when both options it contains are
                // hidden.
                if (DisplayReferentialItemsRightType == RightType.None && DisplayUnapprovedPhytosRightType == RightType.None) return RightType.None;
                return RightType.Read;
            }
        }

        /// <summary>Gestion des droits à afficher les éléments du référentiel</summary>
        [DependOn("DataKinds")]
        [DependOn("DataKindsToDisplay")]
        public RightType DisplayReferentialItemsRightType
        {
            get
            {
                // Lazily defaults the displayable data kinds to the current DataKinds the first
                // time this is read, so the getter changes the entity as a side effect.
                if (Entity.DataKindsToDisplay == DataKinds.None)
                    Entity.DataKindsToDisplay = DataKinds;
                // The referential option is offered only when both Local and Referential data may
                // be displayed. If only one can be shown, there is nothing to choose.
                return Entity.DataKindsToDisplay == (DataKinds.Local | DataKinds.Referential) ? RightType.Read : RightType.None;
            }
        }

        /// <summary>Gestion des droits à afficher les phytos non homologués</summary>
        [DependOn("SupplyCategories")]
        [DependOn("SupplyCategoriesToDisplay")]
        [DependOn("SupplyKinds")]
        [DependOn("DisplayBioTreatmentPhytosRightType")]
        public RightType DisplayUnapprovedPhytosRightType
        {
            get
            {
                // The intrants function with id "44" must exist and be granted to the user for
                // either phyto option to appear.
                var functionSupply = FunctionManager.Instance.GetFunction(SupplyFunctionId);

                // Unapproved phytos also require the biocontrol option to be allowed, so this
                // option is never visible without the biocontrol one.
                if (!SupplyCategoriesToDisplay.HasFlag(SupplyCategories.Phyto) || !AllowDisplayUnapprovedPhytos || !AllowDisplayBioTreatmentPhytos
                    || functionSupply is null || functionSupply.RightType == RightType.None)
                    return RightType.None;

                // Shown but greyed out until the Phyto category, or at least one of its kinds, is
                // selected. First() throws if no Phyto category is present in the tree, and the
                // tree must have been loaded by then.
                if (SupplyCategories.HasFlag(SupplyCategories.Phyto)
                    || SupplyCategoriesForTreeView.First(item => item.SupplyCategory == SupplyCategories.Phyto).SupplyKinds.Any(item => SupplyKinds.HasFlag(item.SupplyKind)))
                    return RightType.Read;

                return RightType.Disabled;
            }
        }

        /// <summary>Gestion des droits à afficher les phytos de biocontrôle</summary>
        [DependOn("SupplyCategories")]
        [DependOn("SupplyCategoriesToDisplay")]
        [DependOn("SupplyKinds")]
        public RightType DisplayBioTreatmentPhytosRightType
        {
            get
            {
                var functionSupply = FunctionManager.Instance.GetFunction(SupplyFunctionId);
                if (!SupplyCategoriesToDisplay.HasFlag(SupplyCategories.Phyto) || !AllowDisplayBioTreatmentPhytos
                    || functionSupply is null || functionSupply.RightType == RightType.None)
                    return RightType.None;

                // Same rule as for unapproved phytos: the option is enabled only while some phyto
                // selection exists. First() needs a Phyto category in the tree.
                if (SupplyCategories.HasFlag(SupplyCategories.Phyto)
                    || SupplyCategoriesForTreeView.First(item => item.SupplyCategory == SupplyCategories.Phyto).SupplyKinds.Any(item => SupplyKinds.HasFlag(item.SupplyKind)))
                    return RightType.Read;
                return RightType.Disabled;
            }
        }

        /// <summary>Droit d'afficher les intrants utilisés selon le type de licence client</summary>
        public static RightType DisplayUsedSuppliesRightType
        {
            get
            {
                // Used inputs can be shown only for Individuel and DemoIndividuel licences. Every
                // other client kind hides the option.
                if (ClientContext.Current.InstalledLicence.ClientKind == ClientKind.DemoIndividuel || ClientContext.Current.InstalledLicence.ClientKind == ClientKind.Individuel)
                    return RightType.Read;
                return RightType.None;
            }
        }

        /// <summary>
        ///<para>Représente la valeur de la proprieté <see cref="DisplayReferentialItems" />.</para>
        /// </summary>
        /// <seealso cref="DisplayReferentialItems" />
        public new static ViewValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool> DisplayReferentialItemsProperty = new ViewValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool>(nameof(DisplayReferentialItems));

        /// <summary>
        /// Retourne ou définit si les élements du référentiel doivent être affichés.
        /// </summary>
        /// <seealso cref="DisplayReferentialItemsProperty"/>
        public new bool DisplayReferentialItems
        {
            get { return GetValue(DisplayReferentialItemsProperty); }
            set { SetValue(DisplayReferentialItemsProperty, value); }
        }

        /// <summary>Description de l'instance de l'entité</summary>
        public static readonly EntityInstanceProperty<LookupSupplyFilter, LookupSupplyFilterView> LookupSupplyFilterViewInstance = new EntityInstanceProperty<LookupSupplyFilter, LookupSupplyFilterView>();

        /// <summary>
        /// Subscribing to the static category and kind IsSelected properties means this view gets
        /// changes from any category or kind view. The handlers cast the sender to check which kind
        /// of view sent the change.
        /// </summary>
        public LookupSupplyFilterView()
        {
            DisplayReferentialItemsProperty.Changed += DisplayReferentialItemsProperty_Changed;
            DisplayReferentialItemsProperty.Changing += DisplayReferentialItemsProperty_Changing;

            LookupSupplyCategoryView.IsSelectedProperty.Changed += IsSelectedProperty_Changed;
            LookupSupplyKindView.IsSelectedProperty.Changed += IsSelectedProperty_Changed;
        }

        /// <summary>
        /// Synchronisation des cases à coucher des clés et valeur d'enum.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IsSelectedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<LookupSupplyCategory, EntityViewBase<LookupSupplyCategory>, bool> e)
        {
            // Handles clicks on a category check box. Ticking a category ticks all of its kinds
            // and ORs their flags into SupplyKinds. Unticking only clears the category flag and
            // unticks each kind; the kind handler below then removes each kind flag. Nothing is
            // written while a cancel is in progress, because that replays stored values.
            if (e.EntityView is LookupSupplyCategoryView supplyCategoryView && !IsCancelingEdit)
            {
                // A category that does not belong to this view's tree is ignored.
                if (SupplyCategoriesForTreeView == null || !SupplyCategoriesForTreeView.Any(item => ReferenceEquals(item, supplyCategoryView)))
                    return;
                if (e.CurrentValue)
                {
                    // While the tree is being built, the entity flags already hold the state being
                    // shown, so only the check boxes are updated here.
                    if (!SupplyCategories.HasFlag(supplyCategoryView.SupplyCategory) && !_isInitializing)
                    {
                        BeginEdit();
                        SupplyCategories |= supplyCategoryView.SupplyCategory;
                    }
                    // The kind flags are set here even while initializing, so a category that was
                    // stored as selected brings all of its kinds into SupplyKinds.
                    foreach (LookupSupplyKindView item in supplyCategoryView.SupplyKinds)
                    {
                        // Set before the flag is ORed in, so a kind that is already ticked still
                        // gets its check box refreshed.
                        item.IsSelected = true; // Pour rafraîchir les cases à coucher
                        BeginEdit();
                        SupplyKinds |= item.SupplyKind;
                        EndEdit();
                    }

                }
                else
                {
                    if (SupplyCategories.HasFlag(supplyCategoryView.SupplyCategory) && !_isInitializing)
                    {
                        BeginEdit();
                        SupplyCategories &= ~supplyCategoryView.SupplyCategory;
                    }
                    // A category the user has no right to see is also removed from the displayed
                    // categories once it is unticked, so it does not come back on the next load.
                    if (supplyCategoryView.SupplyCategoryRightType == RightType.None) 
                    {
                        Entity.SupplyCategoriesToDisplay = Entity.SupplyCategoriesToDisplay & ~supplyCategoryView.SupplyCategory;
                    }
                    foreach (LookupSupplyKindView item in supplyCategoryView.SupplyKinds)
                    {
                        item.IsSelected = false; // Pour rafraîchir les cases à coucher
                    }
                }
                // The rights properties depend on SupplyCategories through DependOn, so raising
                // this recomputes DisplayUnapprovedPhytosRightType and
                // DisplayBioTreatmentPhytosRightType.
                RaisePropertyChanged(nameof(SupplyCategories)); //Pour recalculer la propriété DisplayUnapprovedPhytosRightType
            }
        }

        /// <summary>
        /// Synchronisation des cases à coucher des clés et valeur d'enum.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IsSelectedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<LookupSupplyKind, EntityViewBase<LookupSupplyKind>, bool> e)
        {
            // Handles clicks on a kind check box and keeps its parent category consistent.
            // A kind that does not belong to this view's tree is ignored. SingleOrDefault() throws
            // if more than one category in the tree has the kind's SupplyCategoryId.
            if (e.EntityView is LookupSupplyKindView supplyKindView && !IsCancelingEdit)
            {
                var supplyCategoryView = SupplyCategoriesForTreeView?.SingleOrDefault(item => item.Id == supplyKindView.SupplyCategoryId);
                if (supplyCategoryView == null || !supplyCategoryView.SupplyKinds.Any(item => ReferenceEquals(item, supplyKindView)))
                    return;
                if (e.CurrentValue)
                {
                    // When the last unticked kind gets ticked, all kinds are ticked, so the
                    // category is ticked too. That runs the category handler, which ticks every
                    // kind again; those kinds are already ticked.
                    if (supplyCategoryView.SupplyKinds.Count(item => item.IsSelected) == supplyCategoryView.SupplyKinds.Count)
                        supplyCategoryView.IsSelected = true;

                    if (!SupplyKinds.HasFlag(supplyKindView.SupplyKind) && !_isInitializing)
                    {
                        BeginEdit();
                        SupplyKinds |= supplyKindView.SupplyKind;
                    }
                }
                else
                {
                    // Si tous les SupplyKinds sont cochés sauf celui-ci, on décoche la catégorie en conservant les autres cochés.
                    if (supplyCategoryView.SupplyKinds.Count(item => item.IsSelected) == supplyCategoryView.SupplyKinds.Count - 1)
                    {
                        // Unticking the category would untick every kind. The kinds that are still
                        // ticked are saved first and ticked again afterwards, so only the kind the
                        // user clicked ends up unticked. Example: with 4 kinds and 3 still ticked,
                        // the category is unticked and those 3 are ticked again.
                        var itemsToReset = supplyCategoryView.SupplyKinds.Where(item => item.IsSelected).ToList();
                        supplyCategoryView.IsSelected = false;
                        foreach (var supplyKind in itemsToReset)
                        {
                            supplyKind.IsSelected = true;
                        }
                    }
                    if (SupplyKinds.HasFlag(supplyKindView.SupplyKind) && !_isInitializing)
                    {
                        BeginEdit();
                        SupplyKinds &= ~supplyKindView.SupplyKind;
                    }
                }
                // Raised for the same reason as in the category handler: the phyto rights depend
                // on SupplyKinds.
                RaisePropertyChanged(nameof(SupplyKinds)); //Pour recalculer la propriété DisplayUnapprovedPhytosRightType
            }
        }

        /// <summary>
        /// Resets every criterion. For a ticked category, unticking it is enough, because the
        /// category handler unticks its kinds. Otherwise each kind is unticked one by one so that
        /// its flag is removed.
        /// </summary>
        public void Clear()
        {
            if (SupplyCategoriesForTreeView != null)
            {
                foreach (LookupSupplyCategoryView supplyCategoryView in SupplyCategoriesForTreeView)
                {
                    if (supplyCategoryView.IsSelected)
                        supplyCategoryView.IsSelected = false;
                    else
                    {
                        foreach (LookupSupplyKindView supplyKindView in supplyCategoryView.SupplyKinds)
                        {
                            supplyKindView.IsSelected = false;
                        }
                    }
                }
            }
            // BeginEdit is called before the three flags are reset, so the reset takes part in the
            // same edit as the tree changes.
            BeginEdit();
            DisplayUnapprovedPhytos = false;
            DisplayReferentialItems = false;
            DisplayUsedSupplies = false;
        }

        /// <summary>
        /// Refuses to turn off DisplayReferentialItems when the filter has only referential data.
        /// Turning it off would clear the last DataKinds flag and leave DataKinds empty.
        /// </summary>
        private void DisplayReferentialItemsProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<LookupSupplyFilter, LookupSupplyFilterView, bool> e)
        {
            if (!ReferenceEquals(e.EntityView, this))
                return;
            if (!e.ProposedValue && DataKinds == DataKinds.Referential)
                e.CancelValue = true;
        }

        /// <summary>
        /// Mirrors the check box into the Referential flag of DataKinds. BeginEdit is called only
        /// when the user made the change, so setting the flag from code, as at the end of
        /// SetSupplyCategoriesForTreeView, does not open an edit.
        /// </summary>
        private void DisplayReferentialItemsProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<LookupSupplyFilter, LookupSupplyFilterView, bool> e)
        {
            if (!ReferenceEquals(e.EntityView, this))
                return;
            if (e.PropertyChangeTrigger == PropertyChangeTrigger.UserInteraction)
            {
                BeginEdit();
            }
            if (e.CurrentValue)
            {
                DataKinds |= DataKinds.Referential;
            }
            else
            {
                DataKinds &= ~DataKinds.Referential;
            }
        }

        /// <summary>Permet de reconstruire la liste d'affichage avec celle en provenance de Entity</summary>
        internal void SetSupplyCategoriesForTreeView()
        {
            // The flag is reset in finally, so an exception thrown from ThrowBusinessResult or the
            // provider cannot leave the check box handlers blocked from writing flags.
            _isInitializing = true;
            try
            {
                // Cependant il faut éviter d'initialiser la liste s'il s'agit d'une réinitialisation du filtre (cad si SupplyCategoriesForTreeView != null)
                if (SupplyCategoriesForTreeView == null)
                {
                    var dataProvider = Module.InstanceFor<LookupSupplyCategoryDataProvider>(LookupSupplyCategoryDataProvider.ContextDescription);
                    BusinessResult businessResult;
                    // Only the categories and kinds allowed for display are loaded, so the tree
                    // never offers an option the caller has excluded.
                    var categoryFilter = new LookupSupplyCategoryFilter { LoadingLevel = LoadingLevel.Local, SupplyCategories = SupplyCategoriesToDisplay, SupplyKinds = SupplyKindsToDisplay };
                    var listItem = dataProvider.GetEntities(categoryFilter, out businessResult);
                    if (businessResult.IsSuccess)
                    {
                        if (listItem != null)
                        {
                            Entity.SupplyCategoriesForTreeView = listItem.ToList();
                            foreach (LookupSupplyCategoryView supplyCategoryView in SupplyCategoriesForTreeView)
                            {
                                var compteSupplyKinds = 0;
                                // With no saved criteria at all, every category is expanded so the
                                // user can see all the choices.
                                if (Entity.SupplyCategories == SupplyCategories.None && Entity.SupplyKinds == SupplyKinds.None)
                                    supplyCategoryView.IsExpanded = true;
                                foreach (var supplyKindView in supplyCategoryView.SupplyKinds)
                                {
                                    // Kinds are ticked one by one from the saved flags. The
                                    // handlers do not add flags during this loop, because
                                    // _isInitializing is set.
                                    if (Entity.SupplyKinds != SupplyKinds.None && Entity.SupplyKinds.HasFlag(supplyKindView.SupplyKind))
                                    {
                                        supplyCategoryView.IsExpanded = true;
                                        supplyKindView.IsSelected = true;
                                        compteSupplyKinds++;
                                    }
                                }
                                // Ce test est fait après pour éviter d'ajouter toutes les espèces d'une catégorie automatiquement
                                // alors qu'elle n'y sont pas à l'origine
                                if ((compteSupplyKinds != 0 && compteSupplyKinds == supplyCategoryView.SupplyKinds.Count) || Entity.SupplyCategories.HasFlag(supplyCategoryView.SupplyCategory))
                                {
                                    supplyCategoryView.IsSelected = true;
                                    supplyCategoryView.IsExpanded = true;
                                    if (!Entity.SupplyCategories.HasFlag(supplyCategoryView.SupplyCategory))
                                    {
                                        // A category ticked because all of its kinds were stored
                                        // gets its own flag added here, since the handler skips
                                        // writing it during initialization.
                                        Entity.SupplyCategories |= supplyCategoryView.SupplyCategory;
                                    }
                                }
                            }
                        }
                    }
                    else
                        ThrowBusinessResult(businessResult);
                    // Brings the check box in line with DataKinds after a load. This is not a user
                    // action, so no edit is opened.
                    if(DataKinds.HasFlag(DataKinds.Referential))
                    {
                        DisplayReferentialItems = true;
                    }
                }
            }
            finally
            {
                _isInitializing = false;
            }
        }

        /// <summary>Retourne ou définit si on doit afficher les phytosanitaires non homologuées</summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool?> DisplayUnapprovedPhytosProperty = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool?>(nameof(DisplayUnapprovedPhytos));

        /// <summary>Retourne ou définit si on doit afficher les phytosanitaires non homologuées</summary>
        public bool? DisplayUnapprovedPhytos
        {
            get { return GetValue(DisplayUnapprovedPhytosProperty); }
            set { SetValue(DisplayUnapprovedPhytosProperty, value); }
        }

        /// <summary>Propriété pour afficher tous les intrants utilisés dans un module donné</summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool> DisplayUsedSuppliesProperty = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool>(nameof(DisplayUsedSupplies));

        /// <summary>Retourne ou définit pour afficher tous les intrants utilisés dans un module donné</summary>
        public bool DisplayUsedSupplies
        {
            get { return GetValue(DisplayUsedSuppliesProperty); }
            set { SetValue(DisplayUsedSuppliesProperty, value); }
        }

        /// <summary>Retourne ou définit si on doit afficher les phytosanitaires non homologuées</summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool> AllowDisplayUnapprovedPhytosProperty = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool>(nameof(AllowDisplayUnapprovedPhytos));

        /// <summary>Retourne ou définit si on doit afficher les phytosanitaires non homologuées</summary>
        public bool AllowDisplayUnapprovedPhytos
        {
            get { return GetValue(AllowDisplayUnapprovedPhytosProperty); }
            set { SetValue(AllowDisplayUnapprovedPhytosProperty, value); }
        }

        /// <summary>Active ou non le filtre sur les types de données à afficher (par défaut tout est affiché)</summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, DataKinds> DataKindsToDisplayProperty
            = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, DataKinds>(nameof(DataKindsToDisplay));

        /// <summary>Active ou non le filtre sur les types de données à afficher (par défaut tout est affiché)</summary>
        public DataKinds DataKindsToDisplay
        {
            get { return GetValue(DataKindsToDisplayProperty); }
            set { SetValue(DataKindsToDisplayProperty, value); }
        }

        /// <summary>Active ou non le filtre sur les catégories de liste de produit à afficher (par défaut tout est affiché)</summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, SupplyCategories> SupplyCategoriesToDisplayProperty
            = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, SupplyCategories>(nameof(SupplyCategoriesToDisplay));

        /// <summary>Active ou non le filtre sur les catégories de liste de produit à afficher (par défaut tout est affiché)</summary>
        public SupplyCategories SupplyCategoriesToDisplay
        {
            get { return GetValue(SupplyCategoriesToDisplayProperty); }
            set { SetValue(SupplyCategoriesToDisplayProperty, value); }
        }

        /// <summary>Active ou non le filtre sur les Espèces de liste de produit à afficher (par défaut tout est affiché)</summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, SupplyKinds> SupplyKindsToDisplayProperty
            = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, SupplyKinds>(nameof(SupplyKindsToDisplay));

        /// <summary>Active ou non le filtre sur les Espèces de liste de produit à afficher (par défaut tout est affiché)</summary>
        public SupplyKinds SupplyKindsToDisplay
        {
            get { return GetValue(SupplyKindsToDisplayProperty); }
            set { SetValue(SupplyKindsToDisplayProperty, value); }
        }


        /// <summary>Type de produits avec Flags</summary>
        /// <seealso cref="SupplyCategoriesProperty"/>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, SupplyCategories> SupplyCategoriesProperty = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, SupplyCategories>(nameof(SupplyCategories));

        /// <summary>Type de produits avec Flags</summary>
        public SupplyCategories SupplyCategories
        {
            get { return GetValue(SupplyCategoriesProperty); }
            set { SetValue(SupplyCategoriesProperty, value); }
        }

        /// <summary>Premier niveau de filtrage - Cases à coucher comprennant les Espèces d'intrants</summary>
        /// <seealso cref="SupplyKindsProperty"/>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, SupplyKinds> SupplyKindsProperty = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, SupplyKinds>(nameof(SupplyKinds));

        /// <summary>Premier niveau de filtrage - Cases à coucher comprennant les Espèces d'intrants</summary>
        public SupplyKinds SupplyKinds
        {
            get { return GetValue(SupplyKindsProperty); }
            set { SetValue(SupplyKindsProperty, value); }
        }

        /// <summary>
        /// Type d'intrants à afficher dans l'arbre de catégories
        /// </summary>
        public static readonly EntityListProperty<LookupSupplyFilter, LookupSupplyFilterView, LookupSupplyCategory, LookupSupplyCategoryView> SupplyCategoriesForTreeViewProperty
            = new EntityListProperty<LookupSupplyFilter, LookupSupplyFilterView, LookupSupplyCategory, LookupSupplyCategoryView>(nameof(SupplyCategoriesForTreeView));

        /// <summary>
        /// Type d'intrants à afficher dans l'arbre de catégories
        /// </summary>
        public ListView<LookupSupplyCategoryView> SupplyCategoriesForTreeView
        {
            get { return GetValue(SupplyCategoriesForTreeViewProperty); }
        }

        /// <summary>Liste des identifiants d'intrants obligatoirement affichés</summary>
        public static readonly EntityListPrimitiveProperty<LookupSupplyFilter, LookupSupplyFilterView, Guid> AffectedSupplyIdsProperty = new EntityListPrimitiveProperty<LookupSupplyFilter, LookupSupplyFilterView, Guid>(nameof(AffectedSupplyIds));

        /// <summary>Liste des identifiants d'intrants obligatoirement affichés</summary>
        public IList<Guid> AffectedSupplyIds
        {
            get { return GetValue(AffectedSupplyIdsProperty); }
            set { SetValue(AffectedSupplyIdsProperty, value); }
        }

        /// <summary>
        /// Etat de l'opération pour laquelle l'intrant va être choisi
        /// </summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, ActionStatuses> ActionStatusProperty
            = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, ActionStatuses>(nameof(ActionStatus));


        /// <summary>
        /// Etat de l'opération pour laquelle l'intrant va être choisi
        /// </summary>
        public ActionStatuses ActionStatus
        {
            get { return GetValue(ActionStatusProperty); }
            set { SetValue(ActionStatusProperty, value); }
        }

        /// <summary>Est-ce que l'on coche les intrants qui sont en stock sur l'exploitation</summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool> IsStockDisplayedProperty = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool>(nameof(IsStockDisplayed));

        /// <summary>Est-ce que l'on coche les intrants qui sont en stock sur l'exploitation</summary>
        public bool IsStockDisplayed
        {
            get { return GetValue(IsStockDisplayedProperty); }
            set { SetValue(IsStockDisplayedProperty, value); }
        }

        /// <summary>Permet-on de "griser" les espèces botaniques</summary>
        public static readonly new EntityValueProperty<LookupSupplyFilterView, bool> IsBotanicalSpeciesDisplayedProperty = new EntityValueProperty<LookupSupplyFilterView, bool>(nameof(IsBotanicalSpeciesDisplayed));

        /// <summary>Permet-on de "griser" les espèces botaniques</summary>
        public bool IsBotanicalSpeciesDisplayed
        {
            get { return GetValue(IsBotanicalSpeciesDisplayedProperty); }
            set { SetValue(IsBotanicalSpeciesDisplayedProperty, value); }
        }

        /// <summary>
        /// Retourne ou définit si on doit afficher les phytosanitaires de biocontrôle
        /// </summary>
        public static readonly EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool> AllowDisplayBioTreatmentPhytosProperty
            = new EntityValueProperty<LookupSupplyFilter, LookupSupplyFilterView, bool>(nameof(AllowDisplayBioTreatmentPhytos));


        /// <summary>
        /// Retourne ou définit si on doit afficher les phytosanitaires de biocontrôle
        /// </summary>
        public bool AllowDisplayBioTreatmentPhytos
        {
            get { return GetValue(AllowDisplayBioTreatmentPhytosProperty); }
            set { SetValue(AllowDisplayBioTreatmentPhytosProperty, value); }
        }
        #endregion
    }

}
