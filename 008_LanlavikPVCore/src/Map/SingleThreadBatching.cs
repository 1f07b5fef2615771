namespace Lanlavik.PV.Core.Map
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Executes CPU actions that benefit from caching with a degree of parallelism of 1.
    /// Pending work is run in reverse order of addition: the most recently added action runs first.
    /// </summary>
    /// <typeparam name="T">The return type of an action.</typeparam>
    public class SingleThreadBatching<T>
    {
        private readonly Stack<Item> _pendings;

        private int _workerCount;

        /// <summary>
        /// Initializes an instance of the <see cref="SingleThreadBatching{T}"/> class.
        /// </summary>
        public SingleThreadBatching()
        {
            _workerCount = 0;
            _pendings = new Stack<Item>();
        }

        /// <summary>
        /// Executes an action as soon as the running action is finished.
        /// Newer actions are run before older pending ones.
        /// </summary>
        /// <param name="action">The action to run. The parameter corresponds to the index of the run.</param>
        /// <returns>The task representing action's execution.</returns>
        public Task<T> DoAsync(Func<int, T> action)
        {
            var item = new Item
            {
                Func = action,
                Tcs = new TaskCompletionSource<T>(),
            };

            Push(item);

            // CF. https://devblogs.microsoft.com/pfxteam/task-run-vs-task-factory-startnew/
            Task.Factory.StartNew(() => Work(), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

            // The task completes on the worker thread, not the caller's.
            return item.Tcs.Task;
        }

        private void Push(Item item)
        {
            // Push runs on caller threads and Pop on the worker, so both take the same lock.
            lock (_pendings)
            {
                _pendings.Push(item);
            }
        }

        private Item Pop()
        {
            lock (_pendings)
            {
                if (_pendings.Count == 0)
                {
                    return null;
                }

                return _pendings.Pop();
            }
        }

        private void Work()
        {
            // Only the task that raises the count to 1 drains the stack, and any other concurrent
            // task returns at once, so at most one action runs at a time.
            var workerCount = Interlocked.Increment(ref _workerCount);

            if (workerCount == 1)
            {
                // Other tasks leave their count for the drainer, which takes one back per drain and
                // drains again while any remain, so an action added after its last empty Pop still runs.
                do
                {
                    BatchWork();
                }
                while (Interlocked.Decrement(ref _workerCount) != 0);
            }
        }

        private void BatchWork()
        {
            // The run index counts actions done in this drain from 0. For example, three queued
            // items get 0, 1 and 2, and a later drain starts again at 0.
            int i = 0;
            while (true)
            {
                // Stack order means that if A and then B are added while another action runs, B
                // runs before A.
                var item = Pop();
                if (item == null)
                {
                    break;
                }

                // A throwing action faults only its own task, and the loop goes on with the next
                // item.
                try
                {
                    var result = item.Func(i);
                    item.Tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    item.Tcs.SetException(ex);
                }

                i++;
            }
        }

        private class Item
        {
            public Func<int, T> Func { get; set; }

            public TaskCompletionSource<T> Tcs { get; set; }
        }
    }
}
