/*
 * Connects plot specifications to the generic sync base: loads, adds, updates and deletes go
 * straight to SpecificationDalService, while two checks decide which incoming specifications need
 * special handling. CheckLinkedData runs the reference checks of SyncSpecificationRuleService and
 * returns the ids of specifications that point to deleted crops or active substances. CheckUnicity
 * finds specifications that break the unicity rule and asks SpecificationRuleService to make each
 * one unique against the rest of the batch. It returns the specifications it changed, each tagged
 * with a rename message.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Sync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot.Specification
{
    public class SyncSpecificationService : SyncPCServiceBase<Lanlavik.PV.Common.Parcels.Plot.Specification.Specification, SpecificationCollection, SpecificationFilter>, ISyncSpecificationService
    {
        protected override BusinessResult AddEntities(SpecificationCollection addedEntities, SpecificationFilter filter)
        {
            return PV.Core.Parcels.Plot.SpecificationDalService.Add(addedEntities, false, null);
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, SpecificationFilter filter)
        {
            // The id list is turned into a set, so a repeated id reaches the delete only once.
            return PV.Core.Parcels.Plot.SpecificationDalService.Delete(new HashSet<Guid>(deletedEntityIds), null);
        }

        protected override BusinessResult<SpecificationCollection> LoadEntities(SpecificationFilter filter)
        {
            // Loads and updates both use SpecificationInfoLevel.All, so the full specification is
            // read and written.
            return PV.Core.Parcels.Plot.SpecificationDalService.LoadSync(filter, SpecificationInfoLevel.All, null);
        }

        protected override BusinessResult UpdateEntities(SpecificationCollection updatedEntities, SpecificationFilter filter)
        {
            return PV.Core.Parcels.Plot.SpecificationDalService.Update(updatedEntities, SpecificationInfoLevel.All, null);
        }

        protected override BusinessResult<List<Guid>> CheckLinkedData(SpecificationCollection entities)
        {
            var businessResult = new SyncSpecificationRuleService().CheckLinkedData(entities);
            // Value starts as an empty list, so when there are no violations the caller gets no
            // ids.
            var result = new BusinessResult<List<Guid>>()
            {
                Value = new List<Guid>()
            };

            if (businessResult.HasViolations())
            {
                result.Merge(businessResult);
                // Only violations of kind DescriptionDataDeleted, keyed on Id, yield ids. All the
                // violations are merged, so their messages travel with the result.
                result.Value.AddRange(new PV.Common.CommonRule().GetViolatedEntityIds(businessResult, "Id", new int[] { BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }));
            }

            return result;
        }

        protected override BusinessResult<SpecificationCollection> CheckUnicity(SpecificationCollection entities)
        {
            BusinessResult<SpecificationCollection> result = new BusinessResult<SpecificationCollection>();
            BusinessResult businessResult = new BusinessResult();

            // Violations are written into businessResult, which is only read for Unicity
            // violations. Any other kind raised here is not passed on.
            SpecificationRuleService.CheckSpecificationUnicity(entities, null, businessResult);
            if (businessResult.HasViolations(BusinessErrorKindsPV.FieldRef.Unicity))
            {
                // Value is set only when a unicity violation exists; otherwise it is left unset.
                result.Value = new SpecificationCollection();
                foreach (Guid id in new CommonRule().GetViolatedEntityIds(businessResult, "Id", new int[] { BusinessErrorKindsPV.FieldRef.Unicity }))
                {
                    // First requires the violated id to be present in entities.
                    Lanlavik.PV.Common.Parcels.Plot.Specification.Specification specification = entities.First(item => item.Id == id);
                    // The specification is made unique against the whole batch, and the result of
                    // every such call is merged into result.
                    result.Merge(SpecificationRuleService.SetSpecificationUnicity(specification, entities));
                    // IsSuccess is read from the merged result, not from this call alone. An
                    // earlier failure can therefore stop later specifications from being added and
                    // tagged.
                    if (result.IsSuccess)
                    {
                        result.Value.Add(specification);
                        // The rename message has kind RenamedExisting and is recorded on result.
                        // GetSyncMessage fills its text with the name of the specification.
                        new SyncSpecificationRuleService().AddBusinessSyncMessage(
                            specification,
                            new SyncSpecificationMessageParameters()
                            {
                                MessageId = "Core.Parcels.Plot.InputSpecification.Message.SyncSpecificationMessage",
                                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting
                            },
                            null,
                            result);
                    }
                }
            }

            return result;
        }
    }
}
