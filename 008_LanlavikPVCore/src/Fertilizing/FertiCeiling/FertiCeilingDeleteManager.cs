/*
 * Plugs ferti-ceiling deletion into the generic entity delete manager. The constructor hands the
 * list module to the base and sets the resource path for delete messages. The overrides give each
 * row's name, add that name to NameList, and send the collected Guid ids to the input
 * ferti-ceiling service in one call.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Core.Fertilizing.FertiCeiling;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    public class FertiCeilingDeleteManager : EntityDeleteManager<Common.Fertilizing.FertiCeiling.FertiCeiling, FertiCeilingView, Guid>
    {
        public FertiCeilingDeleteManager(UIListModule<Common.Fertilizing.FertiCeiling.FertiCeiling, FertiCeilingView> module) : base(module)
        {
            this.DeleteMessagesPath = "Core.Fertilizing.FertiCeiling";
        }

        protected override BusinessResult DeleteEntities(List<Guid> ids)
        {
            return ServiceProviderHelper<IInputFertiCeilingService>.Instance.DeleteFertiCeilings(ids);
        }

        protected override string GetName(FertiCeilingView view)
        {
            return view.Name;
        }

        protected override void UpdateEntityView(FertiCeilingView view)
        {
            this.NameList.Add(view.Name);
        }
    }
}
