/*
 * A List of RiskPhrase that has only the parameterless constructor.
 */
namespace Lanlavik.PV.Common.Supply
{
    public class RiskPhraseCollection : System.Collections.Generic.List<RiskPhrase>
    {
    }
}
