using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Builds one long job out of steps run in the order they are added: jobs (<see cref="Progressable"/>) and actions, each
    /// with a weight, its share of the whole job's progress. <see cref="Flush"/> gives the job; a wait dialog shows its
    /// position.
    /// </summary>
    public class MakeProgressSequence
    {
        private readonly List<KeyValuePair<Func<Progressable>, int>> _steps = new List<KeyValuePair<Func<Progressable>, int>>();

        /// <summary>Adds a job, weighing <paramref name="weight"/> in the progress.</summary>
        public void Add(Progressable progressable, int weight)
        {
            _steps.Add(new KeyValuePair<Func<Progressable>, int>(() => progressable, weight));
        }

        /// <summary>Adds an action, done in one step, weighing <paramref name="weight"/> in the progress (nothing by default).</summary>
        public void Add(System.Action action, int weight = 0)
        {
            _steps.Add(new KeyValuePair<Func<Progressable>, int>(() => new ActionProgressable(action), weight));
        }

        /// <summary>The job running every step added so far, in order; the sequence is empty again.</summary>
        public Progressable Flush()
        {
            var sequence = new SequenceProgressable(_steps.ToList());
            _steps.Clear();
            return sequence;
        }

        /// <summary>An action done in one step.</summary>
        private sealed class ActionProgressable : Progressable
        {
            private readonly System.Action _action;

            public ActionProgressable(System.Action action)
            {
                _action = action;
            }

            public override bool MoveNext()
            {
                _action();
                Position = 1d;
                return false;
            }
        }

        /// <summary>The steps run one after the other; the position weighs each step's own.</summary>
        private sealed class SequenceProgressable : Progressable
        {
            private readonly List<KeyValuePair<Func<Progressable>, int>> _steps;
            private readonly double _totalWeight;
            private double _doneWeight;
            private int _index;
            private Progressable _current;

            public SequenceProgressable(List<KeyValuePair<Func<Progressable>, int>> steps)
            {
                _steps = steps;
                _totalWeight = steps.Sum(item => Math.Max(item.Value, 0));
            }

            public override bool MoveNext()
            {
                if (_index >= _steps.Count)
                {
                    Position = 1d;
                    return false;
                }
                if (_current == null)
                {
                    _current = _steps[_index].Key();
                }
                double weight = Math.Max(_steps[_index].Value, 0);
                bool more = _current.MoveNext();
                if (!more)
                {
                    _doneWeight += weight;
                    _current = null;
                    _index++;
                    Position = Progress(0d);
                    return _index < _steps.Count;
                }
                Position = Progress(weight * _current.Position);
                return true;
            }

            private double Progress(double currentWeight)
            {
                if (_totalWeight > 0)
                {
                    return Math.Min(1d, (_doneWeight + currentWeight) / _totalWeight);
                }
                return _steps.Count == 0 ? 1d : (double)_index / _steps.Count;
            }
        }
    }
}
