/*
 * Plugs cadastral plots into EntityDeleteManager. It sets the message path in the constructor,
 * sends the id list to the cadastral plot service for deletion, and reads each view's TitleImage
 * as both its listed name and its display name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class CadastralPlotDeleteManager : EntityDeleteManager<Common.Parcels.CadastralPlot.CadastralPlot, InputCadastralPlot.CadastralPlotView, Guid>
    {
        public CadastralPlotDeleteManager(UIListModule<Common.Parcels.CadastralPlot.CadastralPlot, InputCadastralPlot.CadastralPlotView> module)
            : base(module)
        {
            // Assigned in the constructor so the path is in place before the base class runs any
            // delete on this instance.
            DeleteMessagesPath = "Core.Parcels.CadastralPlot";
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // The service's BusinessResult is handed back unchanged, so violations reach the
            // caller exactly as the service reports them.
            businessResult = ServiceModel.ServiceProviderHelper<IInputCadastralPlotService>.Instance.DeleteCadastralPlots(ids);
        }

        protected override void UpdateEntityView(InputCadastralPlot.CadastralPlotView view)
        {
            // Each call appends; the same TitleImage added twice appears twice.
            NameList.Add(view.TitleImage);
        }

        protected override string GetName(InputCadastralPlot.CadastralPlotView view)
        {
            return view.TitleImage;
        }
    }
}
