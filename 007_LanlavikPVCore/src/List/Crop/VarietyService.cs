/*
 * Service entry points for varieties. IsUsed delegates to IsVarietyUsedChecker, and
 * GetUsedVarietiesInPlots runs VarietyDalService inside a data session that shares its
 * BusinessResult. CropHelperService resolves a variety from an already recognized list, and
 * otherwise from the database.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.List;
using Variety = Lanlavik.PV.Common.List.Crop.Variety;


namespace Lanlavik.PV.Core.List.Crop
{
  /// <summary>
  /// Implémentation des services des variétés (entité : Lanlavik.PV.Common.List.Crop.Variety).
  /// </summary>
  public class VarietyService : ServiceBase, IVarietyService
  {

    #region IsUsed

    /// <summary>
    /// <see cref="IVarietyService.IsUsed(IEnumerable{Guid})"/>
    /// </summary>
    /// <remarks>par projection</remarks>
    public BusinessResult<Dictionary<Guid, bool>> IsUsed(IEnumerable<Guid> idsToCheck)
    {
      var result = new BusinessResult<Dictionary<Guid, bool>>();

      var isUsedProcess = new IsVarietyUsedChecker();
      // The returned result is passed in as BR, so errors from the check land in the object
      // returned to the caller.
      isUsedProcess.BR = result;
      isUsedProcess.IdsToCheck = idsToCheck;
      // Throws InvalidOperationException when the ids are null or empty or contain duplicates.
      isUsedProcess.Execute();
      // Every id to check is a key, set to false unless the query returned it.
      result.Value = isUsedProcess.Result;

      return result;
    }
    #endregion

    public BusinessResult<Dictionary<Guid, List<Guid>>> GetUsedVarietiesInPlots(IList<Guid> farmGroupIds)
    {
      var result = new BusinessResult<Dictionary<Guid, List<Guid>>>();

      // With a null connection the session opens its own, which is then handed to the DAL service.
      using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>((Data.ConnectBase)null, result))
      {
	var varietyDalService = new VarietyDalService();
        // The as cast leaves Connect null when the session's connection is not a Connect.
        varietyDalService.Connect = dataSession.Connection as Connect;
        varietyDalService.Br = result;
	result.Value = varietyDalService.GetUsedVarietiesInPlots(farmGroupIds);

	if (result.IsSuccess)
	{
	  dataSession.Complete();
	}
      }

      return result;
    }
  }

  public static class CropHelperService
  {
    /// <summary>
    /// Recherche une variété tout en essayant de tracer le processus de reconnaissance dans un BusinessResult.
    /// </summary>
    /// <param name="varietyToRecognized">Variété à reconnaître</param>
    /// <param name="recognizedVarieties">Variétés déjà reconnues</param>
    /// <param name="varietyFilter">Filtre de recherche des variétés</param>
    /// <param name="businessResult">BusinessResult pour tracer le process de reconnaissance</param>
    /// <returns>Variété reconnue</returns>
    public static Variety GetRecognizedVariety(
      Variety varietyToRecognized,
      VarietyCollection recognizedVarieties,
      VarietyFilter varietyFilter,
      BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(varietyToRecognized, "varietyToRecognized");
      ParameterHelper.CheckNullParameter(varietyFilter, "varietyFilter");

      Variety result = null;

      var cropDalService = new CropDalService();
      // A replacement is created only locally, so load errors then do not reach the caller.
      if (businessResult == null)
        businessResult = new BusinessResult();

      // A recognized variety must match on both Name and NationalId.
      if (recognizedVarieties != null && recognizedVarieties.Count > 0)
        result = recognizedVarieties.Find(item => item.Name == varietyToRecognized.Name && item.NationalId == varietyToRecognized.NationalId);

      if (result == null)
      {
        // The first variety loaded by the filter is returned as it is; the result is null when
        // nothing is loaded.
        VarietyCollection collection = cropDalService.LoadVarieties(varietyFilter, null, businessResult);
        if (collection != null && collection.Count > 0)
          result = collection[0];
      }

      return result;
    }
  }
}
