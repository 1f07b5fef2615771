/*
 * Checks that the biomass orchestrator's crop check follows the domain it is run for, and that the
 * Wanaka order view clears device fields only on the order edited. The biomass service is a fake
 * passed to the orchestrator's constructor rather than registered.
 */
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.Spotifarm.Biomass;
using Lanlavik.PV.Core.Wanaka.InputWanakaOrder;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class SettingsClientTests
{
    [Fact]
    public void BiomassOrchestrator_RunAgainForAnotherDomain_ChecksThePlotsAgainstThatDomainsAuthorizedCrops()
    {
        Guid winterRape = Guid.NewGuid(), springRape = Guid.NewGuid();
        var (manager, fake) = ServiceFake<IBiomassManagerService>.Create();
        // The fake reads the domain from the call's first argument: domain 1 authorizes winter
        // rape, and any other domain authorizes spring rape.
        fake.Answer(nameof(IBiomassManagerService.LoadAuthorisedCrops), args => new List<AuthorizedCropForBiomass>
        {
            new() { CropId = (int)args[0]! == 1 ? winterRape : springRape }
        });
        var orchestrator = new BiomassOrchestrator(null, null, manager);
        var springPlot = (Guid.NewGuid(), new FertiPlotDescription
        {
            Name = "Spring rape",
            CropId = springRape,
            PlotCropId = springRape,
            CanolaNBalanceStartNAbsKind = FertiDataSourceKind.Biomass,
            FertiPlotNResult = new FertiPlotNResult { MainFormulaCode = FertiMainFormulaCode.F_X_NF }
        });

        // The plot grows spring rape, so in domain 1 it is not authorized and comes back in the
        // list. In domain 2, after SetUserInfos, it is accepted and the list is empty.
        var inFirstDomain = orchestrator.ValidateSelection(1, new List<(Guid, FertiPlotDescription)> { springPlot });
        orchestrator.SetUserInfos(null, null);
        var inSecondDomain = orchestrator.ValidateSelection(2, new List<(Guid, FertiPlotDescription)> { springPlot });

        Assert.Single(inFirstDomain);
        Assert.Empty(inSecondDomain);
    }

    [Fact]
    public void WanakaOrder_TurningTheDeviceOffOnOneOrderKeepsTheOtherOrdersDevice()
    {
        var edited = new WanakaOrderView { Entity = new WanakaOrder { Id = Guid.NewGuid(), UsingDevice = true, DeviceBrandId = 3, DeviceId = 12, FormatFileId = 7 } };
        var other = new WanakaOrderView { Entity = new WanakaOrder { Id = Guid.NewGuid(), UsingDevice = true, DeviceBrandId = 5, DeviceId = 20, FormatFileId = 9 } };

        // Setting UsingDevice to false nulls the brand, device and format file on this view only.
        // The other order keeps 5, 20 and 9.
        edited.UsingDevice = false;

        Assert.Null(edited.DeviceBrandId);
        Assert.Null(edited.DeviceId);
        Assert.Null(edited.FormatFileId);
        Assert.Equal(5, other.DeviceBrandId);
        Assert.Equal(20, other.DeviceId);
        Assert.Equal(9, other.FormatFileId);
    }
}
