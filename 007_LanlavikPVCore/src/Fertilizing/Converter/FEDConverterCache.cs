using System;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.Converter
{
    public class FEDConverterCache
    {
        #region Fields

        private readonly Dictionary<Guid, FertiEngineData> _cache = new Dictionary<Guid, FertiEngineData>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Permet de savoir si une id est présente dans la cache
        /// </summary>
        public bool Exists(Guid id)
        {
            return _cache.ContainsKey(id);
        }

        /// <summary>
        /// Supprime tout les éléments du cache
        /// </summary>
        public void Clear()
        {
            _cache.Clear();
        }

        /// <summary>
        /// Permet de récupérer un élément du cache
        /// </summary>
        /// <param name="id">Id de l'élèment à récupérer</param>
        /// <returns><see cref="FertiEngineData"/></returns>
        public FertiEngineData Get(Guid id)
        {
            // Returns null for an unknown id; callers that deep copy from it expect the id to have
            // been added before.
            return _cache.ContainsKey(id) ? _cache[id] : null;
        }

        /// <summary>
        /// Permet d'ajouter un élément dans le cache
        /// </summary>
        /// <param name="fertiEngineData">Elément à ajouter dans le cache</param>
        public void Add(FertiEngineData fertiEngineData)
        {
            // The key is the FertiPlotId when set, otherwise the PlotId, which is the same key
            // ConvertFertiPlots and ConvertPlots use for lookups.
            Guid id = fertiEngineData.FertiPlotId.IsNullOrEmpty() ? fertiEngineData.PlotId : fertiEngineData.FertiPlotId;

            // A later record with the same key overwrites the earlier one instead of throwing as
            // Dictionary.Add would.
            if (Exists(id))
            {
                _cache[id] = fertiEngineData;
            }
            else
            {
                _cache.Add(id, fertiEngineData);
            }
        }
        #endregion
    }
}
