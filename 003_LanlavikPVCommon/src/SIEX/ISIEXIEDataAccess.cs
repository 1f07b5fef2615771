/*
 * Every operation returns a BusinessResult, which carries a value for the reads. An export history
 * receives a tracker id and a pending state, pending trackers are looked up by farm, and their
 * state and results are updated. Deposit errors are stored as one JSON string and cleared as a
 * whole. A farm id resolves to its community for a given web service kind and to its management
 * unit id.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>Contract of the SIEX data access (SIEXIEDataAccess): the trackers of the exports, their states and results, the communities' addresses.</summary>
    public interface ISIEXIEDataAccess
    {
        BusinessResult AddExportHistroySiexTrackingData(Guid exportHistoryId, string trackerId);

        BusinessResult AddExportHistoryTrackerStateOnPending(Guid exportHistoryId);

        BusinessResult<List<Tuple<Guid, Guid, string>>> GetSiexTrackerIdsOnPending(List<Guid> farmIds);

        BusinessResult UpdateExportHistoryTrackerState(string trackerStateCodeDetailsId, Guid exportHistoryId);

        BusinessResult UpdateExportHistoryTrackerResult(List<SiexTrackingDataDetail> siexTrackingDataDetails, Guid exportHistoryId);

        BusinessResult AddSiexDepositErrorDatas(string jsonDatas);

        BusinessResult DeleteSiexDepositErrorDatas();

        BusinessResult<AutonomousCommunity> GetUrlFromFarmId(Guid farmId, SiexWebServiceKind webServiceKind);

        BusinessResult<string> GetFarmManagementUnitId(Guid farmId);
    }
}
