/*
 * Shows a list of harvest stock price entries through an InputStockPriceHarvestModule and offers
 * two sale report print commands for it. The constructor builds the module, then hooks the
 * open-parameter and Loaded events. PrepareParamChanged applies a cloned default filter,
 * ParamChanged moves the grid to the requested harvest, and MasterMoveOnCurrent falls back to the
 * first row and ends the first-load phase. Both print commands share LaunchPrinting and one
 * CanExecute check, differing only in the document code they pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Printing.SaleReport;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Economic.Harvest.InputStockPriceHarvest;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.Windows.Rights;
namespace Lanlavik.PV.Core.Economic.Harvest
{
    /// <summary>
    /// Interaction logic for InputStockPriceHarvestForm.xaml
    /// </summary>
    public partial class InputStockPriceHarvestForm : UIEntityForm.UIEntityForm
    {
        #region Constructors :
        void InitializeModule()
        {
            // Going through the Module setter, not a base property, so that both base references
            // get the same instance.
            Module = new InputStockPriceHarvestModule();
        }

        public InputStockPriceHarvestModule Module
        {
            get
            {
                // The getter casts InternalModule, so it throws InvalidCastException if
                // InternalModule is ever set to a different module type.
                return (InputStockPriceHarvestModule)base.InternalModule;
            }
            set
            {
                base.InternalModule = value;
                // Both base properties are written so the generic and the PV-specific views of the
                // module stay the same object.
                InternalPVModule = value;
            }
        }

        public InputStockPriceHarvestForm()
        {
            InitializeComponent();
            // Must run before the handlers below are attached, because each of them reads Module.
            InitializeModule();

            ParamChanged += new EventHandler<ParamChangeEventArgs>(InputStockPriceHarvestForm_ParamChanged);
            PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(InputStockPriceHarvestForm_PrepareParamChanged);
            Loaded += new System.Windows.RoutedEventHandler(InputStockPriceHarvestForm_Loaded);

            // When the right of function "276" is None, the slave part is given no right at all.
            if (FunctionManager.Instance.GetFunction("276").RightType == RightType.None)
                this.SlaveRightType = RightType.None;
        }
        #endregion

        #region Methodes privees

        /// <summary>
        /// Prepare de la form
        /// </summary>
        private void InputStockPriceHarvestForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // A null or non-OpenParams parameter is ignored and the current filter is left as it
            // is.
            OpenParams prepareParam = e.Param as OpenParams;

            if (prepareParam == null)
                return;

            // Clone pour déconnecter la reference de la clef de ListView
            DefaultFilterSettings formDefaultSettings = prepareParam.Filter.Clone();

            // On the first load the cloned settings become the filter module's current entity
            // outright. On later opens they go through OverrideDefaultFilterSettings instead.
            // IsFirstLoad is cleared in MasterMoveOnCurrent.
            if (IsFirstLoad)
            {
                Module.DefaultFilterModule.CurrentEntity = formDefaultSettings;
            }
            else
            {
                OverrideDefaultFilterSettings(formDefaultSettings);
            }
        }

        /// <summary>
        /// Gérer les paramètres passé à l'ouverture de la form
        /// </summary>
        private void InputStockPriceHarvestForm_ParamChanged(object sender, ParamChangeEventArgs e)
        {
            // The same null or non-OpenParams rule as in PrepareParamChanged applies here.
            OpenParams param = e.Param as OpenParams;

            if (param == null)
                return;
            /**
             * OpenSettings contient un id de la récolte en paramètres
             * Il faut donc déplacer la grille sur cette récolte, si elle existe.
             * Sinon la grille va nous positionner par défaut
             */
            StockPriceHarvestView stockPriceHarvest = Module.CurrentItems.Where(item => item.HarvestId == param.HarvestId).FirstOrDefault();

            // FirstOrDefault takes the first row in CurrentItems order whose HarvestId matches.
            // When no row matches, the grid keeps whatever position it already had.
            if (stockPriceHarvest != null)
            {
                Module.CurrentItems.MoveCurrentTo(stockPriceHarvest);
            }
        }

        protected override void MasterMoveOnCurrent()
        {
            // Acts only when nothing is current. If MoveCurrentToFirst returns false because the
            // list is empty, the slave right is raised to Modificable, unless function "276" has
            // no right.
            if (Module.CurrentItems.CurrentItem == null)
            {
                if (!Module.CurrentItems.MoveCurrentToFirst())
                {
                    if (FunctionManager.Instance.GetFunction("276").RightType != RightType.None)
                        this.SlaveRightType = RightType.Modificable;
                }
            }

            // to hanlde the first load
            if (this.IsFirstLoad)
            {
                // After this, a later PrepareParamChanged takes the override path rather than
                // replacing the filter entity.
                this.IsFirstLoad = false;
            }
        }

        protected override BusinessFilterForm GetBusinessFilterForm()
        {
            return new StockPriceHarvestBusinessFilterForm(this.Module.BusinessFilterModule);
        }

        protected override bool LoadData()
        {
            // Loading is delegated to the module; its boolean result is passed back unchanged.
            return Module.LoadData();
        }

        /// <summary>
        /// OnLoaded
        /// </summary>
        private void InputStockPriceHarvestForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Refreshes only when the module asked for it. Resetting NeedRefresh afterwards keeps
            // repeated Loaded events from reloading again.
            if (Module != null && Module.NeedRefresh)
            {
                ActualizeDataCommand.Execute(null, null);
                Module.NeedRefresh = false;
            }
        }

        #endregion

        #region Commandes : Impression

        /// <summary>
        /// Created on first access and then shared by every instance of the form, since it is
        /// static.
        /// </summary>
        static UIDelegateCommand _saleReportByThirdPrintingCommand = null;
        public static UIDelegateCommand SaleReportByThirdPrintingCommand
        {
            get
            {
                if (_saleReportByThirdPrintingCommand == null)
                {
                    _saleReportByThirdPrintingCommand = new UIDelegateCommand("SaleReportByThirdPrintingCommand", typeof(InputStockPriceHarvestForm), SaleReportByThirdPrintingCommand_Execute, SaleReportPrintingCommand_CanExecute);
                }
                return _saleReportByThirdPrintingCommand;
            }
        }

        private static void SaleReportByThirdPrintingCommand_Execute(object parameter)
        {
            // The command parameter must be the module itself; any other value makes the command
            // do nothing.
            if (parameter != null && parameter is InputStockPriceHarvestModule)
            {
                InputStockPriceHarvestModule module = (InputStockPriceHarvestModule)parameter;
                DocumentCodes documentCode = DocumentCodes.ByThird;
                // Same path as the harvest report; only the document code differs.
                LaunchPrinting(module, documentCode);
            }
        }

        static UIDelegateCommand _saleReportByHarvestPrintingCommand = null;
        public static UIDelegateCommand SaleReportByHarvestPrintingCommand
        {
            get
            {
                if (_saleReportByHarvestPrintingCommand == null)
                {
                    _saleReportByHarvestPrintingCommand = new UIDelegateCommand("SaleReportByHarvestPrintingCommand", typeof(InputStockPriceHarvestForm), SaleReportByHarvestPrintingCommand_Execute, SaleReportPrintingCommand_CanExecute);
                }
                return _saleReportByHarvestPrintingCommand;
            }
        }

        private static void SaleReportByHarvestPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputStockPriceHarvestModule)
            {
                InputStockPriceHarvestModule module = (InputStockPriceHarvestModule)parameter;
                DocumentCodes documentCode = DocumentCodes.ByHarvest;
                LaunchPrinting(module, documentCode);
            }
        }

        private static void LaunchPrinting(InputStockPriceHarvestModule module, DocumentCodes documentCode)
        {
            // The executed defaults are saved before anything is read for printing.
            module.Manager.SaveExecutedDefault(InputStockPriceHarvestFormProxy.Instance.GetInstance());

            List<Guid> selectedIds = module.PrintingSelectedIds();

            Lanlavik.PV.Common.Harvest.HarvestFilter inputFilter = new Lanlavik.PV.Common.Harvest.HarvestFilter();
            // Cloned so the printing filter is not tied to the module's live filter object.
            inputFilter.DefaultFilterSettings = module.DefaultFilter.Clone();

            // Env printing parameters
            DocumentPrintingParameters printingParameters = new DocumentPrintingParameters();
            printingParameters.SelectedIds = selectedIds;
            // InputKind and DocumentCode together tell the printing form which report to produce,
            // e.g. ByHarvest from the harvest command.
            printingParameters.InputKind = Lanlavik.PV.Common.Lookup.InputKinds.InputStockPriceHarvest;
            printingParameters.DocumentCode = documentCode;
            printingParameters.InputFilter = inputFilter;

            // For independant filter
            DefaultFilterSettings defaultFilterSettings = module.DefaultFilter.Clone();

            // Env format
            FormatFilter filter = new FormatFilter();
            // The format is looked up for the current setting mode and the form id "xHarvestForm".
            filter.PVContextLevel = PVContextManager.CurrentSettingMode;
            filter.IdForm = "xHarvestForm";
            Lanlavik.Data.BusinessResult result;

            // LoadFormat runs through the service provider before the form is built. The using
            // block disposes the printing form once the modal ShowDialog returns. A separate
            // filter clone is passed to the form, so changes it makes do not reach the one inside
            // printingParameters.
            using (SaleReportPrintingForm f = new SaleReportPrintingForm(Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Common.IFormatService>.Instance.LoadFormat(filter, out result), defaultFilterSettings))
            {
                f.ShowDialog(printingParameters);
            }
        }

        private static bool SaleReportPrintingCommand_CanExecute(object parameter)
        {
            bool modulIsValid = false;
            if (parameter != null && parameter is InputStockPriceHarvestModule)
            {
                InputStockPriceHarvestModule module = (InputStockPriceHarvestModule)parameter;
                // Both print commands are enabled only when the parameter is the module and it
                // holds at least one item. For example, an empty list disables both.
                if (module.CurrentItems.Count > 0)
                {
                    modulIsValid = true;
                }
            }
            return modulIsValid;
        }
        #endregion
    }
}
