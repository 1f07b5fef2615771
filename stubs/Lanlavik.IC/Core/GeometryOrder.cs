// Stand-in for the maker's framework enum Lanlavik.IC.Core.GeometryOrder: the order a sheet search gives its objects in.
namespace Lanlavik.IC.Core
{
    public enum GeometryOrder
    {
        /// <summary>In the order the objects were added to the sheet.</summary>
        NotOrdered
    }
}
