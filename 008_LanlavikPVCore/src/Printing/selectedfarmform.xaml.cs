/*
 * Code-behind for the selected farm form: it creates a SelectedFarmModule at construction and acts
 * on the LaunchMode property the first time the form is loaded, with LaunchMode defaulting to
 * Delivery. Only Export mode does work here, putting the module in export mode and loading its
 * data.
 */
using System.Windows;
using System.Windows.Controls;

using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Interaction logic for SelectedFarmForm.xaml
    /// </summary>
    public partial class SelectedFarmForm
    {
        #region Properties
        public LaunchMode LaunchMode
        {
            get { return (LaunchMode)GetValue(LaunchModeProperty); }
            set { this.SetValue(LaunchModeProperty, value); }
        }
        /// <summary>
        /// Registered as a dependency property so it can be set from XAML or bindings. Its value is
        /// read when the form first loads, not in the constructor, so it can still be set after
        /// construction.
        /// </summary>
        public static readonly DependencyProperty LaunchModeProperty = DependencyProperty.Register("LaunchMode", typeof(LaunchMode), typeof(SelectedFarmForm), new FrameworkPropertyMetadata(LaunchMode.Delivery));

        /// <summary>
        /// Get or Set internal module.
        /// </summary>
        public SelectedFarmModule Module
        {
            get { return (SelectedFarmModule)InternalModule; }

            set { InternalModule = value; }
        }
        #endregion

        #region Constructor
        public SelectedFarmForm()
        {
            this.InitializeComponent();
            this.InitializeModule();
            this.Loaded += SelectedFarmForm_Loaded;           
        }
        void SelectedFarmForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Parameters and Delivery leave the module untouched, so no data is loaded for them
            // here.
            switch (LaunchMode)
            {
                case LaunchMode.Export:
                    {
                        // Export mode is set on the module before its data is loaded.
                        Module.IsExportMode = true;
                        Module.LoadData();
                        break;
                    }
                case LaunchMode.Parameters:
                    {
                        break;
                    }
                case LaunchMode.Delivery:
                    {
                        break;
                    }
            }
            // The handler detaches itself, so a later Loaded event, such as when the form joins
            // the visual tree again, does not load the data a second time.
            this.Loaded -= SelectedFarmForm_Loaded;
        }
        #endregion

        #region Initializations
        private void InitializeModule()
        {
            this.Module = new SelectedFarmModule();
        }
        #endregion

    }
}
