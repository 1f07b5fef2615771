using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using UIListModuleManager = Lanlavik.Windows.Data.UIListModuleManager;

namespace Lanlavik.PV.Core.UIManager
{
    /// <summary>
    /// Helper for <see cref="LoadingListManager<TEntity>"/>
    /// </summary>
    /// <typeparam name="TEntity">Type of entities managed by the loading list</typeparam>
    public static class LoadingListManagerHelper<TEntity> where TEntity : class
    {
        /// <summary>
        /// Gives list of entities
        /// </summary>
        /// <param name="entities">List of entities given by window side</param>
        /// <returns>List of entities</returns>
        public static List<TEntity> GetEntities(LookupEntityCollection entities)
        {
            // Null or empty input gives a new empty list, never null.
            if (entities?.Count > 0)
            {
                // Cast throws when an item is not a TEntity.
                return entities.Cast<TEntity>().ToList();
            }
            else
            {
                return new List<TEntity>();
            }
        }

    }

    /// <summary>
    /// LoadingListManager for entities loaded to fill <see cref="ListOfEntities<TEntity>">ListOfEntities</see> on UI side
    /// </summary>
    /// <typeparam name="TEntity">Type of entities managed by the loading list</typeparam>
    public class LoadingListManager<TEntity> : LoadingListManager<ListOfEntities<TEntity>, UIListModuleManager> where TEntity : class
    {
    }

    /// <summary>
    /// LoadingListManager for a root model loaded on UI side
    /// </summary>
    /// <typeparam name="TRootModel">Type of the root model managed by the loading list</typeparam>
    /// <typeparam name="TModuleManager">Type of the module manager</typeparam>
    public class LoadingListManager<TRootModel, TModuleManager> : LoadingListManager where TRootModel : class where TModuleManager : UIModuleManager, new()
    {
        /// <summary>
        /// Creates a new instance
        /// </summary>
        public LoadingListManager()
        {
        }
    }
}
