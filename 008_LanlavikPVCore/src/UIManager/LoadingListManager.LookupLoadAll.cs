/*
 * Caches the lookup lists fetched together in one batch into the application's data providers, but
 * only once every request in that batch has finished loading. LookupLoadAll walks the batch in
 * order. For each entry it casts the filter to the type matching its LookupEntityType, turns the
 * raw Entities into a typed list through LoadingListManagerHelper, and passes the filter and the
 * list to AddToCache on that lookup's provider. GetModule supplies the provider source by running
 * the given action at once against the single static ApplicationObjects context, so every list
 * from every batch lands in the same shared context.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.UIManager
{
    /// <summary>
    /// Le gestionnaire des chargements en liste de lookups
    /// </summary>
    public partial class LoadingListManager
    {
        /// <summary>
        /// Chargements de lookups en liste
        /// </summary>
        /// <param name="lookupEntities">Liste des entités concernées</param>
        private static void LookupLoadAll(
            List<LookupLoadingEntity> lookupEntities)
        {
            // Ne rien faire si d'autres entités de recherche ne sont pas chargées
            if (lookupEntities == null ||
                !lookupEntities.TrueForAll(t => t.Loaded))
            {
                // Nothing is cached while any entry is still loading, so a batch is handled all at
                // once or not at all; a later call, made after every entry reports Loaded, does
                // the work. An empty list is not stopped here, because TrueForAll returns true
                // when there are no elements; the loop below then runs zero times.
                return;
            }

            // Entries are handled in list order: with Count 3, pos takes 0, 1 and 2. The bound
            // Count - 1 is evaluated on each pass, so an empty list gives -1 and no iteration
            // rather than an error.
            for (int pos = 0; pos <= lookupEntities.Count - 1; pos++)
            {
                // Each case repeats one pattern for its own lookup kind. A Type with no case here
                // matches nothing, since there is no default, so that entry is skipped without
                // notice. Locals declared in one case are in scope for the whole switch block,
                // which is why each case gives its filter variable a different name; a new case
                // needs a new name too.
                switch (lookupEntities[pos].Type)
                {
                    case LookupEntityType.THIRD:
                        // Recherche de tiers
                        LookupThirdFilter filter = (LookupThirdFilter)lookupEntities[pos].Filter;
                        // The cast on the line above runs before this check. An entry whose Filter
                        // is of another type therefore throws InvalidCastException even when it
                        // has no Entities, while a null Filter casts to null without error.
                        if (lookupEntities[pos].Entities != null)
                        {
                            // GetModule calls the lambda straight away, so the captured pos still
                            // points at this entry. A for loop has a single pos variable shared by
                            // all iterations; if the action were ever deferred, each lambda would
                            // read the value pos has by then, ending at Count, which is out of
                            // range.
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupThird> entities = LoadingListManagerHelper<LookupThird>.GetEntities(
                                lookupEntities[pos].Entities);
                                // When the helper returns null, nothing is cached for this entry.
                                // With no braces, this if governs only the AddToCache statement
                                // after the comment line.
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).AddToCache(filter, entities);
                            });
                        }
                        // The break is required because C# does not allow one switch section to
                        // fall into the next.
                        break;
                    // Animal categories follow the same steps as third parties, using
                    // LookupAnimalCategory as the element type and the animal category provider's
                    // Description to select the instance.
                    case LookupEntityType.ANIMALCATEGORY:
                        // Recherche de catégories d'animaux
                        LookupAnimalCategoryFilter animalCategoryFilter = (LookupAnimalCategoryFilter)lookupEntities[pos].Filter;
                        // As in every case, null Entities means GetModule is never called, so the
                        // provider is not touched and whatever it already held for this filter
                        // stays as it was.
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupAnimalCategory> entities = LoadingListManagerHelper<LookupAnimalCategory>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).AddToCache(animalCategoryFilter, entities);
                            });
                        }
                        break;
                    // Crops: the filter is read as LookupCropFilter and the rows are converted to
                    // LookupCrop before they go to the crop provider, with the same null checks as
                    // above.
                    case LookupEntityType.CROP:
                        LookupCropFilter cropFilter = (LookupCropFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupCrop> entities = LoadingListManagerHelper<LookupCrop>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).AddToCache(cropFilter, entities);
                            });
                        }
                        break;
                    // Growth stages: the helper is called inside the lambda, so the conversion
                    // only runs once Entities is known to be non-null.
                    case LookupEntityType.GROWTHSTAGE:
                        LookupGrowthStageFilter growthStageFilter = (LookupGrowthStageFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupGrowthStage> entities = LoadingListManagerHelper<LookupGrowthStage>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupGrowthStageDataProvider>(LookupGrowthStageDataProvider.Description).AddToCache(growthStageFilter, entities);
                            });
                        }
                        break;
                    // Operations: InstanceFor is given the operation provider's own Description,
                    // so each lookup kind writes to its own provider and never to one shared by
                    // other kinds.
                    case LookupEntityType.OPERATION:
                        LookupOperationFilter operationFilter = (LookupOperationFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupOperation> entities = LoadingListManagerHelper<LookupOperation>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).AddToCache(operationFilter, entities);
                            });
                        }
                        break;
                    // Soil kinds: soilKindFilter is read by the lambda while GetModule runs it,
                    // which is still within this iteration, so it is the value assigned just
                    // above.
                    case LookupEntityType.SOILKIND:
                        LookupSoilKindFilter soilKindFilter = (LookupSoilKindFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupSoilKind> entities = LoadingListManagerHelper<LookupSoilKind>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupSoilKindDataProvider>(LookupSoilKindDataProvider.Description).AddToCache(soilKindFilter, entities);
                            });
                        }
                        break;
                    // Supply batch numbers follow the same pattern. The filter object taken from
                    // the entry is the one handed to AddToCache, alongside the list built from the
                    // same entry.
                    case LookupEntityType.SUPPLYBATCHNUMBER:
                        LookupSupplyBatchNumberFilter supplyBatchNumberFilter = (LookupSupplyBatchNumberFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupSupplyBatchNumber> entities = LoadingListManagerHelper<LookupSupplyBatchNumber>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupSupplyBatchNumberDataProvider>(LookupSupplyBatchNumberDataProvider.Description).AddToCache(supplyBatchNumberFilter, entities);
                            });
                        }
                        break;
                    // Targets: the typed list returned by the helper goes to AddToCache as it is,
                    // with no filtering or sorting in this method.
                    case LookupEntityType.TARGET:
                        LookupTargetFilter targetFilter = (LookupTargetFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupTarget> entities = LoadingListManagerHelper<LookupTarget>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupTargetDataProvider>(LookupTargetDataProvider.Description).AddToCache(targetFilter, entities);
                            });
                        }
                        break;
                    // Surfaces are filtered by LookupSurfaceFilter, converted to LookupSurface and
                    // cached by the surface provider; the types come from the parcel and plot
                    // namespaces imported above.
                    case LookupEntityType.SURFACE:
                        LookupSurfaceFilter surfaceFilter = (LookupSurfaceFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupSurface> entities = LoadingListManagerHelper<LookupSurface>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupSurfaceDataProvider>(LookupSurfaceDataProvider.Description).AddToCache(surfaceFilter, entities);
                            });
                        }
                        break;
                    // Supplies use the same steps, with LookupSupply as the element type, a list
                    // built only when Entities is non-null, and AddToCache called only when that
                    // list is non-null.
                    case LookupEntityType.SUPPLY:
                        LookupSupplyFilter supplyFilter = (LookupSupplyFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupSupply> entities = LoadingListManagerHelper<LookupSupply>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).AddToCache(supplyFilter, entities);
                            });
                        }
                        break;
                    // Fertilizer application methods: a Filter that is not a
                    // LookupFertilizerApplicationMethodFilter throws here. The exception leaves
                    // the method, so entries later in the list are not cached in that call.
                    case LookupEntityType.FERTILIZERAPPLICATIONMETHOD:
                        LookupFertilizerApplicationMethodFilter fertilizerApplicationMethodFilter = (LookupFertilizerApplicationMethodFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupFertilizerApplicationMethod> entities = LoadingListManagerHelper<LookupFertilizerApplicationMethod>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupFertilizerApplicationMethodDataProvider>(LookupFertilizerApplicationMethodDataProvider.Description).AddToCache(fertilizerApplicationMethodFilter, entities);
                            });
                        }
                        break;
                    // Phenological stages: as with growth stages, the entry must carry the
                    // phenological stage filter type; the shared index pos selects the entry both
                    // here and inside the lambda.
                    case LookupEntityType.PHENOLOGICALSTAGE:
                        LookupPhenologicalStageFilter phenologicalStageFilter = (LookupPhenologicalStageFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupPhenologicalStage> entities = LoadingListManagerHelper<LookupPhenologicalStage>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupPhenologicalStageDataProvider>(LookupPhenologicalStageDataProvider.Description).AddToCache(phenologicalStageFilter, entities);
                            });
                        }
                        break;
                    // Treatment origins: the same two null guards apply, first on the raw Entities
                    // and then on the helper's converted list.
                    case LookupEntityType.TREATMENTORIGIN:
                        LookupTreatmentOriginFilter treatmentOriginFilter = (LookupTreatmentOriginFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupTreatmentOrigin> entities = LoadingListManagerHelper<LookupTreatmentOrigin>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupTreatmentOriginDataProvider>(LookupTreatmentOriginDataProvider.Description).AddToCache(treatmentOriginFilter, entities);
                            });
                        }
                        break;
                    // Effluent treatments follow the pattern unchanged; the provider instance is
                    // looked up again on each call rather than kept between entries.
                    case LookupEntityType.EFFLUENTTREATMENT:
                        LookupEffluentTreatmentFilter effluentTreatmentFilter = (LookupEffluentTreatmentFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupEffluentTreatment> entities = LoadingListManagerHelper<LookupEffluentTreatment>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupEffluentTreatmentDataProvider>(LookupEffluentTreatmentDataProvider.Description).AddToCache(effluentTreatmentFilter, entities);
                            });
                        }
                        break;
                    // Good practices: two entries of this type in one batch produce two AddToCache
                    // calls, each with its own filter and list, handled in list order.
                    case LookupEntityType.GOODPRACTICE:
                        LookupGoodPracticeFilter goodPracticeFilter = (LookupGoodPracticeFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupGoodPractice> entities = LoadingListManagerHelper<LookupGoodPractice>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupGoodPracticeDataProvider>(LookupGoodPracticeDataProvider.Description).AddToCache(goodPracticeFilter, entities);
                            });
                        }
                        break;
                    // FertiCrop entries: the provider is chosen by its Description through
                    // InstanceFor, just as for plain crops but with a separate provider type.
                    case LookupEntityType.FERTICROP:
                        LookupFertiCropFilter fertiCropFilter = (LookupFertiCropFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupFertiCrop> entities = LoadingListManagerHelper<LookupFertiCrop>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupFertiCropDataProvider>(LookupFertiCropDataProvider.Description).AddToCache(fertiCropFilter, entities);
                            });
                        }
                        break;
                    // PACCrop entries use the filter local pACCropFilter, whose name has to differ
                    // from every other case's local because they share the switch scope.
                    case LookupEntityType.PACCROP:
                        LookupPACCropFilter pACCropFilter = (LookupPACCropFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupPACCrop> entities = LoadingListManagerHelper<LookupPACCrop>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupPACCropDataProvider>(LookupPACCropDataProvider.Description).AddToCache(pACCropFilter, entities);
                            });
                        }
                        break;
                    // OFAGCrop entries are the last case: the same cast, the same null checks and
                    // AddToCache on the OFAG crop provider.
                    case LookupEntityType.OFAGCROP:
                        LookupOFAGCropFilter oFAGCropFilter = (LookupOFAGCropFilter)lookupEntities[pos].Filter;
                        if (lookupEntities[pos].Entities != null)
                        {
                            GetModule((module) =>
                            {
                                // Extraction de la liste
                                List<LookupOFAGCrop> entities = LoadingListManagerHelper<LookupOFAGCrop>.GetEntities(
                                lookupEntities[pos].Entities);
                                if (entities != null)
                                // Mise en cache
                                module.InstanceFor<LookupOFAGCropDataProvider>(LookupOFAGCropDataProvider.Description).AddToCache(oFAGCropFilter, entities);
                            });
                        }
                        // After this case the loop moves on to the next entry. Any exception
                        // thrown by a cast or by the provider in any case ends the whole loop at
                        // that entry.
                        break;
                }
            }
        }

        /// <summary>
        /// The objects of the application (its data providers, whose caches every screen reads): the lists loaded
        /// in a batch are cached there.
        /// </summary>
        private static readonly ObjectContext ApplicationObjects = new ObjectContext();

        /// <summary>
        /// Hands the object provider of the application to the action that caches a list.
        /// </summary>
        private static void GetModule(Action<IObjectProvider> action)
        {
            // The action runs synchronously, inside this call and before GetModule returns, and it
            // always receives the one ApplicationObjects instance created with the class.
            // LookupLoadAll relies on this immediacy for the loop index its lambdas capture, so
            // making this call deferred or asynchronous would change which entry each lambda
            // reads.
            action(ApplicationObjects);
        }
    }
}
