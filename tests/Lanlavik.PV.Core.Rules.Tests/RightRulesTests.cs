/*
 * Checks the rules for users, roles, the initialisation of a farm's labor third, and the Spotifarm
 * password and email checks. Each test starts a rule on fresh entities, then inspects the defaults
 * it set or the message keys and property names it reports. The user test relies on order: the
 * roles must be set by the initialisation before the role-required check can pass.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Core.Initialization;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Spotifarm;
using Xunit;
using DirectoryUser = Lanlavik.Progiciel.Data.Domain.User;
using PVUser = Lanlavik.PV.Common.Third.PVUser;
using ThirdEntity = Lanlavik.PV.Common.Third.Third;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>Rules of users, roles and thirds' initialisation (006/Right, Initialization) and the Spotifarm account checks.</summary>
public class RightRulesTests
{
    /// <summary>
    /// Flattens a result into its message keys so that a test can compare them as one array.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).ToArray();

    [Fact]
    public void A_user_made_for_a_third_takes_its_names_a_default_login_and_the_non_system_roles()
    {
        var third = new ThirdEntity();
        // Both the first name and the name contain a space, which shows how the login is formed
        // from them.
        third.ThirdDescription.FirstName = "Anne Marie";
        third.ThirdDescription.Name = "Du Pont";
        third.ThirdDescription.Email = "anne@farm.example";
        var system = new Role { Id = Guid.NewGuid(), IsSystem = 1, UserRoleKindCode = UserRoleKinds.ThirdFarm };
        var chosen = new Role { Id = Guid.NewGuid(), IsSystem = 0, UserRoleKindCode = UserRoleKinds.ThirdFarm };
        var user = new PVUser();

        // Passes the password, the candidate roles and the domain id; the user takes all of them.
        new UserRule().InitializeDefaultValues(user, third, "secret", new List<Role> { system, chosen }, 7);

        // The login is the first name and the name, lowercased and with their spaces removed,
        // joined by a dot.
        Assert.Equal(("annemarie.dupont", "Anne Marie", "Du Pont", "anne@farm.example", "secret", 7), (user.Login, user.FirstName, user.LastName, user.Email, user.Password, user.Domain.Id));
        Assert.Equal(UserRoleKinds.ThirdFarm, user.UserRoleKind);
        // Both roles are kept in order, but only the non-system one is marked as affected (1); the
        // system role stays at 0.
        Assert.Equal(new short[] { 0, 1 }, user.Roles.Select(r => r.IsAffected).ToArray());

        var none = new BusinessResult();
        // One affected role is enough for the check to report nothing.
        new UserRule().CheckRoleRequired(user, none);
        Assert.Empty(Keys(none));

        // Clearing every role's affected flag makes the check report a single violation, filed
        // under the property Roles.
        user.Roles.ForEach(r => r.IsAffected = 0);
        var missing = new BusinessResult();
        new UserRule().CheckRoleRequired(user, missing);
        Assert.Equal(new[] { "Core.Third.Message.UserRoleRequired" }, Keys(missing));
        Assert.Equal("Roles", missing.AllViolations().Single().PropertyName);
    }

    [Fact]
    public void A_role_needs_a_name_once_trimmed_and_keeps_its_kind_while_thirds_hold_it()
    {
        var role = new Role();
        var rule = new RoleRule();
        // A new role defaults to the ThirdFarm kind, to a non-system role (0) and to an empty
        // comment.
        rule.InitializeDefaultValues(role);
        Assert.Equal((UserRoleKinds.ThirdFarm, (short)0, string.Empty), (role.UserRoleKindCode, role.IsSystem, role.Comment));

        // A name made only of spaces counts as missing once it is trimmed.
        role.Name = "   ";
        var result = new BusinessResult();
        rule.CheckNameRequired(role, result);
        // With no third holding the role, the kind-change check adds nothing, so only the name
        // error remains.
        rule.CheckRoleKindChange(role, result);
        Assert.Equal(new[] { "Core.Right.Message.RoleNameRequiredError" }, Keys(result));

        // Once one third holds the role, the kind-change check fails even though the kind itself
        // was not altered here.
        role.ThirdUsers.Add(new ThirdUser { ThirdId = Guid.NewGuid() });
        var held = new BusinessResult();
        rule.CheckRoleKindChange(role, held);
        Assert.Equal(new[] { "Core.Right.Message.RoleKindChangingError" }, Keys(held));
    }

    [Fact]
    public void A_third_initialised_for_a_directory_user_is_attached_to_a_copy_of_that_user()
    {
        var user = new DirectoryUser { Id = Guid.NewGuid(), Login = "jdoe", FirstName = "John", LastName = "Doe", Email = "j@farm.example" };

        // The labor third comes back through the out parameter, built for this directory user.
        new InitializationRule().InitializeThirdDefaultData(out CompanyLabor labor, user, "FR", new BusinessResult());

        // The new labor third is given a non-empty id.
        Assert.NotEqual(Guid.Empty, labor.Id);
        // The attached user carries the directory user's id, login and last name.
        Assert.Equal((user.Id, "jdoe", "Doe"), (labor.AttachedUser.Id, labor.AttachedUser.Login, labor.AttachedUser.LastName));

        // Without a directory user, no user is attached.
        new InitializationRule().InitializeThirdDefaultData(out CompanyLabor alone, null, "FR", new BusinessResult());
        Assert.Null(alone.AttachedUser);
    }

    [Theory]
    [InlineData("Abcdefg1", true)]
    [InlineData("abcdefg1", false)]
    [InlineData("Ab1!", false)]
    public void A_Spotifarm_password_needs_eight_characters_of_three_kinds(string password, bool valid)
    {
        Assert.Equal(valid, SpotifarmRule.IsPasswordValid(password));
    }

    [Fact]
    public void A_Spotifarm_email_must_be_present_and_well_formed()
    {
        Assert.True(SpotifarmRule.IsEmailValid("grower@farm.example"));
        // Without an at sign the address is refused.
        Assert.False(SpotifarmRule.IsEmailValid("grower.farm.example"));
        // An empty string is refused as missing.
        Assert.False(SpotifarmRule.IsEmailValid(string.Empty));
    }
}
