// Stand-in for the maker's framework class Lanlavik.IC.Common.Collections.ListEx<T>: a list whose backing array is open
// (Data), so that its first Count items can be handed to code working on arrays in place.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Common.Collections
{
    public class ListEx<T>
    {
        public ListEx(IEnumerable<T> items)
        {
            Data = items.ToArray();
            Count = Data.Length;
        }

        /// <summary>The backing array; its first Count items are the list's.</summary>
        public T[] Data { get; }

        public int Count { get; }

        public T this[int index]
        {
            get => Data[index];
            set => Data[index] = value;
        }
    }
}
