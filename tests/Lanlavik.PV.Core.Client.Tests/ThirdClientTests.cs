using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Third;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ThirdClientTests
{
    [Fact]
    public void ThirdKind_ARoleTickedOnOneThird_IsListedOnceForIt_WhateverTheOtherThirdsOpen()
    {
        var other = new ThirdKindView { Entity = new ThirdKind { IsSupplier = true } };
        var kind = new ThirdKindView { Entity = new ThirdKind() };

        kind.IsClient = true;

        Assert.Equal(new[] { ThirdKinds.Client }, kind.SelectedThirdKinds);
        Assert.Equal(new[] { ThirdKinds.Supplier }, other.SelectedThirdKinds);
    }
}
