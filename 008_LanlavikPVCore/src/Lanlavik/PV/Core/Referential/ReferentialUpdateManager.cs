using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Core.Referential
{
    /// <summary>
    /// Updates the client's reference data from the referential server: the referential task's synchronisation runs once
    /// the server's referential accepts the application's version (between its minimum and maximum versions).
    /// </summary>
    public class ReferentialUpdateManager : SyncBusinessManagerBase
    {
        /// <summary>The client's referential, as read by the last version check (null: not read).</summary>
        public Common.Referential.Referential SyncClientReferential { get; protected set; }

        /// <summary>The server's referential, as read by the last version check (null: not read).</summary>
        public Common.Referential.Referential SyncServerReferential { get; protected set; }

        /// <summary>Runs the referential update without showing anything.</summary>
        public override void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            Synchronization synchronization = null;
            ServiceProvider syncClientServiceProvider = null;
            ServiceProvider syncServerServiceProvider = null;
            string errorMessage = string.Empty;
            if (CheckReferentialVersions(taskPVInstance.TaskPV.Id, taskPVInstance.Id, parameters as TaskPVParameters, ref synchronization, ref syncClientServiceProvider, ref syncServerServiceProvider, ref errorMessage, businessResult))
            {
                SyncManager.Execute(synchronization, new SyncFilter(), syncClientServiceProvider, syncServerServiceProvider, businessResult);
            }
        }

        /// <summary>
        /// Loads the synchronisation of the referential task and the referentials of the client and of the server (through
        /// the services given back); false, with <paramref name="errorMessage"/> or violations, when the synchronisation
        /// is not found, a referential cannot be read, or the server's referential does not accept the application's
        /// version.
        /// </summary>
        protected bool CheckReferentialVersions(Guid taskPVId, Guid taskPVInstanceId, TaskPVParameters parameters, ref Synchronization synchronization, ref ServiceProvider syncClientServiceProvider, ref ServiceProvider syncServerServiceProvider, ref string errorMessage, BusinessResult businessResult)
        {
            SyncClientReferential = null;
            SyncServerReferential = null;
            synchronization = SyncManager.GetSynchronizations(new List<Guid> { taskPVId }, businessResult)?.FirstOrDefault();
            if (synchronization == null || businessResult.HasViolations())
            {
                return false;
            }

            syncClientServiceProvider = ServiceProvider.Instance;
            syncServerServiceProvider = SyncClientHelper.GetServerServiceProvider(synchronization.Kind);

            BusinessResult<Common.Referential.Referential> clientReferential = syncClientServiceProvider.GetService<IReferentialService>().LoadReferential();
            businessResult.Merge(clientReferential);
            BusinessResult<Common.Referential.Referential> serverReferential = syncServerServiceProvider.GetService<IReferentialService>().LoadReferential();
            businessResult.Merge(serverReferential);
            if (businessResult.HasViolations())
            {
                return false;
            }
            SyncClientReferential = clientReferential.Value;
            SyncServerReferential = serverReferential.Value;

            CommonRule rule = new CommonRule();
            string applicationVersion = ConfigurationDeployment.ApplicationInformations.Version;
            if (string.IsNullOrEmpty(SyncServerReferential.ApplicationMinVersion) || string.IsNullOrEmpty(SyncServerReferential.ApplicationMaxVersion)
                || !rule.CompareVersions(applicationVersion, SyncServerReferential.ApplicationMinVersion)
                || !rule.CompareVersions(SyncServerReferential.ApplicationMaxVersion, applicationVersion))
            {
                errorMessage = ApplicationResources.Instance.GetString("Sync.Message.IncompatibleApplicationVersionError");
                return false;
            }
            return true;
        }
    }
}
