/*
 * WPF control that builds its layout from the paired XAML file and carries a maintenance module
 * reference that callers assign.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Logique d'interaction pour InputEquipmentMaintenanceDetailControl.xaml
    /// </summary>
    public partial class InputEquipmentMaintenanceDetailControl : Lanlavik.Windows.UIControl
    {
        /// <summary>
        /// Settable by callers and not read anywhere in this class.
        /// </summary>
        public InputEquipmentMaintenanceModule Module { get; set; }

        public InputEquipmentMaintenanceDetailControl()
        {
            // Loads the XAML-declared elements; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
