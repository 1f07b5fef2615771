using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// A long job run step by step: each <see cref="MoveNext"/> does one step and tells whether another one is left, and
    /// <see cref="Position"/> gives how far the job is, from 0 to 1 (a wait dialog shows it).
    /// </summary>
    public abstract class Progressable
    {
        /// <summary>How far the job is, from 0 (nothing done) to 1 (all done).</summary>
        public double Position { get; protected set; }

        /// <summary>Does the next step; false once nothing is left to do.</summary>
        public abstract bool MoveNext();

        /// <summary>Runs every step of the job.</summary>
        public static void Run(Progressable progressable)
        {
            while (progressable.MoveNext())
            {
            }
        }

        /// <summary>A job doing <paramref name="action"/> on each item, one item a step.</summary>
        public static Progressable ForEach<T>(IList<T> items, Action<T> action)
        {
            return new ForEachProgressable<T>(() => items, action);
        }

        /// <summary>A job doing <paramref name="action"/> on each item of the list <paramref name="items"/> gives when the
        /// job starts (the list may be filled by the jobs run before), one item a step.</summary>
        public static Progressable ForEach<T>(Func<IList<T>> items, Action<T> action)
        {
            return new ForEachProgressable<T>(items, action);
        }

        /// <summary>This job followed by <paramref name="next"/>, run once when this job has done its last step (it reads
        /// what the job made).</summary>
        public Progressable Then(System.Action next)
        {
            return new ThenProgressable(this, next);
        }

        /// <summary>A job run to its end, then an action.</summary>
        private sealed class ThenProgressable : Progressable
        {
            private readonly Progressable _first;
            private System.Action _next;
            private bool _firstDone;

            public ThenProgressable(Progressable first, System.Action next)
            {
                _first = first;
                _next = next;
            }

            public override bool MoveNext()
            {
                if (!_firstDone)
                {
                    bool more = _first.MoveNext();
                    Position = _first.Position;
                    if (more)
                    {
                        return true;
                    }

                    _firstDone = true;
                }

                // The action runs once: a later step finds it done.
                System.Action next = _next;
                _next = null;
                next?.Invoke();

                Position = 1d;
                return false;
            }
        }

        /// <summary>A job doing an action on each item of a list, one item a step.</summary>
        private sealed class ForEachProgressable<T> : Progressable
        {
            private readonly Func<IList<T>> _getItems;
            private readonly Action<T> _action;
            private IList<T> _items;
            private int _nextIndex;

            public ForEachProgressable(Func<IList<T>> getItems, Action<T> action)
            {
                _getItems = getItems;
                _action = action;
            }

            public override bool MoveNext()
            {
                if (_items == null)
                {
                    _items = _getItems() ?? new List<T>();
                }

                if (_nextIndex >= _items.Count)
                {
                    Position = 1d;
                    return false;
                }

                _action(_items[_nextIndex]);
                _nextIndex++;
                Position = (double)_nextIndex / _items.Count;
                return _nextIndex < _items.Count;
            }
        }
    }
}
