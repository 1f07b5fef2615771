/*
 * Checks the defaults that a sheet business kind receives: the basic initialisation, then the
 * vector completion, which adds one system object kind per geometry. An unsupported kind type is
 * refused with an exception.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map;
using Xunit;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The sheet business kind editor's defaults (006/Map/SheetBusinessKindRule).</summary>
public class SheetBusinessKindRuleTests
{
    [Fact]
    public void A_remote_vector_kind_gets_the_polygon_line_and_point_system_kinds_each_with_its_aspect_and_None_is_refused()
    {
        var kind = new SheetBusinessKind();
        // Runs before the vector completion, which fills in what this initialisation prepared.
        SheetBusinessKindRule.InitializeDefaultValues(kind);
        SheetBusinessKindRule.CompleteWithVectorDefaultValues(kind, SheetBusinessKindType.VectorRemote);

        Assert.Equal(SheetBusinessKindType.VectorRemote, kind.SheetBusinessKindType);
        // The kind is closed: no further object kinds may be added to it.
        Assert.Equal(0, kind.CanAddObjectBusinessKind);
        // The object kinds come in a fixed order, polygon, then line, then point, which the aspect
        // checks below rely on.
        Assert.Equal(new[] { GeometryType.Polygon, GeometryType.LineString, GeometryType.Point }, kind.ObjectBusinessKinds.Select(o => o.GeometryType));
        Assert.All(kind.ObjectBusinessKinds, o => Assert.Equal(1, o.IsSystem));
        // Each object kind receives only the aspect that matches its geometry: surface, line or
        // point.
        Assert.NotNull(kind.ObjectBusinessKinds[0].Aspect.AspectSurface);
        Assert.NotNull(kind.ObjectBusinessKinds[1].Aspect.AspectLine);
        Assert.NotNull(kind.ObjectBusinessKinds[2].Aspect.AspectPoint);

        var other = new SheetBusinessKind();
        SheetBusinessKindRule.InitializeDefaultValues(other);
        // The kind type None cannot be completed and throws an ArgumentException.
        Assert.Throws<ArgumentException>(() => SheetBusinessKindRule.CompleteWithVectorDefaultValues(other, SheetBusinessKindType.None));
    }
}
