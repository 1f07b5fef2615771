/*
 * A List of Toxicity that has only the parameterless constructor.
 */
namespace Lanlavik.PV.Common.Supply
{
    public class ToxicityCollection : System.Collections.Generic.List<Toxicity>
    {
    }
}
