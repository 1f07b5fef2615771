/*
 * Exercises business rules through static or newly built rule objects with literal input. These
 * cover ministry TFI queries and the copy of their signed result, thresholds and parameter checks,
 * PAC numbering, CommonRule naming, formatting and conversions, domain language lookup, and user
 * directory validation. The only shared state touched is CultureInfo.CurrentCulture, which the
 * query case changes and restores in finally.
 */
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Tfi;
using Lanlavik.PV.Common.UserDirectory;
using Xunit;

namespace Lanlavik.PV.Common.Tests;

public class TfiTests
{
    /// <summary>
    /// Every call returns a new object, so the fields one case changes never reach another.
    /// </summary>
    private static MinistryWebTfiParam Param() => new()
    {
        YearId = 2026, CropCode = "ZAR", SupplyKindId = 19, SupplyCode = "2090041", TargetCode = "T7",
        Dose = 1.5m, DrenchVolume = 100m, CorrectionFactor = 1m, PhytoUnitKindCode = "VOLUME"
    };

    [Fact]
    public void BuildSignedTfiQuery_builds_the_ministry_query_in_invariant_culture()
    {
        // fr-FR would write 1.5 as 1,5, so building under it shows that the query uses invariant
        // formatting. The previous culture is restored even if the build throws.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        string query;
        try
        {
            query = MinistryWebQueryBuilder.BuildSignedTfiQuery(Param());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        // Decimals appear as 1.5, 100 and 1, without trailing zeros. The VOLUME unit code adds the
        // uniteIdMetier parameter.
        Assert.Equal("https://ecoagri.api.agriculture.gouv.fr/ift/v5/api/ift/traitement/certifie?campagneIdMetier=2026&cultureIdMetier=ZAR"
                     + "&typeTraitementIdMetier=T21&numeroAmmIdMetier=2090041&cibleIdMetier=T7&dose=1.5&volumeDeBouillie=100"
                     + "&facteurDeCorrection=1&uniteIdMetier=U3", query);
    }

    [Theory]
    [InlineData(true, 19, "T1")]
    [InlineData(false, 20, "T22")]
    [InlineData(false, 1, "T22")]
    [InlineData(false, 17, "T23")]
    [InlineData(false, 5, "T24")]
    public void The_treatment_type_follows_seed_treatment_then_supply_kind(bool seed, int supplyKindId, string expected)
    {
        // Seed treatment decides the code first, whatever the supply kind (19 here). Otherwise the
        // supply kind chooses the code, and kinds 20 and 1 share the same one.
        MinistryWebTfiParam param = Param();
        param.IsForSeedTreatment = seed;
        param.SupplyKindId = supplyKindId;
        // A unit code other than VOLUME leaves the unit parameter out entirely.
        param.PhytoUnitKindCode = "OTHER";

        string query = MinistryWebQueryBuilder.BuildSignedTfiQuery(param);

        Assert.Contains("&typeTraitementIdMetier=" + expected + "&", query);
        Assert.DoesNotContain("uniteIdMetier", query);
    }

    [Fact]
    public void CopyWebResult_copies_the_signed_treatment_or_only_the_signature()
    {
        // SegmentCode starts as S0 to show whether the copy touches it.
        GlobalTfi tfi = new() { ActionSupportSupplyTfi = new ActionSupportSupplyTfi { SegmentCode = "S0" } };

        // A result carrying only a signature copies the signature, sets the computed state to 3,
        // and leaves the segment as it was.
        MinistryTfiHelper.CopyWebResult(tfi, new MinistrySignedTfiTreatment { DigitalSignature = "sig1" });
        Assert.Equal(("sig1", 3, "S0"), (tfi.ActionSupportSupplyTfi.DigitalSignature, tfi.ActionSupportSupplyTfi.TfiComputedStateId, tfi.ActionSupportSupplyTfi.SegmentCode));

        // A result with an id and a treatment copies the id, the TFI value, the reference dose and
        // the segment, and leaves the unit code null.
        MinistryTfiHelper.CopyWebResult(tfi, new MinistrySignedTfiTreatment
        {
            Id = "tfi-9", DigitalSignature = "sig2",
            MinistryTfiTreatment = new MinistryTfiTreatment { Tfi = 0.8m, ReferenceDose = 2m, Segment = new MinistryReference { Id = "S1" } }
        });
        Assert.Equal(("tfi-9", 0.8m, 2m, "S1", null), (tfi.ActionSupportSupplyTfi.TfiId, tfi.ActionSupportSupplyTfi.ComputedValue, tfi.ActionSupportSupplyTfi.ReferentialDose, tfi.ActionSupportSupplyTfi.SegmentCode, tfi.ActionSupportSupplyTfi.UnitCode));
    }

    [Fact]
    public void Only_completed_and_lost_actions_are_managed()
    {
        // Completed and Lost are returned in that order; every other status is left out.
        Assert.Equal([(int)ActionStatuses.Completed, (int)ActionStatuses.Lost], MinistryTfiHelper.GetManagedActionStatusIds());
    }
}

public class ThresholdAndParameterTests
{
    [Fact]
    public void GetThresholdConceptValue_is_minus_one_when_no_concept_is_set_on_the_type()
    {
        // The only threshold has concept 1 and value 500. For the type argument string the lookup
        // finds no concept and returns -1, not the value.
        ThresholdCollection thresholds = [new Threshold.Threshold { ThresholdParameters = { ThresholdConceptId = 1 }, Value = 500 }];

        Assert.Equal(-1, ThresholdRule.GetThresholdConceptValue<string>(thresholds));
        Assert.Throws<ArgumentNullException>(() => ThresholdRule.GetThresholdConceptValue<string>(null!));
    }

