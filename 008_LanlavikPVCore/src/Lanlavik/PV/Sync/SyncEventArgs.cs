using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// An event of a synchronisation the <see cref="SyncManager"/> runs: the synchronisation, its parameters, the services
    /// of the client and of the server it runs between, and the result of the step (the whole run's for the
    /// synchronisation's events, the task's for an error or a warning).
    /// </summary>
    public class SynchronizationEventArgs : EventArgs
    {
        public SynchronizationEventArgs(Synchronization synchronization, SyncFilter parameters, ServiceProvider syncClientServiceProvider, ServiceProvider syncServerServiceProvider, BusinessResult businessResult)
        {
            Synchronization = synchronization;
            Parameters = parameters;
            SyncClientServiceProvider = syncClientServiceProvider;
            SyncServerServiceProvider = syncServerServiceProvider;
            BusinessResult = businessResult;
        }

        public Synchronization Synchronization { get; }

        public SyncFilter Parameters { get; }

        public ServiceProvider SyncClientServiceProvider { get; }

        public ServiceProvider SyncServerServiceProvider { get; }

        public BusinessResult BusinessResult { get; }
    }

    /// <summary>Before a synchronisation runs: handlers may take tasks out of <see cref="SynchronizationEventArgs.Synchronization"/>.</summary>
    public class FilterTasksEventArgs : SynchronizationEventArgs
    {
        public FilterTasksEventArgs(Synchronization synchronization, SyncFilter parameters, ServiceProvider syncClientServiceProvider, ServiceProvider syncServerServiceProvider, BusinessResult businessResult)
            : base(synchronization, parameters, syncClientServiceProvider, syncServerServiceProvider, businessResult)
        {
        }
    }

    /// <summary>A synchronisation starts.</summary>
    public class SynchronizationExecutingEventArgs : SynchronizationEventArgs
    {
        public SynchronizationExecutingEventArgs(Synchronization synchronization, SyncFilter parameters, ServiceProvider syncClientServiceProvider, ServiceProvider syncServerServiceProvider, BusinessResult businessResult)
            : base(synchronization, parameters, syncClientServiceProvider, syncServerServiceProvider, businessResult)
        {
        }
    }

    /// <summary>A synchronisation ended with all its tasks done (its result may hold warnings).</summary>
    public class SynchronizationExecutedEventArgs : SynchronizationEventArgs
    {
        public SynchronizationExecutedEventArgs(Synchronization synchronization, SyncFilter parameters, ServiceProvider syncClientServiceProvider, ServiceProvider syncServerServiceProvider, BusinessResult businessResult)
            : base(synchronization, parameters, syncClientServiceProvider, syncServerServiceProvider, businessResult)
        {
        }
    }

    /// <summary>A synchronisation stopped on an error; the result holds it.</summary>
    public class ErrorOccuredEventArgs : SynchronizationEventArgs
    {
        public ErrorOccuredEventArgs(Synchronization synchronization, SyncFilter parameters, ServiceProvider syncClientServiceProvider, ServiceProvider syncServerServiceProvider, BusinessResult businessResult)
            : base(synchronization, parameters, syncClientServiceProvider, syncServerServiceProvider, businessResult)
        {
        }
    }

    /// <summary>A task ended with warnings; the result holds them.</summary>
    public class WarningOccuredEventArgs : SynchronizationEventArgs
    {
        public WarningOccuredEventArgs(Synchronization synchronization, SyncFilter parameters, ServiceProvider syncClientServiceProvider, ServiceProvider syncServerServiceProvider, BusinessResult businessResult)
            : base(synchronization, parameters, syncClientServiceProvider, syncServerServiceProvider, businessResult)
        {
        }
    }

    /// <summary>An event of one task of a synchronisation.</summary>
    public class SyncTaskEventArgs : SynchronizationEventArgs
    {
        public SyncTaskEventArgs(SynchronizationEventArgs synchronizationEventArgs, SyncTask task)
            : base(synchronizationEventArgs.Synchronization, synchronizationEventArgs.Parameters, synchronizationEventArgs.SyncClientServiceProvider, synchronizationEventArgs.SyncServerServiceProvider, synchronizationEventArgs.BusinessResult)
        {
            Task = task;
        }

        public SyncTask Task { get; }
    }

    /// <summary>A task starts.</summary>
    public class TaskExecutingEventArgs : SyncTaskEventArgs
    {
        public TaskExecutingEventArgs(SynchronizationEventArgs synchronizationEventArgs, SyncTask task)
            : base(synchronizationEventArgs, task)
        {
        }
    }

    /// <summary>A task is done: how it ended and how far the synchronisation is (percent of its tasks done).</summary>
    public class TaskExecutedEventArgs : SyncTaskEventArgs
    {
        public TaskExecutedEventArgs(SynchronizationEventArgs synchronizationEventArgs, SyncTask task, TaskExecutionInfos taskExecutionInfos, int statePercent)
            : base(synchronizationEventArgs, task)
        {
            TaskExecutionInfos = taskExecutionInfos;
            StatePercent = statePercent;
        }

        public TaskExecutionInfos TaskExecutionInfos { get; }

        public int StatePercent { get; }
    }

    /// <summary>A task starts sending the client's changes to the server.</summary>
    public class SendingEventArgs : SyncTaskEventArgs
    {
        public SendingEventArgs(SynchronizationEventArgs synchronizationEventArgs, SyncTask task)
            : base(synchronizationEventArgs, task)
        {
        }
    }

    /// <summary>A task sent the client's changes: what the server took, and what it gave back to the client on conflicts.</summary>
    public class SendedEventArgs : SyncTaskEventArgs
    {
        public SendedEventArgs(SynchronizationEventArgs synchronizationEventArgs, SyncTask task, SynchronizedElementsInfos sendElementsInfos, SynchronizedElementsInfos receiveConflictedElementsInfos)
            : base(synchronizationEventArgs, task)
        {
            SendElementsInfos = sendElementsInfos;
            ReceiveConflictedElementsInfos = receiveConflictedElementsInfos;
        }

        public SynchronizedElementsInfos SendElementsInfos { get; }

        public SynchronizedElementsInfos ReceiveConflictedElementsInfos { get; }
    }

    /// <summary>A task starts receiving the server's changes.</summary>
    public class ReceivingEventArgs : SyncTaskEventArgs
    {
        public ReceivingEventArgs(SynchronizationEventArgs synchronizationEventArgs, SyncTask task)
            : base(synchronizationEventArgs, task)
        {
        }
    }

    /// <summary>A task received the server's changes: what the client took, and what it sent back to the server on conflicts.</summary>
    public class ReceivedEventArgs : SyncTaskEventArgs
    {
        public ReceivedEventArgs(SynchronizationEventArgs synchronizationEventArgs, SyncTask task, SynchronizedElementsInfos receiveElementsInfos, SynchronizedElementsInfos sendConflictedElementsInfos)
            : base(synchronizationEventArgs, task)
        {
            ReceiveElementsInfos = receiveElementsInfos;
            SendConflictedElementsInfos = sendConflictedElementsInfos;
        }

        public SynchronizedElementsInfos ReceiveElementsInfos { get; }

        public SynchronizedElementsInfos SendConflictedElementsInfos { get; }
    }
}
