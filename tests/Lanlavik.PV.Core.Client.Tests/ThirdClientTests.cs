/*
 * Tests of third-party client rows and the user provider. Each row must keep its own state, and a
 * failed user directory load must reach the result of the search.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm.InputFarm.Cuaderno;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ThirdClientTests
{
    [Fact]
    public void ThirdKind_ARoleTickedOnOneThird_IsListedOnceForIt_WhateverTheOtherThirdsOpen()
    {
        var other = new ThirdKindView { Entity = new ThirdKind { IsSupplier = true } };
        var kind = new ThirdKindView { Entity = new ThirdKind() };

        // other already has Supplier ticked. kind must list only Client and other only Supplier,
        // so the selection is held per row.
        kind.IsClient = true;

        Assert.Equal(new[] { ThirdKinds.Client }, kind.SelectedThirdKinds);
        Assert.Equal(new[] { ThirdKinds.Supplier }, other.SelectedThirdKinds);
    }

    [Fact]
    public void Users_WhenTheDirectoryCannotBeRead_TheSearchGetsItsError()
    {
        var (contract, fake) = ServiceFake<ILoadCommonService>.Create();
        // The failure goes back through args[1], with a null return.
        fake.Answer(nameof(ILoadCommonService.LoadUsers), args =>
        {
            var failed = new BusinessResult();
            failed.AddError(1, "The user directory cannot be read.");
            args[1] = failed;
            return null;
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new UserDataProvider();

        // The filter values are arbitrary; the result must carry the service's message, and the
        // users must be null.
        IEnumerable<PVUser> users = provider.GetEntities(new UserFilter { FirstName = "Jean", LastName = "Martin" }, out BusinessResult result);

        Assert.False(result.IsSuccess);
        Assert.Equal("The user directory cannot be read.", result.GetAllViolationMessages());
        Assert.Null(users);
    }

    [Fact]
    public void PreventiveMeasure_ChangedOnOneRow_ClearsTheEfficiencyOfThatRowOnly()
    {
        // Both rows start at measure 1 with efficiency 2. The cast to short? below matches the
        // type of the property.
        var other = new PreventiveMeasureInfoView { Entity = new PreventiveMeasureInfo { PreventiveMeasureId = 1, MeasureEfficiencyId = 2 } };
        var row = new PreventiveMeasureInfoView { Entity = new PreventiveMeasureInfo { PreventiveMeasureId = 1, MeasureEfficiencyId = 2 } };

        row.PreventiveMeasureId = 3;

        Assert.Null(row.MeasureEfficiencyId);
        Assert.Equal((short?)2, other.MeasureEfficiencyId);
    }
}
