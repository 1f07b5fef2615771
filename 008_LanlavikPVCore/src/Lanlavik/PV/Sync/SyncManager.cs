using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Sync;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// The client's synchronisation engine. It runs the tasks of a synchronisation in their order between the client's
    /// services and the server's: a task sends the client's changes of its concept to the server (its client sync service
    /// loads them, its server sync service writes them; what the server gives back on conflicts is written on the client),
    /// then receives the server's the other way, as its direction says. The versions each side had reached when the run
    /// started become, once every task is done, the client's last synchronised versions (each side's versions are kept by
    /// the sync manager service the synchronisation names for it: the database's by default, a device's through the
    /// PC-format sync manager). Events are raised around each
    /// step; a task that fails stops the run. The manager also provides the notifiers its users refresh the views with.
    /// </summary>
    public class SyncManager : DescriptableObjectContextOwnerBase
    {
        private readonly SyncLogManager _syncLogManager = new SyncLogManager();

        /// <summary>Before the run: handlers may take tasks out of the synchronisation.</summary>
        public event EventHandler<FilterTasksEventArgs> FilterTasks;

        public event EventHandler<SynchronizationExecutingEventArgs> SynchronizationExecuting;

        /// <summary>Raised when every task is done and the versions are kept.</summary>
        public event EventHandler<SynchronizationExecutedEventArgs> SynchronizationExecuted;

        /// <summary>Raised when the run stops on an error (a server not reached, a task failed).</summary>
        public event EventHandler<ErrorOccuredEventArgs> ErrorOccured;

        /// <summary>Raised when a task ends with warnings.</summary>
        public event EventHandler<WarningOccuredEventArgs> WarningOccured;

        public event EventHandler<TaskExecutingEventArgs> TaskExecuting;

        public event EventHandler<TaskExecutedEventArgs> TaskExecuted;

        public event EventHandler<SendingEventArgs> Sending;

        public event EventHandler<SendedEventArgs> Sended;

        public event EventHandler<ReceivingEventArgs> Receiving;

        public event EventHandler<ReceivedEventArgs> Received;

        /// <summary>The resource of the message given when the server cannot be reached.</summary>
        public string UnavailableDataBaseErrorMessageResource { get; set; } = "Sync.Message.UnavailableDataBaseError";

        /// <summary>The log of the last synchronisation run.</summary>
        public SyncLogManager SyncLogManager
        {
            get { return _syncLogManager; }
        }

        /// <summary>The synchronisations of the given ids (their PV tasks' ids), with their tasks.</summary>
        public SynchronizationCollection GetSynchronizations(List<Guid> synchronizationIds, BusinessResult businessResult)
        {
            BusinessResult loadResult;
            SynchronizationCollection synchronizations = ServiceProviderHelper<IInputSyncService>.Instance.LoadSynchronizations(synchronizationIds, out loadResult);
            businessResult.Merge(loadResult);
            return synchronizations;
        }

        /// <summary>The tasks of a synchronisation in the order they run.</summary>
        public static List<SyncTask> GetOrderedTasks(Synchronization synchronization)
        {
            return synchronization.Tasks.OrderBy(task => task.Order).ToList();
        }

        /// <summary>Runs the synchronisation between this client and the server of its kind.</summary>
        public Dictionary<SyncTask, TaskExecutionInfos> Execute(Synchronization synchronization, SyncFilter syncFilter, BusinessResult businessResult)
        {
            return Execute(synchronization, syncFilter, ServiceProvider.Instance, SyncClientHelper.GetServerServiceProvider(synchronization.Kind), businessResult);
        }

        /// <summary>
        /// Runs the synchronisation between the given client and server: how each task that ran ended. The run stops at the
        /// first task that fails.
        /// </summary>
        public Dictionary<SyncTask, TaskExecutionInfos> Execute(Synchronization synchronization, SyncFilter syncFilter, ServiceProvider syncClientServiceProvider, ServiceProvider syncServerServiceProvider, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(synchronization, "synchronization");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            Dictionary<SyncTask, TaskExecutionInfos> results = new Dictionary<SyncTask, TaskExecutionInfos>();
            SynchronizationEventArgs args = new SynchronizationEventArgs(synchronization, syncFilter, syncClientServiceProvider, syncServerServiceProvider, businessResult);

            FilterTasks?.Invoke(this, new FilterTasksEventArgs(synchronization, syncFilter, syncClientServiceProvider, syncServerServiceProvider, businessResult));
            _syncLogManager.Start();
            SynchronizationExecuting?.Invoke(this, new SynchronizationExecutingEventArgs(synchronization, syncFilter, syncClientServiceProvider, syncServerServiceProvider, businessResult));

            // The versions synchronised so far, and those each side has reached now (the end of this run's ranges)
            ISyncManagerServiceBase clientSyncManager = GetSyncManagerService(syncClientServiceProvider, synchronization.ClientSyncManagerContract, synchronization.ClientSyncManagerContractAssembly);
            BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>> lastVersions = clientSyncManager.GetLastSynchronizationVersions(synchronization, syncFilter);
            businessResult.Merge(lastVersions);
            BusinessResult<int> clientVersion = clientSyncManager.GetCurrentVersion();
            businessResult.Merge(clientVersion);
            BusinessResult<int> serverVersion = GetSyncManagerService(syncServerServiceProvider, synchronization.ServerSyncManagerContract, synchronization.ServerSyncManagerContractAssembly).GetCurrentVersion();
            if (!serverVersion.IsSuccess)
            {
                businessResult.AddError(BusinessErrorKindsPV.Sync.UnavailableDataBase, UnavailableDataBaseErrorMessageResource);
            }
            if (!businessResult.IsSuccess)
            {
                ErrorOccured?.Invoke(this, new ErrorOccuredEventArgs(synchronization, syncFilter, syncClientServiceProvider, syncServerServiceProvider, businessResult));
                return results;
            }

            List<SyncTask> tasks = GetOrderedTasks(synchronization);
            foreach (SyncTask task in tasks)
            {
                HashSet<SyncVersions> taskVersions;
                if (lastVersions.Value != null && lastVersions.Value.TryGetValue(task.Id, out taskVersions))
                {
                    task.LastSyncVersions = taskVersions.ToList();
                }
                if (task.LastSyncVersions.Count == 0)
                {
                    // Never synchronised: the common data, from version 0
                    task.LastSyncVersions.Add(new SyncVersions());
                }

                TaskExecutingEventArgs taskArgs = new TaskExecutingEventArgs(args, task);
                TaskExecuting?.Invoke(this, taskArgs);

                BusinessResult taskResult = new BusinessResult();
                try
                {
                    if (task.Direction != SyncDirection.ToClient)
                    {
                        Send(synchronization, task, taskArgs, clientVersion.Value, serverVersion.Value, taskResult);
                    }
                    if (task.Direction != SyncDirection.ToServer && taskResult.IsSuccess)
                    {
                        Receive(synchronization, task, taskArgs, clientVersion.Value, serverVersion.Value, taskResult);
                    }
                }
                catch (Exception exception)
                {
                    _syncLogManager.AddError(task.Name ?? task.Concept.ToString(), exception.Message, exception.StackTrace);
                    taskResult.AddError(BusinessErrorKindsPV.Sync.ImpossibleSynchronization, exception.Message);
                }
                businessResult.Merge(taskResult);

                TaskExecutionInfos executionInfos = new TaskExecutionInfos { Status = taskResult.IsSuccess ? SyncTaskStatus.Performed : SyncTaskStatus.Failed };
                results[task] = executionInfos;
                if (!taskResult.IsSuccess)
                {
                    if (!_syncLogManager.HasErrorSyncLog)
                    {
                        _syncLogManager.AddError(task.Name ?? task.Concept.ToString(), BusinessResultManager.GetBusinessResultMessages(taskResult.AllErrors()), null);
                    }
                    ErrorOccured?.Invoke(this, new ErrorOccuredEventArgs(synchronization, syncFilter, syncClientServiceProvider, syncServerServiceProvider, taskResult));
                    return results;
                }
                if (taskResult.HasViolations())
                {
                    WarningOccured?.Invoke(this, new WarningOccuredEventArgs(synchronization, syncFilter, syncClientServiceProvider, syncServerServiceProvider, taskResult));
                }

                // The ranges read end where each side was when the run started
                foreach (SyncVersions versions in task.LastSyncVersions)
                {
                    versions.EndClientSyncVersion = clientVersion.Value;
                    versions.EndServerSyncVersion = serverVersion.Value;
                }
                TaskExecuted?.Invoke(this, new TaskExecutedEventArgs(args, task, executionInfos, results.Count * 100 / tasks.Count));
            }

            businessResult.Merge(clientSyncManager.UpdateSynchronizationState(synchronization, syncFilter));
            if (!businessResult.IsSuccess)
            {
                ErrorOccured?.Invoke(this, new ErrorOccuredEventArgs(synchronization, syncFilter, syncClientServiceProvider, syncServerServiceProvider, businessResult));
                return results;
            }
            synchronization.LastSyncDate = DateTime.Now;
            SynchronizationExecuted?.Invoke(this, new SynchronizationExecutedEventArgs(synchronization, syncFilter, syncClientServiceProvider, syncServerServiceProvider, businessResult));
            return results;
        }

        /// <summary>Sends the client's changes of the task's concept to the server.</summary>
        private void Send(Synchronization synchronization, SyncTask task, SynchronizationEventArgs args, int clientVersion, int serverVersion, BusinessResult taskResult)
        {
            Sending?.Invoke(this, new SendingEventArgs(args, task));
            SynchronizedElementsInfos conflicted;
            SynchronizedElementsInfos sent = Transfer(GetSyncService(args.SyncClientServiceProvider, task.ClientContract, task.ClientContractAssembly),
                GetSyncService(args.SyncServerServiceProvider, task.ServerContract, task.ServerContractAssembly),
                CreateSyncContext(synchronization, task, args.Parameters, true, clientVersion), out conflicted, taskResult);
            Sended?.Invoke(this, new SendedEventArgs(args, task, sent, conflicted));
        }

        /// <summary>Receives the server's changes of the task's concept on the client.</summary>
        private void Receive(Synchronization synchronization, SyncTask task, SynchronizationEventArgs args, int clientVersion, int serverVersion, BusinessResult taskResult)
        {
            Receiving?.Invoke(this, new ReceivingEventArgs(args, task));
            SynchronizedElementsInfos conflicted;
            SynchronizedElementsInfos received = Transfer(GetSyncService(args.SyncServerServiceProvider, task.ServerContract, task.ServerContractAssembly),
                GetSyncService(args.SyncClientServiceProvider, task.ClientContract, task.ClientContractAssembly),
                CreateSyncContext(synchronization, task, args.Parameters, false, serverVersion), out conflicted, taskResult);
            Received?.Invoke(this, new ReceivedEventArgs(args, task, received, conflicted));
        }

        /// <summary>
        /// Loads the changes from the source and writes them on the destination; what the destination gives back on
        /// conflicts (entities to add, update, delete or whose ids change) is written back on the source.
        /// </summary>
        private static SynchronizedElementsInfos Transfer(ISyncServiceBase source, ISyncServiceBase destination, SyncContext syncContext, out SynchronizedElementsInfos conflicted, BusinessResult taskResult)
        {
            conflicted = new SynchronizedElementsInfos();
            IEnumerable addedEntities;
            IEnumerable updatedEntities;
            IEnumerable deletedEntityIds;
            BusinessResult stepResult;
            syncContext = source.LoadData(syncContext, out addedEntities, out updatedEntities, out deletedEntityIds, out stepResult);
            taskResult.Merge(stepResult);
            if (!taskResult.IsSuccess)
            {
                return new SynchronizedElementsInfos();
            }

            UpdateDataResult updateResult = destination.UpdateData(syncContext, addedEntities, updatedEntities, deletedEntityIds, new Dictionary<object, object>(), out stepResult);
            taskResult.Merge(stepResult);
            if (taskResult.IsSuccess && updateResult != null && (updateResult.EntitiesToAdd != null || updateResult.EntitiesToUpdate != null || updateResult.EntityIdsToDelete != null || updateResult.EntityIdsToSwitch != null))
            {
                syncContext.IsUpdatingConflictedData = true;
                UpdateDataResult conflictResult = source.UpdateData(syncContext, updateResult.EntitiesToAdd, updateResult.EntitiesToUpdate, updateResult.EntityIdsToDelete, updateResult.EntityIdsToSwitch ?? new Dictionary<object, object>(), out stepResult);
                taskResult.Merge(stepResult);
                conflicted = conflictResult?.SynchronizedElementsInfos ?? conflicted;
            }
            return updateResult?.SynchronizedElementsInfos ?? new SynchronizedElementsInfos();
        }

        /// <summary>The context the task's data are read in: from the versions the source side last synchronised (0: the
        /// whole table) up to the one it has reached, with the synchronisation's parameters (its farm groups, harvest
        /// years...; a device's filter as given).</summary>
        private static SyncContext CreateSyncContext(Synchronization synchronization, SyncTask task, SyncFilter syncFilter, bool fromClient, int currentVersion)
        {
            HashSet<SyncVersion> versions = new HashSet<SyncVersion>(task.LastSyncVersions.Select(item => new SyncVersion
            {
                Version = fromClient ? item.LastClientSyncVersion : item.LastServerSyncVersion,
                EndVersion = currentVersion,
                FarmGroupIds = new List<Guid?> { item.FarmGroupId },
                Concept = task.Concept
            }));
            SyncMessageParameters parameters = syncFilter as SyncMessageParameters;
            if (parameters == null && syncFilter != null)
            {
                parameters = new SyncMessageParameters { FarmGroupIds = syncFilter.FarmGroupIds, HarvestYearIds = syncFilter.HarvestYearIds };
            }
            return new SyncContext(parameters)
            {
                SyncConcept = task.Concept,
                DataKind = task.DataKind,
                LastVersions = versions,
                ContextId = synchronization.ContextId,
                SyncDomainId = SyncHelper.GetSyncDomainId(synchronization, task),
                SynchronizationCode = synchronization.Code,
                CurrentVersion = currentVersion
            };
        }

        /// <summary>The sync manager service of a contract the synchronisation names for a side (none: the side's own).</summary>
        private static ISyncManagerServiceBase GetSyncManagerService(ServiceProvider serviceProvider, string contract, string contractAssembly)
        {
            if (string.IsNullOrEmpty(contract))
            {
                return serviceProvider.GetService<ISyncManagerService>();
            }
            Type contractType = Type.GetType(string.IsNullOrEmpty(contractAssembly) ? contract : contract + ", " + contractAssembly, true);
            return (ISyncManagerServiceBase)serviceProvider.GetService(contractType);
        }

        /// <summary>The sync service of a contract the task names (its full name, and its assembly where given).</summary>
        private static ISyncServiceBase GetSyncService(ServiceProvider serviceProvider, string contract, string contractAssembly)
        {
            Type contractType = Type.GetType(string.IsNullOrEmpty(contractAssembly) ? contract : contract + ", " + contractAssembly, true);
            return (ISyncServiceBase)serviceProvider.GetService(contractType);
        }
    }
}
