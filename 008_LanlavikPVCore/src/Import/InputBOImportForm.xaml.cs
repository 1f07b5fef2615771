/*
 * Code-behind for an entity form that owns an InputBOImportModule and loads its data through it.
 * When a parameter is prepared, a non-null one puts the module into SavMode, and the navigator
 * buttons are rebuilt. Delete buttons are offered only in SavMode or when function 146 grants some
 * right. F7 key presses are swallowed and turn off manipulation.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Import
{
    public partial class InputBOImportForm : UIEntityForm.UIEntityForm
    {
        private void InitializeModule() { Module = new InputBOImportModule(); }
        public InputBOImportModule Module
        {
            // The setter stores the same instance in both InternalPVModule and InternalModule, so
            // this cast holds for any module assigned through it.
            get { return (InputBOImportModule)InternalModule; }
            set
            {
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        public InputBOImportForm()
        {
            InitializeComponent();
            // Creates the module before the handler below is attached, because that handler reads
            // Module.IsSavMode.
            InitializeModule();
            PrepareParamChanged += InputBOImportForm_PrepareParamChanged;
        }

        private void InputBOImportForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            if (e.Param != null)
            {
                // The mode is only ever set here, so a later null parameter leaves it on.
                Module.IsSavMode = true;
            }

            // Mise à jour des boutons de suppression
            Navigator.Buttons = SetNavigatorButtons();
        }

        protected override bool LoadData()
        {
            Module.LoadData();
            return true;
        }

        private void XBOImportFormMaster_BeginPreviewKeyDown(object sender, BeginPreviewKeyDownEventArgs e)
        {
            if(e.Key == Key.F7)
            {
                // Marks F7 as handled so it is not processed further, and disables manipulation on
                // the form.
                e.Handled = true;
                IsManipulationEnabled = false;
            }
        }

        private NavigatorButtons SetNavigatorButtons()
        {
            NavigatorButtons navigatorButtons;
            // Example: if function 146 has RightType None and IsSavMode is false, the else branch
            // is taken and Delete and DeleteAll are left out.
            if (FunctionManager.Instance.GetFunction("146").RightType != Rights.RightType.None || Module.IsSavMode)
            {
                    navigatorButtons = NavigatorButtons.Delete | NavigatorButtons.DeleteAll | NavigatorButtons.Insert
                                       | NavigatorButtons.Duplicate | NavigatorButtons.Refresh | NavigatorButtons.Print;
            }
            else
            {
                navigatorButtons = NavigatorButtons.Insert | NavigatorButtons.Duplicate | NavigatorButtons.Refresh
                                   | NavigatorButtons.Print;
            }
            return navigatorButtons;
        }
    }
}
