/*
 * Exercises the rights helpers. ComputedFunctionHelper derives computed functions from a list of
 * granted FunctionPV rights, and the FunctionManagerHelper extension methods read one function's
 * right, level and flags from such a list. Granted appends the user, country and tasks entries to
 * every list. Compute calls GetComputedFunctions with one fixed customer kind, configuration,
 * mobility mode and empty activity set. ComputeFunctionsWithSettingMode returns the settings
 * functions for a level on their own.
 */
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;
using Xunit;

namespace Lanlavik.PV.Common.Tests;

/// <summary>The rights job: functions computed from a set of granted rights, and the checks they rest on.</summary>
public class ComputedFunctionHelperTests
{
    /// <summary>
    /// Builds one granted right of kind Display. With modification and addFromReferential left at
    /// 0, the level stays exactly as given.
    /// </summary>
    private static FunctionPV Right(string id, RightType type, int modification = 0, int addFromReferential = 0) =>
        new() { Id = id, RightType = type, Modification = modification, AddFromReferential = addFromReferential, RightKind = RightKinds.Display };

    /// <summary>
    /// Profile readers such as GetUserKind throw when their function is missing, as the empty-list
    /// case below shows. These entries give every list a user kind, a metric unit system with a
    /// managed country, and the available tasks.
    /// </summary>
    private static List<FunctionPV> Granted(params FunctionPV[] rights)
    {
        List<FunctionPV> functions = rights.ToList();
        functions.Add(new UserInfoFunction { UserKind = UserKind.User });
        functions.Add(new CountryInfoFunction { UnitSystemKind = UnitSystemKind.Metric, ManagedCountryId = 1 });
        functions.Add(new AvailableTasksPVFunctionPV());
        return functions;
    }

    /// <summary>
    /// Every case goes through the same arguments, so the results differ only by the granted list.
    /// </summary>
    private static List<FunctionPV> Compute(List<FunctionPV> functions) =>
        ComputedFunctionHelper.GetComputedFunctions(functions, CustomerKind.FarmOrGroup, ConfigurationType.Customer, OrganismMobilityMode.Online, new ActivityCollection());

    [Fact]
    public void GetComputedFunctions_derives_each_function_from_the_granted_rights()
    {
        List<FunctionPV> computed = Compute(Granted(Right("45", RightType.Write), Right("111", RightType.Read)));

        // 10221 cascades on 45/43: creation on 45 gives creation; 10222 on 111/112: read gives consultation.
        Assert.True(computed.GetFunction("10221").IsRightTypeCreation());
        Assert.True(computed.GetFunction("10222").IsRightTypeConsultation());
        // No right on 19 or 150: the calculated right 10556 is None.
        Assert.True(computed.GetFunction("10556").IsRightTypeNone());
        // The 14 setting-mode functions close the list.
        Assert.Equal(FunctionManagerConstants.C_ClientSettings, computed[computed.Count - 14].Id);
    }

    [Theory]
    [InlineData(RightType.Write, 0, true, false, false)]
    [InlineData(RightType.Write, 1, false, true, false)]
    [InlineData(RightType.Read, 0, false, false, true)]
    public void The_10221_cascade_goes_creation_modification_consultation(RightType type, int modification, bool creation, bool modif, bool consultation)
    {
        // Creation needs Write with Modification 0. Write with Modification 1 gives modification
        // instead, and Read gives consultation, as the three rows show.
        FunctionPV f10221 = Compute(Granted(Right("43", type, modification))).GetFunction("10221");

        Assert.Equal(creation, f10221.IsRightTypeCreation());
        Assert.Equal(modif, f10221.IsRightTypeModification());
        Assert.Equal(consultation, f10221.IsRightTypeConsultation());
    }

    [Fact]
    public void A_countersigning_right_gives_an_action_right_on_the_linked_concept()
    {
        // A countersigning right and a secondary countersigning right each produce a
        // C_LinkedConcept_ function named after their id.
        FunctionPV countersigned = new() { Id = "42", RightType = RightType.Countersigning, RightKind = RightKinds.Countersigning };
        FunctionPV secondary = new() { Id = "43", RightType = RightType.Read, RightKind = RightKinds.SecondaryCountersigning };

        List<FunctionPV> computed = Compute(Granted(countersigned, secondary));

        FunctionPV linked = computed.GetFunction("C_LinkedConcept_42");
        // Countersigning becomes Action with Modification 1, while the secondary right keeps its
        // Read level.
        Assert.Equal(RightType.Action, linked.RightType);
        Assert.Equal(1, linked.Modification);
        Assert.Equal(RightType.Read, computed.GetFunction("C_LinkedConcept_43").RightType);
    }

    [Fact]
    public void Null_functions_are_refused()
    {
        // Both entry points check their list first and throw ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => Compute(null!));
        Assert.Throws<ArgumentNullException>(() => ComputedFunctionHelper.ComputeFunctionsWithSettingMode(null!, CustomerKind.Client, PVContextLevel.Global, ConfigurationType.Customer));
    }

