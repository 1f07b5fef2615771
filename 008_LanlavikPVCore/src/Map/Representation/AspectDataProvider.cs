using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Provider pour la recuperation des informations caracterisant les aspects des variables themes a utiliser pour la mise en forme des themes cartographiques, qui sont contenues dans un dictionnaire partage qui regroupe tous les aspects du contexte applicatif.
    /// Lorsqu'il s'agit d'aspects de type discret, il s'agit des informations sur les icones appropries pour chacune des valeurs de la variables. Ces informations sont rassemblees au sein de la classe AspectCollection, qui offre des methodes pour
    /// acceder facilement a l'aspect correspondant a une valeur donnee de la variable.
    /// </summary>
	public class AspectDataProvider : BusinessDataProviderBase, IAspectProvider, IReadOnlyDictionary<Guid, Aspect>
    {
        #region instance variables
        /// <summary>
        /// One provider per context scope, so all modules in the same context share its aspects.
        /// </summary>
        public static BusinessDataProviderDescription<AspectDataProvider> ContextDescription = new BusinessDataProviderDescription<AspectDataProvider>(ObjectScope.Context);

        /// <summary>
        /// The aspect cache is also context scoped, so every aspect loaded in a context is visible
        /// to all its users.
        /// </summary>
        private static CacheDescription<Guid, Aspect> _aspectCacheDescription = new CacheDescription<Guid, Aspect>(ObjectScope.Context);
        #endregion

        #region accessors

        #region IReadOnlyDictionary membres

        public IEnumerable<Guid> Keys
        {
            get { return AspectCache.TechnicalKeys; }
        }

        public IEnumerable<Aspect> Values
        {
            get { return AspectCache.Values; }
        }

        public int Count
        {
            // Count enumerates every cached aspect on each call.
            get { return AspectCache.Values.Count(); }
        }

        /// <summary>
        /// Unlike a standard dictionary, a missing key gives null instead of throwing.
        /// </summary>
        public Aspect this[Guid key]
        {
            get
            {
                Aspect a;
                this.TryGetValue(key, out a);

                return a;
            }
        }

        public bool ContainsKey(Guid key)
        {
            return AspectCache.ContainsByTechnicalKey(key);
        }

        public bool TryGetValue(Guid key, out Aspect value)
        {
            return AspectCache.TryGetByTechnicalKey(key, out value);
        }

        public IEnumerator<KeyValuePair<Guid, Aspect>> GetEnumerator()
        {
            // Pairs are keyed by each aspect's Id, which is assumed to match its technical key in
            // the cache.
            return AspectCache.Values.Select(item => new KeyValuePair<Guid, Aspect>(item.Id, item)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Loads the given aspects into the cache; the returned collection is discarded.
        /// </summary>
        public void Load(IEnumerable<Guid> ids, out BusinessResult br)
        {
            LoadAspects(ids, out br);
        }

        public Cache<Guid, Aspect> AspectCache
        {

            get
            {
                return base.InstanceFor<Cache<Guid, Aspect>>(_aspectCacheDescription);
            }
        }

        /// <summary>
        /// Recuperation de l'aspect a partir de son Id
        /// </summary>
        /// <param name="id">Id de l'aspect</param>
        /// <returns>Objet aspect correspondant a l'Id</returns>
        public Aspect AspectFromId(Guid id)
        {
            // The aspects are loaded beforehand (LoadAspects): only the cache is read.
            return AspectFromId(id, false);
        }

        /// <summary>
        /// Recuperation de l'aspect a partir de son Id
        /// </summary>
        /// <param name="id">Id de l'aspect</param>
        /// <param name="loadIfAbsent">Whether an aspect not in the cache is loaded from the server</param>
        /// <returns>Objet aspect correspondant a l'Id</returns>
        public Aspect AspectFromId(Guid id, bool loadIfAbsent)
        {
            Aspect aspect = null;

            // An empty Guid is never looked up or sent to the service, and gives null.
            if (id != Guid.Empty)
            {
                // On recherche dans le cache des IDs des aspects
                AspectCache.TryGetByTechnicalKey(id, out aspect);

                // Only a cache miss with loadIfAbsent set calls the service; otherwise the result
                // may be null.
                if (aspect == null && loadIfAbsent)
				{
                    // On ne le trouve pas localement, on va le demander au serveur
                    BusinessResult br;
                    // The server's business result is ignored here, so a failed load simply yields
                    // null.
                    AspectCollection aspectCollection = LoadAspects(new List<Guid> { id }, out br);
                    if (aspectCollection != null && aspectCollection.Any())
                    {
                        aspect = aspectCollection.First();
                    }
                }
            }

            return aspect;
        }
        #endregion

        #region events

        public event EventHandler<AspectsModifiedEventArgs> AspectsModified;

        /// <summary>
        /// Raises AspectsModified only when a handler is attached.
        /// </summary>
        public void OnAspectsModified(object sender, AspectsModifiedEventArgs e)
        {
            if (AspectsModified != null)
                AspectsModified(sender, e);
        }

        #endregion

        #region methods

        /// <summary>
        /// Fonction qui retourne des aspects
        /// soit à partir des aspects en cache, ou des aspects ajoutés dans le contexte client
        /// soit à partir du serveur
        /// </summary>
        public AspectCollection LoadAspects(IEnumerable<Guid> aspectIds, out BusinessResult businessResult)
        {
            AspectCollection aspectCollection = new AspectCollection();

            // On initialise la BusinessResult et l'entité
            businessResult = new BusinessResult();

            // on exclue ceux qui sont dans le cache

            IEnumerable<Aspect> aspectsToLoad;
            IEnumerable<Guid> aspectIdsToLoad;

            // Splits the requested ids into aspects already cached and ids still missing, so only
            // missing ids are sent to the service.
            AspectCache.GetByTechnicalKeys(aspectIds, out aspectsToLoad, out aspectIdsToLoad);

            if (aspectIdsToLoad.Any())
            {
                // The collection returned by the service replaces the empty one created above.
                aspectCollection = ServiceProviderHelper<IAspectService>.Instance.LoadAspects(aspectIdsToLoad.ToList(), out businessResult);

                // Newly loaded aspects go into the shared cache before cached ones are appended,
                // so later calls find them locally.
                Add(aspectCollection.ToList());
            }

            // Cached aspects come after the loaded ones, so the result does not follow the order
            // of the requested ids.
            aspectCollection.AddRange(aspectsToLoad);

            return aspectCollection;
        }

        /// <summary>
        /// Fonction qui ajoute les aspects passés en paramètre en cache local
        /// </summary>
        public void Add(List<Aspect> aspects)
        {
            if (aspects == null)
                return;

            // Null entries are skipped and aspects already cached by Id are not replaced, so a
            // first load wins over later copies.
            foreach (Aspect aspect in aspects.Where(aspect => aspect != null))
                if (!AspectCache.ContainsByTechnicalKey(aspect.Id))
                    AspectCache.Add(aspect);
        }

        public void Add(Aspect aspect)
        {
            this.Add(new List<Aspect> { aspect });
        }

        /// <summary>
        /// Remembers each theme's default aspect for the life of this provider; entries are never
        /// refreshed.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Guid, Guid> _defaultAspectByThemeDic = new System.Collections.Generic.Dictionary<Guid, Guid>();

        /// <summary>
        /// Retourne l'id de l'aspect par défaut associé au thème (ne prenant pas en compte l'aspect associé à la saison courante).
        /// </summary>
        public Guid GetDefaultAspect(Guid themeVariableId)
        {
            Guid id;
            if (!_defaultAspectByThemeDic.TryGetValue(themeVariableId, out id))
            {
                BusinessResult br;
                // The result of a failed call is still cached, so the service is not asked again
                // for that theme.
                id = ServiceProviderHelper<IAspectService>.Instance.GetDefaultAspectId(themeVariableId, out br);
                _defaultAspectByThemeDic.Add(themeVariableId, id);
            }
            return id;
        }

        #endregion

        /// <summary>
        /// Lists the aspects that changed; the single-aspect constructor wraps its aspect in a
        /// one-item list.
        /// </summary>
        public class AspectsModifiedEventArgs : EventArgs
        {
            public List<Aspect> AspectsModified { get; set; }

            public AspectsModifiedEventArgs(List<Aspect> aspects)
            {
                AspectsModified = aspects;
            }

            public AspectsModifiedEventArgs(Aspect aspect)
            {
                AspectsModified = new List<Aspect> { aspect };
            }
        }
    }
}
