/*
 * Hosts the input crop list form on one InputCropModule. The constructor creates that module and
 * hands it to the detail control. It also sets search on xCropName, and in Category setting mode
 * it points the settings shortcut at the botanical species proxy. LoadData picks crop info levels
 * from rights and passes them to the module. A close that is not cancelled saves defaults and
 * updates fertilizer data through the module.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Crop
{
    public partial class InputCropForm : UIEntityForm.UIEntityForm
    {
        public InputCropForm()
        {
            this.InitializeComponent();
            this.InitializeModule();
            base.Closing += this.InputCropForm_Closing;
            this.xInputCropDetailControl.Module = this.Module;
            this.xInputCrop.PreviousDataValueCopying += this.XInputCrop_PreviousDataValueCopying;
            if (PVContextManager.CurrentSettingMode == PVContextLevel.Category)
            {
                base.ShowSettingOn = typeof(InputBotanicalSpeciesSettingsFormProxy);
            }
            this.InitializeSearchControl();
            base.Loaded += this.InputCropForm_Loaded;
        }

        private void XInputCrop_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            // Only when the column losing focus is the PAC specification column is the copy event
            // marked handled; other columns are left untouched.
            if (e.LostFocusColumn == this.xCropPACSpecificationId)
            {
                e.Handled = true;
            }
        }

        private void InputCropForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the navigator adjustment runs once, even if the form loads
            // again.
            base.Loaded -= this.InputCropForm_Loaded;
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "13"))
            {
                this.Navigator.Buttons &= ~NavigatorButtons.RefreshLastSave;
            }
        }

        private void InitializeSearchControl()
        {
            base.IsSearchControlEnabled = true;
            base.SearchColumnNames = new List<string>
            {
                "xCropName"
            };
        }

        private void InputCropForm_Closing(object sender, CancelEventArgs e)
        {
            // Another Closing handler may already have cancelled the close, so saving and updating
            // happen only when the form really closes.
            if (!e.Cancel)
            {
                this.Module.Manager.SaveExecutedDefault(this);
                this.Module.UpdateFertiData();
            }
        }

        protected override bool LoadData()
        {
            // Levels start at Base and gain ObligationHarvest when the right check for code "275"
            // is not none, giving Base | ObligationHarvest; otherwise Base alone is loaded.
            CropInfoLevels cropInfoLevels = CropInfoLevels.Base;
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "275"))
            {
                cropInfoLevels |= CropInfoLevels.ObligationHarvest;
            }
            this.Module.LoadData(cropInfoLevels);
            return true;
        }

        public InputCropModule Module
        {
            get
            {
                return (InputCropModule)base.InternalModule;
            }
            // Both base properties get the same instance, so the getter's cast of InternalModule
            // returns the module set here.
            set
            {
                base.InternalPVModule = value;
                base.InternalModule = value;
            }
        }

        private void InitializeModule()
        {
            this.Module = new InputCropModule();
        }
    }
}
