/*
 * Builds causes from WFS features for each sheet and each extended retrieval zone. For each sheet
 * it reuses or opens a cached client, then gets the object business kinds linked to the sheet kind
 * and keeps those in causesObkIds. It downloads the zone's features, removes duplicates,
 * reprojects and cleans them, and turns each geometry part that matches a kind and intersects the
 * zone into a Cause. Clients persist across calls, while generated causes and keys are cleared at
 * the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Web.Wfs;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    public class WfsObjectCauseCopyTool
    {
        /// <summary>
        /// Keys of features that already gave a cause for a farm group, used to skip them when
        /// another zone of that group returns them.
        /// </summary>
        private readonly HashSet<CauseKey> _generatedCauseKeys;
        private readonly List<Cause> _generatedCauses;
        /// <summary>
        /// Clients are kept by sheet id and across calls, so an opened client is not opened again.
        /// </summary>
        private readonly Dictionary<Guid, WfsClientCached> _clients;

        public IEnumerable<Cause> GeneratedCauses
        {
            get { return _generatedCauses; }
        }

        public WfsObjectCauseCopyTool()
        {
            _generatedCauseKeys = new HashSet<CauseKey>();
            _generatedCauses = new List<Cause>();
            _clients = new Dictionary<Guid, WfsClientCached>();
        }

        /// <summary>
        /// Returns null on success, otherwise the first error message. Causes made before the error
        /// stay in GeneratedCauses.
        /// </summary>
        public async Task<string> GenerateCausesAsync(IEnumerable<ExtendedRetrievalZone> extendedRetrievalZones, IEnumerable<Guid> causesObkIds, IList<WfsSheet> sheets, Action<float> progress)
        {
            _generatedCauseKeys.Clear();
            _generatedCauses.Clear();

            using (var transformations = new TransformationCache())
            {
                // Each sheet gets an equal share of progress: with 4 sheets the step is 0.25 and
                // sheet index 2 starts at 0.5. With no sheets the loop never runs.
                var progressStepSize = 1f / sheets.Count;
                for (var i = 0; i < sheets.Count; ++i)
                {
                    var sheet = sheets[i];
                    progress(i * progressStepSize);

                    var client = GetClient(sheet.SheetId);
                    // The connection string is applied only when the client is not open, so an
                    // open cached client keeps its earlier connection.
                    if (!client.IsOpened)
                    {
                        // Si cache non ouvert
                        client.Reset(new IC.Common.ConnectionString(sheet.ConnectionString));
                        if (!await client.OpenAsync())
                            return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopyOpenWFSError", sheet.Name);
                    }

                    var businessResult = ServiceProviderHelper<ILoadMapService>.Instance.LoadObjectBusinessKinds(new LookupObjectBusinessKindFilter { OnlyAssociated = true, SheetBusinessKindId = sheet.SheetBusinessKindId });
                    if (!businessResult.IsSuccess)
                        return businessResult.GetAllViolationMessages();

                    // The query is deferred and is evaluated again each time it is enumerated,
                    // including in IsEmpty and FirstOrDefault.
                    var lookupObjectBusinessKinds = businessResult.Value
                        .Where(item => causesObkIds.Contains(item.Id));

                    // A sheet with no linked kind among causesObkIds is skipped without
                    // downloading.
                    if (!lookupObjectBusinessKinds.IsEmpty())
                    {
                        foreach (var extendedRetrievalZone in extendedRetrievalZones)
                        {
                            // Each zone reports its progress inside the same slice as its sheet,
                            // so the bar restarts within that slice for every zone.
                            var response = await DownloadZoneAsync(client, extendedRetrievalZone, transformations, pos => progress(i * progressStepSize + progressStepSize * pos));
                            if (response.Status != IC.Core.Web.WebResponseErrors.Success)
                                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopyDownloadWFSError", sheet.Name);

                            GenerateCause(lookupObjectBusinessKinds, extendedRetrievalZone, response);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Télécharger les features qui ...
        /// </summary>
        private static async Task<WfsClient.Response> DownloadZoneAsync(WfsClientCached client, ExtendedRetrievalZone extendedRetrievalZone, TransformationCache transformations, Action<float> progress)
        {
            // The zone is split into parts, largest bounding box first, and each part's bounding
            // box is downloaded on its own.
            var geometries = extendedRetrievalZone.Geo.AsCollectionables()
                .OrderByDescending(item => item.Bounding.Rect.Area())
                .ToList();

            var progressStepSize = 1f / geometries.Count;
            var responses = new List<WfsClient.Response>();
            for (var i = 0; i < geometries.Count; ++i)
            {
                // Progress is split evenly between parts in the same way the caller splits it
                // between sheets.
                progress(i * progressStepSize);

                var geometry = geometries[i];
                // Transformer le rectangle englobant aux systèmes de coordonnées du client
                var rect = transformations
                    .Get(geometry.SrsId, client.SrsId)
                    .Forward(geometry.Bounding.Rect);

                // Télécharger les features qui intersectent le rectangle
                var response = await client.DownloadAsync(rect, pos => progress(i * progressStepSize + progressStepSize * pos));
                // The first failed part aborts the zone and returns an empty collection with the
                // failure status, which the caller turns into a message.
                if (response.Status != IC.Core.Web.WebResponseErrors.Success)
                    return new WfsClient.Response(response.Status, response.ErrorMsg, rect, new FeatureCollection());

                responses.Add(response);
            }

            // Supprimer les doublons
            var result = new WfsClient.Response(IC.Core.Web.WebResponseErrors.Success, string.Empty, extendedRetrievalZone.Geo.Bounding.Rect, new FeatureCollection());
            result.FeatureCollection.Members.AddRange(
                responses.SelectMany(item => item.FeatureCollection.Members));
            // Parts can overlap, so one feature may come back more than once.
            RemoveDuplicates(result.FeatureCollection.Members);

            // Convertir en SRS du fichier généré
            Transform(result.FeatureCollection.Members, transformations, extendedRetrievalZone.Geo.SrsId);

            // Nettoyer les données des features
            VirtualSheetSourceContent.Cleanup(result.FeatureCollection.Members);

            return result;
        }

        /// <summary>
        /// Reprojects every geometry of every feature in place.
        /// </summary>
        private static void Transform(List<Feature> members, TransformationCache transformations, string srsId)
        {
            foreach (var feature in members)
            {
                foreach (var item in feature.Geometries)
                    item.Value.Transform(srsId, transformations);
            }
        }

        private static void RemoveDuplicates(List<Feature> features)
        {
            // One comparer both sorts by ordinal GmlId and tests equality, so features with equal
            // GmlIds sit next to each other before Std.Unique runs.
            var comparer = new FeatureGmlIdComparer();
            features.Sort(comparer);
            var length = Std.Unique(features, comparer);
            // Only the first entries, as many as Std.Unique returned, are kept; the rest are
            // removed.
            features.RemoveRange(length, features.Count - length);
        }

        /// <summary>
        /// Creates and stores a client the first time a sheet id is seen.
        /// </summary>
        private WfsClientCached GetClient(Guid sheetId)
        {
            WfsClientCached client;
            if (!_clients.TryGetValue(sheetId, out client))
            {
                client = new WfsClientCached();
                _clients.Add(sheetId, client);
            }
            return client;
        }

        private void GenerateCause(IEnumerable<LookupObjectBusinessKind> lookupObjectBusinessKinds, ExtendedRetrievalZone extendedRetrievalZone, WfsClient.Response response)
        {
            foreach (var feature in response.FeatureCollection.Members)
            {
                // A feature counts once per farm group even when several zones of that group
                // return it: its key is kept from the first zone where it makes a cause.
                var key = new CauseKey(extendedRetrievalZone.FarmGroupId, feature.GmlId);

                // Eliminer les doublons potentiels secondaires
                if (_generatedCauseKeys.Contains(key))
                    continue;

                // Supression des collections de géométries - un source id généré par cause
                var index = 1;
                // index counts every part, including parts that make no cause, so a source id
                // keeps its part's position: if only parts 1 and 3 match, the ids are the GmlId
                // and the GmlId followed by _3.
                foreach (var geometry in feature.Geometries.Select(item => item.Value).SelectMany(item => item.AsCollectionables()))
                {
                    // A part matches the first kind with the same geometry type; parts with no
                    // such kind are skipped.
                    var lookupObjectBusinessKind = lookupObjectBusinessKinds.FirstOrDefault(item => item.GeometryType == geometry.GeometryType);
                    if (lookupObjectBusinessKind != null && geometry.Intersects(extendedRetrievalZone.Geo))
                    {
                        var sourceId = index == 1 ? feature.GmlId : feature.GmlId + "_" + index;
                        // The key is checked only before the parts loop, so adding it here does
                        // not stop later parts of the same feature in this zone.
                        _generatedCauseKeys.Add(key);
                        _generatedCauses.Add(new Cause
                        {
                            FarmGroupId = extendedRetrievalZone.FarmGroupId,
                            Geo = geometry,
                            SourceId = sourceId,
                            SourceObjectBusinessKindId = lookupObjectBusinessKind.Id
                        });
                    }
                    ++index;
                }
            }
        }

        /// <summary>
        /// Key of a farm group and a feature GmlId; two keys are equal when both values match.
        /// </summary>
        private class CauseKey
        {
            public Guid FarmGroupId { get; private set; }
            public string GmlId { get; private set; }

            public CauseKey(Guid farmGroupId, string gmlId)
            {
                FarmGroupId = farmGroupId;
                GmlId = gmlId;
            }

            public override int GetHashCode()
            {
                // Combines the two hashes so that keys equal under Equals always hash alike.
                return (FarmGroupId.GetHashCode() * 29) + GmlId.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (!(obj is CauseKey))
                    return false;
                return Equals(this, (CauseKey)obj);
            }

            public static bool Equals(CauseKey a, CauseKey b)
            {
                return a.FarmGroupId == b.FarmGroupId && a.GmlId == b.GmlId;
            }
        }

        /// <summary>
        /// Compare and Equals both work on the ordinal GmlId, so sorting and uniqueness agree on
        /// which features are the same.
        /// </summary>
        private class FeatureGmlIdComparer : IComparer<Feature>, IEqualityComparer<Feature>
        {
            public int Compare(Feature x, Feature y)
            {
                return string.CompareOrdinal(x.GmlId, y.GmlId);
            }

            public bool Equals(Feature x, Feature y)
            {
                return x.GmlId == y.GmlId;
            }

            public int GetHashCode(Feature obj)
            {
                return obj.GmlId.GetHashCode();
            }
        }
    }
}
