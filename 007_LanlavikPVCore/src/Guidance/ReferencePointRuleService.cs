using System.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;

#pragma warning disable CS8625

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>Service permettant de gérer les règles métier du module Guidage lors de la suppression de données </summary>
    public class ReferencePointRuleService : ServiceBase
    {
        private SyncReferencePointRuleService _syncReferencePointRuleService;

        /// <summary>Permet de récupérer une nouvelle instance du service de synchronisation des points de repère</summary>
        public SyncReferencePointRuleService SyncReferencePointRuleService
        {
            get
            {
                // The service is created on first access and then reused by this instance for
                // every later call.
                if (_syncReferencePointRuleService == null)
                    _syncReferencePointRuleService = new SyncReferencePointRuleService();
                return _syncReferencePointRuleService;
            }
        }

        /// <summary>
        /// Permet de vérifier que les points de repère ne sont pas liés à d'autres données avant leur suppression.
        /// </summary>
        /// <param name="referencePoints">Les points de repère</param>
        public BusinessResult CheckLinkedData(ReferencePointCollection referencePoints)
        {
            ParameterHelper.CheckNullParameter(referencePoints, nameof(referencePoints));
            BusinessResult businessResult = new BusinessResult();
            if (referencePoints.Any())
            {
                // Only points with a non-empty FarmGroupId are checked, since points without a
                // farm group have no link to verify.
                var referencePointsSource = new ReferencePointCollection(referencePoints.Where(item => !GuidHelper.IsNullOrEmpty(item.FarmGroupId)));
                // Each remaining point's FarmGroupId is looked up against the Id column of
                // PV.FarmGroup, and any messages are added to businessResult.
                SyncReferencePointRuleService.CheckExistingData(referencePointsSource, item => item.FarmGroupId,
                    new SyncReferencePointMessageParameters()
                    {
                        MessageId = "Core.Guidance.Message.DeletedPointReferenceFarmGroupSyncMessage",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmGroupDeleted
                    },
                    "PV.FarmGroup", "Id", businessResult);
            }
            // If the collection is empty, no check runs and an empty BusinessResult is returned; a
            // null collection is rejected before this.
            return businessResult;
        }

    }
}
