/*
 * Runs SyncManager end to end between two sides, each a ServiceProvider that holds a
 * TestSyncService and a fake ISyncManagerService with its own current version. The test removes
 * one task through FilterTasks and records every event in the order it is raised. It then checks
 * the order of the tasks, the counts sent and received, each task's status, and the end versions
 * written back into the tasks.
 */
using System.Collections;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

/// <summary>A concept's sync service of a test: its side's changes are the entities given; what it writes is counted.</summary>
public interface ITestSyncService : ISyncServiceBase
{
}

/// <summary>
/// LoadData always reports Changes as added entities, with nothing updated or deleted. UpdateData
/// adds the number of added entities it is given to Written, which accumulates across tasks, and
/// reports that count back.
/// </summary>
public class TestSyncService : ITestSyncService
{
    public object[] Changes { get; set; } = Array.Empty<object>();

    public int Written { get; private set; }

    public SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
    {
        addedEntities = Changes;
        updatedEntities = null;
        deletedEntityIds = null;
        businessResult = new BusinessResult();
        return syncContext;
    }

    public UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
    {
        businessResult = new BusinessResult();
        // Null added entities count as 0.
        int count = addedEntities?.Cast<object>().Count() ?? 0;
        Written += count;
        return new UpdateDataResult { SynchronizedElementsInfos = new SynchronizedElementsInfos { AddedEntitiesCount = count } };
    }
}

public class SyncManagerClientTests
{
    /// <summary>
    /// Each side gets a fresh provider instead of ServiceProvider.Instance, so client and server
    /// resolve different TestSyncService instances. The manager fake is answered by method-name
    /// strings: no previous sync versions, currentVersion as the current version, and a plain
    /// success for the state update.
    /// </summary>
    private static ServiceProvider Side(TestSyncService syncService, int currentVersion)
    {
        var provider = new ServiceProvider();
        provider.Register<ITestSyncService>(syncService);
        var (manager, fake) = ServiceFake<ISyncManagerService>.Create();
        fake.Answer("GetLastSynchronizationVersions", _ => new BusinessResult<Dictionary<Guid, HashSet<SyncVersions>>>(new Dictionary<Guid, HashSet<SyncVersions>>()))
            .Answer("GetCurrentVersion", _ => new BusinessResult<int>(currentVersion))
            .Answer("UpdateSynchronizationState", _ => new BusinessResult());
        provider.Register(manager);
        return provider;
    }

    [Fact]
    public void Execute_RunsTheTasksLeftInTheirOrder_SendingThenReceivingAsTheirDirectionSays()
    {
        var client = new TestSyncService { Changes = new object[] { "c1", "c2" } };
        var server = new TestSyncService { Changes = new object[] { "s1" } };
        // Every task names ITestSyncService for both sides and starts with one empty SyncVersions
        // entry, whose end versions the run fills in.
        SyncTask Task(string name, int order, SyncDirection direction) => new SyncTask
        {
            Id = Guid.NewGuid(), Name = name, Order = order, Direction = direction,
            ClientContract = typeof(ITestSyncService).FullName, ClientContractAssembly = typeof(ITestSyncService).Assembly.FullName,
            ServerContract = typeof(ITestSyncService).FullName, ServerContractAssembly = typeof(ITestSyncService).Assembly.FullName,
            LastSyncVersions = new List<SyncVersions> { new SyncVersions() }
        };
        // The tasks are listed out of their Order. The run must follow Order, so sent (1) runs
        // before received (2), while excluded (0) is removed by FilterTasks before it can run.
        var synchronization = new Synchronization
        {
            Tasks = new List<SyncTask> { Task("received", 2, SyncDirection.ToClient), Task("excluded", 0, SyncDirection.Both), Task("sent", 1, SyncDirection.ToServer) }
        };
        var syncManager = new SyncManager();
        var steps = new List<string>();
        syncManager.FilterTasks += (s, e) => e.Synchronization.Tasks.RemoveAll(task => task.Name == "excluded");
        syncManager.SynchronizationExecuting += (s, e) => steps.Add("start");
        syncManager.TaskExecuting += (s, e) => steps.Add(e.Task.Name);
        syncManager.Sended += (s, e) => steps.Add("sent " + e.SendElementsInfos.AddedEntitiesCount);
        syncManager.Received += (s, e) => steps.Add("received " + e.ReceiveElementsInfos.AddedEntitiesCount);
        syncManager.TaskExecuted += (s, e) => steps.Add(e.StatePercent + "%");
        syncManager.SynchronizationExecuted += (s, e) => steps.Add("end");
        var result = new BusinessResult();

        Dictionary<SyncTask, TaskExecutionInfos> infos = syncManager.Execute(synchronization, new SyncFilter(), Side(client, 5), Side(server, 9), result);

        Assert.True(result.IsSuccess);
        // The sent task carries the client's two changes to the server, and the received task
        // carries the server's one change to the client. With two tasks left, each completes half
        // the progress: 50%, then 100%.
        Assert.Equal(new[] { "start", "sent", "sent 2", "50%", "received", "received 1", "100%", "end" }, steps);
        Assert.Equal(2, server.Written);
        Assert.Equal(1, client.Written);
        Assert.All(infos.Values, info => Assert.Equal(SyncTaskStatus.Performed, info.Status));
        // After the run both tasks hold the sides' current versions as their end versions: 5 for
        // the client and 9 for the server.
        Assert.All(synchronization.Tasks, task => Assert.Equal((5L, 9L), (task.LastSyncVersions[0].EndClientSyncVersion, task.LastSyncVersions[0].EndServerSyncVersion)));
    }
}
