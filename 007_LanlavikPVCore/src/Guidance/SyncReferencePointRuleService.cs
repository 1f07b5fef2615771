using System.Globalization;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Core.Third;



namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// SyncReferencePointRuleService
    /// </summary>
    public class SyncReferencePointRuleService : SyncRuleService<ReferencePoint, SyncReferencePointMessageParameters>
    {
        #region Protected methods
        /// <summary>
        /// Gets the synchronization message.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="syncMessageParameters">The synchronize message parameters.</param>
        /// <param name="connect">Connection.</param>
        /// <returns></returns>
        protected override string GetSyncMessage(ReferencePoint entity, SyncReferencePointMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult )
        {
            string message = string.Empty;
            string farmGroupName = string.Empty;
            LookupFarmGroup farmGroup = null;

            object[] ErrorKindObject = new object[0];
            message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
            // The farm group name is left empty when the id is null or empty or when the lookup
            // finds nothing, so the message still formats with a blank name.
            if (!GuidHelper.IsNullOrEmpty(entity.FarmGroupId))
            {
                farmGroup = LoadThirdService.GetFarmGroup(entity.FarmGroupId, GetLookupCache<LookupFarmGroup>(), connect, businessResult);
                if (farmGroup != null)
                {
                    farmGroupName = farmGroup.Name;
                }
            }
            // Only DescriptionDataDeleted gets arguments: {0} is the farm group name and {1} is
            // the point name. For other error kinds the arguments stay empty, so the resource
            // string must contain no placeholders.
            if (syncMessageParameters.ErrorKind == Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                ErrorKindObject = new object[] { farmGroupName, entity.Name };
            }
            message = string.Format(CultureInfo.CurrentCulture, message, ErrorKindObject);
            return message;
        }
        #endregion
       
    }
}
