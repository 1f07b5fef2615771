/*
 * Loads lookup sources for a filter through SourceDAL and returns them wrapped in a
 * BusinessResult.
 */
using System.Collections.Generic;
using Lanlavik.ServiceModel;

using Lanlavik.Data;

namespace Lanlavik.PV.Core.Source
{
    public class LoadSourceService : ServiceBase, ILoadSourceService
    {
        public BusinessResult<List<LookupSource>> Load(LookupSourceFilter filter)
        {
            BusinessResult<List<LookupSource>> brl = new BusinessResult<List<LookupSource>>();

            // Passing brl as BR lets errors from data access land in the returned result.
            brl.Value = new SourceDAL() { BR = brl }.LoadLookups(filter);

            return brl;
        }
    }
}
