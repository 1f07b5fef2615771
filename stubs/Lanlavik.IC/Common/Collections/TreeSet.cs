// Stand-in for the maker's framework class Lanlavik.IC.Common.Collections.TreeSet<T>: an immutable sorted set; Add gives a
// new set, and two sets of the same items are equal (== compares the items). Sets are shared: Add and Intersect give the
// one instance of each distinct set, so that sets of the same items are the same object too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Lanlavik.IC.Common.Collections
{
    public sealed class TreeSet<T> : IEnumerable<T>, IEquatable<TreeSet<T>>
    {
        private readonly ImmutableSortedSet<T> _items;

        // Declared before Empty, which it holds (static fields are set in the order they are written).
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<TreeSet<T>, TreeSet<T>> _shared = new System.Collections.Concurrent.ConcurrentDictionary<TreeSet<T>, TreeSet<T>>();

        /// <summary>The empty set.</summary>
        public static readonly TreeSet<T> Empty = Shared(new TreeSet<T>(ImmutableSortedSet<T>.Empty));

        /// <summary>The one instance of the set of those items.</summary>
        private static TreeSet<T> Shared(TreeSet<T> set) => _shared.GetOrAdd(set, set);

        private TreeSet(ImmutableSortedSet<T> items)
        {
            _items = items;
        }

        public int Count => _items.Count;

        /// <summary>The set with the item added (this set is not changed).</summary>
        public TreeSet<T> Add(T item) => Shared(new TreeSet<T>(_items.Add(item)));

        public bool Contains(T item) => _items.Contains(item);

        /// <summary>The items of the set, in order.</summary>
        public IEnumerable<T> Items => _items;

        /// <summary>The set of the items both sets hold (neither set is changed).</summary>
        public TreeSet<T> Intersect(TreeSet<T> other) => Shared(new TreeSet<T>(_items.Intersect(other._items)));

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(TreeSet<T> other) => other is not null && _items.SetEquals(other._items);

        public override bool Equals(object obj) => obj is TreeSet<T> other && Equals(other);

        public override int GetHashCode() => _items.Aggregate(Count, (hash, item) => HashCode.Combine(hash, item));

        public static bool operator ==(TreeSet<T> left, TreeSet<T> right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(TreeSet<T> left, TreeSet<T> right) => !(left == right);
    }
}
