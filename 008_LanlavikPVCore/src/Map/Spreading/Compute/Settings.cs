/*
 * Holds the distance rules that ExclusionZoneComputer reads. For each cause object kind it keeps a
 * list of Setting entries, each pairing a surface kind with an optional buffer distance. It also
 * keeps, per ability, a set of surface kinds that are excluded outright. Until a Reset overload
 * runs there are no settings and DistanceMax is 0. Each overload first rebuilds the surface kinds,
 * because the settings are resolved against them by Id, and ends by recomputing DistanceMax, which
 * the computer uses to widen each target's box when searching for candidate causes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    /// <summary>
    /// Distance d'exclusion par types d'objets parents (SPE ou autre) et types d'objets cloisons (SPE).
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Distance d'exclusion par type d'objets causes (SPE ou autre).
        /// La distance peut être null, l'interprétation dépend du contexte.
        /// <para/>
        /// Pour les surfaces cloisons (zone tampons), la distance null définit le fait que la cause ne doit pas être 
        /// tamponné, mais tout autre setting qui peut s'appliquer peut l'être.
        /// </summary>
        private readonly Dictionary<ObjectBusinessKind, List<Setting>> _items;

        /// <summary>
        /// Surface kinds from the last Reset. HandledSurfaceKinds and IsHandled read this set, and
        /// both Reset overloads look up settings in it by Id.
        /// </summary>
        private readonly HashSet<SurfaceKind> _surfaceKinds;

        /// <summary>
        /// One set per ability, indexed by the ability cast to int. With three slots, an ability
        /// value outside 0 to 2 makes IsExcluded and HaveAbilityExclusions throw
        /// IndexOutOfRangeException. Only the SPE Reset fills these sets.
        /// </summary>
        private readonly HashSet<SurfaceKind>[] _abilityExclusionSettings;

        /// <summary>
        /// Calcule la surface SNA selon la réglementation SPE.
        /// </summary>
        public bool IsSNATakenAccount { get; set; }

        /// <summary>
        /// Distance maximale entre toutes les distances certainement positives.
        /// </summary>
        public double DistanceMax { get; private set; }

        public Settings()
        {
            _items = new Dictionary<ObjectBusinessKind, List<Setting>>();
            _surfaceKinds = new HashSet<SurfaceKind>();
            _abilityExclusionSettings = new HashSet<SurfaceKind>[3];
            for (int i = 0; i < 3; ++i)
                _abilityExclusionSettings[i] = new HashSet<SurfaceKind>();
        }

        /// <summary>
        /// Distances d'exclusion pour une cause donnée, dans l'ordre croissant,
        /// excluant les distance null (non signifiante).
        /// </summary>
        /// <param name="causeObjectKind"></param>
        /// <returns></returns>
        public IEnumerable<Setting> Find(ObjectBusinessKind causeObjectKind)
        {
            List<Setting> distances;
            // Returns the stored list itself, null-distance entries included. After the SPE Reset
            // it is in SettingComparer order, and ExclusionZoneComputer.Execute walks it in that
            // order.
            if (_items.TryGetValue(causeObjectKind, out distances))
                return distances;
            // A cause kind with no settings yields an empty sequence rather than null, so callers
            // can loop without a check.
            return Enumerable.Empty<Setting>();
        }

        /// <summary>
        /// Indique si la surface est exclue pour la capacité spécifiée.
        /// </summary>
        /// <param name="surfaceKind"></param>
        /// <param name="ability"></param>
        /// <returns></returns>
        public bool IsExcluded(SurfaceKind surfaceKind, SpreadingAbilities ability)
        {
            return _abilityExclusionSettings[(int)ability].Contains(surfaceKind);
        }

        /// <summary>
        /// Indique si au moins un paramétré a été saisi pour la capacité spécifiée.
        /// </summary>
        /// <param name="ability"></param>
        /// <returns></returns>
        public bool HaveAbilityExclusions(SpreadingAbilities ability)
        {
            // AddBadAbilitiesAsZone uses this to return before creating any Result when the
            // ability has no excluded surface kind.
            return _abilityExclusionSettings[(int)ability].Count > 0;
        }

        /// <summary>
        /// Tous les types de SPE (cloison) traités par les paramètres actuels.
        /// </summary>
        public IEnumerable<SurfaceKind> HandledSurfaceKinds
        {
            get { return _surfaceKinds; }
        }

        /// <summary>
        /// Tous les types de causes considéré par les paramètres actuels.
        /// </summary>
        public IEnumerable<ObjectBusinessKind> HandledCauseKinds
        {
            get { return _items.Keys; }
        }

        /// <summary>
        /// Indique si le type de surface spécifié est traité par les paramètres actuels.
        /// </summary>
        /// <param name="surfaceKind"></param>
        /// <returns></returns>
        public bool IsHandled(SurfaceKind surfaceKind)
        {
            return _surfaceKinds.Contains(surfaceKind);
        }

        /// <summary>
        /// Met à jour avec les nouveaux paramètres demandés.
        /// </summary>
        /// <param name="speSettings"></param>
        /// <param name="speKinds"></param>
        public void Reset(SpeSettings speSettings, IReadOnlyDictionary<Guid, SPEKind> speKinds,
                          IReadOnlyDictionary<Guid, ObjectBusinessKind> objectBusinessKinds)
        {
            var list = new List<Setting>();

            // Rebuilt first, because surfaceKindIndex is built from it next, and both the setting
            // lists and the ability exclusions look entries up there.
            _surfaceKinds.Clear();
            foreach (var kind in speKinds.Values)
            {
                var eo = SpeToolHelper.GetExclusionZoneObjectKind(kind.Kind, speSettings.SPESettingsKind);
                var ea = SpeToolHelper.GetExcludedAreaObjectKind(kind.Kind);
                _surfaceKinds.Add(new SurfaceKind(kind.SPEKindId, (int)kind.Kind, eo, ea));
            }

            // ToDictionary throws ArgumentException if two surface kinds share an Id.
            var surfaceKindIndex = _surfaceKinds.ToDictionary(item => item.Id);
            // Handled entries keep their configured distance. Unhandled ones become settings only
            // when IsExcluded, and then with a null distance.
            list.AddRange(CreateDistanceHandled(speSettings, surfaceKindIndex, objectBusinessKinds));
            list.AddRange(CreateDistanceUnhandled(speSettings, surfaceKindIndex, objectBusinessKinds));
            IsSNATakenAccount = speSettings.IsSNATakenAccount;
            _items.Clear();
            // Settings are grouped by cause kind, and each group is sorted so that Find returns
            // the largest distance first.
            foreach (var group in list.GroupBy(item => item.CauseKind))
            {
                var samples = group.ToList();
                samples.Sort(new SettingComparer());
                _items.Add(group.Key, samples);
            }

            // Runs over the whole list, with null distances counted as 0. For example, distances
            // 5, null and 20 give 20.
            UpdateDistanceMax(list);

            {
                for (int i = 0; i < _abilityExclusionSettings.Length; ++i)
                    _abilityExclusionSettings[i].Clear();

                // When AbilityExclusion is null, every ability is left with no exclusion.
                if (speSettings.AbilityExclusion != null)
                {
                    foreach (var item in speSettings.AbilityExclusion)
                    {
                        if (item.IsExcluded)
                        {
                            // First throws InvalidOperationException when the SpeKindId matches no
                            // surface kind built from speKinds.
                            var surfaceKind = _surfaceKinds.First(item2 => item2.Id == item.SpeKindId);
                            _abilityExclusionSettings[(int) item.Ability].Add(surfaceKind);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Met à jour avec les nouveaux paramètres demandés.
        /// </summary>
        /// <param name="zntKinds"></param>
        public void Reset(IReadOnlyDictionary<Guid, Common.List.ZNT.ZNTKind> zntKinds,
                          IReadOnlyDictionary<Guid, ObjectBusinessKind> objectBusinessKinds)
        {
            // This overload sets no ability exclusions, so every set stays empty.
            for (int i = 0; i < _abilityExclusionSettings.Length; ++i)
                _abilityExclusionSettings[i].Clear();

            _surfaceKinds.Clear();
            foreach (var kind in zntKinds.Values)
            {
                ObjectKind eo;
                ObjectKind ea;
                int num;
                // Each known code picks its exclusion zone object kind, its excluded area object
                // kind and a Kind number from 0 to 7. Any other code throws NotSupportedException,
                // leaving _surfaceKinds partly rebuilt and _items unchanged from before.
                switch (kind.Code)
                {
                    case "5":
                        eo = ObjectKind.ExclusionZone_ZNT5;
                        ea = ObjectKind.ExcludedArea_ZNT5;
                        num = 0;
                        break;
                    case "20":
                        eo = ObjectKind.ExclusionZone_ZNT20;
                        ea = ObjectKind.ExcludedArea_ZNT20;
                        num = 1;
                        break;
                    case "50":
                        eo = ObjectKind.ExclusionZone_ZNT50;
                        ea = ObjectKind.ExcludedArea_ZNT50;
                        num = 2;
                        break;
                    case "100":
                        eo = ObjectKind.ExclusionZone_ZNT100;
                        ea = ObjectKind.ExcludedArea_ZNT100;
                        num = 3;
                        break;
                    case "R3":
                        eo = ObjectKind.ExclusionZone_ZNTR3;
                        ea = ObjectKind.ExcludedArea_ZNTR3;
                        num = 4;
                        break;
                    case "R5":
                        eo = ObjectKind.ExclusionZone_ZNTR5;
                        ea = ObjectKind.ExcludedArea_ZNTR5;
                        num = 5;
                        break;
                    case "R10":
                        eo = ObjectKind.ExclusionZone_ZNTR10;
                        ea = ObjectKind.ExcludedArea_ZNTR10;
                        num = 6;
                        break;
                    case "R20":
                        eo = ObjectKind.ExclusionZone_ZNTR20;
                        ea = ObjectKind.ExcludedArea_ZNTR20;
                        num = 7;
                        break;
                    default:
                        throw new NotSupportedException();
                }
                _surfaceKinds.Add(new SurfaceKind(kind.Id, num, eo, ea));
            }

            // Codes must be unique, or ToDictionary throws. A code from GetZntSettings that is
            // missing here makes the lookup inside the Select throw KeyNotFoundException.
            var zntKindsCodeIndex = zntKinds.Values.ToDictionary(item => item.Code);
            var surfaceKindIndex = _surfaceKinds.ToDictionary(item => item.Id);
            // Only exclusion causes are indexed, keyed by ObjectKind. Two business kinds with the
            // same ObjectKind make ToDictionary throw.
            var idcobk = objectBusinessKinds.Values.Where(item => SpeToolHelper.IsExclusionCause(item.ObjectKind))
                                            .ToDictionary(item => item.ObjectKind);
            _items.Clear();
            foreach (var group in GetZntSettings().GroupBy(item => item.Item1))
            {
                // Throws KeyNotFoundException when no business kind exists for a cause object kind
                // listed in the table.
                var causeObk = idcobk[group.Key];
                // Unlike the SPE Reset, these lists stay in table order and are not sorted with
                // SettingComparer.
                _items.Add(causeObk, group.Select(item => new Setting(causeObk, 
                                                                      surfaceKindIndex[zntKindsCodeIndex[item.Item2].Id],
                                                                      item.Item3)).ToList());
            }
            // With the fixed table, this always yields 100.
            UpdateDistanceMax(from item in _items.Values
                              from item2 in item
                              select item2);
        }

        /// <summary>
        /// Fixed table of cause object kind, code and distance; each row becomes one Setting. The
        /// polyline, polygon and circle kinds get codes 5, 20, 50 and 100, and the point kind gets
        /// R3, R5, R10 and R20.
        /// </summary>
        private static IEnumerable<Tuple<ObjectKind, string, double>> GetZntSettings()
        {
            yield return Tuple.Create(ObjectKind.PolylineSpidex, "5", 5.0);
            yield return Tuple.Create(ObjectKind.PolylineSpidex, "20", 20.0);
            yield return Tuple.Create(ObjectKind.PolylineSpidex, "50", 50.0);
            yield return Tuple.Create(ObjectKind.PolylineSpidex, "100", 100.0);
            yield return Tuple.Create(ObjectKind.PolygonSpidex, "5", 5.0);
            yield return Tuple.Create(ObjectKind.PolygonSpidex, "20", 20.0);
            yield return Tuple.Create(ObjectKind.PolygonSpidex, "50", 50.0);
            yield return Tuple.Create(ObjectKind.PolygonSpidex, "100", 100.0);
            yield return Tuple.Create(ObjectKind.CirclSpidex, "5", 5.0);
            yield return Tuple.Create(ObjectKind.CirclSpidex, "20", 20.0);
            yield return Tuple.Create(ObjectKind.CirclSpidex, "50", 50.0);
            yield return Tuple.Create(ObjectKind.CirclSpidex, "100", 100.0);
            yield return Tuple.Create(ObjectKind.PointSpidex, "R3", 3.0);
            yield return Tuple.Create(ObjectKind.PointSpidex, "R5", 5.0);
            yield return Tuple.Create(ObjectKind.PointSpidex, "R10", 10.0);
            yield return Tuple.Create(ObjectKind.PointSpidex, "R20", 20.0);
        }

        private static IEnumerable<Setting> CreateDistanceHandled(SpeSettings speSettings, 
                                                                  IReadOnlyDictionary<Guid, SurfaceKind> surfaceKinds,
                                                                  IReadOnlyDictionary<Guid, ObjectBusinessKind> objectBusinessKinds)
        {
            foreach (var item in speSettings.DistanceHandled)
            {
                // Both indexers throw KeyNotFoundException for an unknown SpeKindId or
                // ObjectBusinessKindId.
                var surfaceKind = surfaceKinds[item.SpeKindId];
                yield return new Setting(objectBusinessKinds[item.ObjectBusinessKindId], surfaceKind, item.Distance);
            }
        }

        private static IEnumerable<Setting> CreateDistanceUnhandled(SpeSettings speSettings,
                                                                    IReadOnlyDictionary<Guid, SurfaceKind> surfaceKinds,
                                                                    IReadOnlyDictionary<Guid, ObjectBusinessKind> objectBusinessKinds)
        {
            foreach (var item in speSettings.DistanceUnhandled)
            {
                // The lookup runs before the IsExcluded test, so even a non-excluded entry with an
                // unknown SpeKindId throws.
                var surfaceKind = surfaceKinds[item.SpeKindId];
                if (item.IsExcluded)
                    yield return new Setting(objectBusinessKinds[item.ObjectBusinessKindId], surfaceKind, null);
            }
        }

        private void UpdateDistanceMax(IEnumerable<Setting> settings)
        {
            // Guards Max, which throws on an empty sequence. With no settings, the computer's
            // search box is not widened.
            if (!settings.Any())
                DistanceMax = 0;
            else
                DistanceMax = settings.Max(item => item.Distance ?? 0);
        }

        /// <summary>
        /// Compare deux paramètres pour retourner en priorité la distance la plus large, puis le type de cloison à zone tampon.
        /// </summary>
        private class SettingComparer : IComparer<Setting>
        {
            public int Compare(Setting x, Setting y)
            {
                // Sorts by distance, largest first, with null counted as 0. For x=20 and y=5 this
                // gives -Sign(15) = -1, so 20 comes first. A null distance sorts after any
                // positive one.
                var r = -Math.Sign((x.Distance ?? 0) - (y.Distance ?? 0));
                // Equal distances fall back to ascending Kind.
                if (r == 0)
                    r = x.SurfaceKind.Kind - y.SurfaceKind.Kind;
                return r;
            }
        }
    }
}
