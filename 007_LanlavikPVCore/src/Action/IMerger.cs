using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using System.Collections.Generic;

namespace Lanlavik.PV.Core
{
    #region IMerger
    /// <summary>
    /// Define an entities merger with a filter feature
    /// </summary>
    /// <typeparam name="TEntity">Entity type to be merged</typeparam>
    /// <typeparam name="TFilter">Filter type to be used to merge entities</typeparam> 
    public interface IMerger<TEntity, TFilter> where TFilter : FilterBase
    {
        /// <summary>
        /// Merges the entities according to the expressed filter.
        /// </summary>
        /// <param name="entities">Entities to merge</param>
        /// <param name="filter">Filter used to merge entities</param>
        /// <returns>Business result containing information about merging success or failure</returns>
        BusinessResult MergeData(List<TEntity> entities, TFilter filter);
    }
    #endregion
}
