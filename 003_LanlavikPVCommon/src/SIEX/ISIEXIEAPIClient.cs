using Lanlavik.Data;

namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>Contract of the SIEX service client (SIEXIEAPIClient): the community and addresses a call goes to, and the calls.</summary>
    public interface ISIEXIEAPIClient
    {
        string ImportReaUrl { get; set; }

        string TokenUrl { get; set; }

        string CommunityName { get; set; }

        int CommunityId { get; set; }

        string ManagementUnit { get; set; }

        string CheckStateUrl { get; set; }

        BusinessResult<SiexTrackingDatas> GetInProgressSiexTrackingData(string trackerId);

        BusinessResult<string> LoadCadastralPlotsJSONFromREA(string farmerId, string farmManagementUnitId);

        BusinessResult<string> ExportCUE(string jsonFile, int communityId, string communityName, string managementUnit, string tokenUrl, string exportCueUrl);
    }
}
