/*
 * Before reference lines are deleted, checks their plots through a lazily created sync rule
 * service and returns a business result. Lines without a plot are left out, and the remaining plot
 * ids are passed to a check against PV.Plot by Id. That check receives the same result object and
 * the message settings, and the filled result is returned.
 */
using System.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;

namespace Lanlavik.PV.Core.Guidance
{
    public class ReferenceLineRuleService:ServiceBase
    {
        #region Properties

        private SyncReferenceLineRuleService _syncReferenceLineRuleService;

        public SyncReferenceLineRuleService SyncReferenceLineRuleService
        {
            get
            {
                // Created on first access and reused for later calls on this instance.
                if (_syncReferenceLineRuleService == null)
                {
                    _syncReferenceLineRuleService = new SyncReferenceLineRuleService();
                }

                return _syncReferenceLineRuleService;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Vérification des données liées avant suppression
        /// </summary>
        /// <param name="referenceLines">ligne de référence a supprimer</param>
        public BusinessResult CheckLinkedData(ReferenceLineCollection referenceLines)
        {
            ParameterHelper.CheckNullParameter(referenceLines, nameof(referenceLines));

            var result = new BusinessResult();

            // An empty collection skips the check, so the returned result is the fresh empty one.
            if (referenceLines.Any())
            {
                //On ne vérifie pas les ligne de référence virtuelles (sans parcelle associée)
                var referenceLinesToCheck = new ReferenceLineCollection(referenceLines.
                    Where(item => !GuidHelper.IsNullOrEmpty(item.PlotId)));

                // PlotId.Value is read only from lines whose PlotId passed the null-or-empty
                // filter above. Any finding is recorded on result with the given message id and
                // error kind.
                SyncReferenceLineRuleService.CheckExistingData(referenceLinesToCheck, 
                    (item) => item.PlotId.Value,
                    new SyncReferenceLineMessageParameters()
                    {
                        MessageId = "Core.Guidance.Message.DeletedLineReferencePlotSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    },
                    "PV.Plot", "Id", result);
            }

            return result;
        }
        #endregion
    }
}
