/*
 * Declares two SIEX contracts: one records export tracking data, updates deposit error data from a
 * JSON string or deletes it, and resolves an autonomous community by farm and web service kind;
 * the other maps farm identifiers to farmer identifications and to management units.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.SIEX
{
  public interface ISIEXIEService
  {
    BusinessResult AddExportHistroySiexTrackingData(System.Guid exportHistoryId, string trackerId);
    BusinessResult UpdateSiexDepositErrorDatas(string jsonDatas);
    BusinessResult DeleteSiexDepositErrorDatas();
    BusinessResult<Common.SIEX.AutonomousCommunity> GetUrlFromFarmId(System.Guid farmId, Common.SIEX.SiexWebServiceKind webServiceKind);
  }

  public interface ISiexRuleService
  {
    Lanlavik.Data.BusinessResult<Dictionary<System.Guid, string>> GetFarmerIdentifications(IEnumerable<System.Guid> farmIds);
    Lanlavik.Data.BusinessResult<Dictionary<System.Guid, string>> GetManagementUnits(IEnumerable<System.Guid> farmIds);
  }
}
