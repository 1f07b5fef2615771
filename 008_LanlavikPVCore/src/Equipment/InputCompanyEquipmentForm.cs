/*
 * Reuses the equipment input form for company-level equipment by switching its module to company
 * mode, assigning its own function code, hiding the equipment report action, and giving it its own
 * name and title.
 */
using Lanlavik.PV.Common.Equipment;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Ecran de gestion des équipements de l'entreprise
    /// </summary>
    public class InputCompanyEquipmentForm : InputEquipmentForm
    {
        public InputCompanyEquipmentForm()
        {            
            Module.Mode = EquipmentMode.Company;
            Name = "xCompanyEquipmentForm";

            FunctionManager.SetFunction(this, "29");

            xToolBarGroupActionEquipmentReport.Visibility = System.Windows.Visibility.Collapsed;

            // Must run after Name is assigned, since the current Name is read here as the
            // format-state id.
            SetValue(UIFormatStateManager.IdProperty, Name);            
            Title = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.CompanyEquipmentFormTitle");
        }
    }
}
