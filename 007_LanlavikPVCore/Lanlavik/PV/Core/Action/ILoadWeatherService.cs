/*
 * Contract for two weather reference lists, weather kinds and wind directions, each taking its own
 * int-keyed filter and wrapped in BusinessResult.
 */
using System;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Data;
using System.Data;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>Contract of the service LoadWeatherService.</summary>
    public interface ILoadWeatherService
    {
        BusinessResult<LookupWeatherKindCollection> LoadLookupWeatherKinds(LookupWeatherKindFilter filter);

        BusinessResult<LookupWindDirectionCollection> LoadLookupWindDirections(LookupWindDirectionFilter filter);
    }
}
