using Lanlavik.PV.Common.Map;
using System;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.UIMapForm;

namespace Lanlavik.PV.Core.Map.ToolBar.IsletMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.Islet"/> map.
    /// </summary>
    internal class IsletIsletMapToolBarLoader : ToolBarLoader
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

            // s'il y a simplement les droits de LECTURE pour cette fonction
            if (!FunctionManagerClientHelper.IsRightTypeConsultation( FunctionManager.Instance,
                                                                      UIMapHelper.GetFunctionId( this.Sheet )))
            {
                // Split and Merge are offered only when the right on this sheet's function goes
                // beyond consultation.
                this.Result.Add( MapToolKind.Split );
                this.Result.Add( MapToolKind.Merge );
            }
            // Import is offered whatever the right.
            this.Result.Add( MapToolKind.Import );
            // Added after the tools above. Because Result is a set, the order of these calls does
            // not change the outcome.
            MapToolBarHelper.AddCommonIsletTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }
}
