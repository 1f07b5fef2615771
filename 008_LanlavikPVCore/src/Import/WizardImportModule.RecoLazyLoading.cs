/*
 * Fills the import wizard's recognition lists lazily, each the first time its property is shown.
 * IEAssociationLazyLoading attaches a handler to the LoadingValueOnVisible event of each
 * association property on IEAssociationsView. Most handlers below follow one path: fetch the list
 * once from _importVisualCommunication for a Concept, gather the business ids of the recognized
 * items, ask the matching lookup data provider for those entities, then sort the list ascending by
 * business id. A list still null after the fetch is fetched again on the next event, while an
 * empty list counts as loaded. InitLookup runs three other initialisations in a fixed order.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Assistant d'import
    /// </summary>
    public partial class WizardImportModule : UIItemModule<ImportParameters, WizardImport.ImportParametersView>
    {
        #region Private methods

        /// <summary>
        /// Initialisation des portées d'associations
        /// </summary>        
        private void IEAssociationLazyLoading()
        {
            // Each call adds one subscription per property, fourteen in all. A second call would
            // make every handler run twice per event. The null guard at the top of each handler
            // below would turn that second run into a no-op.
            WizardImport.IEAssociationsView.RecoJuridicalStatusProperty.LoadingValueOnVisible += RecoJuridicalStatusProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoFarmLaborKindProperty.LoadingValueOnVisible += RecoFarmLaborKindProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoCropsProperty.LoadingValueOnVisible += RecoCropsProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoUnitsProperty.LoadingValueOnVisible += RecoUnitsProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoDestructionModesProperty.LoadingValueOnVisible += RecoDestructionModesProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoResiduesProperty.LoadingValueOnVisible += RecoResiduesProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoPlotsProperty.LoadingValueOnVisible += RecoPlotsProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoLaboratoriesProperty.LoadingValueOnVisible += RecoLaboratoriesProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoExternalThirdsProperty.LoadingValueOnVisible += RecoExternalThirdsProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoFarmingKindsProperty.LoadingValueOnVisible += RecoFarmingKindsProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoSuppliersProperty.LoadingValueOnVisible += RecoSuppliersProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoAnimalCategoriesProperty.LoadingValueOnVisible += RecoAnimalCategoriesProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoEquipmentsProperty.LoadingValueOnVisible += RecoEquipmentsProperty_LoadingValueOnVisible;
            WizardImport.IEAssociationsView.RecoFarmLaborsProperty.LoadingValueOnVisible += RecoFarmLaborsProperty_LoadingValueOnVisible;
        }

        /// <summary>
        /// Chargement de la liste des salariés entame
        /// </summary>
        /// <param name="sender">Déclencheur</param>
        /// <param name="e">Argument</param>
        private void RecoFarmLaborsProperty_LoadingValueOnVisible(object sender, Lanlavik.Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<WizardImport.IEAssociationsView> e)
        {
            // This guard makes the fetch happen at most once per list. Once the property holds a
            // list, even an empty one, later visibility events return here.
            if (CurrentEntity.IEAssociations.RecoFarmLabors != null)
                return;

            // GetIEAssociation may return null. The property then stays null, so the guard above
            // lets the next visibility event try again.
            CurrentEntity.IEAssociations.RecoFarmLabors =  _importVisualCommunication.GetIEAssociation(Concept.FarmLabor);

            // Both a null and an empty list stop here, before any provider is created. No lookup
            // request is sent and no sort is added. An empty list is not null, so it is never
            // fetched again.
            if (CurrentEntity.IEAssociations.RecoFarmLabors == null || !CurrentEntity.IEAssociations.RecoFarmLabors.Any())
                return;

            // Duplicates merge and unrecognized items add nothing. For example, recognitions with
            // ids A, A and none give the set {A}. If no item has an id, the set is empty but the
            // lookup below still runs with it.
            var businessIdSet = new HashSet<Guid>(from recoFarmLabor in CurrentEntity.IEAssociations.RecoFarmLabors
                                                    where recoFarmLabor.BusinessId.HasValue
                                                    select recoFarmLabor.BusinessId.Value);

            // The provider instance is resolved by InstanceFor from the provider type and its
            // Description key.
            var thirdProvider = InstanceFor<Third.LookupThirdDataProvider>(Third.LookupThirdDataProvider.Description);

            // The request is for lookup-level data on public records in the farm labor third
            // category, limited to the collected ids.
            var filter = new LookupThirdFilter
            {
                LoadingLevel = LoadingLevel.Lookup,
                IdsToLoad = businessIdSet,
                DataKinds = DataKinds.Public,
                ThirdCategories = ThirdCategories.FarmLabor,
            };

            // The result goes through CheckBusinessResult before the sort is added. The returned
            // entities are not stored by this method.
            this.CheckBusinessResult(thirdProvider.GetEntities(filter));

            // Sorting goes through CurrentItem, ascending on the BusinessId property of
            // FarmLaborRecognitionView. It is reached only right after the list is first fetched
            // non-empty, so the sort description is added once.
            this.CurrentItem.IEAssociations.RecoFarmLabors.SortDescriptions.Add(new System.ComponentModel.SortDescription(WizardImport.FarmLaborRecognitionView.BusinessIdProperty.Name, System.ComponentModel.ListSortDirection.Ascending));
        }

        /// <summary>
        /// Chargement de la liste des materiels et bâtiments entame
        /// </summary>
        /// <param name="sender">Declancheur</param>
        /// <param name="e">Argument</param>
        private void RecoEquipmentsProperty_LoadingValueOnVisible(object sender, Lanlavik.Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<WizardImport.IEAssociationsView> e)
        {
            // The steps match the worker handler: a once-only guard, a fetch, a stop on null or
            // empty, then id collection, lookup, check and sort.
            if (CurrentEntity.IEAssociations.RecoEquipments != null)
                return;

            CurrentEntity.IEAssociations.RecoEquipments = _importVisualCommunication.GetIEAssociation(Concept.Equipment);
            if (CurrentEntity.IEAssociations.RecoEquipments == null || !CurrentEntity.IEAssociations.RecoEquipments.Any())
                return;

            var businessIdSet = new HashSet<Guid>(from recoEquipement in CurrentEntity.IEAssociations.RecoEquipments
                                                  where recoEquipement.BusinessId.HasValue
                                                  select recoEquipement.BusinessId.Value);

            var equipmentProvider = InstanceFor<Lanlavik.PV.Core.Equipment.LookupEquipmentDataProvider>(Lanlavik.PV.Core.Equipment.LookupEquipmentDataProvider.Description);

            // Unlike the worker filter, no category narrows this one. Any public equipment whose
            // id is in the set is requested at lookup level.
            var filter = new Lanlavik.PV.Common.Equipment.LookupEquipmentFilter
            {
                LoadingLevel = LoadingLevel.Lookup,
                IdsToLoad = businessIdSet,
                DataKinds = DataKinds.Public,
            };

            this.CheckBusinessResult(equipmentProvider.GetEntities(filter));

            this.CurrentItem.IEAssociations.RecoEquipments.SortDescriptions.Add(new System.ComponentModel.SortDescription(WizardImport.EquipmentRecognitionView.BusinessIdProperty.Name, System.ComponentModel.ListSortDirection.Ascending));
        }

        /// <summary>
        /// Chargement de la liste des categories des animaux entame
        /// </summary>
        /// <param name="sender">Déclancheur</param>
        /// <param name="e">Argument</param>
        private void RecoAnimalCategoriesProperty_LoadingValueOnVisible(object sender, Lanlavik.Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<WizardImport.IEAssociationsView> e)
        {
            // This is the same once-only guard, written as a nested block. A null fetch result
            // leaves the property null, so a later event retries.
            if (CurrentEntity.IEAssociations.RecoAnimalCategories == null)
            {
                CurrentEntity.IEAssociations.RecoAnimalCategories = _importVisualCommunication.GetIEAssociation(Concept.AnimalCategory);

                // Count > 0 does the job of Any() in the handlers above. A null or empty list
                // skips the lookup and the sort.
                if (CurrentEntity.IEAssociations.RecoAnimalCategories != null && CurrentEntity.IEAssociations.RecoAnimalCategories.Count > 0)
                {
                    var businessIdset = new HashSet<Guid>();
                    foreach (AnimalCategoryRecognition recoAnimalCategory in CurrentEntity.IEAssociations.RecoAnimalCategories)
                    {
                        // As in the workers and equipment handlers, a recognition with no
                        // business id is skipped.
                        if (recoAnimalCategory.BusinessId.HasValue)
                            businessIdset.Add(recoAnimalCategory.BusinessId.Value);
                    }

                    var provider = InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description);

                    // The request is for public animal categories at lookup level, limited to the
                    // collected ids.
                    var filter = new LookupAnimalCategoryFilter
                    {
                        LoadingLevel = LoadingLevel.Lookup,
                        IdsToLoad = businessIdset,
                        DataKinds = DataKinds.Public,

                    };

                    this.CheckBusinessResult(provider.GetEntities(filter));

                    // The sort is added only in this branch, so an empty or null list gets no sort
                    // description.
                    this.CurrentItem.IEAssociations.RecoAnimalCategories.SortDescriptions.Add(new System.ComponentModel.SortDescription(WizardImport.AnimalCategoryRecognitionView.BusinessIdProperty.Name, System.ComponentModel.ListSortDirection.Ascending));
                }
            }
        }

        /// <summary>
        /// Chargement de la liste des fournisseurs entame
        /// </summary>
        /// <param name="sender">Déclancheur</param>
        /// <param name="e">Argument</param>
        private void RecoSuppliersProperty_LoadingValueOnVisible(object sender, Lanlavik.Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<WizardImport.IEAssociationsView> e)
        {
            // The list is fetched once here, as in the other handlers, but what follows depends on
            // how many farm groups the default filter holds.
            if (CurrentEntity.IEAssociations.RecoSuppliers == null)
            {
                CurrentEntity.IEAssociations.RecoSuppliers = _importVisualCommunication.GetIEAssociation(Concept.Supplier);
                // Linking by id happens only when _defaultFilter holds exactly one farm group.
                // With zero or two groups, for example, control goes to the else branch, which
                // clears the ids.
                if (_defaultFilter.FarmGroupIds.Count == 1)
                {
                    if (CurrentEntity.IEAssociations.RecoSuppliers != null && CurrentEntity.IEAssociations.RecoSuppliers.Count > 0)
                    {
                        var businessIdset = new HashSet<Guid>();
                        foreach (ExternalThirdRecognition recoExternalThird in CurrentEntity.IEAssociations.RecoSuppliers)
                        {
                            // Supplier recognitions without a business id are skipped.
                            if (recoExternalThird.BusinessId.HasValue)
                                businessIdset.Add(recoExternalThird.BusinessId.Value);
                        }

                        // Suppliers and contacts share this external third provider and the
                        // ExternalThirdRecognition item type. Only ThirdKinds in the filter tells
                        // them apart.
                        var provider = InstanceFor<Third.ExternalThird.LookupExternalThirdDataProvider>(Third.ExternalThird.LookupExternalThirdDataProvider.Description);

                        // The request is for suppliers at lookup level, limited to the collected
                        // ids. Unlike the worker and equipment filters, no DataKinds value is set.
                        var filter = new Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter
                        {
                            LoadingLevel = LoadingLevel.Lookup,
                            IdsToLoad = businessIdset,
                            ThirdKinds = ThirdKinds.Supplier,
                        };

                        // After the lookup, the supplier list gets the same ascending business-id
                        // sort, using the ExternalThirdRecognitionView property.
                        provider.GetEntities(filter);

                        this.CurrentItem.IEAssociations.RecoSuppliers.SortDescriptions.Add(new System.ComponentModel.SortDescription(WizardImport.ExternalThirdRecognitionView.BusinessIdProperty.Name, System.ComponentModel.ListSortDirection.Ascending));
                    }
                }
                else
                {
                    // Reached only when the farm-group filter holds zero or several groups. Every
                    // imported supplier then loses its business id (set to Guid.Empty) and keeps
                    // only its name, so no existing supplier is linked. As in the other branch,
                    // nothing is done when GetIEAssociation returned null.
                    if (CurrentEntity.IEAssociations.RecoSuppliers != null)
                        foreach (ExternalThirdRecognition recoExternalThird in CurrentEntity.IEAssociations.RecoSuppliers)
                        {
                            recoExternalThird.BusinessId = Guid.Empty;
                            recoExternalThird.State = RecognitionState.OnlyName;
                        }
                }
            }

        }

        /// <summary>
        /// Chargement de la liste des natures de culture entame
        /// </summary>
        /// <param name="sender">Déclancheur</param>
        /// <param name="e">Argument</param>
        private void RecoFarmingKindsProperty_LoadingValueOnVisible(object sender, Lanlavik.Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<WizardImport.IEAssociationsView> e)
        {
            // While this property stays null, every visibility event runs the whole block again,
            // including the provider call below.
            if (CurrentEntity.IEAssociations.RecoFarmingKinds == null)
            {
                // The sort below is added only when GetIEAssociation returned a list.
                CurrentEntity.IEAssociations.RecoFarmingKinds = _importVisualCommunication.GetIEAssociation(Concept.FarmingKind);

                // Farming kinds are not looked up by id. The provider is asked for all of them at
                // LoadingLevel.All.
                var provider = InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description);

                var filter = new LookupFarmingKindFilter
                {
                    LoadingLevel = LoadingLevel.All,
                };

                // This call comes before the null check. The full farming-kind lookup is sent even
                // when GetIEAssociation returned null or an empty list.
                provider.GetEntities(filter);
                if (CurrentEntity.IEAssociations.RecoFarmingKinds != null)
                    this.CurrentItem.IEAssociations.RecoFarmingKinds.SortDescriptions.Add(new System.ComponentModel.SortDescription(WizardImport.FarmingKindRecognitionView.BusinessIdProperty.Name, System.ComponentModel.ListSortDirection.Ascending));
            }

        }

        /// <summary>
        /// Chargement de la liste des contacts entame
        /// </summary>
        /// <param name="sender">Déclancheur</param>
        /// <param name="e">Argument</param>
        private void RecoExternalThirdsProperty_LoadingValueOnVisible(object sender, Lanlavik.Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<WizardImport.IEAssociationsView> e)
        {
            // Contacts follow the same fetch-once, collect-ids, lookup and sort steps as the
            // supplier single-group branch. No farm-group condition applies here.
            if (CurrentEntity.IEAssociations.RecoExternalThirds == null)
            {
                CurrentEntity.IEAssociations.RecoExternalThirds = _importVisualCommunication.GetIEAssociation(Concept.ExternalThird);

                // A null or empty list ends the handler with no lookup and no sort. Only a null
                // list is fetched again later.
                if (CurrentEntity.IEAssociations.RecoExternalThirds != null && CurrentEntity.IEAssociations.RecoExternalThirds.Count > 0)
                {
                    var businessIdset = new HashSet<Guid>();
                    foreach (ExternalThirdRecognition recoExternalThird in CurrentEntity.IEAssociations.RecoExternalThirds)
                    {
                        // Contact recognitions without a business id are skipped.
                        if (recoExternalThird.BusinessId.HasValue)
                            businessIdset.Add(recoExternalThird.BusinessId.Value);
                    }

                    var provider = InstanceFor<Third.ExternalThird.LookupExternalThirdDataProvider>(Third.ExternalThird.LookupExternalThirdDataProvider.Description);

                    // ThirdKinds.ExternalContact is the only filter value that differs from the
                    // supplier request. It is limited to the collected ids at lookup level, again
                    // with no DataKinds set.
                    var filter = new Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter
                    {
                        LoadingLevel = LoadingLevel.Lookup,
                        IdsToLoad = businessIdset,
                        ThirdKinds = ThirdKinds.ExternalContact,
                    };

                    provider.GetEntities(filter);

                    this.CurrentItem.IEAssociations.RecoExternalThirds.SortDescriptions.Add(new System.ComponentModel.SortDescription(WizardImport.ExternalThirdRecognitionView.BusinessIdProperty.Name, System.ComponentModel.ListSortDirection.Ascending));
                }
            }
        }

        /// <summary>
        /// Initialize lookup
        /// </summary>
        private void InitLookup()
        {
            // The three initialisations run in this order: file choice, associations, then
            // options.
            InitLookupChoiceFile();
            InitLookupAsso();
            InitLookupOption();
        }
        #endregion
    }
}
