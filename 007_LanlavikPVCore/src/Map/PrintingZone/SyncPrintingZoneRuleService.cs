using System.Globalization;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    using PrintingZone = Lanlavik.PV.Common.Map.PrintingZone;

    /// <summary>
    /// Processes a synchronization for printing zone.
    /// </summary>
    public class SyncPrintingZoneRuleService : SyncRuleService<PrintingZone.PrintingZone, SyncPrintingZoneMessageParameters>
    {
        /// <summary>
        /// Gets the message for a synchronization.
        /// </summary>
        /// <param name="entity">PrintingZone object</param>
        /// <param name="syncMessageParameters">Informations for the message</param>
        /// <param name="connect">ConnectionBase</param>
        /// <param name="businessResult">Business Result</param>
        /// <returns>Message</returns>
        protected override string GetSyncMessage(PrintingZone.PrintingZone entity, SyncPrintingZoneMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // MessageId must be set, because the null-forgiving operator passes it on to the
            // resource lookup unchecked.
            string message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId!);
            // Only the farm-deleted message is formatted, with the zone name as {0}; every other
            // message is returned as it is.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted)
                return string.Format(CultureInfo.CurrentCulture, message, entity.Name);
            else
                return message;
        }
    }
}
