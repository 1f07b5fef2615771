#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Lanlavik.Data;

#endregion

namespace Lanlavik.PV.Common.RSH
{
	/// <summary>
	/// Classe de règle permettant l'accès aux données RSH.
	/// </summary>
	public static class RshHelper
	{
    /// <summary>
    /// RSH API Url
    /// </summary>
    public static readonly string BaseUrl = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.RshApiBaseUrl");

    #region API error

    /// <summary>
    /// Fix API error code
    /// </summary>
    /// <param name="code">Http status code</param>
    /// <param name="incorrectFormat">Is format error</param>
    /// <returns>Error code and error message</returns>
    public static (int error, string rsName) FixApiError(HttpStatusCode code, bool incorrectFormat = false)
    {
      // Each status maps to an error code and a resource key; a (0, null) result means success and
      // no message.
      switch (code)
      {
        case HttpStatusCode.OK:
          // A 200 whose body could not be read is still reported as an error, through the
          // incorrectFormat flag.
          if (incorrectFormat)
            return (RshApi.IncorrectFormatApiError, "Core.Parcels.Plot.InputPlotForm.RshApiErrorFormat");
          else
            return (0, null);
        case HttpStatusCode.Created:
          return (0, null);
        // 204 is mapped to a warning code rather than treated as success.
        case HttpStatusCode.NoContent:
          return (RshApi.NoContentWarning, "Core.Parcels.Plot.InputPlotForm.RshApiError204");
        case HttpStatusCode.BadRequest:
          return (RshApi.RequestApiError, "Core.Parcels.Plot.InputPlotForm.RshApiError400");
        // 401 and 403 share one error code and message, both read as an API key problem.
        case HttpStatusCode.Unauthorized:
        case HttpStatusCode.Forbidden:
          return (RshApi.ApiKeyError, "Core.Parcels.Plot.InputPlotForm.RshApiError403");
        case HttpStatusCode.NotFound:
          return (RshApi.NotFoundApiError, "Core.Parcels.Plot.InputPlotForm.RshApiError404");
        case HttpStatusCode.InternalServerError:
          return (RshApi.InternalApiError, "Core.Parcels.Plot.InputPlotForm.RshApiError500");
        case HttpStatusCode.ServiceUnavailable:
          return (RshApi.ServiceUnavailableError, "Core.Parcels.Plot.InputPlotForm.RshApiError503");
        case HttpStatusCode.GatewayTimeout:
          return (RshApi.GatewayTimeoutError, "Core.Parcels.Plot.InputPlotForm.RshApiError504");
        // Any status not listed, including other 2xx and 3xx codes, becomes the generic error.
        default:
          return (RshApi.OtherAPIError, "Core.Parcels.Plot.InputPlotForm.RshApiErrorOther");
      }
    }

    #endregion
    #region Diagnosis error

    /// <summary>
    /// Fix diagnosis error message
    /// </summary>
    /// <param name="error">Error code</param>
    /// <param name="plotNamesByPlotId">Plot names by plotId</param>
    /// <returns>Translated error message</returns>
    public static string FixDiagnosisError(int error, Dictionary<Guid, string> plotNamesByPlotId)
    {
      // With no plots there is no name or count to show, so no message is built for any error.
      if (plotNamesByPlotId.IsNullOrEmpty())
        return string.Empty;

      if (error == RshDiagnosis.RegionLocationError)
      {
        // One plot gets a message naming it; several get a message carrying their count instead.
        if (plotNamesByPlotId.Count == 1)
          return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHOnePlotRegionLocationError",
            plotNamesByPlotId.First().Value);
        else
          return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHGlobalRegionLocationError",
            plotNamesByPlotId.Count);
      }

