/*
 * Checks the seed rules: the defaults of a new seed, the required-field check with and without a
 * visible dose number, the unit consistency check and the purchase unit conversion that follows a
 * unit change. Each check returns its own result, and the tests read the message keys it reports.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply.Seed;
using Xunit;
using SeedEntity = Lanlavik.PV.Common.Supply.Seed.Seed;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The supply rules (006/Supply): a new seed, its required fields, unit consistency and the purchase unit conversion.</summary>
public class SupplyRulesTests
{
    /// <summary>
    /// Flattens a result into its message keys.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).ToArray();

    [Fact]
    public void A_new_seed_passes_once_named_with_a_unit_and_a_variety()
    {
        var seed = new SeedEntity();
        var farmGroupId = Guid.NewGuid();
        var rule = new SeedRule();
        // Sets the supply kind (3) and the farm group on a new seed.
        rule.InitializeDefaultValues(seed, 3, farmGroupId);

        // The new seed is given a non-empty id.
        Assert.NotEqual(Guid.Empty, seed.Id);
        Assert.Equal(3, seed.SupplyDescription.SupplyKindId);
        Assert.Equal(farmGroupId, seed.FarmGroupId);

        seed.SupplyDescription.Name = "Wheat seed";
        seed.SupplyDescription.UnitId = Guid.NewGuid();
        seed.VarietyHarvestId = Guid.NewGuid();

        // Once named, given a unit and given a variety, the seed reports nothing, even with the
        // dose number shown.
        Assert.Empty(Keys(rule.CheckRequiredFields(seed, isDoseNumberVisible: true)));
        Assert.Empty(Keys(rule.CheckUnitsConsistency(seed)));
    }

    [Fact]
    public void A_seed_without_name_is_reported_on_its_display_name_with_variety_and_a_negative_visible_dose()
    {
        // A negative dose number is reported only when the dose number is visible.
        var seed = new SeedEntity { DoseSeedNumber = -1 };
        seed.SupplyDescription.SupplyKindId = 3;
        seed.SupplyDescription.UnitId = Guid.NewGuid();

        var result = new SeedRule().CheckRequiredFields(seed, isDoseNumberVisible: true);

        // The seed keys contain the placeholder %Activity% as it stands, and they are sorted
        // ordinally because their order is not asserted.
        Assert.Equal(
            new[]
            {
                "Core.Supply.Seed.%Activity%.Message.SeedNameRequired",
                "Core.Supply.Seed.%Activity%.Message.SeedVarietyRequired",
                "Core.Supply.Seed.Message.SeedDoseNumberInputFormat",
            },
            Keys(result).OrderBy(k => k, StringComparer.Ordinal));
        // The missing name is not filed under the property Name.
        Assert.DoesNotContain(result.AllViolations(), v => v.PropertyName == "Name");
        // With the dose number hidden, the negative dose is no longer reported.
        Assert.DoesNotContain(Keys(new SeedRule().CheckRequiredFields(seed, isDoseNumberVisible: false)), k => k.Contains("DoseNumber"));
    }

    [Fact]
    public void Supply_kind_unit_and_purchase_conversion_are_required_and_both_units_must_differ()
    {
        var unitId = Guid.NewGuid();
        // No supply kind and no unit are set, and the purchase unit is set without a conversion.
        var seed = new SeedEntity { VarietyHarvestId = Guid.NewGuid() };
        seed.SupplyDescription.Name = "Barley";
        seed.SupplyDescription.PurchaseUnitId = Guid.NewGuid();

        Assert.Equal(
            new[] { "Core.Supply.Message.PurchaseUnitConversionRequiredError", "Core.Supply.Message.SupplyKindRequiredError", "Core.Supply.Message.SupplyUnitRequiredError" },
            Keys(new SeedRule().CheckRequiredFields(seed)).OrderBy(k => k, StringComparer.Ordinal));

        seed.SupplyDescription.UnitId = unitId;
        // The supply unit and the purchase unit are the same, which the consistency check refuses.
        seed.SupplyDescription.PurchaseUnitId = unitId;
        var consistency = new SeedRule().CheckUnitsConsistency(seed);
        // The consistency error is reported twice.
        Assert.Equal(2, consistency.AllViolations().Count(v => v.Message == "Core.Supply.Message.SupplyUnitsConsistencyError"));
        // HasSupplyViolation finds the violations that belong to this seed, but none for another
        // seed with a new id.
        Assert.True(SeedRule.HasSupplyViolation(consistency, seed));
        Assert.False(SeedRule.HasSupplyViolation(consistency, new SeedEntity { Id = Guid.NewGuid() }));
    }

    [Fact]
    public void The_purchase_conversion_follows_a_unit_change_within_one_kind_only()
    {
        var litre = new LookupUnit { UnitKinds = UnitKinds.Volume, Conversion = 1m };
        var millilitre = new LookupUnit { UnitKinds = UnitKinds.Volume, Conversion = 0.001m };
        var kilogram = new LookupUnit { UnitKinds = UnitKinds.Weight, Conversion = 1m };
        var rule = new SeedRule();

        // Changing the supply unit from litre to millilitre turns 3 into 3 × 1 / 0.001 = 3000.
        Assert.Equal(3000m, rule.UpdatePurchaseUnitConversion(3m, litre, millilitre, SupplyUnitKind.SupplyUnit));
        // Changing the purchase unit instead turns 3 into 3 × 0.001 = 0.003.
        Assert.Equal(0.003m, rule.UpdatePurchaseUnitConversion(3m, litre, millilitre, SupplyUnitKind.PurchaseUnit));
        // Units of different kinds leave the conversion unchanged.
        Assert.Equal(3m, rule.UpdatePurchaseUnitConversion(3m, litre, kilogram, SupplyUnitKind.SupplyUnit));
        // A missing conversion stays missing.
        Assert.Null(rule.UpdatePurchaseUnitConversion(null, litre, millilitre, SupplyUnitKind.SupplyUnit));
    }
}
