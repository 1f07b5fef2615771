using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    /// <summary>
    /// Helper pour aider à la génération des filtres.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Génère le nouveau filtre en fonction de la vue utilisateur et du filtre sur les valeurs par défaut.
        /// </summary>
        /// <param name="view">Vue utilisateur.</param>
        /// <param name="defaultFilter">Filtre sur les valeurs par défaut.</param>
        /// <returns><see cref="ExcludedAreaFilter"/></returns>
        public static ExcludedAreaFilter MakeExcludedAreaFilter(ExcludedAreaFilterView view, DefaultFilterSettings defaultFilter)
        {
            // Keeps only ticked rows, in the view's order. For example, rows Manure ticked and
            // Other unticked give one id.
            return new ExcludedAreaFilter()
            {
                SpeKindIds = (from item in view.SpeKinds
                              where item.IsChecked == true
                              select item.SpeKindId).ToList(),
                DefaultFilterSettings = defaultFilter
            };
        }

        /// <summary>
        /// Same projection as the view overload, but it reads the entity's own SpeKindFilter list
        /// directly.
        /// </summary>
        private static ExcludedAreaFilter MakeExcludedAreaFilter(ExcludedAreaFilter entity, DefaultFilterSettings defaultFilter)
        {
            return new ExcludedAreaFilter()
            {
                SpeKindIds = (from item in entity.SpeKinds
                              where item.IsChecked
                              select item.SpeKindId).ToList(),
                DefaultFilterSettings = defaultFilter
            };
        }

        /// <summary>
        /// Génère le filtre en fonction des options d'affichage gérées et du filtre sur les valeurs par défaut.
        /// </summary>
        /// <param name="defaultFilter">Filtre sur les valeurs par défaut.</param>
        /// <param name="plotSettings">Options d'affichage des parcelles.</param>
        /// <param name="speKinds">Liste des types de zone d'épandage.</param>
        /// <returns><see cref="ExcludedAreaFilter"/></returns>
        public static ExcludedAreaFilter MakeExcludedAreaFilter(DefaultFilterSettings defaultFilter, PlotSettings plotSettings, IReadOnlyDictionary<Guid, SPEKind> speKinds)
        {
            // Builds the all-ticked input filter and projects it, so the result holds the ids of
            // every handled kind.
            return MakeExcludedAreaFilter(MakeInputExcludedAreaFilter(plotSettings, speKinds), defaultFilter);
        }

        /// <summary>
        /// Génère le nouveau filtre en fonction de la vue utilisateur et du filtre sur les valeurs par défaut.
        /// </summary>
        /// <param name="view">Vue utilisateur.</param>
        /// <param name="defaultFilter">Filtre sur les valeurs par défaut.</param>
        /// <returns><see cref="ExcludedSPAreaFilter"/></returns>
        public static ExcludedSPAreaFilter MakeExcludedSPAreaFilter(ExcludedSPAreaFilterView view, DefaultFilterSettings defaultFilter)
        {
            return new ExcludedSPAreaFilter()
            {
                SpeKindIds = (from item in view.SpeKinds
                              where item.IsChecked == true
                              select item.SpeKindId).ToList(),
                DefaultFilterSettings = defaultFilter
            };
        }

        /// <summary>
        /// Génère le filtre en fonction des options d'affichage gérées.
        /// </summary>
        /// <param name="plotSettings">Options d'affichage des parcelles.</param>
        /// <param name="speKinds">Liste des types de zone d'épandage.</param>
        /// <returns>Filtre des surfaces d'exclusion.</returns>
        public static ExcludedAreaFilter MakeInputExcludedAreaFilter(PlotSettings plotSettings, IReadOnlyDictionary<Guid, SPEKind> speKinds)
        {
            var result = new ExcludedAreaFilter();
            result.SpeKinds = new List<SpeKindFilter>();

            // ToDictionary throws if two SPEKind entries share the same Kind. The lookup below
            // throws if a handled kind has no entry.
            var tmp = speKinds.Values.ToDictionary(item => item.Kind);
            foreach (var item in HandledSpeKinds(plotSettings))
            {
                // Every handled kind starts ticked. List order follows HandledSpeKinds: manure,
                // liquid manure, then other.
                result.SpeKinds.Add(new SpeKindFilter() { SpeKindId = tmp[item].SPEKindId, IsChecked = true });
            }

            return result;
        }

        /// <summary>
        /// Génère le filtre en fonction des options d'affichage gérées.
        /// </summary>
        /// <param name="plotSettings">Options d'affichage des parcelles.</param>
        /// <param name="speKinds">Liste des types de zone d'épandage.</param>
        /// <returns>Filtre des surfaces d'exclusion.</returns>
        public static ExcludedSPAreaFilter MakeInputExcludedSPAreaFilter(PlotSettings plotSettings, IReadOnlyDictionary<Guid, SPEKind> speKinds)
        {
            var result = new ExcludedSPAreaFilter();
            result.SpeKinds = new List<SpeKindFilter>();

            // Same rules as the ExcludedAreaFilter version: duplicate Kinds throw here, and a
            // handled kind without an entry throws below.
            var tmp = speKinds.Values.ToDictionary(item => item.Kind);
            foreach (var item in HandledSpeKinds(plotSettings))
            {
                result.SpeKinds.Add(new SpeKindFilter() { SpeKindId = tmp[item].SPEKindId, IsChecked = true });
            }

            return result;
        }

        /// <summary>
        /// Génère le nouveau filtre en fonction de la vue utilisateur et du filtre sur les valeurs par défaut.
        /// </summary>
        /// <param name="defaultFilter">Filtre sur les valeurs par défaut.</param>
        /// <param name="plotSettings">Options d'affichage des parcelles.</param>
        /// <param name="speKinds">Liste des types de zone d'épandage.</param>
        /// <returns><see cref="ExclusionZoneFilter"/></returns>
        public static ExclusionZoneFilter MakeExclusionZoneFilter(DefaultFilterSettings defaultFilter, PlotSettings plotSettings, IReadOnlyDictionary<Guid, SPEKind> speKinds)
        {
            var result = new ExclusionZoneFilter { DefaultFilterSettings = defaultFilter };

            var dic = speKinds.Values.ToDictionary(item => item.Kind);
            // Ids come in HandledSpeKinds order. If no kind is managed, the list is empty rather
            // than null.
            result.SpeKindIds = HandledSpeKinds(plotSettings).Select(item => dic[item].SPEKindId).ToList();

            return result;
        }

        /// <summary>
        /// Génère le nouveau filtre en fonction de la vue utilisateur et du filtre sur les valeurs par défaut.
        /// </summary>
        /// <param name="defaultFilter">Filtre sur les valeurs par défaut.</param>
        /// <param name="plotSettings">Options d'affichage des parcelles.</param>
        /// <param name="speKinds">Liste des types de zone d'épandage.</param>
        /// <returns><see cref="ExclusionSPZoneFilter"/></returns>
        public static ExclusionSPZoneFilter MakeExclusionSPZoneFilter(DefaultFilterSettings defaultFilter, PlotSettings plotSettings, IReadOnlyDictionary<Guid, SPEKind> speKinds)
        {
            var result = new ExclusionSPZoneFilter { DefaultFilterSettings = defaultFilter };

            var dic = speKinds.Values.ToDictionary(item => item.Kind);
            result.SpeKindIds = HandledSpeKinds(plotSettings).Select(item => dic[item].SPEKindId).ToList();

            return result;
        }

        /// <summary>
        /// Indique si le filtre en paramètre en vide.
        /// </summary>
        /// <param name="filter">Filtre à tester.</param>
        /// <param name="plotSettings">Options de paramétrage du plot.</param>
        /// <returns>True si le filtre est vide ; dans ce cas aucune donnée ne sera récupérée.</returns>
        public static bool IsEmpty(ExcludedAreaFilter filter, PlotSettings plotSettings)
        {
            // Compares counts only, not the ids themselves. With three managed kinds and three ids
            // it returns true, and with two ids it returns false.
            if (HandledSpeKinds(plotSettings).Count() == filter.SpeKindIds.Count)
            {
                return true;
            }

            return false;
        }

        private static bool AllDistinct<T>(IList<T> items)
        {
            return items.Distinct().Count() == items.Count;
        }

        /// <summary>
        /// Lazy and re-read on each enumeration, so every caller sees the current settings. The
        /// fixed yield order sets the order of every list built from it.
        /// </summary>
        private static IEnumerable<SPEKinds> HandledSpeKinds(PlotSettings settings)
        {
            if (settings.IsSPEManureManaged != 0)
            {
                yield return SPEKinds.Manure;
            }

            if (settings.IsSPELiquidManureManaged != 0)
            {
                yield return SPEKinds.LiquidManure;
            }

            if (settings.IsSPEOtherManaged != 0)
            {
                yield return SPEKinds.Other;
            }
        }
    }
}
