using Lanlavik.Data;
using Lanlavik.PV.Core.SIEX;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.FarmLabor;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The official reporting (SIEX) names each farm by one farmer identification and one management unit.
/// </summary>
public class SiexRuleServiceTests
{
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
        farmers.Farmers[FarmA] = new List<FarmerIdentification>
        {
            new FarmerIdentification { Id = Guid.NewGuid(), Name = "Martin", Identification = "M-2" },
            new FarmerIdentification { Id = Guid.NewGuid(), Name = "Bernard", Identification = "B-1" },
            new FarmerIdentification { Id = Guid.NewGuid(), Name = "Alain", Identification = "" },
        };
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
        var farmers = new FarmLaborStore { Fails = true };
        var service = new SiexRuleService(new CuadernoStore(), farmers, new SiexRule());

        BusinessResult<Dictionary<Guid, string>> result = service.GetFarmerIdentifications(new[] { FarmA, FarmB });

        Assert.False(result.IsSuccess);
        Assert.Equal(new[] { FarmA, FarmB }, result.Value.Keys);
        Assert.All(result.Value.Values, identification => Assert.Equal(string.Empty, identification));
        Assert.Throws<ArgumentException>(() => service.GetFarmerIdentifications(Array.Empty<Guid>()));
        Assert.Throws<ArgumentException>(() => service.GetManagementUnits(null));
    }

    [Fact]
    public void GetManagementUnits_gives_a_farm_without_a_unit_the_default_one()
    {
        var units = new CuadernoStore();
        units.Units[FarmA] = "ES-4470";
        units.Units[FarmB] = "";
        units.Units[FarmC] = null;
        var service = new SiexRuleService(units, new FarmLaborStore(), new SiexRule());

        BusinessResult<Dictionary<Guid, string>> result = service.GetManagementUnits(new[] { FarmA, FarmB, FarmC });

        Assert.Equal("ES-4470", result.Value[FarmA]);
        Assert.Equal("B46797288", result.Value[FarmB]);
        Assert.Equal("B46797288", result.Value[FarmC]);
    }
}
