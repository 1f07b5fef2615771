/*
 * Connects six Wanaka lookup UI modules to their data providers so that each lookup can load,
 * resolve and label its entities. Each module's LoadEntities takes the filter from Params.Entity,
 * asks its provider for matching entities, and runs the returned business result through
 * CheckBusinessResult before handing the data on. KeyToEntity turns a stored key back into an
 * entity through the same provider. The key is an int, or a Guid for offers. ViewToText labels
 * each row with the entity's Name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Common.Wanaka.Device;
using Lanlavik.PV.Core.Wanaka.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Wanaka.Lookups
{
    public sealed class LookupOrganicIntakeFreqModule : UICustomLookupModule<LookupOrganicIntakeFreqModule,
        WanakaOrganicIntakeFreq, int, WanakaOrganicIntakeFreqFilter>
    {
        /// <summary>
        /// The key is resolved through the provider's GetEntity, so key lookups use the same
        /// provider that fills the list.
        /// </summary>
        protected override WanakaOrganicIntakeFreq KeyToEntity(int key)
        {
            return InstanceFor<LookupOrganicIntakeFreqDataProvider>()
                .GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<WanakaOrganicIntakeFreq> view)
        {
            // The text shown is the entity's Name alone; a view whose Entity is null would throw
            // on this access.
            return view.Entity.Name;
        }

        protected override IEnumerable<WanakaOrganicIntakeFreq> LoadEntities()
        {
            // Params.Entity is used as the filter, so whatever the caller puts there decides which
            // entities come back.
            var data = InstanceFor<LookupOrganicIntakeFreqDataProvider>()
                .GetEntities(Params.Entity, out var businessResult);
            // The business result is checked before the data is returned, so callers get the data
            // only after the check has run.
            CheckBusinessResult(businessResult);

            return data;
        }
    }

    public sealed class LookupStageGrowthModule : UICustomLookupModule<LookupStageGrowthModule,
        WanakaStageGrowth, int, WanakaStageGrowthFilter>
    {
        protected override WanakaStageGrowth KeyToEntity(int key)
        {
            return InstanceFor<LookupStageGrowthDataProvider>()
                .GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<WanakaStageGrowth> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<WanakaStageGrowth> LoadEntities()
        {
            // The stage growth list is loaded and checked in the same sequence as the intake
            // frequency list above.
            var data = InstanceFor<LookupStageGrowthDataProvider>()
                .GetEntities(Params.Entity, out var businessResult);
            CheckBusinessResult(businessResult);

            return data;
        }
    }

    public sealed class LookupFileFormatModule : UICustomLookupModule<LookupFileFormatModule,
        LookupFileFormat, int, LookupFileFormatFilter>
    {
        protected override LookupFileFormat KeyToEntity(int key)
        {
            return InstanceFor<LookupFileFormatDataProvider>()
                .GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupFileFormat> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupFileFormat> LoadEntities()
        {
            // The provider sorts file formats by Name, so the list arrives already ordered.
            var data = InstanceFor<LookupFileFormatDataProvider>()
                .GetEntities(Params.Entity, out var businessResult);
            CheckBusinessResult(businessResult);

            return data;
        }
    }

    public sealed class LookupDeviceModule : UICustomLookupModule<LookupDeviceModule,
        LookupDevice, int, LookupDeviceFilter>
    {
        protected override LookupDevice KeyToEntity(int key)
        {
            return InstanceFor<LookupDeviceDataProvider>()
                .GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupDevice> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupDevice> LoadEntities()
        {
            // If Params.Entity carries a DeviceBrandId, the provider keeps only that brand's
            // devices; otherwise every loaded device appears, unsorted.
            var data = InstanceFor<LookupDeviceDataProvider>()
                .GetEntities(Params.Entity, out var businessResult);
            CheckBusinessResult(businessResult);

            return data;
        }
    }

    public sealed class LookupDeviceBrandModule : UICustomLookupModule<LookupDeviceBrandModule,
        LookupDeviceBrand, int, LookupDeviceBrandFilter>
    {
        protected override LookupDeviceBrand KeyToEntity(int key)
        {
            return InstanceFor<LookupDeviceBrandDataProvider>()
                .GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupDeviceBrand> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupDeviceBrand> LoadEntities()
        {
            // The provider sorts brands by Name and ignores the filter's contents.
            var data = InstanceFor<LookupDeviceBrandDataProvider>()
                .GetEntities(Params.Entity, out var businessResult);
            CheckBusinessResult(businessResult);

            return data;
        }
    }

    public sealed class LookupOfferModule : UICustomLookupModule<LookupOfferModule,
        WanakaOffer, Guid, WanakaOfferLookupFilter>
    {
        /// <summary>
        /// Offers are keyed by Guid rather than int, matching the Guid key type of
        /// LookupOfferDataProvider.
        /// </summary>
        protected override WanakaOffer KeyToEntity(Guid key)
        {
            return InstanceFor<LookupOfferDataProvider>()
                .GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<WanakaOffer> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<WanakaOffer> LoadEntities()
        {
            // The provider has already removed offers whose ids are in HiddenOfferIds and offers
            // whose IsVisible is not true before they reach this module.
            var data = InstanceFor<LookupOfferDataProvider>()
                .GetEntities(Params.Entity, out var businessResult);
            CheckBusinessResult(businessResult);

            return data;
        }
    }
}
