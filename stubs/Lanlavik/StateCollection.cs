// Stand-in for the maker's framework class Lanlavik.StateCollection: the states a module is in; Include and Exclude put it
// in and out of a state, IsActive tells whether it is in it.
using System;
using System.Collections.Generic;

namespace Lanlavik
{
    public class StateCollection
    {
        private readonly HashSet<State> _active = new HashSet<State>();

        /// <summary>Raised when a state is included or excluded.</summary>
        public event EventHandler Changed;

        public bool IsActive(State state) => state != null && _active.Contains(state);

        public void Include(State state)
        {
            if (state != null && _active.Add(state))
                Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Exclude(State state)
        {
            if (state != null && _active.Remove(state))
                Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
