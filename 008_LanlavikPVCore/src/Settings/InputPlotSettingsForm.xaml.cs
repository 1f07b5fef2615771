/*
 * Code-behind for the plot settings form. The constructor builds the XAML components and then
 * installs an InputPlotSettingsModule as the form's module. That module's parameterless
 * constructor already loads the settings. A button handler opens a fixed web page.
 */
using System.Diagnostics;
using System.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Settings
{
    public partial class InputPlotSettingsForm
    {
        #region Properties
        public InputPlotSettingsModule Module
        {
            get { return (InputPlotSettingsModule)InternalModule; }
            set { InternalModule = value; }
        }
        #endregion
        #region Constructors
        public InputPlotSettingsForm()
        {
            InitializeComponent();
            // Unlike the imperial-unit form, no LoadData call follows here, because the module
            // constructed in InitializeModule loads its data itself.
            InitializeModule();
        }
        #endregion

        #region Methods
        private void InitializeModule()
        {
            Module = new InputPlotSettingsModule();
        }

        private void ExtendedButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vendor.example/products/field-crops");
        }
        #endregion
    }
}