    [Fact]
    public void The_settings_rights_depend_on_the_settings_level()
    {
        // Write on 118 opens the client settings at the organism level only.
        List<FunctionPV> functions = Granted(Right(FunctionManagerConstants.C_118, RightType.Write));

        // Only the settings functions come back: 14 entries, the same count that closes the
        // computed list above.
        List<FunctionPV> organism = ComputedFunctionHelper.ComputeFunctionsWithSettingMode(functions, CustomerKind.Organism, PVContextLevel.Organism, ConfigurationType.Organism);
        List<FunctionPV> global = ComputedFunctionHelper.ComputeFunctionsWithSettingMode(functions, CustomerKind.Organism, PVContextLevel.Global, ConfigurationType.Organism);

        Assert.Equal(14, organism.Count);
        Assert.False(organism.GetFunction(FunctionManagerConstants.C_ClientSettings).IsRightTypeNone());
        // With the same granted list at Global level, the client settings function is present but
        // at None.
        Assert.True(global.GetFunction(FunctionManagerConstants.C_ClientSettings).IsRightTypeNone());
    }
}

/// <summary>
/// Extension methods over a FunctionPV list that read one function's right by id; an id that is
/// absent reads as no right.
/// </summary>
public class FunctionManagerHelperTests
{
    [Fact]
    public void A_third_party_entry_grants_write_and_creation_but_no_consultation()
    {
        // A THIRDPARTY entry alone gives Write with creation on function 4, even though no entry
        // has that id. There is no country entry, so the unit system is Undefined rather than an
        // exception.
        List<FunctionPV> functions = [new FunctionPV { Id = "THIRDPARTY" }];

        Assert.Equal(RightType.Write, functions.GetRightType("4"));
        Assert.True(functions.IsRightTypeCreation("4"));
        Assert.False(functions.IsRightTypeConsultation("4"));
        Assert.False(functions.IsRightTypeNone("4"));
        Assert.Equal(UnitSystemKind.Undefined, functions.GetSolutionUnitSystemKind());
    }

    /// <summary>
    /// Write with Modification 0 is creation. Modification 1 removes creation but keeps logical
    /// deletion. Read with AddFromReferential 1 allows adding from the referential. All is false
    /// even with Write at creation level.
    /// </summary>
    [Theory]
    [InlineData(RightType.Write, 0, 0, RightKind.Creation, true)]
    [InlineData(RightType.Write, 1, 0, RightKind.Creation, false)]
    [InlineData(RightType.Write, 1, 0, RightKind.LogicalDeletion, true)]
    [InlineData(RightType.Read, 0, 1, RightKind.AddFromReferential, true)]
    [InlineData(RightType.Read, 0, 0, RightKind.Consultation, true)]
    [InlineData(RightType.None, 0, 0, RightKind.NoRight, true)]
    [InlineData(RightType.Write, 0, 0, RightKind.All, false)]
    public void HasRight_reads_the_level_and_its_flags(RightType type, int modification, int addFromReferential, RightKind asked, bool expected)
    {
        List<FunctionPV> functions = [new FunctionPV { Id = "4", RightType = type, Modification = modification, AddFromReferential = addFromReferential }];

        Assert.Equal(expected, functions.HasRight("4", asked));
    }

    [Fact]
    public void An_unknown_function_has_no_right_and_profile_readers_need_their_function()
    {
        List<FunctionPV> functions = [];

        // An unknown id answers as NoRight and None, and CloneFunction returns a function at None
        // rather than null.
        Assert.True(functions.HasRight("9", RightKind.NoRight));
        Assert.Equal(RightType.None, functions.GetRightType("9"));
        Assert.Equal(RightType.None, functions.CloneFunction("9").RightType);
        // Readers of profile data throw InvalidOperationException instead of returning a default.
        Assert.Throws<InvalidOperationException>(() => functions.GetSolution());
        Assert.Throws<InvalidOperationException>(() => functions.GetUserKind());
    }

    [Fact]
    public void GetReverseFunctionRightType_toggles_consultation_functions()
    {
        List<FunctionPV> functions =
        [
            new FunctionPV { Id = "1", RightType = RightType.Read, RightKind = RightKinds.Display },
            new FunctionPV { Id = "2", RightType = RightType.Write, RightKind = RightKinds.Display },
            new FunctionPV { Id = "3", RightType = RightType.Write, RightKind = RightKinds.Internet },
        ];

        // For Display functions, Read and Write are swapped: Read gives Write and Write gives
        // None. The Internet kind is not toggled and keeps Write.
        Assert.Equal(RightType.Write, functions.GetReverseFunctionRightType("1"));
        Assert.Equal(RightType.None, functions.GetReverseFunctionRightType("2"));
        Assert.Equal(RightType.Write, functions.GetReverseFunctionRightType("3"));
    }
}
