/*
 * Client-side tests that drive settings modules, a biomass orchestrator and a Wanaka order row
 * against fake services registered in ServiceProvider.Instance. SettingsModule builds a settings
 * module without running its constructors. Save then calls the module's private save handler, so a
 * service's answer can be checked against the cache that SettingsManager keeps. Each fake answers
 * either by returning a result or by writing one into an argument slot, whichever the service call
 * uses.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.Spotifarm.Biomass;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Wanaka.InputWanakaOrder;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class SettingsClientTests
{
    [Fact]
    public void BiomassOrchestrator_RunAgainForAnotherDomain_ChecksThePlotsAgainstThatDomainsAuthorizedCrops()
    {
        // The fake gives winterRape as the only authorised crop of domain 1 and springRape for any
        // other domain. So the spring rape plot fails in domain 1 and passes in domain 2.
        Guid winterRape = Guid.NewGuid(), springRape = Guid.NewGuid();
        var (manager, fake) = ServiceFake<IBiomassManagerService>.Create();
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

        // Domain 1 yields one entry for the plot. The second run, after SetUserInfos, must check
        // against domain 2's crops; keeping domain 1's crops would report the plot again and fail
        // Assert.Empty.
        var inFirstDomain = orchestrator.ValidateSelection(1, new List<(Guid, FertiPlotDescription)> { springPlot });
        orchestrator.SetUserInfos(null, null);
        var inSecondDomain = orchestrator.ValidateSelection(2, new List<(Guid, FertiPlotDescription)> { springPlot });

        Assert.Single(inFirstDomain);
        Assert.Empty(inSecondDomain);
    }

    [Fact]
    public void WanakaOrder_TurningTheDeviceOffOnOneOrderKeepsTheOtherOrdersDevice()
    {
        // Both rows start with their own device settings, so the assertions show that turning the
        // device off clears only the edited row.
        var edited = new WanakaOrderView { Entity = new WanakaOrder { Id = Guid.NewGuid(), UsingDevice = true, DeviceBrandId = 3, DeviceId = 12, FormatFileId = 7 } };
        var other = new WanakaOrderView { Entity = new WanakaOrder { Id = Guid.NewGuid(), UsingDevice = true, DeviceBrandId = 5, DeviceId = 20, FormatFileId = 9 } };

        edited.UsingDevice = false;

        Assert.Null(edited.DeviceBrandId);
        Assert.Null(edited.DeviceId);
        Assert.Null(edited.FormatFileId);
        Assert.Equal(5, other.DeviceBrandId);
        Assert.Equal(20, other.DeviceId);
        Assert.Equal(9, other.FormatFileId);
    }

    /// <summary>A settings module as the framework leaves it once built (its manager, which needs WPF, not made), showing
    /// the settings.</summary>
    private static TModule SettingsModule<TModule>(object? settings) where TModule : class
    {
        // GetUninitializedObject runs no constructor, so the manager is never built; the fields
        // the tests need are set by hand below.
        var module = (TModule)RuntimeHelpers.GetUninitializedObject(typeof(TModule));
        // An auto-property's backing field is private to the type that declares it, so every level
        // of the hierarchy is searched and each BusinessResult field found gets a new result.
        for (Type? type = typeof(TModule); type != null; type = type.BaseType)
            type.GetField("<BusinessResult>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(module, new BusinessResult());
        typeof(TModule).GetProperty("CurrentEntity")!.SetValue(module, settings);
        return module;
    }

    private static BusinessResult Rejected()
    {
        var result = new BusinessResult();
        result.AddError(1, "Rejected");
        return result;
    }

    /// <summary>
    /// The handler is called with a null first argument. Invoke wraps anything the handler throws
    /// in a TargetInvocationException, which is why the tests look at InnerException.
    /// </summary>
    private static Exception? Save(object module) => Record.Exception(() => module.GetType()
        .GetMethod("Manager_SaveExecuted", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(module, new object?[] { null, new ExecutedEventArgs() }));

    [Fact]
    public void ActionSettings_SaveTheServiceRejects_LeavesTheStoredSettingsInTheCache()
    {
        var stored = new ActionSettings();
        SettingsManager.UpdateSettings(stored);
        var (service, fake) = ServiceFake<ISettingsService>.Create();
        // SaveAction reports through its argument at index 2 and returns null, whereas
        // SaveExchange below returns its result directly.
        fake.Answer(nameof(ISettingsService.SaveAction), args => { args[2] = Rejected(); return null; });
        ServiceProvider.Instance.Register(service);

        // The module shows a new ActionSettings. After the rejected save, the cache must still
        // hold the earlier instance, which Assert.Same checks by reference.
        Exception? failure = Save(SettingsModule<InputActionSettingsModule>(new ActionSettings()));

        Assert.IsType<BusinessResultException>(failure?.InnerException);
        Assert.Same(stored, SettingsManager.GetSettings<ActionSettings>());
    }

    [Fact]
    public void AttractionSettings_SaveTheServiceRejects_LeavesTheStoredSettingsInTheCache()
    {
        var stored = new AttractionSettings();
        SettingsManager.UpdateSettings(stored);
        var (service, fake) = ServiceFake<ISettingsService>.Create();
        fake.Answer(nameof(ISettingsService.SaveAttraction), args => { args[2] = Rejected(); return null; });
        ServiceProvider.Instance.Register(service);

        Exception? failure = Save(SettingsModule<InputAttractionSettingsModule>(new AttractionSettings()));

        Assert.IsType<BusinessResultException>(failure?.InnerException);
        Assert.Same(stored, SettingsManager.GetSettings<AttractionSettings>());
    }

    [Fact]
    public void ExchangeExportSettings_SaveTheServiceRejects_LeavesTheStoredSettingsInTheCache()
    {
        var stored = new ExchangeExportSettings();
        SettingsManager.UpdateSettings(stored);
        var (service, fake) = ServiceFake<ISettingsService>.Create();
        fake.Answer(nameof(ISettingsService.SaveExchange), _ => Rejected());
        ServiceProvider.Instance.Register(service);

        Exception? failure = Save(SettingsModule<InputExchangeExportSettingsModule>(new ExchangeExportSettings()));

        Assert.IsType<BusinessResultException>(failure?.InnerException);
        Assert.Same(stored, SettingsManager.GetSettings<ExchangeExportSettings>());
    }

    [Fact]
    public void MapSettings_LoadWhenTheServiceGivesNone_ShowsEmptySettings()
    {
        var (service, fake) = ServiceFake<ISettingsService>.Create();
        // LoadMap gives a successful result in args[1] and no settings, and the module starts with
        // a null CurrentEntity. So any entity present after LoadData was made by the module
        // itself.
        fake.Answer(nameof(ISettingsService.LoadMap), args => { args[1] = new BusinessResult(); return null; });
        ServiceProvider.Instance.Register(service);
        var module = SettingsModule<InputMapSettingsModule>(null);

        module.LoadData();

        Assert.NotNull(module.CurrentEntity);
    }
}
