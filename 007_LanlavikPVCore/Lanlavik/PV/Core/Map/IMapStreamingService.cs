/*
 * Declares the map streaming contract, a single call answering RequestDataMapParameters with a
 * ResponseDataMap of map objects.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Contrat du service MapStreamingService
    /// </summary>
    public interface IMapStreamingService
    {
        ResponseDataMap LoadMapObjects(RequestDataMapParameters parameters);
    }
}
