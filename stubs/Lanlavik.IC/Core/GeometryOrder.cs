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
        NotOrdered
    }
}
