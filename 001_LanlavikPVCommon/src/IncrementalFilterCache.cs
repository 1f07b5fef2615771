using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Cache incrémental pour filtre de recherche.
    /// Si <paramref name="search" /> n'est pas trouvé dans le cache,
    /// incrémentalement supprime le dernier caractère pour trouver des éléments en cache.
    /// </summary>
    /// <typeparam name="T">Type d'élément à mettre en cache</typeparam>
    public class IncrementalFilterCache<T>
    {
        /// <summary>
        /// Keys are kept sorted by ordinal comparison. Every lookup relies on this order.
        /// </summary>
        private readonly ItemsCollection _items;

        /// <summary>
        /// Crée une instance de cache incrémental
        /// </summary>
        public IncrementalFilterCache()
        {
            _items = new ItemsCollection();
        }

        /// <summary>
        /// Efface le cache
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Récupère les éléments du cache dont la clé commence par <paramref name="search" />, ou un préfixe de celle-ci.
        /// </summary>
        /// <remarks>
        /// Incrémentalement supprime le dernier caractère de la chaîne de recherche si elle n'est pas dans le cache.
        /// </remarks>
        /// <param name="search">Clé des éléments recherchés</param>
        /// <param name="res">Liste des éléments remplie si résultats trouvés</param>
        /// <code>
        /// <![CDATA[
        /// Cache pour une recherche sur montant HT. L'utilisateur a saisi "1 500,95"
        /// Sa requête sera envoyée au serveur, le caractère "," est un séparateur de requêtes.
        /// Les résultats sont stockés dans le cache avec pour clé "1 500.95" et une valeur attachée de 1
        /// Un utilisateur saisit maintenant "1 500,95;"
        /// le début de la chaîne de recherche est trouvé en cache mais pas la chaîne complète.
        /// Comme l'ancien résultat de recherche est un préfixe de la requête suivante on peut le filtrer en mémoire pour donner une réponse immédiate.
        /// Filtre en mémoire, retournera 1, et stocke le résultat dans le cache pour une future recherche sur "1 500.95;"
        /// Si certains résultats sont trouvés en cache on les extrait et on recherche une réponse serveur pour le reste du texte recherché
        /// Si un caractère est supprimé on explore de nouveaux la cache jusqu'à ce qu'une chaîne soit reconnue ou que la chaîne soit vide.
        /// ]]>
        /// </code>
        /// <returns>False si la chaîne de recherche ne débute pas une clé en cache ou l'une de ses sous-chaînes.</returns>
        public bool TryGet(string search, out List<T> res)
        {
            // Tries search, then each shorter prefix down to one character. An empty search never
            // enters the loop and returns false. Example: with only "1 50" cached, "1 500" returns
            // a copy of the "1 50" results, which the caller must still filter.
            for (string s = search;
                 s.Length > 0;
                 s = s.Substring(0, s.Length - 1))
            {
                List<T> items;
                if (_items.TryGetValue(s, out items))
                {
                    // A copy is returned, so changing res never alters the cache.
                    if (items != null)
                    {
                        res = items.ToList();
                        return true;
                    }
                    // A null entry means "known to have no result". It is returned as a hit only
                    // for the full search. A null entry on a shorter prefix ends the search with
                    // false.
                    if (s.Length != search.Length)
                    {
                        break;
                    }
                    res = null;
                    return true;
                }
            }
            res = null;
            return false;
        }

        /// <summary>
        /// Ajoute de nouveaux éléments pour une chaîne recherchée
        /// </summary>
        /// <remarks>
        /// La recherche "1 500.95 e" met à jour/modifie les clés "1 500.95 euros" "1 500.95 Euro"
        /// Cependant si l'utilisateur saisi ensuite un autre séparateur, recherchant sur deux montants, les clés des recherches précédentes
        /// ne sont plus pertinentes, elles sont donc supprimées.
        /// </remarks>
        /// <param name="key"> Clé de cache correspondant à la recherche utilisateur</param>
        /// <param name="items">Résultat de recherche. "null" pour dire qu'aucun résultat n'a été trouvé pour cette clé</param>
        public void Add(string key, IList<T> items)
        {
            // A null marker is stored without removing longer keys, because it carries no results
            // that could cover them.
            if (items == null)
            {
                _items[key] = null;
                return;
            }

            // Longer keys starting with key are removed after storing its own results.
            _items[key] = items.ToList();
            _items.RemoveSubkeys(key);
        }

        /// <summary> Contient des éléments pour un filtre </summary>
        private class ItemsCollection
        {
            private readonly List<Kvp> _items;
            private readonly ItemComparer _comp;

            public ItemsCollection()
            {
                _items = new List<Kvp>();
                _comp = new ItemComparer();
            }

            public void Clear()
            {
                _items.Clear();
            }

            private class Kvp
            {
                public string Key { get; private set; }
                public List<T> Value { get; private set; }

                public Kvp(string key, List<T> value)
                {
                    Key = key;
                    Value = value;
                }
            }

            /// <summary>
            /// Essaie de récupérer une clé dont la valeur est cherchée.
            /// </summary>
            /// <param name="key">Clé à chercher</param>
            /// <param name="value">Valeur trouvée</param>
            public bool TryGetValue(string key, out List<T> value)
            {
                // Lookup by binary search. The value is ignored by the comparer, so null is
                // enough.
                Kvp k = new Kvp(key, null);
                int i = Std.LowerBound(_items, k, 0, _items.Count, _comp);

                if (i == _items.Count || _comp.Compare(k, _items[i]) != 0)
                {
                    value = null;
                    return false;
                }

                value = _items[i].Value;
                return true;
            }

            public List<T> this[string key] {
                // Inserts at the lower bound to keep the order. An existing key is replaced, never
                // duplicated.
                set {
                    var k = new Kvp(key, value);
                    var i = Std.LowerBound(_items, k, 0, _items.Count, _comp);

                    if (i == _items.Count || _comp.Compare(k, _items[i]) != 0)
                    {
                        _items.Insert(i, k);
                    }
                    else
                    {
                        _items[i] = k;
                    }
                }
            }

            /// <summary>
            /// Supprime toute sous entrées qui commencerait par <paramref name="key" />
            /// </summary>
            /// <param name="key"></param>
            public void RemoveSubkeys(string key)
            {
                var k = new Kvp(key, null);
                var i = Std.LowerBound(_items, k, 0, _items.Count, _comp);
                if (i != _items.Count || _comp.Compare(k, _items[i]) == 0)
                    ++i;
                int first = i;
                // In ordinal order, keys that start with key sit together right after it, so the
                // scan stops at the first key that does not.
                for (;
                    i < _items.Count && _items[i].Key.StartsWith(key);
                    ++i) ;
                if (i != first)
                    _items.RemoveRange(first, i - first);
            }

            private class ItemComparer : IComparer<Kvp>
            {
                public int Compare(Kvp x, Kvp y)
                {
                    // Ordinal comparison, so case and culture never merge two keys.
                    return string.CompareOrdinal(x.Key, y.Key);
                }
            }
        }
    }
}
