/*
 * Tests the smartphone settings builder and the OAD parameter check without a database.
 * SettingsLoader fakes replace the six settings stores and record the context level each one is
 * asked for, so the tests can check both the mapped values and which stores were reached. Loaders
 * builds the six fakes in the order the builder's constructor takes them. Builder wires them by
 * position, together with a FunctionManager that holds the user's rights. The parameter check is
 * called directly with hand-made strings.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.Rights;
using SmartphoneRight = Lanlavik.PV.Common.Mobility.SmartSync.Right;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The smartphone's settings are built from the domain's settings and the user's rights; the OAD validation checks
/// its parameters before reaching the database.
/// </summary>
public class MobilitySettingsTests
{
    /// <summary>A settings store that hands back one settings object, or fails, and counts the calls.</summary>
    private sealed class SettingsLoader : ISettingsLoader
    {
        /// <summary>
        /// Returned on every call, even when the call reports an error, so a caller can only tell a
        /// failure from the BusinessResult.
        /// </summary>
        private readonly SettingsBase _settings;
        private readonly bool _fails;

        public SettingsLoader(SettingsBase settings, bool fails = false)
        {
            _settings = settings;
            _fails = fails;
        }

        /// <summary>
        /// Every level passed to LoadSettings, in call order. The tests read it to prove that a
        /// store was asked once, or never.
        /// </summary>
        public List<PVContextLevel> Levels { get; } = new List<PVContextLevel>();

        /// <summary>
        /// Records the level before anything else, so a failing call is still counted. With _fails
        /// set, the result gets one error, yet the settings are still handed back.
        /// </summary>
        public SettingsBase LoadSettings(PVContextLevel level, out BusinessResult businessResult)
        {
            Levels.Add(level);
            businessResult = new BusinessResult();
            if (_fails)
            {
                businessResult.AddError(1, "settings not read");
            }

            return _settings;
        }
    }

    /// <summary>
    /// Builder reads this array by index 0 to 5: diagnosis domain, action domain, action user,
    /// plot, sync, default filter. Only the action domain loader can be made to fail, which lets
    /// the stop test show that the four stores after it are never reached.
    /// </summary>
    private static SettingsLoader[] Loaders(bool actionDomainFails = false) => new[]
    {
        new SettingsLoader(new DiagnosisDomainSettings { IsSupplyAuthorizationCheck = 1, IsMixtureCheck = 2, IsReentryDelayCheck = 1, IsMinimalDose = true }),
        new SettingsLoader(new ActionDomainSettings { IsHarvestYieldKept = 1, EndingDateInput = true }, actionDomainFails),
        new SettingsLoader(new ActionUserSettings { IsUnlicensedPhytoShowed = 0 }),
        new SettingsLoader(new PlotSettings { IsUndersownCropsManaged = 1, IsSecondaryCropsManaged = 0, OADPhytoKinds = new List<OADPhytoKind> { OADPhytoKind.Mildiou } }),
        new SettingsLoader(new SyncSettings { IsRealizedActionReadonly = true, StartingActionFilterDate = new DateTime(2024, 3, 1) }),
        new SettingsLoader(new DefaultFilterSettings { DisplayOnlyVisibleInList = true }),
    };

    /// <summary>
    /// Index i of loaders goes to constructor slot i, so the order in Loaders decides which store
    /// each slot reads.
    /// </summary>
    private static JsonSettingsBuilder Builder(SettingsLoader[] loaders, FunctionManager functions, DateTime? passwordExpiration = null) =>
        new JsonSettingsBuilder(loaders[0], loaders[1], loaders[2], loaders[3], loaders[4], loaders[5], functions, true, passwordExpiration);

    [Fact]
    public void Execute_builds_the_smartphone_settings_from_the_domain_settings_and_the_rights()
    {
        var functions = new FunctionManager();
        functions.AddFunction(new FunctionPV { Id = RightsList.FertilizerFarmGroupRight, RightType = RightType.Write });
        functions.AddFunction(new FunctionPV { Id = RightsList.PhytoDomainRight, RightType = RightType.Read, AddFromReferential = 1 });
        functions.AddFunction(new FunctionPV { Id = RightsList.ActionRight, RightType = RightType.Write, Modification = 1 });
        functions.AddFunction(new FunctionPV { Id = RightsList.TargetRight, RightType = RightType.Read });
        functions.AddFunction(new FunctionPV { Id = RightsList.OADPrevilisRight, RightType = RightType.Write });
        functions.AddFunction(new FunctionPV { Id = RightsList.OADPrevilisMobileRight, RightType = RightType.Write });
        SettingsLoader[] loaders = Loaders();
        JsonSettingsBuilder builder = Builder(loaders, functions, new DateTime(2025, 1, 31, 8, 30, 0));

        builder.Execute();
        var settings = builder.Settings;

        Assert.False(builder.HasError);
        // Each of the six stores, the user-level one included, must be read exactly once and at
        // Domain level.
        Assert.All(loaders, loader => Assert.Equal(PVContextLevel.Domain, Assert.Single(loader.Levels)));
        // Stored flags: only 1 is on; the reentry delay goes out as DRE.
        Assert.True(settings.IsSupplyAuthorizationCheck);
        // IsMixtureCheck is stored as 2, so it must come out false; a plain non-zero test would
        // turn it on.
        Assert.False(settings.IsMixtureCheck);
        Assert.True(settings.IsDRECheck);
        Assert.True(settings.IsMinimalDoseDiagnosisEnabled);
        Assert.True(settings.IsHarvestYieldKept);
        Assert.True(settings.EndingDateInput);
        Assert.False(settings.IsUnlicensedPhytoShowed);
        // Expected from IsUndersownCropsManaged = 1 and IsSecondaryCropsManaged = 0 in the plot
        // settings.
        Assert.True(settings.ShowIntermediateCrop);
        Assert.False(settings.ShowSecondaryCrop);
        Assert.True(settings.IsRealizedActionReadonly);
        // The stored start filter date comes out as sortable text with no time zone, and the unset
        // end date comes out as null.
        Assert.Equal("2024-03-01T00:00:00", settings.StartingActionFilterDate);
        Assert.Null(settings.EndingActionFilterDate);
        Assert.False(settings.ShowHiddenSupply);
        // Rights: creation, adding from the referential, or consultation when the function is not held.
        Assert.Equal(SmartphoneRight.Creation, settings.FertiRight);
        Assert.Equal(SmartphoneRight.ContributionRepository, settings.PhytoRight);
        Assert.Equal(SmartphoneRight.Consultation, settings.SeedRight);
        // A write right with Modification = 1 on the action function is expected to give the
        // LogicalDeletion kind, sent as its int value.
        Assert.Equal((int)RightKind.LogicalDeletion, settings.ActionRight);
        Assert.True(settings.SupplyDisplay);
        // A licence is the full right: a read right on the target function does not show the targets.
        Assert.False(settings.TargetDisplay);
        Assert.True(settings.HasOADPrevilisRight);
        Assert.Equal("2", settings.MixtureDisplay);
        Assert.True(settings.IsDemo);
        // The password expiration passed to Builder is written in the same sortable text format as
        // the filter date.
        Assert.Equal("2025-01-31T08:30:00", settings.PasswordExpirationDate);
    }

    [Fact]
    public void Execute_stops_at_the_first_settings_that_cannot_be_read()
    {
        SettingsLoader[] loaders = Loaders(actionDomainFails: true);
        JsonSettingsBuilder builder = Builder(loaders, new FunctionManager());

        // A read error becomes an exception instead of a partly filled result.
        Assert.Throws<InvalidOperationException>(builder.Execute);

        Assert.True(builder.HasError);
        // The failing action domain store is asked once. The four stores after it in the order
        // never are, and the plot settings stay unset.
        Assert.Single(loaders[1].Levels);
        Assert.All(loaders.Skip(2), loader => Assert.Empty(loader.Levels));
        Assert.Null(builder.PlotSettings);
    }

    [Fact]
    public void Previlis_parameters_that_are_no_ids_are_refused_before_any_lookup()
    {
        var farmId = Guid.NewGuid();
        var br = new BusinessResult();

        // All three calls share br, and none of these refusals may add a violation to it, as the
        // last assert checks. Here the farm id is not a GUID; in the next call it is the empty
        // GUID.
        Assert.False(ValidOADChecker.CheckPrevilisParams(new ValidOADPrevilisParams { FarmId = "farm 12", HarvestYearId = Guid.NewGuid().ToString() }, out _, out _, br));
        Assert.False(ValidOADChecker.CheckPrevilisParams(new ValidOADPrevilisParams { FarmId = Guid.Empty.ToString(), HarvestYearId = Guid.NewGuid().ToString() }, out _, out _, br));
        // The braced "B" format is accepted, so the farm id is parsed and returned. The missing
        // harvest year leaves its out value empty and still makes the check fail.
        Assert.False(ValidOADChecker.CheckPrevilisParams(new ValidOADPrevilisParams { FarmId = farmId.ToString("B"), HarvestYearId = null }, out Guid parsedFarmId, out Guid harvestYearId, br));

        Assert.Equal(farmId, parsedFarmId);
        Assert.Equal(Guid.Empty, harvestYearId);
        Assert.False(br.HasViolations());
    }
}
