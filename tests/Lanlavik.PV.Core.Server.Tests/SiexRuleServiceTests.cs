/*
 * Drives SiexRuleService and SIEXIEService over hand-written implementations of their data access
 * and API interfaces, each holding its answers in public collections that the tests fill before
 * the call. SiexRuleService turns the farmer lists and management units of each farm into one
 * string per farm. SIEXIEService takes the pending exports, looks up each farm's community address
 * per web service kind, asks the registry for each tracker's state and records which exports it
 * updated. The farm ids are static, so all tests in one run share the same three ids.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.SIEX;
using Lanlavik.PV.Core.SIEX;
using Lanlavik.PV.SIEX;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.FarmLabor;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The official reporting (SIEX) names each farm by one farmer identification and one management unit.
/// </summary>
public class SiexRuleServiceTests
{
    /// <summary>
    /// Returns whatever list each farm was given. With Fails set, it still returns the map but adds
    /// an error, so the service sees a failed result that carries data.
    /// </summary>
    private sealed class FarmLaborStore : IFarmLaborDataAccess
    {
        public Dictionary<Guid, List<FarmerIdentification>> Farmers { get; } = new Dictionary<Guid, List<FarmerIdentification>>();

        public bool Fails { get; set; }

        public BusinessResult<Dictionary<Guid, List<FarmerIdentification>>> GetFarmerIdentifications(IEnumerable<Guid> farmIds, ConnectBase connect = null)
        {
            var result = new BusinessResult<Dictionary<Guid, List<FarmerIdentification>>> { Value = Farmers };
            if (Fails)
            {
                result.AddError(1, "farm labors not read");
            }

            return result;
        }
    }

    /// <summary>
    /// Returns the unit map exactly as filled, including empty and null units.
    /// </summary>
    private sealed class CuadernoStore : ICuadernoInfoDataAccess
    {
        public Dictionary<Guid, string> Units { get; } = new Dictionary<Guid, string>();

        public BusinessResult<Dictionary<Guid, string>> GetManagementUnits(IEnumerable<Guid> farmIds, ConnectBase connect = null) =>
            new BusinessResult<Dictionary<Guid, string>> { Value = Units };
    }

    private static readonly Guid FarmA = Guid.NewGuid();
    private static readonly Guid FarmB = Guid.NewGuid();
    private static readonly Guid FarmC = Guid.NewGuid();

    [Fact]
    public void GetFarmerIdentifications_names_each_farm_by_the_identification_of_its_first_farmer_by_name()
    {
        var farmers = new FarmLaborStore();
        // The farmer listed first is not the one picked. The farmer that sorts first by name has
        // an empty identification and is passed over, so the next one by name supplies B-1.
        farmers.Farmers[FarmA] = new List<FarmerIdentification>
        {
            new FarmerIdentification { Id = Guid.NewGuid(), Name = "Martin", Identification = "M-2" },
            new FarmerIdentification { Id = Guid.NewGuid(), Name = "Bernard", Identification = "B-1" },
            new FarmerIdentification { Id = Guid.NewGuid(), Name = "Alain", Identification = "" },
        };
        // A farm with no farmers still gets an entry, holding an empty string.
        farmers.Farmers[FarmB] = new List<FarmerIdentification>();
        var service = new SiexRuleService(new CuadernoStore(), farmers, new SiexRule());

        BusinessResult<Dictionary<Guid, string>> result = service.GetFarmerIdentifications(new[] { FarmA, FarmB });

        Assert.True(result.IsSuccess);
        Assert.Equal("B-1", result.Value[FarmA]);
        Assert.Equal(string.Empty, result.Value[FarmB]);
    }

    [Fact]
    public void GetFarmerIdentifications_keeps_every_farm_unnamed_when_the_farmers_cannot_be_read_and_wants_farms()
    {
        // When the farmers cannot be read, the result fails, yet every farm asked for is still
        // present with an empty identification.
        var farmers = new FarmLaborStore { Fails = true };
        var service = new SiexRuleService(new CuadernoStore(), farmers, new SiexRule());

        BusinessResult<Dictionary<Guid, string>> result = service.GetFarmerIdentifications(new[] { FarmA, FarmB });

        Assert.False(result.IsSuccess);
        Assert.Equal(new[] { FarmA, FarmB }, result.Value.Keys);
        Assert.All(result.Value.Values, identification => Assert.Equal(string.Empty, identification));
        // Both methods refuse an empty or null farm list with an ArgumentException.
        Assert.Throws<ArgumentException>(() => service.GetFarmerIdentifications(Array.Empty<Guid>()));
        Assert.Throws<ArgumentException>(() => service.GetManagementUnits(null));
    }

    [Fact]
    public void GetManagementUnits_gives_a_farm_without_a_unit_the_default_one()
    {
        var units = new CuadernoStore();
        // A unit that is set is kept; the empty unit and the null unit both become the same
        // default unit.
        units.Units[FarmA] = "ES-4470";
        units.Units[FarmB] = "";
        units.Units[FarmC] = null;
        var service = new SiexRuleService(units, new FarmLaborStore(), new SiexRule());

        BusinessResult<Dictionary<Guid, string>> result = service.GetManagementUnits(new[] { FarmA, FarmB, FarmC });

        Assert.Equal("ES-4470", result.Value[FarmA]);
        Assert.Equal("B46797288", result.Value[FarmB]);
        Assert.Equal("B46797288", result.Value[FarmC]);
    }

    /// <summary>
    /// Keeps the pending exports as (export id, farm id, tracker id) tuples and a community per
    /// farm and web service kind. GetUrlFromFarmId returns null for any pair not set, and
    /// UpdateExportHistoryTrackerState records each export it is called for.
    /// </summary>
    private sealed class SiexStore : ISIEXIEDataAccess
    {
        public List<Tuple<Guid, Guid, string>> Pending { get; } = new List<Tuple<Guid, Guid, string>>();

        public Dictionary<(Guid, SiexWebServiceKind), AutonomousCommunity> Urls { get; } = new Dictionary<(Guid, SiexWebServiceKind), AutonomousCommunity>();

        public List<Guid> UpdatedExports { get; } = new List<Guid>();

        public BusinessResult<List<Tuple<Guid, Guid, string>>> GetSiexTrackerIdsOnPending(List<Guid> farmIds) =>
            new BusinessResult<List<Tuple<Guid, Guid, string>>> { Value = Pending };

        public BusinessResult<AutonomousCommunity> GetUrlFromFarmId(Guid farmId, SiexWebServiceKind webServiceKind) =>
            new BusinessResult<AutonomousCommunity> { Value = Urls.GetValueOrDefault((farmId, webServiceKind)) };

        public BusinessResult UpdateExportHistoryTrackerState(string trackerStateCodeDetailsId, Guid exportHistoryId)
        {
            UpdatedExports.Add(exportHistoryId);
            return new BusinessResult();
        }

        /// <summary>
        /// The remaining writes succeed without doing anything, since the test only checks which
        /// exports got a state update.
        /// </summary>
        public BusinessResult AddExportHistroySiexTrackingData(Guid exportHistoryId, string trackerId) => new BusinessResult();
        public BusinessResult AddExportHistoryTrackerStateOnPending(Guid exportHistoryId) => new BusinessResult();
        public BusinessResult UpdateExportHistoryTrackerResult(List<SiexTrackingDataDetail> siexTrackingDataDetails, Guid exportHistoryId) => new BusinessResult();
        public BusinessResult AddSiexDepositErrorDatas(string jsonDatas) => new BusinessResult();
        public BusinessResult DeleteSiexDepositErrorDatas() => new BusinessResult();
        public BusinessResult<string> GetFarmManagementUnitId(Guid farmId) => new BusinessResult<string>();
    }

    /// <summary>
    /// Answers every tracker with an ACCEPTED state, so the only reason an export is left out is
    /// the address lookup for its farm.
    /// </summary>
    private sealed class SiexRegistry : ISIEXIEAPIClient
    {
        public string ImportReaUrl { get; set; }
        public string TokenUrl { get; set; }
        public string CommunityName { get; set; }
        public int CommunityId { get; set; }
        public string ManagementUnit { get; set; }
        public string CheckStateUrl { get; set; }

        public BusinessResult<SiexTrackingDatas> GetInProgressSiexTrackingData(string trackerId) =>
            new BusinessResult<SiexTrackingDatas> { Value = new SiexTrackingDatas { SiexTrackingDataResult = new SiexTrackingDataResult { TrackerStateCodeDetailsId = "ACCEPTED" } } };

        public BusinessResult<string> LoadCadastralPlotsJSONFromREA(string farmerId, string farmManagementUnitId) => new BusinessResult<string>();
        public BusinessResult<string> ExportCUE(string jsonFile, int communityId, string communityName, string managementUnit, string tokenUrl, string exportCueUrl) => new BusinessResult<string>();
    }

    /// <summary>
    /// Gives every farm the same management unit, so no farm is skipped for lacking one.
    /// </summary>
    private sealed class UnitsOfEveryFarm : ISiexRuleService
    {
        public BusinessResult<Dictionary<Guid, string>> GetManagementUnits(IEnumerable<Guid> farmIds) =>
            new BusinessResult<Dictionary<Guid, string>> { Value = farmIds.ToDictionary(farmId => farmId, _ => "ES-4470") };

        public BusinessResult<Dictionary<Guid, string>> GetFarmerIdentifications(IEnumerable<Guid> farmIds) => new BusinessResult<Dictionary<Guid, string>>();
    }

    [Fact]
    public void Tracking_update_skips_a_farm_without_a_community_address_and_updates_the_other_pending_exports()
    {
        // Farm A has no address, farm C only a CUE address, and farm B both a CUE and a CheckState
        // address; only farm B has every address the tracking update reads.
        Guid exportA = Guid.NewGuid(), exportB = Guid.NewGuid(), exportC = Guid.NewGuid();
        var store = new SiexStore();
        store.Pending.Add(Tuple.Create(exportA, FarmA, "T-A"));
        store.Pending.Add(Tuple.Create(exportC, FarmC, "T-C"));
        store.Pending.Add(Tuple.Create(exportB, FarmB, "T-B"));
        var community = new AutonomousCommunity { Id = 9, Name = "Aragon", Adress = "http://127.0.0.1/siex" };
        store.Urls[(FarmB, SiexWebServiceKind.CUE)] = community;
        store.Urls[(FarmB, SiexWebServiceKind.CheckState)] = community;
        store.Urls[(FarmC, SiexWebServiceKind.CUE)] = community;

        BusinessResult result = new SIEXIEService(store, new SiexRegistry(), new UnitsOfEveryFarm()).UpdateSiexTrackingData(new List<Guid> { FarmA, FarmB, FarmC });

        Assert.True(result.IsSuccess);
        // Only B's export is updated and the result stays successful: farms missing an address are
        // skipped, not reported as errors.
        Assert.Equal(new[] { exportB }, store.UpdatedExports);
    }
}
