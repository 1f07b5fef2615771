using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using System.Collections.Generic;

namespace Lanlavik.PV.Core
{
    #region ILoader
    /// <summary>
    /// Defines a data provider with filter and loading feature
    /// </summary>
    /// <typeparam name="TEntity">Entity type to be provide</typeparam>
    /// <typeparam name="TFilter">Filter type to be used to provide entities</typeparam> 
    public interface ILoader<TEntity, TFilter> where TFilter : FilterBase
    {
        /// <summary>
        /// Gives the entities corresponding to the expressed filter.
        /// </summary>
        /// <param name="filter">Filter to select entities</param>
        /// <returns>Business result containing the entities selected</returns>
        BusinessResult<List<TEntity>> LoadData(TFilter filter);
    }
    #endregion
}
