/*
 * Records a device's Firebase id for the authenticated caller. After token authentication, it
 * replaces the incoming ClientId with the current service context's client id and passes the
 * Firebase id, client and farm group to the notification data service, then returns true.
 */
namespace Lanlavik.PV.Core.Mobility
{
    using Lanlavik.PV.Common.Mobility.SmartSync;
    using Lanlavik.PV.Common.Notification;
    using Lanlavik.PV.Common.UserDirectory;
    using Lanlavik.Progiciel.ServiceModel;

    /// <summary>
    /// Saving firebase id.
    /// </summary>
    public class SaveFirebaseId : MobileServiceBase<NotificationParams, bool>
    {
        /// <inheritdoc/>
        public override bool Run(NotificationParams param)
        {
            this.AfterTokenAuthentication();
            param.ClientId = ServiceContext.Current.ClientId;
            var br = new Data.BusinessResult();
            NotificationDalService.SaveFirebaseId(param.FirebaseId, param.ClientId, param.FarmgroupId, br: br);
            return true;
        }
    }
}
