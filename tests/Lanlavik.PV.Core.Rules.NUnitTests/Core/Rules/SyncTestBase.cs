using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.POI;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.POI;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using NUnit.Framework;

namespace Lanlavik.PV.UnitTests.Core.Rules
{
    /// <summary>
    /// Base of the sync rule tests: puts a synchronisation context in place as the sync manager does for a task (a whole
    /// reload of the domain, from version 0 to the database's current version), then runs the outbound load of a sync
    /// service and checks what it hands back. The tests read a live database (category DbAccess).
    /// </summary>
    public abstract class SyncTestBase
    {
        /// <summary>
        /// Fills the context the outbound load reads and makes it the current one: the message parameters, a new
        /// context id, the domain of the service context, the version range of a first synchronisation, and paging
        /// cursors at the start of each list (the added side pages by Guid, so its cursor is the empty Guid).
        /// </summary>
        /// <param name="syncContext">The context to fill.</param>
        /// <param name="syncService">The sync service whose load is tested.</param>
        protected void InitSyncContext(SyncContext syncContext, SyncServiceBase syncService)
        {
            Assert.That(syncContext, Is.Not.Null);
            Assert.That(syncService, Is.Not.Null);

            // The current sync context is carried by the operation context of the call, as under the service host.
            if (ExtendedOperationContext.Current == null)
            {
                ExtendedOperationContext.Current = new ExtendedOperationContext();
            }

            BusinessResult<int> currentVersion = new SyncManagerService().GetCurrentVersion();
            Assert.That(currentVersion.IsSuccess, Is.True, "The current change tracking version could not be read.");

            syncContext.Parameters ??= new SyncMessageParameters();
            syncContext.ContextId = Guid.NewGuid();
            syncContext.TempId = Guid.NewGuid();
            syncContext.SyncDomainId = SqlQueryService.GetCurrentDomainId(false);
            syncContext.CurrentVersion = currentVersion.Value;
            syncContext.LastVersions = new HashSet<SyncVersion>
            {
                new SyncVersion { Version = 0, EndVersion = currentVersion.Value },
            };
            syncContext.LastAddedEntityId = Guid.Empty.ToString();
            syncContext.LastUpdatedEntityId = Guid.Empty.ToString();
            syncContext.LastDeletedEntityId = Guid.Empty.ToString();

            SyncSqlQueryService.CurrentSyncContext = syncContext;
        }

        /// <summary>
        /// The excluded areas go out grouped by plot: each plot once, with at least one area, each area once, on its map
        /// object and its specific area kind; updates travel with the additions.
        /// </summary>
        protected void TestPlotExcludedAreaRule(SyncContext syncContext, SyncExcludedAreaService syncService)
        {
            List<PlotExcludedAreasSync> plots = Load<PlotExcludedAreasSync>(syncContext, syncService, out List<Guid> deletedIds);

            AssertGroupedByPlot(plots.Select(item => item.PlotId), plots.Select(item => item.Areas.Select(area => area.Id).ToList()));
            Assert.That(plots.SelectMany(item => item.Areas), Has.All.Matches<ExcludedAreaSync>(area => area.MapObjectId != Guid.Empty && area.SPEKindId != Guid.Empty));
            Assert.That(deletedIds, Is.Unique);
        }

        /// <summary>
        /// The trafficability zones go out grouped by plot: each plot once, with at least one zone, each zone once and on
        /// its map object; updates travel with the additions.
        /// </summary>
        protected void TestPlotTrafficabilityRule(SyncContext syncContext, SyncTrafficabilityService syncService)
        {
            List<PlotTrafficabilitiesSync> plots = Load<PlotTrafficabilitiesSync>(syncContext, syncService, out List<Guid> deletedIds);

            AssertGroupedByPlot(plots.Select(item => item.PlotId), plots.Select(item => item.Areas.Select(area => area.Id).ToList()));
            Assert.That(plots.SelectMany(item => item.Areas), Has.All.Matches<TrafficabilitySync>(area => area.MapObjectId != Guid.Empty));
            Assert.That(deletedIds, Is.Unique);
        }

        /// <summary>
        /// The information types go out once each, on the farm they belong to (the load joins the farms of the domain);
        /// updates travel with the additions.
        /// </summary>
        protected void TestPieceOfInformationRule(SyncContext syncContext, SyncPieceOfInformationService syncService)
        {
            List<InformationTypeSync> types = Load<InformationTypeSync>(syncContext, syncService, out List<Guid> deletedIds);

            Assert.That(types.Select(item => item.Id), Is.Unique);
            Assert.That(types, Has.All.Matches<InformationTypeSync>(item => item.Id != Guid.Empty && item.FarmId != Guid.Empty));
            Assert.That(deletedIds, Is.Unique);
        }

        /// <summary>Runs the outbound load and checks what every load gives back, whatever its entity.</summary>
        private static List<TEntity> Load<TEntity>(SyncContext syncContext, SyncServiceBase syncService, out List<Guid> deletedIds)
        {
            SyncContext returnedContext = syncService.LoadData(syncContext, out IEnumerable added, out IEnumerable updated, out IEnumerable deleted, out BusinessResult businessResult);

            Assert.That(businessResult.IsSuccess, Is.True, string.Join(Environment.NewLine, businessResult.AllViolations().Select(item => item.Message)));
            Assert.That(returnedContext, Is.SameAs(syncContext));
            Assert.That(added, Is.InstanceOf<List<TEntity>>());
            Assert.That(updated, Is.Empty, "The updates go out with the additions.");
            Assert.That(syncContext.LastUpdatedEntityId, Is.Null);

            deletedIds = deleted.Cast<Guid>().ToList();
            return (List<TEntity>)added;
        }

        /// <summary>Each plot once, each with at least one area, and no area under two plots.</summary>
        private static void AssertGroupedByPlot(IEnumerable<Guid> plotIds, IEnumerable<List<Guid>> areaIdsByPlot)
        {
            List<List<Guid>> groups = areaIdsByPlot.ToList();

            Assert.That(plotIds, Is.Unique);
            Assert.That(groups, Has.All.Not.Empty);
            Assert.That(groups.SelectMany(item => item), Is.Unique);
        }
    }
}