    [Fact]
    public void CheckNullParameter_refuses_null_empty_and_undefined_values()
    {
        // Null, the empty string, Guid.Empty and the Undefined enum value all count as missing and
        // throw ArgumentNullException; a defined enum value passes.
        Assert.Throws<ArgumentNullException>(() => ParameterHelper.CheckNullParameter(null!, "p"));
        Assert.Throws<ArgumentNullException>(() => ParameterHelper.CheckNullParameter(string.Empty, "p"));
        Assert.Throws<ArgumentNullException>(() => ParameterHelper.CheckNullParameter(Guid.Empty, "p"));
        Assert.Throws<ArgumentNullException>(() => ParameterHelper.CheckNullParameter(UnitSystemKind.Undefined, "p"));
        ParameterHelper.CheckNullParameter(UnitSystemKind.Metric, "p");

        // Both missing throws; one given is enough.
        Assert.Throws<ArgumentNullException>(() => ParameterHelper.CheckNullAllParameters(null!, "a", "", "b"));
        // Arguments alternate between value and name, and the second value, x, is enough to pass.
        ParameterHelper.CheckNullAllParameters(null!, "a", "x", "b");
        // A dictionary with no entries counts as all missing.
        Assert.Throws<ArgumentNullException>(() => ParameterHelper.CheckNullAllParameters(new Dictionary<string, object>()));
    }

    [Fact]
    public void A_ferti_element_stores_its_element_id_under_any_of_its_names()
    {
        // N, P and MG have other names of the same flag; the stored id is the element's whichever name ToString gives.
        Assert.Equal(new[] { "1", "2", "3", "4" },
            new[] { Fertilizing.FertiElements.N, Fertilizing.FertiElements.P, Fertilizing.FertiElements.K, Fertilizing.FertiElements.MG }.Select(e => e.StringValueOf()));
    }
}

public class CommonRulesTests
{
    [Theory]
    [InlineData(new int[0], 1)]
    [InlineData(new[] { 1, 2, 4 }, 3)]
    [InlineData(new[] { 3, 2 }, 1)]
    [InlineData(new[] { 3, 1, 2 }, 4)]
    public void PACNumberCalculate_gives_the_smallest_unused_number(int[] used, int expected)
    {
        // A null is appended to each list and ignored. The result is the first gap counting from
        // 1, or one past the highest number when there is no gap. So {1,2,4} gives 3, {3,1,2}
        // gives 4, and an empty list gives 1.
        Assert.Equal(expected, PACNumberCalculator.PACNumberCalculate(used.Select(n => (int?)n).Append(null)));
    }

