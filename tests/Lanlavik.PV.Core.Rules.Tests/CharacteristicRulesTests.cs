/*
 * Exercises the characteristic rules through their entry points. CharacteristicInitializer fills a
 * new characteristic for a concept, and CharacteristicKindChangeSetter rewrites its fields when
 * the kind changes. CharacteristicChecker then gathers violations into its BR result, and the
 * tests read them back as message keys. Several tests compare ordered arrays of keys, so the order
 * in which the checker reports is part of what is tested. CheckMaxLengthChange is tested
 * separately, without a full check.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Core.Characteristic;
using Xunit;
using CharacteristicEntity = Lanlavik.PV.Common.Characteristic.Characteristic;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The characteristic rules (006/Characteristic): a new characteristic is initialised, given a kind and checked.</summary>
public class CharacteristicRulesTests
{
    /// <summary>
    /// Flattens every violation to its message key, in the order AllViolations yields them;
    /// reordering the checker's steps would break the ordered comparisons below.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).ToArray();

    [Fact]
    public void A_new_plot_characteristic_switched_to_a_list_passes_the_checks_once_named_and_given_distinct_items()
    {
        var characteristic = new CharacteristicEntity();
        // For the Plot concept, the initializer must give a numeric kind that is visible in
        // master, with two integer digits and one decimal, as asserted next.
        new CharacteristicInitializer { Characteristic = characteristic, Concept = Concept.Plot }.Execute();

        Assert.Equal(CharacteristicKind.Numeric, characteristic.Kind);
        Assert.True(characteristic.IsVisibleInMaster);
        Assert.Equal((short?)2, characteristic.IntegerNumber);
        Assert.Equal((short?)1, characteristic.DecimalNumber);

        // Going from Numeric to List sets a max length of 10 and clears the integer digit count,
        // so the numeric settings above do not carry over to the list kind.
        new CharacteristicKindChangeSetter { Characteristic = characteristic, FromKind = CharacteristicKind.Numeric, ToKind = CharacteristicKind.List }.Execute();
        Assert.Equal((short?)10, characteristic.MaxLength);
        Assert.Null(characteristic.IntegerNumber);

        characteristic.Name = "Soil";
        characteristic.ItemLists.Add(new ItemListVariable { Id = Guid.NewGuid(), Name = "Clay" });
        characteristic.ItemLists.Add(new ItemListVariable { Id = Guid.NewGuid(), Name = "Sand" });
        // A name plus two distinct, non-blank item names is all a list characteristic needs here
        // to pass with no violation of any level.
        var checker = new CharacteristicChecker();
        checker.Check(characteristic);

        Assert.Empty(Keys(checker.BR));
    }

    [Fact]
    public void Missing_fields_stop_the_check_before_consistency()
    {
        // Equal bounds would be a consistency fault, yet the expected keys hold only
        // required-field errors: once required fields fail, the consistency step is never reached.
        var characteristic = new CharacteristicEntity { Kind = CharacteristicKind.Numeric, MinValue = 5, MaxValue = 5 };
        var checker = new CharacteristicChecker();

        checker.Check(characteristic);

        Assert.Equal(
            new[]
            {
                "Core.Characteristic.Message.NameIsNullOrWhiteSpaceErrorMessage",
                "Core.Characteristic.Message.IntegerNumberIsNullWhenKindIsNumericErrorMessage",
                "Core.Characteristic.Message.DecimalNumberIsNullWhenKindIsNumericErrorMessage",
            },
            Keys(checker.BR));
        // Missing required fields raise the result's global level to Error, not just Warning.
        Assert.Equal(BusinessViolationLevel.Error, checker.BR.GlobalLevel);
        // Violations are filed per entity and then per property, so the Name violation can be
        // found under this characteristic's own entry.
        Assert.Contains(checker.BR.EntitiesRef[characteristic].PropertiesRef, p => p.PropertyName == "Name");
    }

    [Fact]
    public void Consistency_flags_equal_bounds_and_items_on_a_numeric_characteristic()
    {
        // Every required numeric field is set here so that the consistency step runs. Min equal to
        // max is reported twice, once for each bound, and an item on a non-list kind adds a third
        // key.
        var characteristic = new CharacteristicEntity { Name = "pH", Kind = CharacteristicKind.Numeric, IntegerNumber = 2, DecimalNumber = 1, MinValue = 5, MaxValue = 5 };
        characteristic.ItemLists.Add(new ItemListVariable { Id = Guid.NewGuid(), Name = "x" });
        var checker = new CharacteristicChecker();

        checker.Check(characteristic);

        Assert.Equal(
            new[]
            {
                "Core.Characteristic.Message.MinValueMustBeLowerThanMaxValue",
                "Core.Characteristic.Message.MaxValueMustBeGretterThanMinValue",
                "Core.Characteristic.Message.ItemListsIsNotEmptyWhenKindIsNotListErrorMessage",
            },
            Keys(checker.BR));
    }

    [Fact]
    public void A_list_item_too_long_and_repeated_reports_both_and_later_items_get_only_the_required_check()
    {
        // MaxLength 4 against a six-letter name makes the first item too long; the second repeats
        // it, and the third is blank.
        var characteristic = new CharacteristicEntity { Name = "Soil", Kind = CharacteristicKind.List, MaxLength = 4 };
        characteristic.ItemLists.Add(new ItemListVariable { Id = Guid.NewGuid(), Name = "Gravel" });
        characteristic.ItemLists.Add(new ItemListVariable { Id = Guid.NewGuid(), Name = "Gravel" });
        characteristic.ItemLists.Add(new ItemListVariable { Id = Guid.NewGuid(), Name = " " });
        var checker = new CharacteristicChecker();

        checker.Check(characteristic);

        Assert.Equal(
            new[]
            {
                "Core.Characteristic.Message.ItemListVariableNameIsTooLongErrorMessage",
                "Core.Characteristic.Message.ItemListVariableNameIsNotUniqueErrorMessage",
                "Core.Characteristic.Message.ItemListVariableNameIsNullOrWhiteSpaceErrorMessage",
            },
            Keys(checker.BR));
        // Only items 0 and 2 get entries: the repeat is charged to the first occurrence, and the
        // second identical item, being named, passes the only check it gets.
        Assert.Equal(new object[] { characteristic.ItemLists[0], characteristic.ItemLists[2] }, checker.BR.EntitiesRef.Select(e => e.Entity));
    }

    /// <summary>
    /// Rows: 20 to null is refused (cleared), 20 to 15 is refused (shrunk), 20 to 20 is accepted,
    /// and null to 5 is accepted, since there was no length to shrink.
    /// </summary>
    [Theory]
    [InlineData(20, null, true)]
    [InlineData(20, 15, true)]
    [InlineData(20, 20, false)]
    [InlineData(null, 5, false)]
    public void A_length_may_grow_but_not_shrink_or_be_cleared(int? current, int? next, bool rejected)
    {
        var characteristic = new CharacteristicEntity { MaxLength = (short?)current };
        var checker = new CharacteristicChecker();

        checker.CheckMaxLengthChange(characteristic, next);

        // A refused change shows only as BR no longer being a success; no message key is
        // inspected.
        Assert.Equal(rejected, !checker.BR.IsSuccess);
    }
}
