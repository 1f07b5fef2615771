using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.IC.Core;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.List.City;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Core.Location;

namespace Lanlavik.PV.Core.Parcels
{
	/// <summary>
	/// Exposes helper methods to retrieve cities from map selections.
	/// </summary>
	public static class CityHelper
	{

    #region Methods

    /// <summary>
    /// Gets the city id.
    /// </summary>
    /// <param name="geoObject">The geo object.</param>
    /// <returns>The city id or an empty string if no id was found.</returns>
    public static string GetCityId(GeoObject geoObject, LocationDataProvider dataProvider)
    {
      // Holds whichever lookup ran last; its violations are not checked or returned here, so a
      // failed lookup shows only as an empty result.
      BusinessResult result;
      string cityId = String.Empty;
      //On tente une première fois la récupération de l'identifiant.
      Guid selectedCityId = ServiceProviderHelper<IInputCityPVService>.Instance.GetCityId(MapToolHelper.GeoObjectToPVMapObject(geoObject), false, out result);
      //Si ce premier essai échoue (aucune ville dans l'exploitation)
      //et que l'utilisateur a les droits de création de ville (ou d'ajouter depuis la nomenclature) on créer la ville en "double" dans
      //l'exploitation.
      if (selectedCityId == Guid.Empty) {
        // The second lookup and the copy into the farm run only when the user may create cities or
        // add them from the referential for function "31"; without either right the method returns
        // an empty string.
        if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31")) {
          // Passing true widens the lookup beyond the farm's own cities, so the id found here may
          // be a referential city that still has to be copied in.
          selectedCityId = ServiceProviderHelper<IInputCityPVService>.Instance.GetCityId(MapToolHelper.GeoObjectToPVMapObject(geoObject), true, out result);
          if (selectedCityId != Guid.Empty) {
            // The id returned is the farm copy's id, not the referential id found just above.
            BusinessResult<string> createResult = CreateUserDataCityFromReferential(selectedCityId.ToString(), dataProvider);
            if (!createResult.HasViolations()) {
              cityId = createResult.Value;
            }
          }
        }
      } else {
        // A city already in the farm is returned as found, with no copy made.
        cityId = selectedCityId.ToString();
      }
      return cityId;
    }

    /// <summary>
    /// Returns the farm city id to use for cityId: the existing copy, a newly created copy, or
    /// cityId itself when it is not a referential city. Value starts as the empty Guid text and
    /// stays so if reading the national city fails.
    /// </summary>
    public static BusinessResult<string> CreateUserDataCityFromReferential(string cityId, LocationDataProvider dataProvider)
    {
      BusinessResult<string> result = new BusinessResult<string>();
      BusinessResult boResult;
      result.Value = Guid.Empty.ToString();
      if (dataProvider.IsReferentialCity(cityId)) {
        var userCity = dataProvider.GetCityFromReferentialCityId(cityId);
        //Si la ville n'existe pas dans l'exploitation on la crée.
        if (userCity == null) {
          // Reads the national record so that code, name, postal code and region are copied from
          // it.
          City dataCity = dataProvider.GetCity(new LocationFilter() {CityId = cityId, CustomFilter = new LocationPVFilter() {DataKinds = Lanlavik.PV.Common.DataKinds.TNational}}, out boResult);
          result.Merge(boResult);
          if (!result.HasViolations()) {
            CityPV cityPv = new CityPV();
            // The copy gets a fresh id and keeps the source in NationalCityId, which is what links
            // it back to the referential city.
            cityPv.Id = Guid.NewGuid();
            cityPv.Code = dataCity.Code;
            cityPv.IsReferential = Convert.ToInt16(false);
            cityPv.CountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
            cityPv.IsVisible = Convert.ToInt16(true);
            cityPv.Name = dataCity.Name;
            cityPv.NationalCityId = dataCity.Id;
            cityPv.PostalCode = dataCity.PostalCode;
            cityPv.RegionLevel2LocationCode = dataCity.RegionLevel2Code;
            dataProvider.CreateUserDataCity(cityPv, out boResult);
            result.Merge(boResult);
            // Value is set even when the create call reported violations, so callers must check
            // the result before relying on the id.
            result.Value = cityPv.Id.ToString();
          }
        } else {
          // An existing farm copy is reused, so repeated selections of the same city never create
          // duplicates.
          result.Value = userCity.Id;
        }
      } else {
        result.Value = cityId;
      }
      return result;
    }
    #endregion
  }
  }
