using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Linq
{
    public static class EnumerableEx
    {
        /// <summary>
        /// Groups runs of consecutive items with equal keys, unlike GroupBy. For example, keys
        /// A,A,B,A give three groups: A(2), B(1), A(1). It is lazy and enumerates the source once.
        /// </summary>
        public static IEnumerable<IGrouping<TKey, T>> GroupAdjacent<TKey, T>(
                                this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.GroupAdjacent(keySelector,
                                        EqualityComparer<TKey>.Default);
        }

        class Group<TKey, T> : IGrouping<TKey, T>
        {
            private readonly List<T> _items;

            public TKey Key { get; private set; }

            public Group(TKey key, List<T> items)
            {
                this.Key = key;
                _items = items;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return _items.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }

        public static IEnumerable<IGrouping<TKey, T>> GroupAdjacent<TKey, T>(
                       this IEnumerable<T> source,
                       Func<T, TKey> keySelector,
                       IEqualityComparer<TKey> comparer)
        {
            TKey lastKey = default(TKey);
            List<T> items = null;

            foreach (T item in source)
            {
                TKey key = keySelector(item);
                // items is null only before the first element, so the first key always starts a
                // group, even when it equals default(TKey).
                if (items != null)
                {
                    if (!comparer.Equals(lastKey, key))
                    {
                        yield return new Group<TKey, T>(lastKey, items);
                        lastKey = key;
                        items = new List<T>();
                    }
                }
                else
                {
                    lastKey = key;
                    items = new List<T>();
                }
                items.Add(item);
            }

            // An empty source yields no groups. Otherwise the last run is emitted here.
            if (items != null)
            {
                yield return new Group<TKey, T>(lastKey, items);
            }
        }

        /// <summary>
        /// Merges two sequences, each already sorted by the comparer, into one sorted sequence. On
        /// ties the element from b comes first, because an element from a is taken only when it is
        /// strictly smaller.
        /// </summary>
        public static IEnumerable<T> MergeSorted<T>(IEnumerable<T> a, IEnumerable<T> b)
        {
            return MergeSorted(a, b, Comparer<T>.Default);
        }

        public static IEnumerable<T> MergeSorted<T>(this IEnumerable<T> a, IEnumerable<T> b, IComparer<T> comparer)
        {
            using (var en1 = a.GetEnumerator())
            {
                using (var en2 = b.GetEnumerator())
                {
                    var hasValue1 = en1.MoveNext();
                    var hasValue2 = en2.MoveNext();
                    while (hasValue1 || hasValue2)
                    {
                        if (hasValue1)
                        {
                            if (hasValue2)
                            {
                                if (comparer.Compare(en1.Current, en2.Current) < 0)
                                {
                                    yield return en1.Current;
                                    hasValue1 = en1.MoveNext();
                                }
                                else
                                {
                                    yield return en2.Current;
                                    hasValue2 = en2.MoveNext();
                                }
                            }
                            else
                            {
                                // Once one side is exhausted, the rest of the other side is
                                // streamed without further comparisons.
                                do
                                {
                                    yield return en1.Current;
                                } while (en1.MoveNext());
                                hasValue1 = false;
                            }
                        }
                        else
                        {
                            do
                            {
                                yield return en2.Current;
                            } while (en2.MoveNext());
                            hasValue2 = false;
                        }
                    }
                }
            }
        }

    }
}
