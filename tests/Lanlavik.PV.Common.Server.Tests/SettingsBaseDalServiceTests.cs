/*
 * Checks which settings level SettingsBaseDalService reads and writes, and for which domain. A
 * recording subclass overrides the database calls, so SaveSettings and LoadSettings run without a
 * connection. Its Calls list shows the level, third id and domain each call received. The domain
 * comes from ServiceContext.Current.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The level rules of the settings DAL: which level is read and written, and for which domain.
public class SettingsBaseDalServiceTests
{
    private sealed class RecordingDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Holds one entry per database call, in call order.
        /// </summary>
        public readonly List<(PVContextLevel Level, Guid? ThirdId, int DomainId)> Calls = new();
        public SettingsBase Stored;

        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult) { }

        public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
        {
            Calls.Add((level, thirdId, domainId));
            // Only the Domain level gives back what was saved, so a load at any other level sees
            // no stored settings.
            return new BusinessResult<SettingsBase> { Value = level == PVContextLevel.Domain ? Stored : null };
        }

        public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect)
        {
            Calls.Add((level, thirdId, domainId));
            Stored = settings;
            return new BusinessResult();
        }
    }

    [Fact]
    public void DomainSettingsAreSavedForTheCallersDomainAndLoadedBackWithTheirOwnId()
    {
        ServiceContext.Current = new ServiceContext { DomainId = 7 };
        var dal = new RecordingDalService();
        var settings = new UnitSettings { SettingsId = Guid.NewGuid() };

        Assert.True(dal.SaveSettings(settings, PVContextLevel.Domain).IsSuccess);
        BusinessResult<SettingsBase> loaded = dal.LoadSettings(PVContextLevel.Domain);

        // Both the save and the load reached the database at Domain level, with no third id and
        // with domain 7 from the context.
        Assert.Equal(new[] { (PVContextLevel.Domain, (Guid?)null, 7), (PVContextLevel.Domain, (Guid?)null, 7) }, dal.Calls);
        Assert.Same(settings, loaded.Value);
        Assert.Equal(settings.SettingsId, loaded.Value.SettingsId);
    }

    [Fact]
    public void ALevelWithoutSettingsRowsIsNeitherSavedNorLoaded()
    {
        ServiceContext.Current = new ServiceContext { DomainId = 7 };
        var dal = new RecordingDalService();

        Assert.True(dal.SaveSettings(new UnitSettings(), PVContextLevel.Organism).IsSuccess);
        Assert.Null(dal.LoadSettings(PVContextLevel.Organism).Value);
        // The Organism level never reaches the database: the save still reports success and the
        // load returns null.
        Assert.Empty(dal.Calls);
    }
}
