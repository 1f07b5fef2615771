// Stand-in for the maker's framework class Lanlavik.ApplicationResources: the product's resource strings by key.
using System.Collections.Concurrent;
using System.Globalization;

namespace Lanlavik
{
    public sealed class ApplicationResources
    {
        private readonly ConcurrentDictionary<string, string> _strings = new ConcurrentDictionary<string, string>();

        public static ApplicationResources Instance { get; } = new ApplicationResources();

        /// <summary>Registers the text of a key (the product's resource files are not in the checkout).</summary>
        public void SetString(string key, string value) => _strings[key] = value;

        /// <summary>The text registered for the key; the key itself when none is.</summary>
        public string GetString(string key) => key != null && _strings.TryGetValue(key, out string value) ? value : key;

        public string GetStringByLanguage(string key, CultureInfo language) => GetString(key);
    }
}
