/*
 * Declares an empty class holding no data and defining no behavior.
 */
namespace Lanlavik.PV.Core.Right.APISecret
{
    public class DummyEntity 
    { 

    }
}
