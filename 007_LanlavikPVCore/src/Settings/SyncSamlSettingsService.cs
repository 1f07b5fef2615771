/*
 * Carries the current domain's SAML authentication parameters through synchronization as a single
 * entity. LoadData reads them for ServiceContext.Current.DomainId and wraps them in one
 * SyncSamlAuthenticationParameter. It also clears the context's last-entity markers. UpdateData
 * writes the first uploaded parameter back for the same domain. Updated and deleted entities are
 * never used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.IC.Common.Linq;

using ProgProgiciel = Lanlavik.Progiciel;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Sync;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Settings
{
    public class SyncSamlSettingsService: SyncServiceBase, ISyncSamlSettingsService
    {
        public override Common.Sync.SyncContext LoadData(Common.Sync.SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
        {
            addedEntities = new List<SyncSamlAuthenticationParameter>();
            updatedEntities = new List<SyncSamlAuthenticationParameter>();
            deletedEntityIds = new List<Guid>();
            businessResult = new BusinessResult();


            // The domain always comes from the ambient ServiceContext, not from the sync context.
            BusinessResult<ProgProgiciel.Data.Startup.SamlAuthenticationParameter> samlAuthenticationParameterBR = 
                ProgProgiciel.Domain.SamlAuthenticationParameterAccessorHelper.GetSamlAuthenticationParameters(ProgProgiciel.ServiceModel.ServiceContext.Current.DomainId);

            // Read errors are merged, yet the entity below is built regardless from whatever Value
            // the result holds.
            businessResult.Merge(samlAuthenticationParameterBR);

            // A new Guid is generated on every load, so the entity's id differs from one load to
            // the next.
            addedEntities = new SyncSamlAuthenticationParameter()
            {
                Id = Guid.NewGuid(),
                Parameter = samlAuthenticationParameterBR.Value
            }.Yield().ToList();
            syncContext.LastAddedEntityId = null;
            syncContext.LastUpdatedEntityId = null;
            syncContext.LastDeletedEntityId = null;
            return syncContext;
        }

        public override UpdateDataResult UpdateData(Common.Sync.SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
        {
            // Only addedEntities is checked. The other collections are never read.
            ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");

            var addedParameters = addedEntities.Cast<SyncSamlAuthenticationParameter>();

            businessResult = new BusinessResult();

            // Only the first added parameter is saved. With none, the result stays new and empty.
            if (addedParameters.Any())
            {
                // The result of the set call replaces businessResult instead of being merged into
                // it.
                businessResult = ProgProgiciel.Domain.SamlAuthenticationParameterAccessorHelper.SetSamlAuthenticationParameters(
                    addedParameters.First().Parameter, 
                    ProgProgiciel.ServiceModel.ServiceContext.Current.DomainId);
            }

            return new UpdateDataResult();

        }
    }
}
