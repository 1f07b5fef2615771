using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.CodeAnalysis;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.DataProvider;

#pragma warning disable 0105

namespace Lanlavik.PV.Core.Third.Farm
{
    public partial class LookupFarmGroupDataProvider : QueryPVDataProviderBase<LookupFarmGroupDataProvider, System.Guid, LookupFarmGroup, LookupFarmGroupFilter>
    {
        private void LookupFarmGroupDataProvider_Notified(object sender, Lanlavik.PV.Common.DataChangedNotifierEventArgs e)
        {
            this.Clear();
        }

    }

}
#pragma warning restore 0105
