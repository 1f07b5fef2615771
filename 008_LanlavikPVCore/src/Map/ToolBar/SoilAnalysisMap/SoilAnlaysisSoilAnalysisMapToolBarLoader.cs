using System;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.UIMapForm;

namespace Lanlavik.PV.Core.Map.ToolBar.SoilAnalysisMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.SoilAnalysis1"/> map.
    /// </summary>
    internal class SoilAnlaysisSoilAnalysisMapToolBarLoader : ToolBarLoader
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

            // The shared tools come first. Because Result is a set, any overlap with the tools
            // added below is absorbed.
            MapToolBarHelper.AddCommonSoilAnalysisTools(this.Result, this.Sheet, this.Sheets);

            // s'il y a simplement les droits de LECTURE pour cette fonction
            if (!FunctionManagerClientHelper.IsRightTypeConsultation( FunctionManager.Instance,
                                                                      UIMapHelper.GetFunctionId( this.Sheet )))
            {
                // Split and Merge are offered only when the right on this sheet's function is more
                // than consultation. A read-only user never sees them.
                this.Result.Add( MapToolKind.Split );
                this.Result.Add( MapToolKind.Merge );
            }
            // Import does not depend on the right, so a read-only user in direct mode still gets
            // it.
            this.Result.Add( MapToolKind.Import );
        }

        #endregion
    }
}
