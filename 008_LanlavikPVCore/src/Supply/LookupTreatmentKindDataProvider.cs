using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.Parameters;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.UIElements;
using Lanlavik.PV.Common.Exercise;
using Lanlavik.PV.Common.List.Exercise;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Output;
using Lanlavik.PV.Common.Specific.InputSpecific;
using Lanlavik.PV.Common.Specific.OutputSpecific;
using Lanlavik.PV.Common.List.Specific.InputSpecific;
using Lanlavik.PV.Common.List.Specific.OutputSpecific;
using Lanlavik.PV.Common.List.BlockForecast;
using Lanlavik.PV.Common.BlockForecast;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Exercise;
using Lanlavik.PV.Core.List.Specific.InputSpecific;
using Lanlavik.PV.Core.List.Specific.OutputSpecific;
using Lanlavik.PV.Core.List.Output;
using Lanlavik.PV.Core.List.BlockForecast;
using Lanlavik.PV.Core.Specific.InputSpecific;
using Lanlavik.PV.Core.Specific.OutputSpecific;
using Lanlavik.PV.Core.BlockForecast;
using Lanlavik.PV.Core.Cooperative;
using Lanlavik.LoadBalancing;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Treatment kind provider whose loads go to the supply load service, with one instance shared
    /// per service scope.
    /// </summary>
    public class LookupTreatmentKindDataProvider : DataProviderBase<Guid, LookupTreatmentKind, LookupTreatmentKindFilter>
    {        
        public static readonly BusinessDataProviderDescription<LookupTreatmentKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupTreatmentKindDataProvider>(ObjectScope.Service);

        /// <summary>
        /// loadingKind is not passed on; every load sends only the filter parameters to
        /// LoadTreatmentKinds.
        /// </summary>
        protected override IEnumerable<LookupTreatmentKind> LoadEntities(LookupTreatmentKindFilter parameters, Common.LoadingKind loadingKind, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadSupplyService>.Instance.LoadTreatmentKinds(parameters, out businessResult);
        }
    }
}