    [Fact]
    public void CommonRule_names_formats_and_converts()
    {
        CommonRule rule = new();

        // Names are compared without case: plot takes Plot and Plot 1 is taken, so the next free
        // name is Plot 2.
        Assert.Equal("Plot 2", rule.FindAvailableName("Plot", ["plot", "Plot 1"]));
        // 65 minutes becomes 001:05, with three-digit hours and a trailing space.
        Assert.Equal("001:05 ", rule.ConvertIntInHoursMinutesString(65));
        // A comma decimal separator is accepted, so 12,5 gives 12.5.
        Assert.Equal(12.5m, rule.ConvertStringTo(CSharpType.Decimal, "12,5"));
        // 7.9 converted to INT gives 7, so the fraction is dropped rather than rounded.
        Assert.Equal(7, rule.ConvertStringTo("INT", "7.9", null));
        // Text that is not a boolean throws InvalidCastException.
        Assert.Throws<InvalidCastException>(() => rule.ConvertStringTo("BOOLEAN", "maybe", null));
        // With 2 decimals, the pattern ends in .00 after a grouped integer part.
        Assert.Equal("#,##0.00", CommonRule.GetNumericFormat(4, 2));
        // Decimals within a small tolerance are equal, so 1.00000001 equals 1. Null against a
        // value is never equal.
        Assert.True(CommonRule.AreDecimalsEqual(1.00000001m, 1m));
        Assert.False(CommonRule.AreDecimalsEqual(null, 1m));
    }

    [Fact]
    public void GetListOfEntitiesByBlock_cuts_the_list_in_blocks()
    {
        // A block size of 2 cuts the 5 items into 2, 2 and 1.
        List<List<int>> blocks = new CommonRule().GetListOfEntitiesByBlock<int, List<int>>([1, 2, 3, 4, 5], 2);

        Assert.Equal([[1, 2], [3, 4], [5]], blocks);
        // a last block under half a block's size is kept too
        Assert.Equal([[1, 2, 3, 4], [5]], new CommonRule().GetListOfEntitiesByBlock<int, List<int>>([1, 2, 3, 4, 5], 4));
    }

    [Fact]
    public void PVDomainHelper_gives_language_and_country_of_a_domain()
    {
        // Domain 103 gives nl-BE, and domain 1 gives -.
        Assert.Equal("nl-BE", PVDomainHelper.GetLanguageCountryFromLanlavikDomainId(103));
        Assert.Equal("-", PVDomainHelper.GetLanguageCountryFromLanlavikDomainId(1));
    }
}

public class UserDirectoryRuleTests
{
    [Fact]
    public void CheckUserRequiredFields_sets_violations_on_the_wrong_properties()
    {
        // The empty last name and the login containing a space are both refused.
        User user = new() { LastName = "", FirstName = "Ann", Login = "bad login", Email = "a@b.c" };
        BusinessResult result = new();

        // Violations are recorded per entity in result.EntitiesRef, keyed by the user object. The
        // password "short" draws a violation on ReadablePassword.
        new PVUserDirectoryRule().CheckUserRequiredFields(user, false, result, "short");

        Assert.False(result.IsSuccess);
        EntityRef entity = result.EntitiesRef[user];
        // Only these three properties carry violations; FirstName and Email pass.
        Assert.Equal(["LastName", "Login", "ReadablePassword"], entity.PropertiesRef.Where(p => p.Violations.Count > 0).Select(p => p.PropertyName));
        // No domain: a violation on the result itself.
        Assert.Single(result.Violations);
    }

    [Fact]
    public void CheckUserPasswordConfirmation_needs_the_same_password_twice()
    {
        User user = new();
        BusinessResult result = new();

        // Two different passwords give exactly one violation, of kind WrongPasswordConfirmation.
        PVUserDirectoryRule.CheckUserPasswordConfirmation(user, "secret123", "secret124", result);

        Assert.Equal(Progiciel.Data.FrameworkBusinessErrorKinds.DomainRef.WrongPasswordConfirmation, Assert.Single(result.AllViolations()).ErrorKind);
    }
}
