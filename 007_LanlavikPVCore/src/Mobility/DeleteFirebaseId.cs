#region

using Lanlavik.Data;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Notification;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.Progiciel.ServiceModel;

#endregion

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Deletes the firebase identifier.
    /// </summary>
    public class DeleteFirebaseId : MobileServiceBase<NotificationParams, bool>
    {
        /// <summary>
        /// Runs this mobile service.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>The operation's success.</returns>
        public override bool Run(NotificationParams param)
        {
            AfterTokenAuthentication();

            // The client id comes from the authenticated context, not from the request, but it is
            // not passed to the delete below.
            param.ClientId = ServiceContext.Current.ClientId;

            var br = new BusinessResult();

            // The result collected in br is never checked, so the method reports true even when
            // the delete records an error.
            NotificationDalService.DeleteFirebaseId(param.FirebaseId, param.FarmgroupId, null, br);
            return true;
        }
    }
}
