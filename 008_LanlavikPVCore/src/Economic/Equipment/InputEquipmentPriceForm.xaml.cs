/*
 * Code-behind for the equipment price input screen, which shows an InputEquipmentPriceModule as
 * its data module. The constructor creates the module, hides the Navigator filter area, and
 * subscribes to the form's Loaded event and the module's default-filter changes. When the module
 * has set NeedRefresh since the last load, Loaded re-runs ActualizeDataCommand once. LoadData
 * loads the module's data before the base form's data.
 */
using Lanlavik.PV.Core.Economic.Equipment.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using System;
using System.Windows;

namespace Lanlavik.PV.Core.Economic.Equipment
{
    /// <summary>
    /// Interaction logic for InputEquipmentPriceForm.xaml
    /// </summary>
    public partial class InputEquipmentPriceForm : PV.Core.UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// The setter puts the same instance in both InternalModule and InternalPVModule, so the
        /// base form and the PV base see one module; the getter casts it back from InternalModule.
        /// </summary>
        public InputEquipmentPriceModule Module
        {
            get { return (InputEquipmentPriceModule)this.InternalModule; }
            set
            {
                this.InternalModule = value;
                this.InternalPVModule = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the InputEquipmentPriceForm class.
        /// </summary>
        public InputEquipmentPriceForm( )
        {
            this.InitializeComponent( );
            // This must run before the constructor subscribes to Module.DefaultFilterModule below,
            // because Module is null until InitializeModule assigns it.
            this.InitializeModule( );

            // Hide filters by default
            FunctionManager.SetOverrideVisibility( Navigator, Visibility.Collapsed );
            FunctionManager.SetOverrideRightType( Navigator, RightType.Authorized );
            this.SlaveRightType = RightType.Authorized;
            this.Loaded += new RoutedEventHandler( this.InputEquipmentPriceForm_Loaded );
            this.Module.DefaultFilterModule.FilterChanged += new EventHandler<PV.Core.Settings.DefaultFilterSettingsChangedEventArgs>( this.DefaultFilterModule_FilterChanged );
        }

        /// <summary>
        /// Handles the DefaultFilterSettingsChangedEventArgs event of the DefaultFilterModule control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DefaultFilterSettingsChangedEventArgs"/> instance containing the event data.</param>
        private void DefaultFilterModule_FilterChanged( object sender, DefaultFilterSettingsChangedEventArgs e )
        {
            // Asks the shared printing command to refresh each time the default filter changes.
            EquipmentPricePrintingCommand.PrintingCommand.Refresh( );
        }

        private void InputEquipmentPriceForm_Loaded( object sender, RoutedEventArgs e )
        {
            if( this.Module != null &&
                this.Module.NeedRefresh )
            {
                // NeedRefresh is set by the module's economic notifier handler, so a reload
                // happens only after an equipment price notification. The flag is cleared
                // afterwards so a later Loaded with no new notification does not reload again.
                ActualizeDataCommand.Execute( null, null );
                this.Module.NeedRefresh = false;
            }
        }

        private void InitializeModule( )
        {
            this.Module = new InputEquipmentPriceModule( );
        }

        protected override bool LoadData( )
        {
            // The && short-circuits, so base.LoadData runs only when the module's own load
            // returned true.
            return this.Module.LoadData( ) && base.LoadData( );
        }
    }
}
