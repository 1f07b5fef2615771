// Stand-in for the maker's framework class Lanlavik.IC.Core.VirtualSheets.SheetUpdater: runs the changes a virtual sheet's
// loads make to the map, one after the other, in the order they were posted.
using System;
using System.Collections.Concurrent;

namespace Lanlavik.IC.Core.VirtualSheets
{
    public class SheetUpdater
    {
        private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();
        private readonly object _running = new object();

        /// <summary>Queues the change and runs what is queued.</summary>
        public void Post(Action action)
        {
            _actions.Enqueue(action);
            lock (_running)
            {
                while (_actions.TryDequeue(out Action next))
                    next();
            }
        }
    }
}
