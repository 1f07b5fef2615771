// Stand-in for the maker's framework enum Lanlavik.IC.Core.GeometryOrder: the order a sheet gives its geometries in.
namespace Lanlavik.IC.Core
{
    public enum GeometryOrder
    {
        /// <summary>In the order they were stored (loaded or added).</summary>
        StorageId,
        /// <summary>In the order they are drawn.</summary>
        RenderingList,
        /// <summary>In no order asked for (the stand-in gives the order they were added in).</summary>
        NotOrdered,
        /// <summary>As <see cref="NotOrdered"/>.</summary>
        Arbitrary = NotOrdered,
        /// <summary>The one drawn on top first (the reverse of the drawing order).</summary>
        Top,
        /// <summary>As <see cref="Top"/>.</summary>
        Descending = Top,
        /// <summary>In the order they are drawn (as <see cref="RenderingList"/>).</summary>
        ZOrder = RenderingList,
        ByDrawIndex = RenderingList,
        /// <summary>By id.</summary>
        ById
    }
}
