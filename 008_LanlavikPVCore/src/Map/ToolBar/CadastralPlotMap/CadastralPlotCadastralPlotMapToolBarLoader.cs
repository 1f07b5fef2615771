using Lanlavik.PV.Common.Map;
using System;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.UIMapForm;

namespace Lanlavik.PV.Core.Map.ToolBar.CadastralPlotMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.CadastralPlot"/> map.
    /// </summary>
    internal class CadastralPlotCadastralPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Every tool below, Import included, needs direct editing mode.
            if (this.MapMode != MapMode.Direct)
                return;

            // The shared cadastral tools come first. Because Result is a set, any overlap with the
            // tools added below is absorbed.
            MapToolBarHelper.AddCommonCadastralTools(this.Result, this.Sheet, this.Sheets);

            // s'il y a simplement les droits de LECTURE pour cette fonction
            if (!FunctionManagerClientHelper.IsRightTypeConsultation( FunctionManager.Instance,
                                                                      UIMapHelper.GetFunctionId( this.Sheet )))
            {
                // Split and Merge are offered only when the right on this sheet's function is more
                // than consultation.
                this.Result.Add( MapToolKind.Split );
                this.Result.Add( MapToolKind.Merge );
            }
            // Import is offered whatever the right.
            this.Result.Add( MapToolKind.Import );
        }

        #endregion
    }
}
