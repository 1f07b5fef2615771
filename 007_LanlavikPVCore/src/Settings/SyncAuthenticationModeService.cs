/*
 * Carries the platform's authentication-mode setting through synchronization as a single entity.
 * LoadData reads the current modes through AuthenticationModesParameterAccessorHelper and wraps
 * them in one SyncAuthenticationModeParameter with an empty Guid as its id. It also clears the
 * context's last-entity markers. UpdateData writes the first uploaded parameter back through the
 * same helper. Updated and deleted entities are never used in either direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Authentication;

namespace Lanlavik.PV.Core.Settings
{
    public class SyncAuthenticationModeService : SyncServiceBase, ISyncAuthenticationModeService
    {
        /// <summary>
        /// Loads the current authentication mode and returns it in the added entities
        /// </summary>
        /// <param name="syncContext">The <see cref="SyncContext"/> object of the current synchronize</param>
        /// <param name="addedEntities">The loaded authentication mode</param>
        /// <param name="updatedEntities">Always empty</param>
        /// <param name="deletedEntityIds">Always empty</param>
        /// <param name="businessResult">The <see cref="BusinessResult"/> containing a list of errors or warnings that occur during the synchronize</param> 
        /// <returns>The <see cref="SyncContext"/> object of the current synchronize</returns>
        public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            // All out parameters are assigned first. The updated and deleted lists stay empty and
            // are returned that way.
            addedEntities = new List<SyncAuthenticationModeParameter>();
            updatedEntities = new List<SyncAuthenticationModeParameter>();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();


            BusinessResult<AuthenticationModes> authenticationModesBR = AuthenticationModesParameterAccessorHelper.GetAuthenticationModes();

            // Read errors are merged, but the entity below is still built from whatever Value the
            // result holds.
            businessResult.Merge(authenticationModesBR);

            // Always exactly one entity. Its id is always Guid.Empty, so every load yields the
            // same identity.
            addedEntities = new SyncAuthenticationModeParameter()
            {
                Id = Guid.Empty,
                Parameter = authenticationModesBR.Value
            }.Yield().ToList();
            // All three markers are cleared because the whole setting is returned in this single
            // call.
            syncContext.LastAddedEntityId = null;
            syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId = null;
            return syncContext;
        }

        public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Only addedEntities is checked. The updated and deleted collections are never read,
            // so they may be null.
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");

            var addedParameters = addedEntities.Cast<SyncAuthenticationModeParameter>();

            businessResult = new BusinessResult();

            // Only the first added parameter is saved and any others are ignored. With none,
            // nothing is written and a new, empty result is returned.
            if (addedParameters.Any())
            {
                // The save result replaces businessResult instead of being merged into it.
                businessResult = AuthenticationModesParameterAccessorHelper.SaveAuthenticationModes(addedParameters.First().Parameter);
            }

            // Returned with no synchronized-element counts.
            return new UpdateDataResult();
        }
    }
}
