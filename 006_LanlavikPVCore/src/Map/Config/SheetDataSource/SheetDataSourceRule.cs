/*
 * Converts a map sheet data source between its entity fields and a key/value connection string,
 * and asks WMS, WMTS or WFS servers which layers or features they offer. GetConnectionString and
 * SetConnectionString map format, base URL, layer or feature name and credentials in both
 * directions. KeepOnlyGetCapabilitiesNeededKeys trims a connection string down to the keys a
 * capabilities request uses. GetAvailableFeaturesOrLayerNames checks the base URL, blocks on the
 * matching capabilities download and turns the result into lookup rows. InitDefaultValues and
 * FormatUrl prepare new entities and URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.IC.Core.Web.Wfs;
using Lanlavik.IC.Core.Web.Wms;
using Lanlavik.IC.Core.Web.Wmts;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using LookupDownloadSheetDataSource = Lanlavik.PV.Common.Map.Config.SheetDataSource.LookupDownloadSheetDataSource;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    public static class SheetDataSourceRule
    {

        public static ConnectionString GetConnectionString(Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource source)
        {
            ConnectionStringBuilder cs = new ConnectionStringBuilder();
            // Pairs whose value is null or empty are dropped. For example, a WMS source with an
            // empty layer name and no authentication yields only Type, BaseUrl and Transparent.
            cs.AddRange(GetConnectionStringKeys(source).Where(item => item.Value.IsNotNullOrEmpty()));
            return cs.ToConnectionString();
        }

        /// <summary>
        /// This is a lazy iterator, so the format switch runs only when AddRange enumerates it, and
        /// an unsupported format throws NotImplementedException from inside GetConnectionString.
        /// Each format writes its name under its own key (LayerNames, LayerName or
        /// FeatureTypeName), and SetConnectionString reads that key back.
        /// </summary>
        private static IEnumerable<ConnectionStringBuilder.KeyValue> GetConnectionStringKeys(Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource source)
        {
            switch (source.Format)
            {
                case DataSourceFormat.Wms:
                    yield return new ConnectionStringBuilder.KeyValue("Type", "Wms"); // DataSourceType
                    yield return new ConnectionStringBuilder.KeyValue("BaseUrl", source.Url); // DataSourceSource
                    yield return new ConnectionStringBuilder.KeyValue("LayerNames", source.FeatureOrLayerName);
                    // Transparent is written only for WMS and is not read back by
                    // SetConnectionString.
                    yield return new ConnectionStringBuilder.KeyValue("Transparent", "true");
                    break;
                case DataSourceFormat.Wmts:
                    yield return new ConnectionStringBuilder.KeyValue("Type", "Wmts"); // DataSourceType
                    yield return new ConnectionStringBuilder.KeyValue("BaseUrl", source.Url); // DataSourceSource
                    yield return new ConnectionStringBuilder.KeyValue("LayerName", source.FeatureOrLayerName);
                    break;
                case DataSourceFormat.Wfs:
                    yield return new ConnectionStringBuilder.KeyValue("Type", "Wfs"); // DataSourceType
                    yield return new ConnectionStringBuilder.KeyValue("BaseUrl", source.Url); // DataSourceSource
                    yield return new ConnectionStringBuilder.KeyValue("FeatureTypeName", source.FeatureOrLayerName);
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Credentials are emitted only when IsAuthenticated is set. Even then, an empty login
            // or password is still dropped by the filter in GetConnectionString.
            if (source.IsAuthenticated)
            {
                yield return new ConnectionStringBuilder.KeyValue("UserName", source.Login);
                yield return new ConnectionStringBuilder.KeyValue("Password", source.Password);
            }
        }

        public static void SetConnectionString(Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource source, ConnectionString cs)
        {
            // BaseUrl and Type are read with the indexer, while the credentials use TryGetValue,
            // so absent credentials simply become null.
            source.Url = cs["BaseUrl"];
            source.Login = cs.TryGetValue("UserName")?.Value;
            source.Password = cs.TryGetValue("Password")?.Value;
            switch (cs["Type"])
            {
                case "Wfs":
                    source.Format = DataSourceFormat.Wfs;
                    source.FeatureOrLayerName = cs["FeatureTypeName"];
                    break;
                case "Wms":
                    source.Format = DataSourceFormat.Wms;
                    source.FeatureOrLayerName = cs["LayerNames"];
                    break;
                case "Wmts":
                    source.Format = DataSourceFormat.Wmts;
                    source.FeatureOrLayerName = cs["LayerName"];
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Authentication is inferred rather than stored: a non-empty login or password turns
            // it on. A source with IsAuthenticated set but both credentials empty therefore comes
            // back unauthenticated after a round trip.
            source.IsAuthenticated = source.Login.IsNotNullOrEmpty() || source.Password.IsNotNullOrEmpty();
        }

        /// <summary>Keep only : "Type","BaseUrl","UserName","Password"</summary>
        public static ConnectionString KeepOnlyGetCapabilitiesNeededKeys(ConnectionString cs)
        {
            // Layer keys, feature keys and Transparent are dropped, and the kept pairs stay in the
            // order they have in cs.
            var neededOnlyKeyList = new[] { "Type", "BaseUrl", "UserName", "Password" }.ToArray();
            return new ConnectionStringBuilder(cs.Where(item => neededOnlyKeyList.Contains(item.Key)).Select(item => new ConnectionStringBuilder.KeyValue(item.Key, item.Value)))
                                             .ToConnectionString();
        }

        public static List<LookupDownloadSheetDataSource> GetAvailableFeaturesOrLayerNames(ConnectionString cs)
        {
            string baseUrl = cs.TryGetValue("BaseUrl")?.Value;
            // Returning null rather than an empty list signals that no server could be asked,
            // because BaseUrl is missing or is not a well-formed absolute URI.
            if (baseUrl == null)
            {
                return null;
            }
            if (!Uri.IsWellFormedUriString(baseUrl, UriKind.Absolute))
            {
                return null;
            }
            // Only the three Type values are supported, and any other value throws.
            switch (cs["Type"])
            {
                case "Wfs": return GetAvailableWfsFeatureNames(cs);
                case "Wms": return GetAvailableWmsLayerNames(cs);
                case "Wmts": return GetAvailableWmtsLayerNames(cs);
                default:
                    throw new NotImplementedException();
            }
        }

        private static List<LookupDownloadSheetDataSource> GetAvailableWmtsLayerNames(ConnectionString cs)
        {
            // The download is awaited synchronously. The AggregateException that Wait raises on
            // failure is swallowed, so the failure is detected through IsFaulted instead. The
            // short-circuit on IsFaulted keeps Result from being read on a faulted task, and a
            // failed download returns null.
            var task = new WmtsSource(cs).DownloadCapabilitiesAsync();
            try
            {
                task.Wait();
            }
            catch (AggregateException)
            {
            }
            if (task.IsFaulted || task.Result == null)
            {
                return null;
            }

            var list = new List<LookupDownloadSheetDataSource>();
            // WMTS layers are listed by Identifier, and a missing title or abstract becomes an
            // empty string.
            foreach (Lanlavik.IC.Core.Web.Wmts.Layer featureType in task.Result.Contents.Layers)
            {
                list.Add(new LookupDownloadSheetDataSource
                         {
                             Name = featureType.Identifier,
                             Description = featureType.Title ?? string.Empty,
                             LongDescription = featureType.Abstract ?? string.Empty
                         });
            }
            return list;
        }

        private static List<LookupDownloadSheetDataSource> GetAvailableWmsLayerNames(ConnectionString cs)
        {
            var task = new WmsSource(cs).DownloadCapabilitiesAsync();
            try
            {
                task.Wait();
            }
            catch (AggregateException)
            {
            }
            if (task.IsFaulted || task.Result == null)
            {
                return null;
            }

            var list = new List<LookupDownloadSheetDataSource>();
            // WMS layers nest, so the tree is walked depth-first in pre-order through Children,
            // with each parent listed before its children. Layers without a Name, such as pure
            // grouping layers, are skipped.
            foreach (Lanlavik.IC.Core.Web.Wms.Layer featureType in task.Result.Capability.Layers.DepthFirstPreOrder(item => item.Children)
                                                               .Where(item => item.Name != null))
            {
                list.Add(new LookupDownloadSheetDataSource
                         {
                             Name = featureType.Name,
                             Description = featureType.Title ?? string.Empty,
                             LongDescription = featureType.Abstract ?? string.Empty
                         });
            }
            return list;
        }

        private static List<LookupDownloadSheetDataSource> GetAvailableWfsFeatureNames(ConnectionString cs)
        {
            WfsClient wfsClient = new WfsClient();
            // The client is configured from the connection string before the capabilities download
            // starts.
            wfsClient.Reset(cs);
            var task = wfsClient.DownloadCapabilitiesAsync();
            try
            {
                task.Wait();
            }
            catch (AggregateException)
            {
            }
            if (task.IsFaulted || task.Result == null)
            {
                return null;
            }

            var list = new List<LookupDownloadSheetDataSource>();
            // A response with no feature type list yields an empty list, unlike a failed download,
            // which yields null.
            if (task.Result.FeatureTypeList == null)
            {
                return list;
            }
            foreach (FeatureType featureType in task.Result.FeatureTypeList.FeatureTypes)
            {
                list.Add(new LookupDownloadSheetDataSource
                         {
                             Name = featureType.Name,
                             LongDescription = featureType.Abstract ?? string.Empty,
                             Description = featureType.Title ?? string.Empty,
                         });
            }
            return list;
        }

        public static void InitDefaultValues(Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource entity, SheetBusinessKindType? originCall)
        {
            entity.Id = Guid.NewGuid();
            // With no origin, the format defaults to WMS. Keywords and LegalDocuments select WFS,
            // OrthoPhotos selects WMS, and any other kind leaves Format as it was; Id is replaced
            // in every case.
            if (originCall == null)
            {
                entity.Format = DataSourceFormat.Wms;
                return;
            }

            switch (originCall)
            {
                case SheetBusinessKindType.Keywords:
                case SheetBusinessKindType.LegalDocuments:
                    entity.Format = DataSourceFormat.Wfs;
                    break;
                case SheetBusinessKindType.OrthoPhotos:
                    entity.Format = DataSourceFormat.Wms;
                    break;
            }
        }

        public static string FormatUrl(string url)
        {
            // Only well-formed absolute URLs are rewritten, and anything else comes back
            // unchanged.
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                Uri.TryCreate(url, UriKind.Absolute, out var uri);
                var uriBuilder = new UriBuilder(uri);

                var queryParams = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
                queryParams.Remove("SERVICE");
                queryParams.Remove("VERSION");
                queryParams.Remove("REQUEST");
                uriBuilder.Query = queryParams.ToString();
                url = uriBuilder.Uri.AbsoluteUri;
            }
            return url;
        }
    }
}
