/*
 * A List<ActiveSubstance>, written with full type names instead of a using directive, whose only
 * additions are two constructors, empty or copying.
 */
namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    public class ActiveSubstanceCollection : System.Collections.Generic.List<ActiveSubstance>
    {
        public ActiveSubstanceCollection()
        {
        }

        /// <summary>A collection holding the items given.</summary>
        public ActiveSubstanceCollection(System.Collections.Generic.IEnumerable<ActiveSubstance> items)
            : base(items)
        {
        }
    }
}
