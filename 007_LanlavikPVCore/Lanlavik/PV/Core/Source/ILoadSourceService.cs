/*
 * Contract for loading the data sources, each with id, code, name and kind, that match a filter.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Source;

namespace Lanlavik.PV.Core.Source
{
    /// <summary>
    /// Contrat du service LoadSourceService
    /// </summary>
    public interface ILoadSourceService
    {
        /// <summary>
        /// Any errors come back in the BusinessResult alongside the list.
        /// </summary>
        BusinessResult<List<LookupSource>> Load(LookupSourceFilter filter);
    }
}
