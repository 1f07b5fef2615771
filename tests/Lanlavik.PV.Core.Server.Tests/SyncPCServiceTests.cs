/*
 * Tests SyncPCServiceBase through ItemSyncService, a subclass that keeps a List<Item> as its table
 * and records each call the base makes. LoadData calls LoadEntities once per change kind it is
 * asked for, setting SyncContext.SyncAction before each call and restoring the caller's value
 * afterwards. UpdateData keeps items on deleted farms and duplicates to switch away from the
 * writes, uses GetExistingIds to decide whether an added item is added or updated, and reports the
 * counts. The last test checks that the export history adder and loader refuse to run without the
 * input they need.
 */
using System.Collections;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Export.ExportHistory.Adder;
using Lanlavik.PV.Core.Export.ExportHistory.Loader;
using Lanlavik.PV.Sync;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The offline synchronisation of an entity: changes read in turn, conflicts settled before anything is written.
/// </summary>
public class SyncPCServiceTests
{
    public class Item
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }
    }

    /// <summary>A service over an in-memory table: a deleted farm, an existing row and a duplicate to switch.</summary>
    private sealed class ItemSyncService : SyncPCServiceBase<Item, List<Item>, FilterBase>
    {
        /// <summary>
        /// Table acts as the stored rows: LoadEntities returns it for the Create pass, and
        /// GetExistingIds treats an id as existing only if the table holds it.
        /// </summary>
        public readonly List<Item> Table = new();
        public readonly List<SyncAction> LoadedActions = new();
        /// <summary>
        /// Items whose farm is DeletedFarmId are reported back for deletion, and the item with
        /// DuplicateId is switched to KeptId.
        /// </summary>
        public Guid DeletedFarmId;
        public Guid DuplicateId;
        public Guid KeptId;
        public readonly List<Item> Added = new();
        public readonly List<Item> Updated = new();
        public readonly List<Guid> Deleted = new();
        public Dictionary<Guid, Guid> Switched;

        protected override BusinessResult<List<Item>> LoadEntities(FilterBase filter)
        {
            // Records the action the base set for this pass, which lets the test see the order of
            // the passes.
            LoadedActions.Add(SyncContext.SyncAction);
            // Only the Create pass returns rows, so the table comes out entirely as added and
            // nothing comes out as updated.
            return new BusinessResult<List<Item>> { Value = SyncContext.SyncAction == SyncAction.Create ? Table.ToList() : new List<Item>() };
        }

        protected override BusinessResult AddEntities(List<Item> addedEntities, FilterBase filter)
        {
            Added.AddRange(addedEntities);
            return new BusinessResult();
        }

        protected override BusinessResult UpdateEntities(List<Item> updatedEntities, FilterBase filter)
        {
            Updated.AddRange(updatedEntities);
            return new BusinessResult();
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FilterBase filter)
        {
            Deleted.AddRange(deletedEntityIds);
            return new BusinessResult();
        }

        protected override BusinessResult SwitchEntities(Dictionary<Guid, Guid> switchedEntityIds, FilterBase filter)
        {
            // A copy is kept so the assertions read what was passed at the time of the call.
            Switched = new Dictionary<Guid, Guid>(switchedEntityIds);
            return new BusinessResult();
        }

        protected override BusinessResult<List<Guid>> CheckDeletedFarms(List<Item> entities)
        {
            return new BusinessResult<List<Guid>> { Value = entities.Where(item => item.FarmId == DeletedFarmId).Select(item => item.Id).ToList() };
        }

        protected override BusinessResult<Dictionary<Guid, Guid>> CheckSwitchableEntities(List<Item> entities)
        {
            return new BusinessResult<Dictionary<Guid, Guid>> { Value = entities.Where(item => item.Id == DuplicateId).ToDictionary(item => item.Id, _ => KeptId) };
        }

        /// <summary>
        /// An id found in the table counts as existing, which is what turns a sent entity into an
        /// update.
        /// </summary>
        protected override List<Guid> GetExistingIds(List<Item> entities, BusinessResult br)
        {
            return entities.Select(item => item.Id).Where(id => Table.Any(row => row.Id == id)).ToList();
        }
    }

    [Fact]
    public void Load_reads_the_changes_asked_for_in_turn_and_gives_back_the_sync_action()
    {
        var service = new ItemSyncService();
        service.Table.Add(new Item { Id = Guid.NewGuid() });
        // SyncAction starts as None and LoadDeletedEntities is off, so only the Create and Update
        // passes run, and None must be back in the context afterwards.
        var context = new SyncContext { SyncAction = SyncAction.None, Parameters = new SyncMessageParameters { LoadDeletedEntities = false } };

        service.LoadData(context, out IEnumerable added, out IEnumerable updated, out IEnumerable deleted, out BusinessResult br);

        Assert.True(br.IsSuccess);
        Assert.Equal(new[] { SyncAction.Create, SyncAction.Update }, service.LoadedActions);
        Assert.Single(added.Cast<Item>());
        Assert.Empty(updated.Cast<Item>());
        Assert.Empty(deleted.Cast<Guid>());
        Assert.Equal(SyncAction.None, context.SyncAction);
    }

    [Fact]
    public void Update_settles_conflicts_before_writing()
    {
        var service = new ItemSyncService { DeletedFarmId = Guid.NewGuid(), DuplicateId = Guid.NewGuid(), KeptId = Guid.NewGuid() };
        var existing = new Item { Id = Guid.NewGuid() };
        service.Table.Add(existing);
        var onDeletedFarm = new Item { Id = Guid.NewGuid(), FarmId = service.DeletedFarmId };
        var duplicate = new Item { Id = service.DuplicateId };
        var fresh = new Item { Id = Guid.NewGuid() };
        var resent = new Item { Id = existing.Id };
        var deletedId = Guid.NewGuid();

        // Four entities are sent as added: one on a deleted farm, one duplicate, one new and one
        // already stored. No entity is sent as updated, and one id is sent as deleted.
        UpdateDataResult result = service.UpdateData(new SyncContext(), new[] { onDeletedFarm, duplicate, fresh, resent }, new Item[0], new object[] { deletedId }, new Dictionary<object, object>(), out BusinessResult br);

        Assert.True(br.IsSuccess);
        // Only the new entity is added and only the stored one is updated; the item on the deleted
        // farm and the duplicate reach neither write.
        Assert.Equal(new[] { fresh }, service.Added);
        Assert.Equal(new[] { resent }, service.Updated);
        Assert.Equal(new[] { deletedId }, service.Deleted);
        // The item on the deleted farm comes back in EntityIdsToDelete, and the duplicate goes
        // through SwitchEntities and comes back in EntityIdsToSwitch, mapped to KeptId.
        Assert.Equal(new object[] { onDeletedFarm.Id }, result.EntityIdsToDelete.Cast<object>());
        Assert.Equal(service.KeptId, result.EntityIdsToSwitch[duplicate.Id]);
        Assert.Equal(service.KeptId, service.Switched[duplicate.Id]);
        // The counts are one each: the new item added, the resent item updated, and the one id
        // deleted.
        Assert.Equal((1, 1, 1), (result.SynchronizedElementsInfos.AddedEntitiesCount, result.SynchronizedElementsInfos.UpdatedEntitiesCount, result.SynchronizedElementsInfos.DeletedEntitiesCount));
    }

    [Fact]
    public void Export_history_writers_refuse_an_empty_batch_and_a_sync_load_wants_a_threshold()
    {
        // ExportHistoryAdder refuses both a null Items and an empty list, and ExportHistoryLoader
        // refuses a sync load with IsSync set and nothing else given.
        Assert.Throws<InvalidOperationException>(() => new ExportHistoryAdder().Execute());
        Assert.Throws<InvalidOperationException>(() => new ExportHistoryAdder { Items = new List<ExportHistory>() }.Execute());
        Assert.Throws<InvalidOperationException>(() => new ExportHistoryLoader { IsSync = true }.Execute());
    }
}
