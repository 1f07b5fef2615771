/*
 * Code-behind for a plot description tab whose DataContext is an InputPlotModule: on load it
 * selects the first comment tab, and its button opens OAD phyto kinds for the current plot
 * description, either through a lookup list or directly for the farm.
 */
using System.ComponentModel;
using System.Windows;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using TabItem = Lanlavik.Windows.Data.Internal.DataTabItem;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Contenu Tab Description
    /// </summary>
    public partial class DescriptionTabContent : UIControl
    {
        public DescriptionTabContent()
        {
            InitializeComponent();
            Loaded += DescriptionTabData_Loaded;
        }

        private void DescriptionTabData_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext may not be set yet when the control loads; without a module the selected
            // comment tab is left unchanged.
            if(Module == null)
                return;
            xCommentTabControl.SelectedIndex = 0;
        }

        public InputPlotModule Module
        {
            // The cast yields null when DataContext is null and throws when it holds another type.
            get { return (InputPlotModule)DataContext; }
        }

        private void ExtendedButton_Click(object sender, RoutedEventArgs e)
        {
            // A null id list does nothing, and so does an empty list, since neither count branch
            // below matches; two or more ids show the lookup so one can be chosen; exactly one
            // opens its URL directly.
            if(Module.CurrentItems.CurrentItem.PlotDescription.OADPhytoKindIds == null)
                return;
            if(Module.CurrentItems.CurrentItem.PlotDescription.OADPhytoKindIds.Count > 1)
                Lookup.ShowLookupCommand.Execute(xLookupOAD);
            else if(Module.CurrentItems.CurrentItem.PlotDescription.OADPhytoKindIds.Count == 1)
            {
                // The farm is looked up by the description's FarmId so the single kind's URL can
                // be opened for that farm.
                LookupFarm farm = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(Module.CurrentItems.CurrentItem.PlotDescription.FarmId);
                Module.CheckBusinessResult(LookupOADPhytoView.OpenOADUrl(farm, (OADPhytoKind)Module.CurrentItems.CurrentItem.PlotDescription.OADPhytoKindIds[0]));
            }
        }
    }
}
