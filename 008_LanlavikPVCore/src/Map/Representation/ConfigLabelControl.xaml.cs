using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using System.Windows;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Interaction logic for ConfigLabelControl.xaml
    /// </summary>
    public partial class ConfigLabelControl : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigLabelControl"/> class.
        /// </summary>
        public ConfigLabelControl()
        {
            InitializeComponent();

            Loaded += ConfigLabelControl_Loaded;
            xVarGrid.PreviousDataValueCopying += LabelVariableGrid_PreviousDataValueCopying;
        }

        private void ConfigLabelControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Deferred to Loaded because Module reads DataContext, which may not be set yet in the
            // constructor; initializing there would cast null and pass a null handler.
            xUpDownArrow.Initialize(xVarGrid, Module.UpDownVariableHandler);
        }

        /// <summary>
        /// Marking the event handled stops the grid from copying the previous row's value into the
        /// new row.
        /// </summary>
        private void LabelVariableGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            //Copy of value is overridden
            e.Handled = true;
        }

        #region Properties

        /// <summary>
        /// Gets the module.
        /// </summary>
        public ConfigThemeModule Module
        {
            // Throws InvalidCastException if DataContext is any other type; returns null when
            // DataContext is null.
            get { return (ConfigThemeModule)DataContext; }
        }

        #endregion //Properties
    }
}
