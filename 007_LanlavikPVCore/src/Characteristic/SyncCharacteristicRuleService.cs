/*
 * Builds the text of a synchronization message for a characteristic by formatting the resource
 * string looked up from the message id, filling its placeholder with the entity name only for the
 * characteristic-sync message id and with null otherwise.
 */
namespace Lanlavik.PV.Core.Characteristic
{
    using System;
    using System.Globalization;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.Sync;

    /// <summary>
    /// Rules for Characteristic
    /// </summary>
    public class SyncCharacteristicRuleService : SyncRuleService<Lanlavik.PV.Common.Characteristic.Characteristic, SyncCharacteristicMessageParameters>
    {
        /// <inheritdoc/>
        protected override string GetSyncMessage(Lanlavik.PV.Common.Characteristic.Characteristic entity, SyncCharacteristicMessageParameters syncMessageParameters, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            object param = null;

            if (string.Equals(syncMessageParameters.MessageId, "Core.Characteristic.Message.SyncCharacteristicMessage", StringComparison.Ordinal))
            {
                param = entity.Name;
            }

            // When param stays null, string.Format inserts an empty string for any {0}
            // placeholder.
            return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), param);
        }
    }
}
