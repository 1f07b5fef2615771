/*
 * A List of SafetyPhrase that starts empty or copies a given sequence of phrases, keeping their
 * order.
 */
namespace Lanlavik.PV.Common.Supply
{
    /// <summary>The safety phrases of a supply.</summary>
    public class SafetyPhraseCollection : System.Collections.Generic.List<SafetyPhrase>
    {
        public SafetyPhraseCollection()
        {
        }

        public SafetyPhraseCollection(System.Collections.Generic.IEnumerable<SafetyPhrase> phrases) : base(phrases)
        {
        }
    }
}
