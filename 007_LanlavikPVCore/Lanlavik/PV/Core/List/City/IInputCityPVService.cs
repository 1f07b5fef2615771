/*
 * Declares the city contract: add, update and bulk delete with an out BusinessResult, and filtered
 * Count and Load that return BusinessResult wrappers. It also has two lookups that resolve a city
 * id from a map object.
 */
namespace Lanlavik.PV.Core.List.City
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.City;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Core.Location;
    using Lanlavik.PV.Core.Map;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputCityPVService.</summary>
    public interface IInputCityPVService
    {
        void AddCity(CityPV city, out BusinessResult businessResult);

        void UpdateCity(CityPV city, out BusinessResult businessResult);

        void DeleteCities(List<Guid> cityIds, out BusinessResult businessResult);

        /// <summary>
        /// The two id lookups differ in shape. This one takes the PVMapObject itself and reports
        /// through out br, while GetCityIdForPlot takes only the object's id plus a farm id and
        /// wraps the Guid in BusinessResult&lt;Guid&gt;.
        /// </summary>
        Guid GetCityId(PVMapObject mapObject, bool searchInReferential, out BusinessResult br);

        BusinessResult<Guid> GetCityIdForPlot(Guid mapObjectId, Guid farmId, bool canAddFromReferential);

        BusinessResult<int> Count(CityPVFilter filter);

        BusinessResult<List<CityPV>> Load(CityPVFilter filter);
    }
}
