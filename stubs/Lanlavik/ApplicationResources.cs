// Stand-in for the maker's framework class Lanlavik.ApplicationResources: looks up the application's texts by key.
// The resource files of the product are not in the checkout: texts are whatever is registered through Register;
// a key with no text is answered by the key itself (no text is written in place of the missing resources).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lanlavik
{
    public class ApplicationResources : Lanlavik.Resources.ResourceHelper
    {
        private readonly ConcurrentDictionary<string, string> texts = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> aliases = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> assemblies = new ConcurrentDictionary<string, string>();

        public static ApplicationResources Instance { get; } = new ApplicationResources();

        /// <summary>Registers the text of a key (loaded from the product's resources by the host).</summary>
        public void Register(string key, string text) => texts[key] = text;

        /// <summary>Registers the resources of an assembly under their namespace (the product's resource assemblies are not in
        /// the checkout: kept for the host, which registers their texts through Register).</summary>
        public void RegisterAssembly(string assemblyFileName, string resourceNamespace) => assemblies[assemblyFileName] = resourceNamespace;

        /// <summary>Registers the value of a resource alias (for example "Activity").</summary>
        public void RegisterAlias(string alias, string value) => aliases[alias] = value;

        /// <summary>The text of the key in the given language (the product's resource files are not in the checkout: the text registered for the key).</summary>
        public string GetStringByLanguage(string key, System.Globalization.CultureInfo language) => GetString(key);

        public override string GetString(string key)
        {
            return key != null && texts.TryGetValue(key, out string text) ? text : key;
        }

        public string GetString(string key, params object[] args)
        {
            // Called through the base: in this class the params overload itself would be chosen for GetString(key).
            string text = ((Lanlavik.Resources.ResourceHelper)this).GetString(key);
            if (args == null || args.Length == 0 || text == null)
                return text;

            return string.Format(CultureInfo.CurrentCulture, text, args);
        }

        /// <summary>The resource id with each %Alias% placeholder replaced by the alias' value; a placeholder whose alias has
        /// no value is dropped with the dot before it ("IconeSeed.%Activity%" gives "IconeSeed").</summary>
        public string ConvertIdWithResourcesAlias(string id)
        {
            if (id == null)
                return null;
            return Regex.Replace(id, @"(\.?)%(\w+)%", match =>
            {
                string value = GetResourcesAliasValue(match.Groups[2].Value);
                return string.IsNullOrEmpty(value) ? string.Empty : match.Groups[1].Value + value;
            });
        }

        /// <summary>The value of a resource alias, or null when none is registered.</summary>
        public string GetResourcesAliasValue(string alias)
        {
            return alias != null && aliases.TryGetValue(alias, out string value) ? value : null;
        }
    }
}
