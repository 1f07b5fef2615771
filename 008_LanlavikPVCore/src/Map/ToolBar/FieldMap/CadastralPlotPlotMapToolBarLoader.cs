using System;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.ToolBar.FieldMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.CadastralPlot"/> map.
    /// </summary>
    internal class CadastralPlotPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside direct editing mode this map kind gets no tools.
            if (this.MapMode != MapMode.Direct)
                return;

            // Gets the same tool set as the other cadastral plot loaders that call this helper.
            MapToolBarHelper.AddCommonCadastralTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.WorkCropPlotting"/> map.
    /// </summary>
    internal class DrawPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside direct editing mode no drawing tools are offered.
            if (this.MapMode != MapMode.Direct)
                return;

            // Gets the same drawing tool set as the other WorkCropPlotting loaders.
            MapToolBarHelper.AddCommonDrawTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.Plot"/> map.
    /// </summary>
    internal class PlotPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // The function id is read whatever the mode, though it is only used inside the direct
            // mode branch.
            String idFonction = UIMapForm.UIMapHelper.GetFunctionId(this.Sheet);

            // Ilot de proximite
            if (this.MapKind == MapKind.PlotOfProximity)
            {
                // GetPlots is offered to a PlotOfProximity map in every mode, so it can be the
                // only tool outside direct mode.
                this.Result.Add( MapToolKind.GetPlots );
            }
            // Unlike the other loaders, this one does not return early, so the tool added above
            // survives outside direct mode.
            if (this.MapMode == MapMode.Direct)
            {
                //s'il y a simplement les droits de LECTURE pour cette fonction
                if (!FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, idFonction))
                {
                    // Split and Merge are offered only when the right on this sheet's function is
                    // more than consultation.
                    this.Result.Add( MapToolKind.Split );
                    this.Result.Add( MapToolKind.Merge );
                }

                // Import is offered whatever the right.
                this.Result.Add( MapToolKind.Import );

                // The shared plot tools are added last. Because Result is a set, any overlap is
                // absorbed.
                MapToolBarHelper.AddCommonPlotTools(this.Result, this.Sheet, this.Sheets);
            }
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.Islet"/> map.
    /// </summary>
    internal class IsletPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside direct editing mode this map kind gets no tools.
            if (this.MapMode != MapMode.Direct)
                return;

            // Gets the same tool set as the other islet loaders that call this helper.
            MapToolBarHelper.AddCommonIsletTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.Raster"/> map.
    /// </summary>
    internal class RasterPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside direct editing mode this map kind gets no tools.
            if (this.MapMode != MapMode.Direct)
                return;

            // Sheets is not passed, so the tools added here cannot depend on the other open maps.
            MapToolBarHelper.AddCommonRasterTools(this.Result, this.Sheet);
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.SoilAnalysis1"/> map.
    /// </summary>
    internal class SoilAnalysisPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside direct editing mode this map kind gets no tools.
            if (this.MapMode != MapMode.Direct)
                return;

            // Gets the same tool set as the other soil analysis loaders that call this helper.
            MapToolBarHelper.AddCommonSoilAnalysisTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }
}
