using Lanlavik.Data;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// A PV task that runs a synchronisation through its <see cref="Lanlavik.PV.Sync.SyncManager"/> (whose events its
    /// screens and tests follow).
    /// </summary>
    public abstract class SyncBusinessManagerBase : ITaskPVManager
    {
        private readonly SyncManager _syncManager = new SyncManager();

        /// <summary>The engine running the synchronisation.</summary>
        public SyncManager SyncManager
        {
            get { return _syncManager; }
        }

        public abstract void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult);
    }
}
