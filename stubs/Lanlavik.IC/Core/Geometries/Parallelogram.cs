// Stand-in for Lanlavik.IC.Core.Geometries.Parallelogram: a four-sided map shape with parallel opposite sides (a print zone is one).
namespace Lanlavik.IC.Core.Geometries
{
    public class Parallelogram
    {
    }
}
