/*
 * Tests FarmLaborRule. The static InitializeDefaultValues fills in a new farm labor, and
 * CheckRequiredFields adds violations to a BusinessResult that the caller supplies. Those
 * violations are nested under the child Description and ThirdDescription objects rather than on
 * the farm labor itself.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor;
using Xunit;
using FarmLaborEntity = Lanlavik.PV.Common.Third.FarmLabor.FarmLabor;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The farm labor rules (006/Third): a new farm labor, then its required fields.</summary>
public class FarmLaborRulesTests
{
    [Fact]
    public void A_new_farm_labor_is_an_adviser_of_its_group_and_passes_once_named()
    {
        var farmGroupId = Guid.NewGuid();
        var farmLabor = new FarmLaborEntity();
        // A NotSpecified kind becomes Adviser, and the group id and country code are copied onto
        // the descriptions.
        FarmLaborRule.InitializeDefaultValues(farmLabor, farmGroupId, FarmLaborKinds.NotSpecified, "FR");

        Assert.Equal(FarmLaborKinds.Adviser, farmLabor.Description.FarmLaborKind);
        Assert.Equal(farmGroupId, farmLabor.Description.FarmGroupId);
        Assert.Equal("FR", farmLabor.ThirdDescription.PostalAddress.CountryCodeISO);

        farmLabor.ThirdDescription.Name = "Martin";
        var result = new BusinessResult();
        // With the Farm resource kind and a name set, no violation of any level is added.
        new FarmLaborRule().CheckRequiredFields(farmLabor, FarmGroupResourceKind.Farm, result);
        Assert.False(result.HasViolations());
    }

    [Fact]
    public void Missing_fields_are_set_on_the_descriptions_and_name_the_farm_group_kind()
    {
        // This case sets an attached user and no email, and expects an Email violation alongside
        // the blank name.
        var farmLabor = new FarmLaborEntity { AttachedUser = new PVUser() };
        farmLabor.ThirdDescription.Name = "  ";
        var result = new BusinessResult();

        new FarmLaborRule().CheckRequiredFields(farmLabor, FarmGroupResourceKind.Company, result);

        // The path runs from the entity to its Description property, then to that child entity and
        // its properties.
        var description = result.EntitiesRef[farmLabor].PropertiesRef["Description"].EntityChildRef[farmLabor.Description];
        Assert.Equal(new[] { "FarmLaborKind", "FarmGroupId" }, description.PropertiesRef.Select(p => p.PropertyName));
        // The Company resource kind chooses the company-specific message for the missing group.
        Assert.Equal("Core.Third.FarmLabor.Message.FarmLaborCompanyRequired", description.PropertiesRef["FarmGroupId"].Violations.Single().Message);
        var third = result.EntitiesRef[farmLabor].PropertiesRef["ThirdDescription"].EntityChildRef[farmLabor.ThirdDescription];
        Assert.Equal(new[] { "Name", "Email" }, third.PropertiesRef.Select(p => p.PropertyName));
        // Four errors in total: kind, group, name and email.
        Assert.Equal(4, result.AllErrors().Count);
    }
}
