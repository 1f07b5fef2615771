using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;

namespace Lanlavik.PV.Core.List.City
{
  /// <summary>
  /// <para xml:lang="fr">Classe d'aide pour les villes</para>
  /// <para xml:lang="en">Helper class of city</para>
  /// </summary>
  public class CityPVHelperService
  {
    /// <summary>
    /// <para xml:lang="fr">Recherche la ville correspondant à celle donnée, parmi la liste de villes donnée ou en base</para>
    /// <para xml:lang="en">Find city corresponding to the given one in the list of cities passed in parameter or in base</para>
    /// </summary>
    /// <param name="cityPVToRecognized"><para xml:lang="fr">la ville à rechercher dans la liste de villes à rechercher</para><para xml:lang="en">the city to search in the city list</para></param>
    /// <param name="recognizedCityPVs"><para xml:lang="fr">la liste dans laquell on cherche la ville reconnue</para><para xml:lang="en">the list in which we search the recognized city</para></param>
    /// <param name="cityPVFilter"><para xml:lang="fr">le filtre pour la recherche de la ville reconnue</para><para xml:lang="en">the filter for the city recognizing</para></param>
    /// <returns><para xml:lang="fr">le résultat métier contenant la ville reconnue</para><para xml:lang="en">the business result containing the recognized city</para></returns>
    public BusinessResult<CityPV> GetRecognizedCity(CityPV cityPVToRecognized, CityPVCollection recognizedCityPVs, CityPVFilter cityPVFilter)
    {
      // Only the city to recognize is required; a null or empty list skips straight to the
      // database search, and a null filter is passed through unchanged.
      ParameterHelper.CheckNullParameter(cityPVToRecognized, "cityPVToRecognized");

      CityPV recognizedCityPV = null;
      BusinessResult<CityPV> recognizedCityPVBusinessResult = new BusinessResult<CityPV> { };
      BusinessResult searchCityPVBusinessResult = new BusinessResult();

      if (recognizedCityPVs != null && recognizedCityPVs.Any())
      {
        // Matching on Code alone takes the first city in the list with that code, so duplicate
        // codes resolve to whichever comes first.
        recognizedCityPV = recognizedCityPVs.Find(item => item.Code == cityPVToRecognized.Code);
      }

      if (recognizedCityPV == null)
      {
        // The database search uses the filter, not the city itself, so the caller must put the
        // code and any other criteria into the filter.
        var recognizedCityListPV = CityPVDalService.LoadNoSync(cityPVFilter, null, searchCityPVBusinessResult);

        CityPVDalService.LoadAspects(recognizedCityListPV, null, searchCityPVBusinessResult);

        recognizedCityPVBusinessResult.Merge(searchCityPVBusinessResult);

        // When loading fails the errors stay in the result and Value stays null, so callers must
        // check IsSuccess before treating null as "not found".
        if (recognizedCityPVBusinessResult.IsSuccess && recognizedCityListPV != null && recognizedCityListPV.Any())
        {
          // Only the first loaded city is used; any further matches from the filter are ignored.
          recognizedCityPV = recognizedCityListPV[0];
        }
      }

      recognizedCityPVBusinessResult.Value = recognizedCityPV;

      return recognizedCityPVBusinessResult;
    }
  }
}
