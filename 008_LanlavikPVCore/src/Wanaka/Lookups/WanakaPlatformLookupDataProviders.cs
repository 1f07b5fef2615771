/*
 * Supplies four Wanaka lookup lists (file formats, devices, device brands and offers) through a
 * shared query-provider base. Each provider's static constructor registers a locally scoped query
 * cache and sends its filter comparison to the base AreEqualsEvent. LoadData fetches the list from
 * an ILoadListService and passes that result back as businessResult. GetDisplayableEntities then
 * narrows and orders what was loaded for display. Only the offer provider passes its filter to the
 * service; the other three load the same list whatever the filter holds, and use the filter
 * afterwards, if at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Common.Wanaka.Device;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Wanaka.Lookups
{
    public sealed class LookupFileFormatDataProvider : QueryPVDataProviderBase<LookupFileFormatDataProvider, int,
        LookupFileFormat, LookupFileFormatFilter>
    {
        /// <summary>
        /// C# runs a static constructor once per type before its first use, so the cache
        /// description and its equality handler are in place before any query reaches this
        /// provider.
        /// </summary>
        static LookupFileFormatDataProvider()
        {
            Description.QueryCacheDescription =
                new QueryCacheDescription<int, LookupFileFormat, LookupFileFormatFilter>(ObjectScope.Local);

            // Hooks in the comparison the cache uses to decide whether an incoming filter matches
            // a cached one.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupFileFormatFilter publicQuery,
            LookupFileFormatFilter cachedQuery)
        {
            // Delegates to the base class comparison, passing the incoming filter first and the
            // cached filter second.
            return AreEqualsEvent(publicQuery, cachedQuery);
        }

        protected override IEnumerable<LookupFileFormat> LoadData(LookupFileFormatFilter query,
            out BusinessResult businessResult)
        {
            // The service is resolved on every load rather than kept in a field, and the filter is
            // not passed, so every query loads the complete file format list.
            var result = InstanceOf<ILoadListService>()
                .LoadWanakaFileFormats();

            // The whole service result goes back as businessResult so the caller can check it, and
            // only its Value is returned as the entities.
            businessResult = result;

            return result.Value;
        }

        protected override IEnumerable<LookupFileFormat> GetDisplayableEntities(IEnumerable<LookupFileFormat> values,
            LookupFileFormatFilter parameters)
        {
            // Sorted by Name; the filter plays no part here.
            return values.OrderBy(x => x.Name);
        }
    }

    public sealed class LookupDeviceDataProvider : QueryPVDataProviderBase<LookupDeviceDataProvider, int,
        LookupDevice, LookupDeviceFilter>
    {
        static LookupDeviceDataProvider()
        {
            Description.QueryCacheDescription =
                new QueryCacheDescription<int, LookupDevice, LookupDeviceFilter>(ObjectScope.Local);

            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupDeviceFilter publicQuery,
            LookupDeviceFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }

        protected override IEnumerable<LookupDevice> LoadData(LookupDeviceFilter query,
            out BusinessResult businessResult)
        {
            // The device filter is not sent to the service, so brand filtering happens only after
            // the full device list has been loaded.
            var result = InstanceOf<ILoadListService>()
                .LoadWanakaDevices();

            businessResult = result;

            return result.Value;
        }

        protected override IEnumerable<LookupDevice> GetDisplayableEntities(IEnumerable<LookupDevice> values,
            LookupDeviceFilter parameters)
        {
            if (parameters.DeviceBrandId.HasValue)
            {
                // With DeviceBrandId 3, only devices whose DeviceBrandId is 3 are kept, and they
                // are sorted by Name.
                return values.Where(x => x.DeviceBrandId == parameters.DeviceBrandId).OrderBy(x => x.Name);
            }

            // When no brand id is set, devices come back in the order the service returned them,
            // without sorting.
            return values;
        }
    }

    public sealed class LookupDeviceBrandDataProvider : QueryPVDataProviderBase<LookupDeviceBrandDataProvider, int,
        LookupDeviceBrand, LookupDeviceBrandFilter>
    {
        static LookupDeviceBrandDataProvider()
        {
            Description.QueryCacheDescription =
                new QueryCacheDescription<int, LookupDeviceBrand, LookupDeviceBrandFilter>(ObjectScope.Local);

            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupDeviceBrandFilter publicQuery,
            LookupDeviceBrandFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }

        protected override IEnumerable<LookupDeviceBrand> LoadData(LookupDeviceBrandFilter query,
            out BusinessResult businessResult)
        {
            // Like the file formats, brands are loaded in full regardless of the filter.
            var result = InstanceOf<ILoadListService>()
                .LoadWanakaDeviceBrands();

            businessResult = result;

            return result.Value;
        }

        protected override IEnumerable<LookupDeviceBrand> GetDisplayableEntities(IEnumerable<LookupDeviceBrand> values,
            LookupDeviceBrandFilter parameters)
        {
            return values.OrderBy(x => x.Name);
        }
    }

    public sealed class LookupOfferDataProvider : QueryPVDataProviderBase<LookupOfferDataProvider, Guid,
        WanakaOffer, WanakaOfferLookupFilter>
    {
        static LookupOfferDataProvider()
        {
            Description.QueryCacheDescription =
                new QueryCacheDescription<Guid, WanakaOffer, WanakaOfferLookupFilter>(ObjectScope.Local);

            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(WanakaOfferLookupFilter publicQuery,
            WanakaOfferLookupFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }

        protected override IEnumerable<WanakaOffer> LoadData(WanakaOfferLookupFilter query,
            out BusinessResult businessResult)
        {
            // Unlike the other providers, this one passes the filter to the service, so what is
            // loaded depends on the query.
            var result = InstanceOf<ILoadListService>()
                .LoadWanakaOffers(query);

            businessResult = result;

            return result.Value;
        }

        protected override IEnumerable<WanakaOffer> GetDisplayableEntities(IEnumerable<WanakaOffer> values,
            WanakaOfferLookupFilter parameters)
        {
            // A null HiddenOfferIds means no offer is excluded by id.
            if (parameters.HiddenOfferIds != null)
            {
                // The Where runs lazily and reads parameters.HiddenOfferIds again at enumeration
                // time, and the inner null check guards that later read.
                values = values.Where(x => parameters.HiddenOfferIds != null &&
                                           !parameters.HiddenOfferIds.Contains(x.Id));
            }

            // For example, hidden ids {A} and offers A, B and C with IsVisible true, true and
            // false leave only B: A is removed by id and C by its flag.
            return values.Where(x => x.IsVisible == true).OrderBy(x => x.Name);
        }
    }
}
