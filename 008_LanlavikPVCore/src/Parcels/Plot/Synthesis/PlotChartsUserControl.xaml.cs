/*
 * A WPF GroupBox subclass whose only code is a constructor that loads its content declared in
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data;
using System.Security.AccessControl;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common;
using System.Windows.Threading;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    /// <summary>
    /// Interaction logic for PlotChartsUserControl.xaml
    /// </summary>
    public partial class PlotChartsUserControl : System.Windows.Controls.GroupBox
    {
        public PlotChartsUserControl()
        {
            // InitializeComponent, from the markup half of this partial class, loads the declared
            // content; named child elements stay null until it runs, so it must come first in the
            // constructor.
            InitializeComponent();
        }
    }
}
