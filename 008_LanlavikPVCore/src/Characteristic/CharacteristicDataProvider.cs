using Lanlavik.Data;
using Lanlavik.PV.Common.Characteristic;
using System.Collections.Generic;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Rules;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Supplier of characteristic data : provides the characteristics associated with a Botanical species
    /// </summary>
    public class CharacteristicDataProvider : Lanlavik.Data.BusinessDataProviderBase
    {

        /// <summary>
        /// Shared scope means one provider is used by every caller, so the cache below is shared as
        /// well.
        /// </summary>
        public static readonly BusinessDataProviderDescription<CharacteristicDataProvider> Description = new BusinessDataProviderDescription<CharacteristicDataProvider>(Lanlavik.ComponentModel.ObjectScope.Shared);


        // To describe the same cache
        private static Lanlavik.Data.CacheDescription<int, List<Common.Characteristic.Characteristic>> _cacheDescription =
            new Lanlavik.Data.CacheDescription<int, List<Common.Characteristic.Characteristic>>(Lanlavik.ComponentModel.ObjectScope.Shared);

        // Concept of the list last loaded for each species id
        private static readonly Dictionary<int, Lanlavik.PV.Common.Concept> _cachedConcepts = new Dictionary<int, Lanlavik.PV.Common.Concept>();

        #region Private


        /// <summary>
        /// Get the Cache of Characteristic Lists held by the Provider
        /// </summary>
        /// <returns>Cache of Characteristic Lists by Species id</returns>
        private Cache<int, List<Common.Characteristic.Characteristic>> Cache
        {
            get
            {
                // The cache is resolved through the shared description each time, so every
                // provider instance sees the same cache.
                return this.InstanceFor(_cacheDescription);
            }
        }
        #endregion Private

        #region Public

        /// <summary>
        /// <para>Fetch the Characteristic List not associated with a Species</para>
        /// </summary>
        /// <param name="concept">Concept of the Characteristics</param>
        /// <returns>List of Characteristic</returns>
        public BusinessResult<List<Common.Characteristic.Characteristic>> Load(Lanlavik.PV.Common.Concept concept)
        {
            // Id 0 stands for "no species" and is cached under key 0 like any species id.
            return this.Load(0, concept);
        }


        /// <summary>
        /// <para>Fetch the Characteristic List associated with a Species if existing</para>
        /// </summary>
        /// <param name="id">0 if none</param>
        /// <returns>List of Characteristic for the Species</returns>
        public BusinessResult<List<Common.Characteristic.Characteristic>> Load(int id, Lanlavik.PV.Common.Concept concept)
        {

            BusinessResult<List<Common.Characteristic.Characteristic>> retour =
                       new Lanlavik.Data.BusinessResult<List<Common.Characteristic.Characteristic>>();


            List<Common.Characteristic.Characteristic> results;
            // The cache is keyed by species id only, so the concept last loaded for each id is
            // kept alongside and a different concept reloads the list.
            Lanlavik.PV.Common.Concept cachedConcept;
            bool sameConcept;
            lock (_cachedConcepts)
            {
                sameConcept = !_cachedConcepts.TryGetValue(id, out cachedConcept) || object.Equals(cachedConcept, concept);
            }
            if (!sameConcept || !Cache.TryGetByTechnicalKey(id, out results))
            {

                results = LoadInternal(id, concept);
                lock (_cachedConcepts)
                {
                    _cachedConcepts[id] = concept;
                }
                // The service result is cached as returned; if it is null, that null is what later
                // calls for this id get back.
                AddToCache(id, results);
                
            }

            // The cached list is handed out itself, so a caller that changes it also changes what
            // later calls for this id receive.
            retour.Value = results;

            return retour;
        }


        /// <summary>
        /// Clear the Cache
        /// </summary>
        public void Clear()
        {
            Cache.Clear();
        }

        #endregion Public


        #region Utils

        /// <summary>
        /// Load the list of Characteristics for a Species
        /// </summary>
        /// <param name="id">Species id, 0 if none</param>
        /// <param name="concept">Concept of the Characteristics</param>
        /// <returns>List of Characteristic</returns>
        private static List<Common.Characteristic.Characteristic> LoadInternal(int id, Lanlavik.PV.Common.Concept concept)
        {
            var filter = new CharacteristicFilter()
            {
                // id = 0 if none 
                BotanicalSpeciesIds = new List<int>() { id },
                GetVisiblesOnly = false,
                Concept = concept
            };

            // Species id 0 means no species, so it is removed and the filter is sent with an empty
            // species list rather than asking the service for species 0.
            filter.BotanicalSpeciesIds.Remove(0);

            IInputCharacteristicService characteristicService = Lanlavik.ServiceModel.ServiceProviderHelper<IInputCharacteristicService>.Instance;

            return characteristicService.Load(filter).Value;
        }

        /// <summary>
        /// Add or Update an item in the Cache
        /// </summary>
        /// <param name="id">Reference</param>
        /// <param name="characteristics">Characteristic List</param>
        public void AddToCache(int id, List<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            // Add stores the list under the id; Load calls it when the id is missing or was last
            // loaded for another concept, and Clear is the way to force a reload.
            Cache.Add(id, characteristics);
        }
        #endregion Utils
    }

 }
