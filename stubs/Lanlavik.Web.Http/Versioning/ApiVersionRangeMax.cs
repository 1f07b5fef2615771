// Stand-in for the maker's framework enum Lanlavik.Web.Http.Versioning.ApiVersionRangeMax: the upper end of a version range.
namespace Lanlavik.Web.Http.Versioning
{
    public enum ApiVersionRangeMax
    {
        /// <summary>No upper end: every later version.</summary>
        MaxX
    }
}
