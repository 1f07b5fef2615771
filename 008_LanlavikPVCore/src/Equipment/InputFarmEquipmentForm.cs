/*
 * Farm variant of the equipment input form: after the base constructor runs, it switches the
 * module to Farm mode, sets the function right code, shows the report action and sets a localized
 * title.
 */
namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Equipment is attached to a farm only
    /// </summary>
    public class InputFarmEquipmentForm : InputEquipmentForm
    {
        public InputFarmEquipmentForm()
            : base()
        {
            Module.Mode = Common.Equipment.EquipmentMode.Farm;
            Name = "xFarmEquipmentForm";
            Windows.Rights.FunctionManager.SetFunction(this, "30");
            // The UI state id reuses Name, so Name has to be assigned first.
            SetValue(Windows.UIFormatStateManager.IdProperty, Name);
            xToolBarGroupActionEquipmentReport.Visibility = System.Windows.Visibility.Visible;
            Title = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.FarmEquipmentFormTitle");
        }
    }
}
