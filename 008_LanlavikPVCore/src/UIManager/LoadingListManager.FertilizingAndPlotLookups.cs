/*
 * Queues typed lookup requests on LoadingListManager for one batch load, then routes each returned
 * list into its data provider. A GetEntities overload reads the current count of the shared
 * _filters list and appends a Filter that pairs a lookup filter with an AddToCache callback that
 * captured that count. When the callback runs, it takes the result at that index, passes its
 * Entities through LoadingListManagerHelper<T>.GetEntities and, if the list is not null, adds it
 * to a provider resolved from the module it was given. The results must therefore come back in
 * _filters order. Most providers are resolved under ContextDescription and filled with
 * AddEntities; some use Description with AddAllEntities; Aspect items are added one by one when
 * their Id is absent; and the SIE and IAE kind overloads first ask a provider on _module for the
 * filter to send, registering nothing when it gives null.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.FertiCeiling;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.Phyto;

namespace Lanlavik.PV.Core.UIManager
{
    /// <summary>
    /// Class use to manage lookup loading from UI.
    /// </summary>
    public partial class LoadingListManager
    {
        #region Get Entities

        /// <summary>
        /// Registers one lookup request for the next batch load. Nothing is fetched here; the
        /// callback only runs once the batch results arrive.
        /// </summary>
        public void GetEntities(LookupTreatmentOriginFilter filter)
        {
            // The count taken before the Add below is the index this filter will occupy in
            // _filters. AddToCache reads lookupEntities[pos], so the result list handed to it must
            // be in the same order as _filters. Removing, reordering or inserting filters after
            // registration would make every later callback read another list's entities.
            int pos = this._filters.Count;
            // The entry holds the caller's filter unchanged together with its callback, so the
            // request that is sent and the index that the callback reads both belong to this one
            // call.
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The index comes from the closure: it is the position this filter had when it
                    // was registered, not a lookup by type. A result list shorter than pos + 1
                    // throws here.
                    List<LookupTreatmentOrigin> lookupTreatmentOrigin = LoadingListManagerHelper<LookupTreatmentOrigin>.GetEntities(lookupEntities[pos].Entities);
                    // A null result means nothing is cached for this list, and the provider keeps
                    // whatever it already held.
                    if (lookupTreatmentOrigin != null)
                    {
                        // The module passed to the callback is used rather than _module, so the
                        // cache filled is the one belonging to whoever runs the batch.
                        module.InstanceFor<LookupTreatmentOriginDataProvider>(LookupTreatmentOriginDataProvider.ContextDescription).AddEntities(lookupTreatmentOrigin);
                    }
                }
            };
            // This must come after pos was read, so that pos equals this entry's index.
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the effluent treatment list. The entry is appended at the end of _filters, as in
        /// the treatment origin overload above, and its callback fills the ContextDescription
        /// provider through AddEntities.
        /// </summary>
        public void GetEntities(LookupEffluentTreatmentFilter filter)
        {
            // pos is a local of this call, so the closure below keeps its own copy. Example: with
            // three filters already queued, pos is 3, this entry is appended at index 3, and its
            // callback reads lookupEntities[3].
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The generic argument names the type the helper hands back for the entities
                    // at pos. If the result at that index belongs to another list, the type asked
                    // for no longer matches the data.
                    List<LookupEffluentTreatment> lookupEffluentTreatment = LoadingListManagerHelper<LookupEffluentTreatment>.GetEntities(lookupEntities[pos].Entities);
                    // Only null is skipped. An empty but non-null list still reaches AddEntities,
                    // which then receives zero items.
                    if (lookupEffluentTreatment != null)
                    {
                        // The provider is looked up through InstanceFor each time the callback
                        // runs rather than held in a field, so it always comes from the module
                        // passed in.
                        module.InstanceFor<LookupEffluentTreatmentDataProvider>(LookupEffluentTreatmentDataProvider.ContextDescription).AddEntities(lookupEffluentTreatment);
                    }
                }
            };
            // Appending at the end, after the callback is built, keeps the entry's index equal to
            // pos. Inserting anywhere else would break that for this entry and for every one
            // queued after it.
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the good-practice list. Only the provider that receives the results differs from
        /// the overloads before it.
        /// </summary>
        public void GetEntities(LookupGoodPracticeFilter filter)
        {
            // Read before the Add on the last line. Example: calling two overloads in a row on an
            // empty list gives the first pos 0 and the second pos 1.
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The helper is called with the good-practice type, so the result at pos has
                    // to be the good-practice list for the conversion to fit.
                    List<LookupGoodPractice> lookupGoodPractice = LoadingListManagerHelper<LookupGoodPractice>.GetEntities(lookupEntities[pos].Entities);
                    if (lookupGoodPractice != null)
                    {
                        // The good-practice list goes into the by-crop provider, not a provider
                        // named after the list itself.
                        module.InstanceFor<LookupGoodPracticeByCropDataProvider>(LookupGoodPracticeByCropDataProvider.ContextDescription).AddEntities(lookupGoodPractice);
                    }
                }
            };
            // Registering this overload a second time adds a second entry with its own pos.
            // Nothing at registration checks for a filter that is already queued.
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the phyto use support list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupPhytoUseSupportFilter filter)
        {
            // Captured by the callback below; the value is fixed now, even though the callback
            // runs only when the batch results arrive.
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // Converts the raw entities found at this entry's position into a typed list,
                    // or gets null when there is nothing to cache.
                    List<LookupPhytoUseSupport> entities = LoadingListManagerHelper<LookupPhytoUseSupport>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // AddEntities receives the whole converted list in a single call. How
                        // entries already cached are treated is decided by the provider, not by
                        // this callback.
                        module.InstanceFor<LookupPhytoUseSupportDataProvider>(LookupPhytoUseSupportDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the phyto use target list. Its callback matches the support list's, apart from
        /// the entity and provider types.
        /// </summary>
        public void GetEntities(LookupPhytoUseTargetFilter filter)
        {
            // Example: if the support and target overloads are called one after the other with two
            // filters already queued, support gets pos 2 and target gets pos 3.
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The result at pos has to hold target entities; the helper is given nothing
                    // else to tell the lists apart.
                    List<LookupPhytoUseTarget> entities = LoadingListManagerHelper<LookupPhytoUseTarget>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the fertilising crop list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupFertiCropFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The index comes from registration order alone, so this line reads the right
                    // data only if the batch returns results in the order the filters were queued.
                    List<LookupFertiCrop> entities = LoadingListManagerHelper<LookupFertiCrop>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // The entities go to the provider instance registered under
                        // ContextDescription in the callback's module.
                        module.InstanceFor<LookupFertiCropDataProvider>(LookupFertiCropDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the PAC crop list. As in the other ContextDescription overloads, a null
        /// conversion leaves the provider untouched.
        /// </summary>
        public void GetEntities(LookupPACCropFilter filter)
        {
            // Example: if this is the fifth overload called on an empty list, pos is 4.
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    List<LookupPACCrop> entities = LoadingListManagerHelper<LookupPACCrop>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // The whole list is passed in one call, not one entity at a time.
                        module.InstanceFor<LookupPACCropDataProvider>(LookupPACCropDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the OFAG crop list with the same capture-then-append order as the overloads
        /// above.
        /// </summary>
        public void GetEntities(LookupOFAGCropFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The lookup is positional. If fewer results came back than filters were
                    // queued, indexing at pos throws before the helper runs.
                    List<LookupOFAGCrop> entities = LoadingListManagerHelper<LookupOFAGCrop>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupOFAGCropDataProvider>(LookupOFAGCropDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the sowing kind list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupSowingKindFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The raw entities at pos become a typed sowing kind list here. A null list
                    // skips the provider call below.
                    List<LookupSowingKind> entities = LoadingListManagerHelper<LookupSowingKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupSowingKindDataProvider>(LookupSowingKindDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the norm crop list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupNormCropFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // As elsewhere, pos was fixed at registration and is not looked up again by
                    // type.
                    List<LookupNormCrop> entities = LoadingListManagerHelper<LookupNormCrop>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupNormCropDataProvider>(LookupNormCropDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the aspect list. Unlike the list-based overloads, this callback stores each
        /// Aspect on its own in AspectDataProvider, keyed by Id.
        /// </summary>
        public void GetEntities(LookupAspectFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // Aspects are not added in one call. Each one is checked against the cache by
                    // Id.
                    List<Aspect> entities = LoadingListManagerHelper<Aspect>.GetEntities(lookupEntities[pos].Entities);
                    // A null conversion skips the loop entirely and an empty list runs it zero
                    // times, so in both cases the cache stays as it was.
                    if (entities != null)
                    {
                        // Example: if Id 7 is already cached and the result holds Ids 7 and 8, the
                        // loop skips 7 and adds only 8.
                        foreach (Aspect aspect in entities)
                        {
                            // An Aspect whose Id is already cached is skipped, so an existing
                            // entry is never replaced. A duplicate Id inside the same result keeps
                            // only the first occurrence.
                            if (!module.InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).ContainsKey(aspect.Id))
                            {
                                // The provider is resolved again for each item; the key check and
                                // the Add both go to the instance registered under
                                // ContextDescription.
                                module.InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).Add(aspect);
                            }
                        }
                    }
                }
            };
            // The entry is appended once, whatever number of aspects the batch later returns.
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the supply invoice kind list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupSupplyInvoiceKindFilter filter)
        {
            int pos = this._filters.Count;
            // This overload uses property assignment instead of an initializer. The order of steps
            // is unchanged: pos is read before the Add, and the callback captures it.
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter();
            // The caller's filter is stored unchanged, as in the initializer-based overloads.
            filter2.LookupFilter = filter;
            // The callback is assigned before the Add below, so the entry is already complete when
            // it reaches _filters.
            filter2.AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Entities here is the converted local list, not the LookupLoadingEntity property
                // read on the same line.
                List<LookupSupplyInvoiceKind> Entities = LoadingListManagerHelper<LookupSupplyInvoiceKind>.GetEntities(lookupEntities[pos].Entities);
                if (Entities != null)
                {
                    // A non-null list is handed over whole to the supply invoice kind provider.
                    module.InstanceFor<LookupSupplyInvoiceKindDataProvider>(LookupSupplyInvoiceKindDataProvider.ContextDescription).AddEntities(Entities);
                }
            };
            // Appended last, so this entry's index equals pos.
            this._filters.Add(filter2);
        }

        public void GetEntities(LookupFertiListDataFilter filter)
        {
            // The count taken before the Add below is the index this entry will occupy in
            // _filters; its callback reads the result list at that index.
            int pos = this._filters.Count;
            // The caller's filter goes into the entry unchanged, and the callback is built in the
            // same initializer.
            LoadingListManager.Filter item = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> data)
                {
                    // data is the batch result list; its element at pos holds the raw entities for
                    // this entry.
                    List<LookupFertiListData> entities = LoadingListManagerHelper<LookupFertiListData>.GetEntities(data[pos].Entities);
                    if (entities != null)
                    {
                        // The fertilising list data provider under ContextDescription receives the
                        // list through AddEntities.
                        module.InstanceFor<LookupFertiListDataDataProvider>(LookupFertiListDataDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(item);
        }

        public void GetEntities(LookupFertiGroupFilter filter)
        {
            // Like the list-data overload, this reads the result list at its captured index.
            int pos = this._filters.Count;
            // The entry is built the same way as the list-data one, with the group filter passed
            // through as given.
            LoadingListManager.Filter item = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> data)
                {
                    // Throws if the result list has fewer than pos + 1 elements, because the index
                    // is used directly.
                    List<LookupFertiGroup> entities = LoadingListManagerHelper<LookupFertiGroup>.GetEntities(data[pos].Entities);
                    if (entities != null)
                    {
                        // Only a non-null group list reaches the provider.
                        module.InstanceFor<LookupFertiGroupDataProvider>(LookupFertiGroupDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(item);
        }

        /// <summary>
        /// Queues the residues list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupResiduesFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The typed residues list is built from the entities at this entry's position.
                    List<LookupResidues> entities = LoadingListManagerHelper<LookupResidues>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupResiduesDataProvider>(LookupResiduesDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the regrowth list. Only the entity and provider types differ from the residues
        /// overload above.
        /// </summary>
        public void GetEntities(LookupRegrowthFilter filter)
        {
            // Example: if the residues overload queued entry 6 just before, this call gets pos 7.
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    List<LookupRegrowth> entities = LoadingListManagerHelper<LookupRegrowth>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // The regrowth entities go to the ContextDescription provider in one
                        // AddEntities call.
                        module.InstanceFor<LookupRegrowthDataProvider>(LookupRegrowthDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the PV plot kind list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupPVPlotKindFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The result at pos must be the plot kind list, since the helper trusts the
                    // position it is given.
                    List<LookupPVPlotKind> entities = LoadingListManagerHelper<LookupPVPlotKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupPVPlotKindDataProvider>(LookupPVPlotKindDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the object kind list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupObjectKindFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // A null result here means the provider call below is skipped for this list
                    // only; other entries' callbacks are unaffected.
                    List<LookupObjectKind> entities = LoadingListManagerHelper<LookupObjectKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupObjectKindDataProvider>(LookupObjectKindDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the theme list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupThemeFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // Converts the entities at this entry's index into LookupTheme objects, or
                    // yields null.
                    List<LookupTheme> entities = LoadingListManagerHelper<LookupTheme>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupThemeDataProvider>(LookupThemeDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the OAD fertilising list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupOADFertilizingFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // pos is the closure's copy from registration, so later changes to
                    // _filters.Count do not move this read.
                    List<LookupOADFertilizing> entities = LoadingListManagerHelper<LookupOADFertilizing>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupOADFertilizingDataProvider>(LookupOADFertilizingDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the protection kind list. It is the first overload here whose callback targets a
        /// Description-keyed provider with AddAllEntities.
        /// </summary>
        public void GetEntities(LookupProtectionKindFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The conversion and its null check are the same as in the ContextDescription
                    // overloads; only the provider call differs.
                    List<LookupProtectionKind> entities = LoadingListManagerHelper<LookupProtectionKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // This provider is resolved under Description rather than
                        // ContextDescription and receives the whole list through AddAllEntities.
                        // Changing the key or the method would route the entities to a different
                        // cache instance or API.
                        module.InstanceFor<LookupProtectionKindDataProvider>(LookupProtectionKindDataProvider.Description).AddAllEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the irrigation kind list for the Description-keyed provider.
        /// </summary>
        public void GetEntities(LookupIrrigationKindFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The result at pos must hold irrigation kinds for the list passed to
                    // AddAllEntities to be correct.
                    List<LookupIrrigationKind> entities = LoadingListManagerHelper<LookupIrrigationKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // This is resolved under Description with AddAllEntities, like the
                        // protection kind list.
                        module.InstanceFor<LookupIrrigationKindDataProvider>(LookupIrrigationKindDataProvider.Description).AddAllEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the advice mode list for the Description-keyed provider.
        /// </summary>
        public void GetEntities(LookupAdviceModeFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The advice modes are read at the position captured when this overload ran.
                    List<LookupAdviceMode> entities = LoadingListManagerHelper<LookupAdviceMode>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // This uses Description and AddAllEntities, like the other kind lists
                        // above.
                        module.InstanceFor<LookupAdviceModeDataProvider>(LookupAdviceModeDataProvider.Description).AddAllEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the specific area kind list for the Description-keyed provider.
        /// </summary>
        public void GetEntities(LookupSpecificAreaKindFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // A null list here means AddAllEntities is not called.
                    List<LookupSpecificAreaKind> entities = LoadingListManagerHelper<LookupSpecificAreaKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // The provider is keyed by Description, not ContextDescription.
                        module.InstanceFor<LookupSpecificAreaKindDataProvider>(LookupSpecificAreaKindDataProvider.Description).AddAllEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the efficiency list for the Description-keyed provider.
        /// </summary>
        public void GetEntities(LookupEfficiencyFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The helper receives the entities found at this entry's index in the batch
                    // result.
                    List<LookupEfficiency> entities = LoadingListManagerHelper<LookupEfficiency>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // Description and AddAllEntities are used here, matching the other
                        // Description-keyed providers.
                        module.InstanceFor<LookupEfficiencyDataProvider>(LookupEfficiencyDataProvider.Description).AddAllEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the PAC associated plot specification list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupPACAssociatedPlotSpecificationFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The typed list comes from the raw entities at pos; a null result skips the
                    // AddEntities call.
                    List<LookupPACAssociatedPlotSpecification> entities = LoadingListManagerHelper<LookupPACAssociatedPlotSpecification>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupPACAssociatedPlotSpecificationDataProvider>(LookupPACAssociatedPlotSpecificationDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the PAC specification list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupPACSpecificationFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // Reads this entry's result by its captured index, as the associated
                    // specification overload above does.
                    List<LookupPACSpecification> entities = LoadingListManagerHelper<LookupPACSpecification>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupPACSpecificationDataProvider>(LookupPACSpecificationDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the SIE crop list. Unlike the SIE kind overload further down, the caller's filter
        /// is passed straight through.
        /// </summary>
        public void GetEntities(LookupSIECropFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The SIE crop entities are converted from the result at pos.
                    List<LookupSIECrop> entities = LoadingListManagerHelper<LookupSIECrop>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupSIECropDataProvider>(LookupSIECropDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the SIE kind list only when LookupSIEKindDataProvider returns a loading filter
        /// for the caller's filter.
        /// </summary>
        public void GetEntities(LookupSIEKindFilter filter)
        {
            // pos is read first, but it is used only if the entry is appended at the end of this
            // method.
            int pos = this._filters.Count;
            LoadingListManager.Filter item = new LoadingListManager.Filter
            {
                LookupFilter = this._module.InstanceFor<LookupSIEKindDataProvider>(LookupSIEKindDataProvider.Description).GetLoadingFilter(filter)
            };
            // A null loading filter means no request is registered for this list. The callback is
            // never attached and _filters is left unchanged, so pos stays unused and the indexes
            // of later filters are not shifted.
            if (item.LookupFilter == null)
            {
                return;
            }
            // The callback is attached only after the null check, so a skipped request leaves no
            // callback in _filters.
            item.AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // As in the other callbacks, the result list is indexed by the captured pos.
                List<LookupSIEKind> entities = LoadingListManagerHelper<LookupSIEKind>.GetEntities(lookupEntities[pos].Entities);
                if (entities != null)
                {
                    // The entities are stored against the loading filter the provider produced,
                    // cast back to its concrete type. The cache entry therefore matches the
                    // request that was sent, not the caller's original filter.
                    module.InstanceFor<LookupSIEKindDataProvider>(LookupSIEKindDataProvider.Description).Add(item.LookupFilter as LookupSIEKindFilter, entities);
                }
            };
            // Only a request with a non-null loading filter reaches this Add.
            this._filters.Add(item);
        }

        /// <summary>
        /// Queues the IAE kind list, gated by LookupIAEKindDataProvider in the same way as the SIE
        /// kind list.
        /// </summary>
        public void GetEntities(LookupIAEKindFilter filter)
        {
            // Used only if the entry is appended on the last line.
            int pos = this._filters.Count;
            // This follows the same pattern as the SIE kind overload: the provider decides which
            // filter to send and can return null to skip the request.
            LoadingListManager.Filter item = new LoadingListManager.Filter
            {
                LookupFilter = this._module.InstanceFor<LookupIAEKindDataProvider>(LookupIAEKindDataProvider.Description).GetLoadingFilter(filter)
            };
            // When the provider returns null, no entry is added, so the positions of the filters
            // registered later stay aligned with the results.
            if (item.LookupFilter == null)
            {
                return;
            }
            item.AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // The IAE kind entities are taken from the result at this entry's captured
                // position.
                List<LookupIAEKind> entities = LoadingListManagerHelper<LookupIAEKind>.GetEntities(lookupEntities[pos].Entities);
                if (entities != null)
                {
                    // The entities are keyed by the filter that was sent, as returned by
                    // GetLoadingFilter.
                    module.InstanceFor<LookupIAEKindDataProvider>(LookupIAEKindDataProvider.Description).Add(item.LookupFilter as LookupIAEKindFilter, entities);
                }
            };
            // The entry is appended only after the null check, so pos matches its index.
            this._filters.Add(item);
        }

        /// <summary>
        /// Queues the active substance list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupActiveSubstanceFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The entities at pos are converted to active substances, or null when there
                    // is nothing to cache.
                    List<LookupActiveSubstance> entities = LoadingListManagerHelper<LookupActiveSubstance>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupActiveSubstanceDataProvider>(LookupActiveSubstanceDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the operation cost kind list for the ContextDescription provider.
        /// </summary>
        public void GetEntities(LookupOperationCostKindFilter filter)
        {
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The result at pos must be the operation cost kind list; the helper has only
                    // the position to go on.
                    List<LookupOperationCostKind> entities = LoadingListManagerHelper<LookupOperationCostKind>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        module.InstanceFor<LookupOperationCostKindDataProvider>(LookupOperationCostKindDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Queues the fertilising ceiling calculation mode list for the Description-keyed provider.
        /// </summary>
        public void GetEntities(LookupFertiCeilingCalculModeFilter filter)
        {
            // Example: if the operation cost kind overload just took pos 10, this call gets pos
            // 11.
            int pos = this._filters.Count;
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    List<LookupFertiCeilingCalculMode> entities = LoadingListManagerHelper<LookupFertiCeilingCalculMode>.GetEntities(lookupEntities[pos].Entities);
                    if (entities != null)
                    {
                        // Description and AddAllEntities are used here, as in the fertilising
                        // ceiling overload below.
                        module.InstanceFor<LookupFertiCeilingCalculModeDataProvider>(LookupFertiCeilingCalculModeDataProvider.Description).AddAllEntities(entities);
                    }
                }
            };
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Fills the cache for FertiCeiling lookup list
        /// </summary>
        /// <param name="filter">FertiCeiling lookup filter</param>
        public void GetEntities(LookupFertiCeilingFilter filter)
        {
            // Add a filter descriptor to the list
            int pos = this._filters.Count;
            // The filter is passed through unchanged, unlike the SIE and IAE kinds, so the request
            // is always registered.
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The position comes from the closure, as in the other overloads; the result
                    // at pos must be the ceiling list.
                    List<LookupFertiCeiling> entities = LoadingListManagerHelper<LookupFertiCeiling>.GetEntities(lookupEntities[pos].Entities);
                    // An empty ceiling list still reaches AddAllEntities; only null skips the
                    // call.
                    if (entities != null)
                    {
                        // Add the entities given by the service to the data provider
                        module.InstanceFor<LookupFertiCeilingDataProvider>(LookupFertiCeilingDataProvider.Description).AddAllEntities(entities);
                    }
                }
            };
            // Appended last, so the ceiling entry's index equals pos.
            this._filters.Add(filter2);
        }

        /// <summary>
        /// Fill the cache for specification lookup list.
        /// </summary>
        /// <param name="filter">Specification lookup filter.</param>
        public void GetEntities(LookupSpecificationFilter filter)
        {
            // Captured for the callback; it is the index that the specification result must occupy
            // in the batch results.
            int pos = this._filters.Count;
            // The filter is registered as given. The callback fills the ContextDescription
            // provider when the batch returns.
            LoadingListManager.Filter filter2 = new LoadingListManager.Filter
            {
                LookupFilter = filter,
                AddToCache = delegate(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
                {
                    // The result at index pos must hold LookupSpecification entities, or the
                    // helper receives another list's data.
                    List<LookupSpecification> entities = LoadingListManagerHelper<LookupSpecification>.GetEntities(lookupEntities[pos].Entities);
                    // A null conversion leaves the specification provider unchanged.
                    if (entities != null)
                    {
                        // Unlike the ceiling overload above, this provider is resolved under
                        // ContextDescription and filled with AddEntities.
                        module.InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.ContextDescription).AddEntities(entities);
                    }
                }
            };
            // The specification entry takes the index read into pos at the start of the method.
            this._filters.Add(filter2);
        }
        #endregion
    }
}
