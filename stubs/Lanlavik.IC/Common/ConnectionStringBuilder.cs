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
