/*
 * Exposes city writes and reads. AddCity and UpdateCity first check unicity, stop on any
 * violation, and wrap the single city in a collection for the DAL. DeleteCities passes ids
 * straight to the DAL with a default filter. GetCityIdForPlot loads a map object, then asks the
 * DAL for the city, and reports Guid.Empty on any failure. Count and Load each open a
 * DataAccessSession bound to their result and call Complete only on success.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel;

// ReSharper disable once CheckNamespace - Compatibilité ascendante avec le WCF, ne pas modifier.

namespace Lanlavik.PV.Core.List.City
{
  /// <summary>Exposition de la couche "InputCityPV".</summary>
  public class InputCityPVService : ServiceBase, IInputCityPVService
  {
    #region Methodes - Ecriture metier

    public void AddCity(CityPV city, out BusinessResult businessResult)
    {
      // The result is created before the null check, so the out parameter is always assigned.
      businessResult = new BusinessResult();

      ParameterHelper.CheckNullParameter(city, "city");

      // Any unicity violation returns before anything is written.
      new CityPVRuleService().CheckUnicity(city, businessResult);

      if (businessResult.HasViolations())
      {
        return;
      }

      // The DAL writes collections, so the single city is wrapped in one.
      CityPVCollection cities = new CityPVCollection();

      cities.Add(city);

      CityPVDalService.AddCities(cities, businessResult);
    }

    public void UpdateCity(CityPV city, out BusinessResult businessResult)
    {
      businessResult = new BusinessResult();

      ParameterHelper.CheckNullParameter(city, "city");

      // A default filter with no criteria is passed to UpdateCities.
      CityPVFilter filter = new CityPVFilter();

      new CityPVRuleService().CheckUnicity(city, businessResult);

      if (businessResult.HasViolations())
      {
        return;
      }

      CityPVCollection cities = new CityPVCollection();

      cities.Add(city);

      CityPVDalService cityPVDalService = new CityPVDalService();
      cityPVDalService.UpdateCities(filter, cities, businessResult);
    }

    /// <summary>
    /// Deletion does no unicity or usage check here; the DAL receives the ids unchanged.
    /// </summary>
    public void DeleteCities(List<Guid> cityIds, out BusinessResult businessResult)
    {
      CityPVFilter filter = new CityPVFilter();

      businessResult = new BusinessResult();

      ParameterHelper.CheckNullParameter(cityIds, "cityIds");

      CityPVDalService cityPVDalService = new CityPVDalService();
      cityPVDalService.DeleteCities(filter, cityIds, businessResult);
    }

    #endregion Methodes - Ecriture metier

    #region Methodes - Lecture metier

    /// <inheritdoc cref="IInputCityPVService.GetCityId"/>
    public Guid GetCityId(PVMapObject mapObject, bool searchInReferential, out BusinessResult br)
    {
      br = new BusinessResult();

      ParameterHelper.CheckNullParameter(mapObject, "mapObject");

      // The lookup result and any violations come back through br.
      return CityPVDalService.GetCityId(mapObject, searchInReferential, br);
    }

    public BusinessResult<Guid> GetCityIdForPlot(Guid mapObjectId, Guid farmId, bool canAddFromReferential)
    {
      BusinessResult<Guid> businessResult = new BusinessResult<Guid>();
      BusinessResult loadingResult = new BusinessResult();

      // A load failure is recorded in loadingResult and handled by the branches below.
      PVMapObject mapObject = MapObjectDalService.LoadMapObject(mapObjectId, null, loadingResult);

      if (!loadingResult.IsSuccess)
      {
        // If the map object failed to load, the city lookup is skipped entirely.
        businessResult.Value = Guid.Empty;
      }
      else if (mapObject == null || GuidHelper.IsNullOrEmpty(mapObject.Id))
      {
        // With no map object, or one whose id is empty, the DAL is called with a null map object
        // and works from the farm id alone.
        CityPVDalService cityDalService = new CityPVDalService();
        businessResult.Value = cityDalService.GetCityIdForPlot(null, farmId, canAddFromReferential, loadingResult);
      }
      else
      {
        CityPVDalService cityDalService = new CityPVDalService();
        businessResult.Value = cityDalService.GetCityIdForPlot(mapObject, farmId, canAddFromReferential, loadingResult);
      }

      // A failure in either the load or the lookup forces Guid.Empty, so a caller never gets an id
      // alongside violations.
      if (!loadingResult.IsSuccess)
      {
        businessResult.Value = Guid.Empty;
      }

      // Violations from both steps are merged into the returned result.
      businessResult.Merge(loadingResult);

      return businessResult;
    }
    #endregion Methodes - Lecture metier

    #region Méthodes - Lecture en base

    /// <inheritdoc cref="IInputCityPVService.Count"/>
    public BusinessResult<int> Count(CityPVFilter filter)
    {
      BusinessResult<int> businessResult = new BusinessResult<int>();

      using (DataAccessSession<SqlDataExceptionHandlerCityPV> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerCityPV>(businessResult))
      {
        // DAL errors are reported on businessResult, which is also the session's result.
        businessResult.Value = CityPVDalService.Count(filter, dataAccessSession.Connection, businessResult);
        if (businessResult.IsSuccess)
        {
          // Complete runs only on success; otherwise the session is disposed without it.
          dataAccessSession.Complete();
        }
      }

      return businessResult;
    }

    /// <inheritdoc cref="IInputCityPVService.Load"/>
    public BusinessResult<List<CityPV>> Load(CityPVFilter filter)
    {
      BusinessResult<List<CityPV>> businessResult = new BusinessResult<List<CityPV>>();

      using (DataAccessSession<SqlDataExceptionHandlerCityPV> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerCityPV>(businessResult))
      {
        // Uses the non-synchronization load path.
        businessResult.Value = CityPVDalService.LoadNoSync(filter, dataAccessSession.Connection, businessResult);
        if (businessResult.IsSuccess)
        {
          dataAccessSession.Complete();
        }
      }

      return businessResult;
    }
    #endregion Méthodes - Lecture en base
  }
}
