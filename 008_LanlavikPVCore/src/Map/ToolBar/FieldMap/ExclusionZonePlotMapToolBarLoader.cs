/*
 * Gives the exclusion-zone layer a fixed set of seven map tools in Direct mode and none in any
 * other mode; no rights are consulted.
 */
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.ToolBar.FieldMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.ExclusionZone"/> map.
    /// </summary>
    internal class ExclusionZonePlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            if (this.MapMode != MapMode.Direct)
                return;

            // Result is a set, so a tool added twice is kept once.
            this.Result.Add( MapToolKind.Move );
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );
            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }
}
