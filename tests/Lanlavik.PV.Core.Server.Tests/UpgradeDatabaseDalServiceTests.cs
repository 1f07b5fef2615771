using Lanlavik.PV.Core.Upgrade;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The upgrade state written to an unreachable database is retried once, then its failure returned.
/// </summary>
public class UpgradeDatabaseDalServiceTests
{
    [Fact]
    public void Unreachable_database_fails_after_one_retry()
    {
        var update = Task.Run(() => UpgradeDatabaseDalService.UpdateIsUpgradedProperty("127.0.0.1,1", "PV", "0"));
        Assert.True(update.Wait(TimeSpan.FromSeconds(150)));
        Assert.False(update.Result.IsSuccess);
    }
}
