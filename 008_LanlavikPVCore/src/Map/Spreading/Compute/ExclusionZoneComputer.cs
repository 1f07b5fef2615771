using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Topology;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading.Compute;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    /// <summary>
    /// Calcul les zones qui sont intersectés, et donc les résultats associés.
    /// <para/>
    /// Implémenté de manière objet pour plusieurs raisons :
    /// - facilité d'algorithme évolutif notamment pour les causes avancés (les mécanismes varieront)
    /// - permettre un travail de parallélisme (notamment sur la géométrie)
    /// </summary>
    public class ExclusionZoneComputer
    {
        /// <summary>
        /// Snapper, noder and sweep line share one geometry list, so an instance cannot run two
        /// intersection tests at once.
        /// </summary>
        private readonly Snapper _snapper;
        private readonly Noder _noder;
        private readonly SweepLineCpg _cpg;
        private readonly List<GeometryBase> _geometries;

        /// <summary>
        /// Calcul les zones d'exclusion nécessaires pour les éléments spécifiés.
        /// </summary>
        /// <param name="targets"></param>
        /// <param name="settings"></param>
        /// <param name="causes"></param>
        /// <param name="zones"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        public static Progressable Compute(IList<SpreadingTarget> targets, Settings settings, Causes causes,
                                           Zones zones, Results results)
        {
            var zc = new ExclusionZoneComputer();
            zc.Settings = settings;
            zc.Causes = causes;
            zc.Zones = zones;
            zc.Results = results;
            return Progressable.ForEach(targets, st =>
            {
                zc.Execute(st);
            });
        }

        public Settings Settings { get; set; }
        public Causes Causes { get; set; }
        public Zones Zones { get; set; }
        public Results Results { get; set; }

        public ExclusionZoneComputer()
        {
            _noder = new Noder();
            _snapper = new Snapper();
            // Snapping moves each vertex by at most this tolerance, so the total drift grows with
            // vertex count.
            _snapper.Tolerance = 0.0001; // Max ~ 1m, somme tolérance*nb_sommets.
            _cpg = new SweepLineCpg();
            _cpg.OgcConformant = false;
            _geometries = new List<GeometryBase>();
            _snapper.Geometries = _geometries;
            _noder.Geometries = _geometries;
            _cpg.Geometries = _geometries;
        }

        /// <summary>
        /// Réalise le calcul pour un élément pulvérisé.
        /// </summary>
        /// <param name="st"></param>
        public void Execute(SpreadingTarget st)
        {
            // Causes are pre-filtered by the target's box inflated by the largest distance, so no
            // setting can reach a cause outside it.
            foreach (var ocd in PotentialCauses(st))
            {
                foreach (var setting in Settings.Find(ocd.ObjectKind))
                {
                    // Cheap box tests run before the buffer is built, since buffering is the
                    // costly step.
                    if (!ShouldComputeZone(st, ocd, setting))
                        continue;
                    // Zones are cached per cause and surface kind, so a zone is computed once and
                    // shared by every target it touches.
                    var zone = GetZone(ocd, setting);
                    if (!AreIntersecting(st, zone))
                        continue;

                    // Zone cloison obtenue et intersection.
                    var result = Results.Get(st);                // Accumulateur de zone par pulvérisation.
                    if (result == null)
                    {
                        result = new Result(st);
                        Results.Add(result);
                    }
                    result.Zones.Add(zone);
                }
            }

            // Run after the cause loop so excluded abilities add whole-target zones to the same
            // result.
            AddBadAbilitiesAsZone(st);
        }

        private void AddBadAbilitiesAsZone(SpreadingTarget st)
        {
            // A Result is created only when some exclusion exists for this ability, avoiding empty
            // results.
            if (!Settings.HaveAbilityExclusions(st.Ability))
                return;

            var result = Results.Get(st);                // Accumulateur de zone par pulvérisation.
            if (result == null)
            {
                result = new Result(st);
                Results.Add(result);
            }

            foreach (var surfaceKind in Settings.HandledSurfaceKinds)
            {
                if (Settings.IsExcluded(surfaceKind, st.Ability))
                    result.Zones.Add(new Zone(st.Geometry.Clone(), surfaceKind, st.Ability));
            }
        }

        /// <summary>
        /// Caractérisation binaire pour le calcul (basée sur les boîtes englobantes) d'une zone tampon (cloison) depuis une cause.
        /// C'est le point commun du mécanisme de vérification de la distinction.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="cause"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static bool ShouldComputeZone(SpreadingTarget target, Cause cause, Setting setting)
        {
            // Traitement des distances nulles ou nulles réciproquement (surface nulle), cas qui mène à un résultat nul.
            double distance = setting.Distance ?? 0;
            // A zero distance on a cause with zero area (line or point) would give an empty zone.
            if (distance == 0 && cause.Geometry.Area() == 0)
                return false;

            // Est-ce que la cause peut concerner l'élément sur la carte ?
            // Test par boîte englobante.
            var rd = target.Geometry.Bounding.Rect;
            // The cause box is inflated by the buffer distance so a buffer that would reach the
            // target is not filtered out.
            if (!rd.IsIntersecting(cause.Geometry.Bounding.Rect.Inflate(distance)))
                return false;
            // Test par boîte englobante de chaque partie permettant de réduire certaines fausses intersections.
            if (!cause.Geometry.AsCollectionables()
                .Any(item => rd.IsIntersecting(item.Bounding.Rect.Inflate(distance))))
                return false;
            return true;
        }

        /// <summary>
        /// Vrai, si l'élément sur carte et la zone d'exclusion calculée sont effectivement intersectés.
        /// </summary>
        /// <param name="st"></param>
        /// <param name="zone"></param>
        /// <returns></returns>
        private bool AreIntersecting(SpreadingTarget st, Zone zone)
        {
            return AreIntersecting(st.Geometry, zone.Geometry);
        }

        private bool AreIntersecting(GeometryBase a, GeometryBase b)
        {
            // Box test first; the topology steps below are skipped for disjoint geometries.
            if (!a.Bounding.Rect.IsIntersecting(b.Bounding.Rect))
                return false;
            _geometries.Clear();
            // Clones are used because snapping and noding alter the geometries in the shared list.
            _geometries.Add(a.Clone());
            _geometries.Add(b.Clone());
            _snapper.Execute();
            _noder.Execute();
            _cpg.Prepare();
            // Keeps faces covered by every input geometry; only a polygon face counts, so touching
            // at a line or point is not an intersection.
            return _cpg.Extract(ts => ts.Count == _geometries.Count)
                .AsCollectionables().Any(g => g is Polygon);
        }

        /// <summary>
        /// Obtient, au besoin calcul et ajoute à l'indexage, la zone tampon demandée.
        /// </summary>
        /// <param name="cause"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        private Zone GetZone(Cause cause, Setting setting)
        {
            // Lookup precedes compute so a cached zone is reused whatever setting distance came
            // with it.
            var value = Zones.Find(cause, setting.SurfaceKind);
            if (value == null)
            {
                value = ComputeZone(cause, setting);
                Zones.Add(value);
            }
            return value;
        }

        /// <summary>
        /// Calcul la zone tampon ou simplement sa confirmation pour les distances nulles.
        /// </summary>
        /// <param name="cause"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static Zone ComputeZone(Cause cause, Setting setting)
        {
            GeometryBase geometry;
            // Null or zero distance yields the cause geometry itself as the zone, tagged with the
            // setting's distance.
            if ((setting.Distance ?? 0) == 0)
                geometry = cause.Geometry.Clone();
            else
                geometry = cause.Geometry.BufferWithStyle(setting.Distance.Value,
                                                          quadSegs: 16,
                                                          capStyle: GeosBufCapStyles.Round, 
                                                          joinStyle: GeosBufJoinStyles.Round,
                                                          mitreLimit: 1);
            return new Zone(Guid.NewGuid(), geometry, cause, setting.SurfaceKind, setting.Distance);
        }

        /// <summary>
        /// A partir d'un élément sur cartes, retournes les causes potentiellement à considérer.
        /// </summary>
        /// <param name="st"></param>
        /// <returns></returns>
        private IEnumerable<Cause> PotentialCauses(SpreadingTarget st)
        {
            // Inflating by the largest configured distance covers every setting of every cause.
            var mbr = st.Geometry.Bounding.Rect.Inflate(Settings.DistanceMax);
            return Causes.Find(mbr);
        }
    }
}
