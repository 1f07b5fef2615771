/*
 * Checks the visible-rectangle filter that MapObjectQueryHelper builds. The index 2 is appended to
 * every parameter name, so several rectangles can be bound in one query without their names
 * clashing.
 */
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Map;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The filter of map objects by the visible rectangle: SQL text and its parameters.
public class MapObjectQueryHelperTests
{
    [Fact]
    public void RectangleFilterNamesItsParametersByIndexAndBindsTheBounds()
    {
        string where = MapObjectQueryHelper.GetSqlWhereIsIntersecting("PV.MapObject", 2);
        var parameters = MapObjectQueryHelper.GetRectangleParameters(new Rectangle2d(10, 20, 5, 8), 2)
            .ToDictionary(p => p.ParameterName, p => (double)p.Value);

        // An object is kept unless its bounding box lies wholly left, right, above or below the
        // rectangle.
        Assert.Equal("(NOT ((PV.MapObject.Xmax < @Left2) OR (PV.MapObject.Xmin > @Right2) OR (PV.MapObject.Ymin > @Top2) OR (PV.MapObject.Ymax < @Bottom2)))", where);
        // Rectangle2d(10, 20, 5, 8) gives Left 10 and Bottom 20. Right is 10 + 5 = 15 and Top is
        // 20 + 8 = 28.
        Assert.Equal(new Dictionary<string, double> { ["@Bottom2"] = 20, ["@Top2"] = 28, ["@Left2"] = 10, ["@Right2"] = 15 }, parameters);
    }
}
