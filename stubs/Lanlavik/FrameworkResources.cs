// Stand-in for the maker's framework class Lanlavik.FrameworkResources: looks up the framework's own texts by key.
// The framework's resource files are not in the checkout: texts are whatever is registered; a key with no text is
// answered by the key itself.
using System.Collections.Concurrent;

namespace Lanlavik
{
    public class FrameworkResources
    {
        private readonly ConcurrentDictionary<string, string> _texts = new ConcurrentDictionary<string, string>();

        public static FrameworkResources Instance { get; } = new FrameworkResources();

        public void Register(string key, string text) => _texts[key] = text;

        public string GetString(string key)
        {
            return key != null && _texts.TryGetValue(key, out string text) ? text : key;
        }

        /// <summary>The text of a key in a language (the texts registered here are not kept per language).</summary>
        public string GetStringByLanguage(string key, System.Globalization.CultureInfo culture)
        {
            return GetString(key);
        }

        /// <summary>The text of a key, formatted with the values given.</summary>
        public string GetString(string key, params object[] args)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, GetString(key), args);
        }
    }
}
