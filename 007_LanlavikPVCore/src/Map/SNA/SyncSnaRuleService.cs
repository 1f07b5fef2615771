/*
 * Builds the user message for an SNA sync check failure from the resource string selected by the
 * message id in the parameters.
 */
namespace Lanlavik.PV.Core.Map.SNA
{
	using System.Text;
	using Lanlavik.Data;
	using Lanlavik.PV.Common.Map.SNA;
	using Lanlavik.PV.Sync;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Rules;

    /// <inheritdoc />
    public class SyncSnaRuleService : SyncRuleService<Sna, SyncSnaMessageParameters>
    {
        /// <inheritdoc />
        protected override string GetSyncMessage(Sna entity, SyncSnaMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            var message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // Farm-deleted and description-data-deleted failures, the two kinds raised by the
            // checks in SyncSnaService, get the SNA Number inserted into the resource text using
            // the current culture; any other kind returns the text unchanged.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted || syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted)
            {
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, message,
                    entity.Number);
            }
            else 
            {
                return message;
            }
        }
    }
}
