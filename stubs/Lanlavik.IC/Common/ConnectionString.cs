// Stand-in for the maker's framework class Lanlavik.IC.Common.ConnectionString: an immutable list of "Key=Value;" pairs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.IC.Common
{
    /// <summary>
    /// Parsed "Key=Value;Key=Value" text. A value holding ';', '=', quotes or outer spaces is written between
    /// double quotes, a double quote inside it doubled (as ConnectionStringBuilder writes it). Keys keep their
    /// order and are matched without regard to case. Two connection strings are equal when their text is.
    /// </summary>
    public sealed class ConnectionString : IEnumerable<ConnectionString.KeyValue>, IEquatable<ConnectionString>
    {
        private readonly List<KeyValue> _items;
        private readonly string _text;

        public ConnectionString(string connectionString)
        {
            _items = Parse(connectionString ?? string.Empty);
            _text = Format(_items);
        }

        internal ConnectionString(IEnumerable<KeyValue> items)
        {
            _items = items.ToList();
            _text = Format(_items);
        }

        /// <summary>The value of a key; throws KeyNotFoundException when the key is missing.</summary>
        public string this[string key] => (TryGetValue(key) ?? throw new KeyNotFoundException("Connection string has no key '" + key + "'.")).Value;

        /// <summary>The pair of a key, or null when the key is missing.</summary>
        public KeyValue TryGetValue(string key) => _items.FirstOrDefault(item => string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<KeyValue> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => _text;

        public bool Equals(ConnectionString other) => other != null && string.Equals(_text, other._text, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConnectionString);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(_text);

        internal static string Format(IEnumerable<KeyValue> items)
        {
            var sb = new StringBuilder();
            foreach (KeyValue item in items)
            {
                string value = item.Value ?? string.Empty;
                bool quote = value.IndexOfAny(new[] { ';', '=', '"', '\'' }) >= 0 || value.Trim().Length != value.Length;
                sb.Append(item.Key).Append('=');
                sb.Append(quote ? "\"" + value.Replace("\"", "\"\"") + "\"" : value);
                sb.Append(';');
            }
            return sb.ToString();
        }

        private static List<KeyValue> Parse(string text)
        {
            var items = new List<KeyValue>();
            int i = 0;
            while (i < text.Length)
            {
                int eq = text.IndexOf('=', i);
                if (eq < 0)
                {
                    if (text.Substring(i).Trim().Length > 0)
                    {
                        throw new FormatException("Connection string pair without '=' at " + i + ".");
                    }
                    break;
                }
                string key = text.Substring(i, eq - i).Trim();
                i = eq + 1;
                while (i < text.Length && text[i] == ' ')
                {
                    i++;
                }
                string value;
                if (i < text.Length && (text[i] == '"' || text[i] == '\''))
                {
                    char q = text[i++];
                    var sb = new StringBuilder();
                    while (true)
                    {
                        if (i >= text.Length)
                        {
                            throw new FormatException("Unterminated quoted value of key '" + key + "'.");
                        }
                        if (text[i] == q)
                        {
                            if (i + 1 < text.Length && text[i + 1] == q)
                            {
                                sb.Append(q);
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    value = sb.ToString();
                    int semi = text.IndexOf(';', i);
                    i = semi < 0 ? text.Length : semi + 1;
                }
                else
                {
                    int semi = text.IndexOf(';', i);
                    value = (semi < 0 ? text.Substring(i) : text.Substring(i, semi - i)).Trim();
                    i = semi < 0 ? text.Length : semi + 1;
                }
                if (key.Length > 0)
                {
                    items.RemoveAll(item => string.Equals(item.Key, key, StringComparison.OrdinalIgnoreCase));
                    items.Add(new KeyValue(key, value));
                }
            }
            return items;
        }

        /// <summary>One pair of a connection string.</summary>
        public sealed class KeyValue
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
