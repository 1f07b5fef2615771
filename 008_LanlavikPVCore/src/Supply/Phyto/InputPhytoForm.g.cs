#pragma warning disable 1591

namespace Lanlavik.PV.Core.Supply.Phyto {
    
    
    /// <summary>
    /// InputPhytoForm
    /// </summary>
    public class InputPhytoForm : global::Lanlavik.PV.Core.UIEntityForm.UIEntityForm, global::System.Windows.Markup.IComponentConnector {
        
        
        #pragma warning disable 649
        internal global::Lanlavik.Windows.Input.ToolBarButtonAction xImportWizardPhytoAction;
        
        internal global::Lanlavik.Windows.Input.ToolBarGroupAction xToolBarGrpActionStock;
        
        internal global::Lanlavik.Windows.Input.ToolBarButtonAction xToolBarButtonActionStock;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataItemsControl xPhytoList;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataLookupColumn xPhytoName;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataImageColumn xPhytoFiole;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataTextColumn xPhytoCode;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataLookupColumn xPhytoSupplyKind;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataLookupColumn xPhytoUnit;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataLookupColumn xPhytoPurchaseUnit;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataTextColumn xPhytoPurchaseUnitConversion;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataLookupColumn xPhytoRefNational;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn xPhytoLocked;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn xPhytoAvailableForSeed;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn xPhytoAvailableForBio;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataTextColumn xPhytoOutdoorReentryDelay;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataTextColumn xPhytoIntdoorReentryDelay;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataDatePickerColumn xPhytoLastDateForUse;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn xPhytoVisible;
        
        internal global::Lanlavik.Windows.Controls.DisplayDataTemplateColumn xPhytoConsultEPhy;
        #pragma warning restore 649
        
        private bool _contentLoaded;
        /// <summary>
        /// Call After all component are initialized (after Navigation)
        /// </summary>
        /// <returns>void</returns>
        /// <remarks>The InitializeComponent().
        /// </remarks>
        
        private void InitializeModule()
        {
        	Module = new Lanlavik.PV.Core.Supply.Phyto.InputPhytoModule();
        }
        
        /// <summary>
        /// InputPhytoForm module. 
        /// </summary>
        public Lanlavik.PV.Core.Supply.Phyto.InputPhytoModule Module {
            get {
                return ((Lanlavik.PV.Core.Supply.Phyto.InputPhytoModule)(this.InternalModule));
            }
            set {
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }
        
        /// <summary>
        /// InputPhytoForm constructor.
        /// </summary>
        public InputPhytoForm()
        {
        	//NOTE : InitializeComponent() et InitializeModule() Ne pas modifier l'ordre!
            InitializeComponent();
            InitializeModule();
            xImportWizardPhytoAction.CommandTarget = this;
            InitializeSearchControl();
            this.Loaded += new System.Windows.RoutedEventHandler(OnInputPhytoFormLoaded);
        }
        
        /// <summary>
       /// Manages the loading of the phyto form
       /// </summary>
        private void OnInputPhytoFormLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Loaded -= new System.Windows.RoutedEventHandler(OnInputPhytoFormLoaded);
            if (!Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance,"13"))//permet la modification
            {
                this.Navigator.Buttons &= ~Lanlavik.Windows.Controls.NavigatorButtons.Delete;
            }
        }
        
        
        /// <summary>
        /// Init the search contol
        /// </summary>
        private void InitializeSearchControl()
        {
            IsSearchControlEnabled = true;
            SearchColumnNames = new System.Collections.Generic.List<string>() { "xPhytoName" };            
        }  
        
        /// <summary>
        /// Return the Business Filter form of phyto module
        /// </summary>
        /// <returns></returns>
        protected override Lanlavik.PV.Core.BusinessFilter.BusinessFilterForm GetBusinessFilterForm()
        {
            return new PhytoBusinessFilterForm(Module.BusinessFilterModule);
        }
        
        /// <summary>
        /// Loading needed tables
        /// </summary>
        /// <returns></returns>
        protected override bool LoadData()
        {
            return Module.LoadData(Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Article | Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Composition | Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.EPhy | Lanlavik.PV.Common.Supply.Phyto.PhytoInfoLevels.Label, null);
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
            System.Uri resourceLocater = new System.Uri("/Lanlavik.PV.Core;component/src/supply/phyto/inputphytoform.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Supply\Phyto\InputPhytoForm.xaml"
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
            this.xImportWizardPhytoAction = ((Lanlavik.Windows.Input.ToolBarButtonAction)(target));
            return;
            case 2:
            this.xToolBarGrpActionStock = ((Lanlavik.Windows.Input.ToolBarGroupAction)(target));
            return;
            case 3:
            this.xToolBarButtonActionStock = ((Lanlavik.Windows.Input.ToolBarButtonAction)(target));
            return;
            case 4:
            this.xPhytoList = ((Lanlavik.Windows.Controls.DisplayDataItemsControl)(target));
            return;
            case 5:
            this.xPhytoName = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 6:
            this.xPhytoFiole = ((Lanlavik.Windows.Controls.DisplayDataImageColumn)(target));
            return;
            case 7:
            this.xPhytoCode = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 8:
            this.xPhytoSupplyKind = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 9:
            this.xPhytoUnit = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 10:
            this.xPhytoPurchaseUnit = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 11:
            this.xPhytoPurchaseUnitConversion = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 12:
            this.xPhytoRefNational = ((Lanlavik.Windows.Controls.DisplayDataLookupColumn)(target));
            return;
            case 13:
            this.xPhytoLocked = ((Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn)(target));
            return;
            case 14:
            this.xPhytoAvailableForSeed = ((Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn)(target));
            return;
            case 15:
            this.xPhytoAvailableForBio = ((Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn)(target));
            return;
            case 16:
            this.xPhytoOutdoorReentryDelay = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 17:
            this.xPhytoIntdoorReentryDelay = ((Lanlavik.Windows.Controls.DisplayDataTextColumn)(target));
            return;
            case 18:
            this.xPhytoLastDateForUse = ((Lanlavik.Windows.Controls.DisplayDataDatePickerColumn)(target));
            return;
            case 19:
            this.xPhytoVisible = ((Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn)(target));
            return;
            case 20:
            this.xPhytoConsultEPhy = ((Lanlavik.Windows.Controls.DisplayDataTemplateColumn)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
