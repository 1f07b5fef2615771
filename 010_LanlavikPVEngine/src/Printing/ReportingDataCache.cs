/*
 * Holds data that report iterations reuse: supply tables keyed by a harvest-year and id string, an
 * entity cache given by the caller, and the key of the last main entity. EntityDataCache is an
 * empty abstract base for that entity cache.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    public class ReportingDataCache
    {
        private Dictionary<string, SupplyDataCache> _dicSupplies;

        private EntityDataCache _entityDataCache;
        public EntityDataCache EntityDataCache
        {
            get { return _entityDataCache; }
            set { _entityDataCache = value; }
        }

        /// <summary>
        /// Clé de l'entité principale stockée en cache 
        /// </summary>
        private Guid? _lastMainEntityKey;
        public Guid? LastMainEntityKey
        {
            get { return _lastMainEntityKey; }
            set { _lastMainEntityKey = value; }
        }


        public Dictionary<string, SupplyDataCache> DicSupplies
        {
            get { return _dicSupplies; }
            set { _dicSupplies = value; }
        }

        /// <summary>
        /// The supply dictionary always starts empty; the entity cache is stored as passed, even
        /// when it is null.
        /// </summary>
        public ReportingDataCache(EntityDataCache entityCache)
        {
            _dicSupplies = new Dictionary<string, SupplyDataCache>();
            _entityDataCache = entityCache;
        }
    }

    public abstract class EntityDataCache
    {
        protected EntityDataCache()
        { }
    }
}
