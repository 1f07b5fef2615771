using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// The organism's synchronisation (mobility): the domain's synchronisation with the organism's server, run for the
    /// farm groups of the synchronisation basket. Run visually, it first lets the user choose the farm groups in the
    /// organism mobility wizard (through <see cref="OrganismMobilityVisualCommunication"/>).
    /// </summary>
    public class OrganismMobilityManager : SyncBusinessManagerBase
    {
        private readonly bool _isVisual;
        private Synchronization _synchronization;

        public OrganismMobilityManager()
            : this(false)
        {
        }

        public OrganismMobilityManager(bool isVisual)
        {
            _isVisual = isVisual;
            OrganismMobilityVisualCommunication = new OrganismMobilityVisualCommunication();
        }

        /// <summary>The communication with the wizard the farm groups are chosen in.</summary>
        public OrganismMobilityVisualCommunication OrganismMobilityVisualCommunication { get; private set; }

        /// <summary>The tasks of the synchronisation not to run.</summary>
        public List<Guid> ExcludedSyncTaskIds { get; set; } = new List<Guid>();

        /// <summary>Whether a farm group of the basket received, since the last synchronisation of the farms, farm groups
        /// merged into it on the server.</summary>
        public bool HasSelectedMergedFarmGroups
        {
            get
            {
                List<Guid> farmGroupIds = OrganismMobilityVisualCommunication.WizardOrganismMobilityEntity.SyncBasketFarmGroupIds;
                TaskPVKind kind = _synchronization == null ? TaskPVKind.AgroServer : _synchronization.Kind;
                BusinessResult<int> lastVersion = ServiceProviderHelper<ISyncManagerService>.Instance.GetLastServerSynchronizationVersion(kind, SyncConcept.Farm);
                ServiceProvider server = SyncClientHelper.GetServerServiceProvider(kind);
                BusinessResult<int> currentVersion = server.GetService<ISyncManagerService>().GetCurrentVersion();
                if (!lastVersion.IsSuccess || !currentVersion.IsSuccess)
                {
                    return false;
                }
                BusinessResult<List<MergeFarmGroupHistory>> histories = server.GetService<ISyncManagerService>().LoadAddedMergeFarmGroupHistories(lastVersion.Value, currentVersion.Value);
                return histories.IsSuccess && histories.Value != null && histories.Value.Any(history => farmGroupIds.Contains(history.DestinationFarmGroupId));
            }
        }

        /// <summary>The domain's synchronisation with the organism's server, with its tasks (null: none set up).</summary>
        public Synchronization GetSynchronization(BusinessResult businessResult)
        {
            BusinessResult<Guid> taskId = ServiceProviderHelper<ITaskPVManagerService>.Instance.GetDomainTaskId(TaskPVKind.AgroServer);
            businessResult.Merge(taskId);
            if (!taskId.IsSuccess || GuidHelper.IsNullOrEmpty(taskId.Value))
            {
                return null;
            }
            return SyncManager.GetSynchronizations(new List<Guid> { taskId.Value }, businessResult)?.FirstOrDefault();
        }

        /// <summary>
        /// Runs the synchronisation of the task given (none: the domain's synchronisation with the organism's server) but
        /// its excluded tasks, for the farm groups of the basket; run visually, the user chooses them first (and may cancel).
        /// </summary>
        public override void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            _synchronization = taskPVInstance == null
                ? GetSynchronization(businessResult)
                : SyncManager.GetSynchronizations(new List<Guid> { taskPVInstance.TaskPV.Id }, businessResult)?.FirstOrDefault();
            if (_synchronization == null || businessResult.HasViolations())
            {
                return;
            }
            _synchronization.Tasks.RemoveAll(task => ExcludedSyncTaskIds.Contains(task.Id));

            SyncFilter syncFilter = new SyncFilter();
            WizardOrganismMobilityEntity entity = OrganismMobilityVisualCommunication.WizardOrganismMobilityEntity;
            if (PVContextManager.DefaultFilterSettings?.FarmGroupIds != null)
            {
                entity.SyncBasketFarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds.ToList();
            }
            if (_isVisual)
            {
                BusinessResult<List<FarmGroupBasket>> farmGroups = ServiceProviderHelper<IWizardOrganismMobilityService>.Instance.LoadData(null);
                businessResult.Merge(farmGroups);
                if (businessResult.HasViolations())
                {
                    return;
                }
                entity.AllFarmGroups = farmGroups.Value;
                entity.SyncBasketFarmGroups = farmGroups.Value.Where(farmGroup => entity.SyncBasketFarmGroupIds.Contains(farmGroup.Id)).ToList();
                OrganismMobilityVisualCommunication.StartWizard();
                if (OrganismMobilityVisualCommunication.IsCanceled)
                {
                    return;
                }
                entity.SyncBasketFarmGroupIds = entity.SyncBasketFarmGroups.Select(farmGroup => farmGroup.Id).ToList();
            }
            syncFilter.FarmGroupIds = entity.SyncBasketFarmGroupIds.ToList();

            SyncManager.Execute(_synchronization, syncFilter, businessResult);
        }
    }
}
