// Stand-in for the maker's framework class Lanlavik.IC.Common.ConnectionStringBuilder: collects pairs, then makes a ConnectionString.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Common
{
    /// <summary>Pairs gathered in order; a key added again replaces the earlier value.</summary>
    public class ConnectionStringBuilder
    {
        private readonly List<KeyValue> _items = new List<KeyValue>();

        public ConnectionStringBuilder()
        {
        }

        public ConnectionStringBuilder(IEnumerable<KeyValue> items)
        {
            AddRange(items);
        }

        /// <summary>A builder holding the pairs of that connection string.</summary>
        public ConnectionStringBuilder(string connectionString)
        {
            AddRange(new ConnectionString(connectionString).Select(item => new KeyValue(item.Key, item.Value)));
        }

        public bool ContainsKey(string key) => _items.Any(item => string.Equals(item.Key, key, System.StringComparison.OrdinalIgnoreCase));

        /// <summary>The value of the key (throws when the builder has none); setting it replaces the value the key had.</summary>
        public string this[string key]
        {
            get => (_items.FirstOrDefault(item => string.Equals(item.Key, key, System.StringComparison.OrdinalIgnoreCase)) ?? throw new KeyNotFoundException("Connection string has no key '" + key + "'.")).Value;
            set => Add(key, value);
        }

        public void AddRange(IEnumerable<KeyValue> items)
        {
            foreach (KeyValue item in items)
            {
                _items.RemoveAll(existing => string.Equals(existing.Key, item.Key, System.StringComparison.OrdinalIgnoreCase));
                _items.Add(item);
            }
        }

        /// <summary>Sets a key (replacing the value it had) and returns the builder, so that calls chain.</summary>
        public ConnectionStringBuilder Add(string key, string value)
        {
            AddRange(new[] { new KeyValue(key, value) });
            return this;
        }

        public ConnectionString ToConnectionString() => new ConnectionString(_items.Select(item => new ConnectionString.KeyValue(item.Key, item.Value)));

        /// <summary>One pair to add.</summary>
        public class KeyValue
        {
            public KeyValue(string key, string value)
            {
                Key = key;
                Value = value;
            }

            public string Key { get; }

            public string Value { get; }
        }
    }
}
