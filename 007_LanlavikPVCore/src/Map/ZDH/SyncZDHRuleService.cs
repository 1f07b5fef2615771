using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// Rule used to check the validity of a ZDH entity during synchronization
    /// </summary>
    public class SyncZDHRuleService : SyncRuleService<Common.Map.ZDH.ZDH, SyncZDHMessageParameters>
    {
        #region Methods

        #region SyncRuleService<ZDHMessageParameters> Members

        protected override string GetSyncMessage(Common.Map.ZDH.ZDH entity, SyncZDHMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            String message = String.Empty;
            object[] messageParams = new object[0];

            // The resource string is a composite format, and its placeholders must match the
            // arguments chosen below.
            message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            switch (syncMessageParameters.ErrorKind)
            {
                // These two kinds fill placeholder {0} with the zone number; other kinds pass no
                // arguments, so their messages must have no placeholders.
                case BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted:
                case BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted:
                    messageParams = new object[] { entity.ZDHNumber };
                    break;
                default:
                    break;
            }

            // Formatting uses the current UI culture so numbers follow the user's locale.
            message = String.Format(CultureInfo.CurrentCulture, message, messageParams);
            return message;
        }
        #endregion
        #endregion
    }
}