      if (error == RshDiagnosis.CropError)
      {
        if (plotNamesByPlotId.Count == 1)
          return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHOnePlotCropError",
            plotNamesByPlotId.First().Value);
        else
          return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHGlobalCropError",
            plotNamesByPlotId.Count);
      }

      if (error == RshDiagnosis.DifferentCropsError)
      {
        if (plotNamesByPlotId.Count == 1)
          return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHOneDifferentCropsError",
            plotNamesByPlotId.First().Value);
        else
          return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHGlobalDifferentCropsError",
            plotNamesByPlotId.Count);
      }

      if (error == RshDiagnosis.DifferentNFertiMethodsError)
      {
        if (plotNamesByPlotId.Count == 1)
          return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHOneDifferentNFertiMethodsError",
            plotNamesByPlotId.First().Value);
        else
          return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHGlobalDifferentNFertiMethodsError",
            plotNamesByPlotId.Count);
      }

      // This error's message takes neither the plot name nor the count; an error code not handled
      // above gives an empty string.
      if (error == RshDiagnosis.AdviceCloseError)
        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagRSHFertiCloseError");
      else
        return string.Empty;
    }

    #endregion

    #region Get static list

    /// <summary>
    /// Get static list of authorized crops
    /// </summary>
    /// <param name="isCynebexQuality">In Cynebex plot name quality or not</param>
    /// <returns>List of authorized crops</returns>
    public static HashSet<Guid> GetAuthorizedCropIds(bool isCynebexQuality)
    {
      // Liste des cultures supportées par l'API RSH
      var authorizedCrops = new HashSet<Guid>
      {
        new Guid("E38124B8-745A-4CE7-BA8F-EA7A1A40C1BF"),
        new Guid("FFE00600-F898-4D1E-A91B-F8281C4B7C4D"),
        new Guid("8A7E3877-B7FA-4982-B522-02254AE2228D"),
        new Guid("BFCFE598-79C5-49BB-AF85-D1CFD5AAE6D3"),
        new Guid("E6598F46-03AB-4236-8228-D91AF05C22A9"),
        new Guid("0FCC9464-0C7E-49DC-AF50-397EF7F50BA4"),
        new Guid("F0A1DD38-6ADC-4581-92E9-933782041119"),
        new Guid("771040E2-67BC-4BA4-BCE0-FC9B2F14525A"),
        new Guid("8B37660A-F029-454C-90F0-31C1F9DC0BDF"),
        new Guid("B929BD0C-06E9-48A0-B371-83F581E312FE"),
        new Guid("6A8D4942-D0FF-47FE-8136-135E644280BC"),
        new Guid("9D68471B-40E0-4DA2-8982-FF13B9F6C1DA"),
      };

      // Liste des cultures supportées en plus par les qualités CYNEBEX
      if (isCynebexQuality)
      {
        // These crops are added only for CYNEBEX quality, on top of the base set, so the result for
        // true always contains the result for false.
        authorizedCrops.Add(new Guid("03448D2F-360E-4FCB-9A5E-1289AD2CC958"));
        authorizedCrops.Add(new Guid("77EDB248-950A-4012-8690-C741E1EF35D2"));
        authorizedCrops.Add(new Guid("7A9DE4C8-4B86-49ED-9CD0-C2CB84DF677A"));
        authorizedCrops.Add(new Guid("02A41720-9C9B-4CB4-98E2-372E1346FD97"));
        authorizedCrops.Add(new Guid("F415CBA5-6A85-485C-80A0-6E07A0D2E1FE"));
        authorizedCrops.Add(new Guid("A9C765A4-398D-405F-8890-6468545A2EAF"));
        authorizedCrops.Add(new Guid("A305CE19-9184-47D3-A494-3AFDD9349EFD"));
        authorizedCrops.Add(new Guid("1EBA83D3-4702-48D6-80FC-39568A1D6BC7"));
        authorizedCrops.Add(new Guid("4FCFCC9C-A5B5-48BA-8FC1-3D2BEF386871"));
        authorizedCrops.Add(new Guid("146D69A1-38FE-435A-9B83-FBC5F47CFAE1"));
        authorizedCrops.Add(new Guid("CECA2ACF-1C3D-481C-9E3D-4B919C170F21"));
        authorizedCrops.Add(new Guid("29529CE4-1924-40E1-9485-D8CA261C3241"));
        authorizedCrops.Add(new Guid("3B3AEE72-E70A-4F8E-91AC-6012DD97DF9C"));
      }

      // A new set is built on each call, so callers may change it without touching the static
      // list.
      return authorizedCrops;
    }

    /// <summary>
    /// Get static list of authorized region level 2 codes
    /// </summary>
    /// <returns>List of authorized region level 2 codes</returns>
    public static HashSet<string> GetAuthorizedRegionLevel2Codes()
    {
      // Liste des codes des départements gérés par l'application RSH
      return new HashSet<string> { "22", "29", "35", "56" };
    }
    
    #endregion

    #region Get default value

    /// <summary>
    /// Get default remains analysis date
    /// </summary>
    /// <param name="year">Working year</param>
    /// <returns>Working year - 03-01 00:00:00 date</returns>
    public static DateTime GetDefaultRemainsAnalysisDate(int year)
    {
      // The default is 1 March of the working year at midnight, e.g. 2024 gives 2024-03-01 00:00;
      // a year outside 1 to 9999 throws.
      return new DateTime(year, 3, 1, 0, 0, 0, DateTimeKind.Local).Date;
    }

    #endregion
  }
}
