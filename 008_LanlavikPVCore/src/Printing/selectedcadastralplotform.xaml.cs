/*
 * Code-behind for the selected cadastral plot form: building it creates a
 * SelectedCadastralPlotModule from the given format state, then sets the surface column header,
 * adding the unit symbol when one is found.
 */
using System.Windows.Controls;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Data.FormatState;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Interaction logic for SelectedCadastralPlotForm.xaml
    /// </summary>
    public partial class SelectedCadastralPlotForm
    {
        /// <summary>
        /// Get or Set internal module.
        /// </summary>
        public SelectedCadastralPlotModule Module
        {
            // The module is held by the base as InternalModule; the cast throws if a different
            // module type was assigned there.
            get { return (SelectedCadastralPlotModule)InternalModule; }

            set { InternalModule = value; }
        }

        public SelectedCadastralPlotForm(MainFormatState mainFormatState)
        {
            this.InitializeComponent();
            // InitializeComponent runs first so the surface column from the XAML exists, and the
            // module is created before its header text is read.
            this.InitializeModule(mainFormatState);
            xCadastralPlotSurface.Header = Module.GetSurfaceWithUnitHeader();
        }
        private void InitializeModule(MainFormatState mainFormatState)
        {
            this.Module = new SelectedCadastralPlotModule(mainFormatState);
        }
    }
}
