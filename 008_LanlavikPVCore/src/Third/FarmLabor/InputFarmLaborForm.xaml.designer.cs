namespace Lanlavik.PV.Core.Third.FarmLabor {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Input;
    
    
    /// <summary>
    /// InputFarmLaborForm
    /// </summary>
    public partial class InputFarmLaborForm : UIEntityForm.UIEntityForm, System.Windows.Markup.IComponentConnector {
        
        
        #line 54 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal InputFarmLaborForm xInputFarmLaborForm;
        
        #line default
        #line hidden
        
        
        #line 61 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarButtonAction xFarmLaborToolBarLienceUpdate;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarButtonAction xFarmLaborToolBarSendMail;
        
        #line default
        #line hidden
        
        
        #line 187 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarButtonAction xImportWizardFarmLaborAction;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarGroupAction xToolBarGroupActionFarmLaborReport;
        
        #line default
        #line hidden
        
        
        #line 192 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarMenuItemAction xToolBarDropDownFarmLaborReport;
        
        #line default
        #line hidden
        
        
        #line 197 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarMenuItemAction xToolBarMenuItemActionSynthetic;
        
        #line default
        #line hidden
        
        
        #line 199 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarMenuItemAction xToolBarMenuItemActionByMonth;
        
        #line default
        #line hidden
        
        
        #line 201 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarMenuItemAction xToolBarMenuItemActionByOperation;
        
        #line default
        #line hidden
        
        
        #line 203 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarMenuItemAction xToolBarMenuItemActionByCrop;
        
        #line default
        #line hidden
        
        
        #line 205 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarMenuItemAction xToolBarMenuItemActionByField;
        
        #line default
        #line hidden
        
        
        #line 207 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarMenuItemAction xToolBarMenuItemActionByFarm;
        
        #line default
        #line hidden
        
        
        #line 209 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Input.ToolBarMenuItemAction xToolBarMenuItemActionRiskExposureFarmLaborForm;
        
        #line default
        #line hidden
        
        
        #line 220 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataItemsControl xInputFarmLaborFormMaster;
        
        #line default
        #line hidden
        
        
        #line 226 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborOrder;
        
        #line default
        #line hidden
        
        
        #line 228 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xROPONumber;
        
        #line default
        #line hidden
        
        
        #line 230 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataDatePickerColumn xFarmLaborExpirationDate;
        
        #line default
        #line hidden
        
        
        #line 236 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborDeliveryName;
        
        #line default
        #line hidden
        
        
        #line 238 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataDatePickerColumn xFarmLaborDeliveryDate;
        
        #line default
        #line hidden
        
        
        #line 244 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborName;
        
        #line default
        #line hidden
        
        
        #line 246 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborFirstName;
        
        #line default
        #line hidden
        
        
        #line 248 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataLookupColumn xFarmLaborKind;
        
        #line default
        #line hidden
        
        
        #line 250 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataLookupColumn xFarmLaborFarm;
        
        #line default
        #line hidden
        
        
        #line 255 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborIdentification;
        
        #line default
        #line hidden
        
        
        #line 257 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataDatePickerColumn xFarmLaborStartingDate;
        
        #line default
        #line hidden
        
        
        #line 259 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataDatePickerColumn xFarmLaborEndingDate;
        
        #line default
        #line hidden
        
        
        #line 261 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataLookupColumn xFarmLaborCountryCodeISO;
        
        #line default
        #line hidden
        
        
        #line 263 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborAddress;
        
        #line default
        #line hidden
        
        
        #line 265 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborAddressComplement;
        
        #line default
        #line hidden
        
        
        #line 267 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataLookupColumn xFarmLaborPostalCode;
        
        #line default
        #line hidden
        
        
        #line 269 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataLookupColumn xFarmLaborCity;
        
        #line default
        #line hidden
        
        
        #line 271 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborAddressINSEE;
        
        #line default
        #line hidden
        
        
        #line 273 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborPhoneNumber;
        
        #line default
        #line hidden
        
        
        #line 275 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborMobilePhoneNumber;
        
        #line default
        #line hidden
        
        
        #line 277 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborFaxNumber;
        
        #line default
        #line hidden
        
        
        #line 279 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborEmailAdress;
        
        #line default
        #line hidden
        
        
        #line 281 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataCommentColumn xFarmLaborComment;
        
        #line default
        #line hidden
        
        
        #line 283 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn xFarmLaborUser;
        
        #line default
        #line hidden
        
        
        #line 285 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn xFarmLaborIsVisible;
        
        #line default
        #line hidden
        
        
        #line 287 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xCustomerId;
        
        #line default
        #line hidden
        
        
        #line 289 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal Lanlavik.Windows.Controls.DisplayDataTextColumn xFarmLaborUserLogin;
        
        #line default
        #line hidden
        
        
        #line 294 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
        internal InputFarmLaborDetailControl xFarmLaborDetail;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        private void InitializeModule()
        {
            this.Module = new InputFarmLaborModule();
        }

        public InputFarmLaborModule Module
        {
            get
            {
                return (InputFarmLaborModule) this.InternalModule;
            }
            set
            {
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Lanlavik.PV.Core;component/src/third/farmlabor/inputfarmlaborform.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Core.UI\Third\FarmLabor\InputFarmLaborForm.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.xInputFarmLaborForm = ((InputFarmLaborForm)(target));
            return;
            case 2:
            this.xFarmLaborToolBarLienceUpdate = ((Lanlavik.Windows.Input.ToolBarButtonAction)(target));
            return;
            case 3:
            this.xFarmLaborToolBarSendMail = ((Lanlavik.Windows.Input.ToolBarButtonAction)(target));
            return;
            case 4:
            this.xImportWizardFarmLaborAction = ((Lanlavik.Windows.Input.ToolBarButtonAction)(target));
            return;
            case 5:
            this.xToolBarGroupActionFarmLaborReport = ((Lanlavik.Windows.Input.ToolBarGroupAction)(target));
            return;
            case 6:
            this.xToolBarDropDownFarmLaborReport = ((Lanlavik.Windows.Input.ToolBarMenuItemAction)(target));
            return;
            case 7:
            this.xToolBarMenuItemActionSynthetic = ((Lanlavik.Windows.Input.ToolBarMenuItemAction)(target));
            return;
            case 8:
            this.xToolBarMenuItemActionByMonth = ((Lanlavik.Windows.Input.ToolBarMenuItemAction)(target));
            return;
            case 9:
            this.xToolBarMenuItemActionByOperation = ((Lanlavik.Windows.Input.ToolBarMenuItemAction)(target));
            return;
            case 10:
            this.xToolBarMenuItemActionByCrop = ((Lanlavik.Windows.Input.ToolBarMenuItemAction)(target));
            return;
            case 11:
            this.xToolBarMenuItemActionByField = ((Lanlavik.Windows.Input.ToolBarMenuItemAction)(target));
            return;
            case 12:
            this.xToolBarMenuItemActionByFarm = ((Lanlavik.Windows.Input.ToolBarMenuItemAction)(target));
            return;
            case 13:
            this.xToolBarMenuItemActionRiskExposureFarmLaborForm = ((Lanlavik.Windows.Input.ToolBarMenuItemAction)(target));
            return;
            case 14:
            this.xInputFarmLaborFormMaster = ((Lanlavik.Windows.Controls.DisplayDataItemsControl)(target));
            return;
            case 15:
            this.xFarmLaborOrder = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 16:
            this.xROPONumber = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 17:
            this.xFarmLaborExpirationDate = ((Lanlavik.Windows.Controls.DisplayDataDatePickerColumn)(target));
            return;
            case 18:
            this.xFarmLaborDeliveryName = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 19:
            this.xFarmLaborDeliveryDate = ((Lanlavik.Windows.Controls.DisplayDataDatePickerColumn)(target));
            return;
            case 20:
            this.xFarmLaborName = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 21:
            this.xFarmLaborFirstName = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 22:
            this.xFarmLaborKind = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 23:
            this.xFarmLaborFarm = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 24:
            this.xFarmLaborIdentification = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 25:
            this.xFarmLaborStartingDate = ((Lanlavik.Windows.Controls.DisplayDataDatePickerColumn)(target));
            return;
            case 26:
            this.xFarmLaborEndingDate = ((Lanlavik.Windows.Controls.DisplayDataDatePickerColumn)(target));
            return;
            case 27:
            this.xFarmLaborCountryCodeISO = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 28:
            this.xFarmLaborAddress = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 29:
            this.xFarmLaborAddressComplement = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 30:
            this.xFarmLaborPostalCode = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 31:
            this.xFarmLaborCity = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 32:
            this.xFarmLaborAddressINSEE = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 33:
            this.xFarmLaborPhoneNumber = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 34:
            this.xFarmLaborMobilePhoneNumber = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 35:
            this.xFarmLaborFaxNumber = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 36:
            this.xFarmLaborEmailAdress = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 37:
            this.xFarmLaborComment = ((Lanlavik.Windows.Controls.DisplayDataCommentColumn)(target));
            return;
            case 38:
            this.xFarmLaborUser = ((Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn)(target));
            return;
            case 39:
            this.xFarmLaborIsVisible = ((Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn)(target));
            return;
            case 40:
            this.xCustomerId = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 41:
            this.xFarmLaborUserLogin = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 42:
            this.xFarmLaborDetail = ((InputFarmLaborDetailControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
