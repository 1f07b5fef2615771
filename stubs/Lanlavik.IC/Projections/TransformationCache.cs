// Stand-in for the maker's framework class Lanlavik.IC.Projections.TransformationCache: the cache of the coordinate
// transformations between spatial reference systems, one instance shared by a service. The callers of this stand-in
// only hand it on; no transformation is asked of it.
namespace Lanlavik.IC.Projections
{
    public class TransformationCache
    {
    }
}
