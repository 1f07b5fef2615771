using Lanlavik.PV.Core.Economic.Supply;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The supply entry sync: the change-tracking rows of the entries are filtered by the farm groups of their farms,
/// so the entries are joined to the farm of their own domain.
/// </summary>
public class EconomicSupplyEntrySyncTests
{
    [Fact]
    public void Supply_entries_are_joined_to_their_farm_by_farm_id_within_their_own_domain()
    {
        string join = SyncSupplyEntryService.AddJoinCTTable(null);

        Assert.Contains("INNER JOIN PV.Farm", join);
        Assert.Contains("PV.Farm.FarmId = PV.SupplyEntry.FarmId", join);
        Assert.Contains("PV.Farm.DomainId = PV.SupplyEntry.DomainId", join);
    }
}
