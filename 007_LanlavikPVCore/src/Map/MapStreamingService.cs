/*
 * Checks that the request parameters are not null, then returns the map objects response that
 * MapObjectDalService.LoadMapObjects builds from them.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map
{
    public class MapStreamingService : ServiceBase, IMapStreamingService
    {
        public ResponseDataMap LoadMapObjects(RequestDataMapParameters parameters)
        {
            ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

            return MapObjectDalService.LoadMapObjects(parameters);
        }
    }
}
