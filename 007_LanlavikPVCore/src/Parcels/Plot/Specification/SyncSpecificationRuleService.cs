/*
 * Checks synchronised plot specifications for references to crops and active substances that no
 * longer exist, and puts a sync message on each specification that still points to one.
 * CheckLinkedData runs the crop check and then the active substance check, each on its own
 * BusinessResult, and merges both results. Each check first collects every referenced id, asks
 * CommonRuleService which of them are missing from their table, and only then walks the
 * specifications to find those that hold a missing id. GetSyncMessage builds the text of those
 * messages from the resource for the message id.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Sync;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot.Specification
{
    public class SyncSpecificationRuleService : SyncRuleService<Lanlavik.PV.Common.Parcels.Plot.Specification.Specification, SyncSpecificationMessageParameters>
    {
        /// <summary>
        /// For the specification sync message, the entity name fills the placeholder of the
        /// resource string. For any other message id, v stays null, and string.Format renders a
        /// null argument as empty text.
        /// </summary>
        protected override string GetSyncMessage(Lanlavik.PV.Common.Parcels.Plot.Specification.Specification entity, SyncSpecificationMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            object v = null;
            if (syncMessageParameters.MessageId == "Core.Parcels.Plot.InputSpecification.Message.SyncSpecificationMessage")
            {
                v = entity.Name;
            }

            return string.Format(System.Globalization.CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), v);
        }

        /// <summary>
        /// Both checks always run, even when the first one reports violations, so the merged result
        /// can hold messages from either check.
        /// </summary>
        public BusinessResult CheckLinkedData(SpecificationCollection specifications)
        {
            var businessResult = new BusinessResult();

            // Crops
            businessResult.Merge(this.CheckLinkedCrops(specifications));

            // ActiveSubstance
            businessResult.Merge(this.CheckLinkedActiveSubstances(specifications));
            return businessResult;
        }

        private BusinessResult CheckLinkedCrops(SpecificationCollection specifications)
        {
            var businessResult = new BusinessResult();
            // Specifications without FertiCeiling and groups without CropIds are skipped, and
            // duplicates are kept. For example, ceiling groups [{A, B}, {null}] give [A, B].
            var cropsIds = specifications.Where(item => item.FertiCeiling != null).SelectMany(item => item.FertiCeiling.FertiCeilingCropGroups).Where(item => item.CropIds != null).SelectMany(item => item.CropIds).ToList();
            // The ids are looked up in column CropId of PV.Crop. businessResult is passed in so
            // the lookup can report into it, and the success test below reads it.
            var unexistingCrops = new CommonRuleService().GetUnexistingIds<Guid>(cropsIds, "PV.Crop", "CropId", null, businessResult);

            // If the lookup left businessResult unsuccessful, no specification is flagged, even
            // when some ids came back as missing.
            if (businessResult.IsSuccess)
            {
                if (unexistingCrops != null && unexistingCrops.Any())
                {
                    // Only specifications whose IsCropCeiling is 0 are checked. A missing crop
                    // under any other value raises no message.
                    foreach (var specification in specifications.Where(item => item.FertiCeiling != null && item.FertiCeiling.IsCropCeiling == 0))
                    {
                        // Groups without crop ids are skipped here too, as in the id collection
                        // step above.
                        if (unexistingCrops.Intersect(specification.FertiCeiling.FertiCeilingCropGroups.Where(item => item.CropIds != null).SelectMany(item => item.CropIds)).Any())
                        {
                            // Intersect(...).Any() is a single test, so a specification gets at
                            // most one message however many of its crop ids are missing.
                            this.AddBusinessSyncMessage(specification, new SyncSpecificationMessageParameters
                            {
                                MessageId = "Core.Parcels.Plot.InputSpecification.Message.SyncSpecificationMessage",
                                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                            }, null, businessResult);
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// This check follows the same flow as the crop check. It reads the ids in
        /// ActiveSubstanceRestrictions, looks them up in column Id of PV.ActiveSubstance, and puts
        /// no IsCropCeiling-like condition on the specification.
        /// </summary>
        private BusinessResult CheckLinkedActiveSubstances(SpecificationCollection specifications)
        {
            var businessResult = new BusinessResult();
            var activeSubstanceIds = specifications.Where(item => item.ActiveSubstanceRestrictions != null).SelectMany(item => item.ActiveSubstanceRestrictions).Where(item => item.ActiveSubstanceIds != null).SelectMany(item => item.ActiveSubstanceIds).ToList();
            var unexistingActiveSubstances = new CommonRuleService().GetUnexistingIds<Guid>(activeSubstanceIds, "PV.ActiveSubstance", "Id", null, businessResult);

            if (businessResult.IsSuccess)
            {
                if (unexistingActiveSubstances != null && unexistingActiveSubstances.Any())
                {
                    // Specifications with no non-null active substance ids are dropped before the
                    // intersect test. The test would find nothing for them anyway.
                    foreach (var specification in specifications.Where(item => item.ActiveSubstanceRestrictions != null && item.ActiveSubstanceRestrictions.Where(a => a.ActiveSubstanceIds != null).SelectMany(a => a.ActiveSubstanceIds).Any()))
                    {
                        // Each matching specification gets one DescriptionDataDeleted message,
                        // however many of its substance ids are missing.
                        if (unexistingActiveSubstances.Intersect(specification.ActiveSubstanceRestrictions.Where(item => item.ActiveSubstanceIds != null).SelectMany(item => item.ActiveSubstanceIds)).Any())
                        {
                            this.AddBusinessSyncMessage(specification, new SyncSpecificationMessageParameters
                            {
                                MessageId = "Core.Parcels.Plot.InputSpecification.Message.SyncSpecificationMessage",
                                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                            }, null, businessResult);
                        }
                    }
                }
            }

            return businessResult;
        }
    }
}
