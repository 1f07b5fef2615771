using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// The sync license service.
    /// </summary>
    public class SyncLicenseService : SyncServiceBase, ISyncLicenseService
    {
        #region SyncService
        /// <summary>
        /// Loads sync data.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>The sync context.</returns>
        [DebuggerNonUserCode]
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // Throws when syncContext is null, since the context is written to below.
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");

            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;
            businessResult = new Lanlavik.Data.BusinessResult();

            Lanlavik.PV.Common.Right.SyncLicense license = new Lanlavik.PV.Common.Right.SyncLicense();
            license.ClientId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.ClientId;
            // The secondary licence is looked up by a fixed number that must be the same as the
            // one the receiving site expects.
            license.SecondaryLicense = Lanlavik.Progiciel.Licence.SecondaryLicencesHelper.GetSecondaryLicence(395);
            // rule pour modules PV
            var rule = new ComputeRightDalService();
            // Violations from loading the modules stop the licence from being sent, by the check
            // below.
            license.LicenseCommercialModules = rule.LoadPVLicenceCommercialModules(license.ClientId, businessResult);

            SyncSqlQueryService.CurrentSyncContext = syncContext;  
            
            addedEntities = new List<Lanlavik.PV.Common.Right.SyncLicense>();
            // Nothing is ever added or deleted in this sync, so the add and delete markers are
            // always cleared.
            syncContext.LastAddedEntityId = null; // there are no changes
            
            // Mise à jour des entités, uniquement si il n'y pas d'erreur de chargement des ajouts.
            if (!businessResult.HasViolations())
            {
                SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
            
                // The whole licence is sent as a single updated entity on every sync, with no
                // change tracking.
                updatedEntities = new List<Lanlavik.PV.Common.Right.SyncLicense>() { license };

                
                syncContext.LastUpdatedEntityId = null;// there are no changes
            }

            deletedEntityIds = new List<Guid>();
            // An empty list is returned rather than null, so UpdateData's null checks pass.
            syncContext.LastDeletedEntityId = null;

            return syncContext;
        }


        /// <summary>
        /// Updates sync data and returns id switches.
        /// </summary>
        /// <param name="syncContext">The sync context.</param>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="updatedEntities">The updated entities.</param>
        /// <param name="deletedEntityIds">The deleted entity ids.</param>
        /// <param name="switchedEntityIds">The switched entity ids.</param>
        /// <param name="businessResult">The business result.</param>
        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, System.Collections.Generic.Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(syncContext, "syncContext");
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
            ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
            ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

            businessResult = new Lanlavik.Data.BusinessResult();

            // Only the first updated entity is used; any others are ignored, and an empty list
            // does nothing.
            var license = updatedEntities.Cast<Lanlavik.PV.Common.Right.SyncLicense>().FirstOrDefault();
            
            SyncSqlQueryService.CurrentSyncContext = syncContext;  
            if (license != null)
            {
                // This replaces the new result, so any earlier violations are dropped. Commercial
                // modules are applied only when the licence installs without error.
                businessResult = Lanlavik.Progiciel.Licence.SecondaryLicencesHelper.InstallSecondaryLicence(license.SecondaryLicense);
                if (businessResult.IsSuccess)
                {
                    var businessResultPack = new BusinessResult();
                    var rule = new ComputeRightDalService();
                    rule.UpdatePVLicenceCommercialModules(license.ClientId, license.LicenseCommercialModules, businessResultPack);
                    // Module errors are merged into the install result, not put in its place.
                    businessResult.Merge(businessResultPack);
                }
            }
            
            // No ids are switched, since licences carry no entity ids.
            return new UpdateDataResult();
        }
        #endregion
    }
}
