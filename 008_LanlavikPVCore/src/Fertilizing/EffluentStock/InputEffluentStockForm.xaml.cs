/*
 * Ties an effluent stock input screen to an InputEffluentStockModule and starts printing from it.
 * The constructor creates the module. LoadData passes the current filter to the module, has it
 * load, then copies its ending-stock label onto the screen. Five static commands, each created on
 * first access, accept the module as their parameter, wrap its DefaultFilter in a FilterBase, use
 * that filter's FarmIds as the selected ids and pass a document code to LaunchPrinting.
 * LaunchPrinting picks the printing form and farm scope for that code and opens it with
 * ShowDialog.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing.EffluentStock;
using Lanlavik.PV.Core.Printing.EnvironmentalIndicators;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Core.Printing.NFluxDeclaration;
using Lanlavik.PV.Common.Printing.EffluentStock;


namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    public partial class InputEffluentStockForm : UIEntityForm.UIEntityForm
    {
        #region Private fields

        /// <summary>
        /// These command fields are static, so every instance of the form shares one command per
        /// document, built the first time its property is read.
        /// </summary>
        private static DelegateCommand _effluentStockPrintingCommand;
        private static DelegateCommand _environmentalIndicatorsNPKTotalPrintingCommand;
        private static DelegateCommand _environmentalIndicatorsNPKEfficientPrintingCommand;
        private static DelegateCommand _dairyCowsGrazingPressureIndicatorsPrintingCommand;
        private static DelegateCommand _nFluxDeclarationPrintingCommand;

        #endregion

        public InputEffluentStockForm()
        {
            InitializeComponent();
            // The module is assigned here, in the constructor, so the Module getter and LoadData
            // find an instance rather than a null base module.
            InitializeModule();
        }

        private void InitializeModule()
        {
            Module = new InputEffluentStockModule();
        }

        /// <summary>
        /// Hides the base Module with a typed one. The setter writes both InternalPVModule and
        /// InternalModule so base code reading either gets the same object. The getter casts
        /// InternalModule, so any other type stored there would throw InvalidCastException.
        /// </summary>
        public new InputEffluentStockModule Module
        {
            get
            {
                return (InputEffluentStockModule)base.InternalModule;
            }
            set
            {
                base.InternalPVModule = value;
                base.InternalModule = value;
            }
        }

        protected override bool LoadData()
        {
            // Order is filter, then the module's LoadData, then the labels, so the label is read
            // from the module after its load call. The method returns true in every case.
            Module.EffluentStockDefaultFilterSettings = GetCurrentFilter();
            Module.LoadData();
            SetDependingLabels();
            return true;
        }

        private void SetDependingLabels()
        {
            // The label is read once and written to both the detail box and the header, so the two
            // always show the same text.
            var label = Module.EndingStockLabel;
            xInputEffluentStockDetailControl.xEndingStockBox.Text = label;
            xInputEndingStock.Header = label;
        }

        #region Printing Launch

        /// <summary>
        /// Maps a document code to a printing form and a farm scope. NFluxDeclaration prints all
        /// farms, the three indicator codes print by production system, and EffluentStock with
        /// InputKinds.Effluent prints the selected farms.
        /// </summary>
        private static void LaunchPrinting(Common.BusinessFilter.FilterBase filter, List<Guid> selectedIds, DocumentCodes documentCode, InputKinds inputKind)
        {
            UIForm form;

            // Filter, ids, code and kind are shared by every case. Only DetailPrintingParameters
            // is filled in by the switch below.
            var documentParameters = new DocumentPrintingParameters { InputFilter = filter, SelectedIds = selectedIds, DocumentCode = documentCode, InputKind = inputKind };

            // Each path through the switch either assigns form or throws, so form is always set
            // when ShowDialog is reached. For example, DocumentCodes.EnvironmentalIndicatorsK
            // falls into the indicators case and gets a FarmPrintings.ProductionSystem scope.
            switch (documentCode)
            {
                case DocumentCodes.NFluxDeclaration:
                    form = new NFluxDeclarationPrintingForm(filter.DefaultFilterSettings);
                    documentParameters.DetailPrintingParameters = new FarmSelectionPrintingParameters { FarmPrinting = FarmPrintings.AllFarms };
                    break;

                case DocumentCodes.EnvironmentalIndicatorsN:
                case DocumentCodes.EnvironmentalIndicatorsK:
                case DocumentCodes.DairyCowsGrazingPressureIndicators:
                    form = new EnvironmentalIndicatorsPrintingForm(filter.DefaultFilterSettings);
                    documentParameters.DetailPrintingParameters = new FarmSelectionPrintingParameters { FarmPrinting = FarmPrintings.ProductionSystem };
                    break;

                case DocumentCodes.EffluentStock:
                    // EffluentStock opens a form only for InputKinds.Effluent. Any other kind
                    // throws before a dialog is created.
                    if (inputKind == InputKinds.Effluent)
                    {
                        form = new EffluentStockPrintingForm(filter.DefaultFilterSettings);
                        documentParameters.DetailPrintingParameters = new EffluentStockPrintingParameters() { FarmPrinting = FarmPrintings.SelectedFarms };
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                    break;

                // Codes with no case here throw instead of opening a form.
                default:
                    throw new NotImplementedException();
            }

            form.ShowDialog(documentParameters);
        }

        /// <summary>
        /// Built lazily on first read. The name string and owner type go to DelegateCommand with
        /// the static execute handler.
        /// </summary>
        public static DelegateCommand EffluentStockPrintingCommand
        {
            get
            {
                if (_effluentStockPrintingCommand == null)
                {
                    _effluentStockPrintingCommand = new DelegateCommand("EffluentStockPrintingCommand", typeof(InputEffluentStockForm), EffluentStockPrintingCommand_Execute);
                }
                return _effluentStockPrintingCommand;
            }
        }

        private static void EffluentStockPrintingCommand_Execute(object parameter)
        {
            // Only an InputEffluentStockModule parameter triggers printing. Any other object, or
            // null, makes the command do nothing. The selected ids are the filter's own FarmIds,
            // so the farms printed are the ones in the module's default filter.
            if (parameter != null && parameter is InputEffluentStockModule)
            {
                LaunchPrinting(new Common.BusinessFilter.FilterBase { DefaultFilterSettings = ((InputEffluentStockModule)parameter).DefaultFilter }, ((InputEffluentStockModule)parameter).DefaultFilter.FarmIds, DocumentCodes.EffluentStock, InputKinds.Effluent);
            }
        }

        public static DelegateCommand EnvironmentalIndicatorsNPKTotalPrintingCommand
        {
            get
            {
                if (_environmentalIndicatorsNPKTotalPrintingCommand == null)
                {
                    _environmentalIndicatorsNPKTotalPrintingCommand = new DelegateCommand("EnvironmentalIndicatorsNPKTotalPrintingCommand", typeof(InputEffluentStockForm), EnvironmentalIndicatorsNPKTotalPrintingCommand_Execute);
                }
                return _environmentalIndicatorsNPKTotalPrintingCommand;
            }
        }
        /// <summary>
        /// The "NPK total" command prints the N indicators document, with no input kind.
        /// </summary>
        private static void EnvironmentalIndicatorsNPKTotalPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputEffluentStockModule)
            {
                LaunchPrinting(new Common.BusinessFilter.FilterBase { DefaultFilterSettings = ((InputEffluentStockModule)parameter).DefaultFilter }, ((InputEffluentStockModule)parameter).DefaultFilter.FarmIds, DocumentCodes.EnvironmentalIndicatorsN, InputKinds.Undefined);
            }
        }

        public static DelegateCommand EnvironmentalIndicatorsNPKEfficientPrintingCommand
        {
            get
            {
                if (_environmentalIndicatorsNPKEfficientPrintingCommand == null)
                {
                    _environmentalIndicatorsNPKEfficientPrintingCommand = new DelegateCommand("EnvironmentalIndicatorsNPKEfficientPrintingCommand", typeof(InputEffluentStockForm), EnvironmentalIndicatorsNPKEfficientPrintingCommand_Execute);
                }
                return _environmentalIndicatorsNPKEfficientPrintingCommand;
            }
        }

        /// <summary>
        /// The "NPK efficient" command prints the K indicators document, with InputKinds.Undefined.
        /// </summary>
        private static void EnvironmentalIndicatorsNPKEfficientPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputEffluentStockModule)
            {
                LaunchPrinting(new Common.BusinessFilter.FilterBase { DefaultFilterSettings = ((InputEffluentStockModule)parameter).DefaultFilter }, ((InputEffluentStockModule)parameter).DefaultFilter.FarmIds, DocumentCodes.EnvironmentalIndicatorsK, InputKinds.Undefined);
            }
        }

        public static DelegateCommand DairyCowsGrazingPressureIndicatorsPrintingCommand
        {
            get
            {
                if (_dairyCowsGrazingPressureIndicatorsPrintingCommand == null)
                {
                    _dairyCowsGrazingPressureIndicatorsPrintingCommand = new DelegateCommand("DairyCowsGrazingPressureIndicatorsPrintingCommand", typeof(InputEffluentStockForm), DairyCowsGrazingPressureIndicatorsPrintingCommand_Execute);
                }
                return _dairyCowsGrazingPressureIndicatorsPrintingCommand;
            }
        }

        /// <summary>
        /// Shares the indicators printing form and production-system scope with the N and K
        /// documents. Only the code differs.
        /// </summary>
        private static void DairyCowsGrazingPressureIndicatorsPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputEffluentStockModule)
            {
                LaunchPrinting(new Common.BusinessFilter.FilterBase { DefaultFilterSettings = ((InputEffluentStockModule)parameter).DefaultFilter }, ((InputEffluentStockModule)parameter).DefaultFilter.FarmIds, DocumentCodes.DairyCowsGrazingPressureIndicators, InputKinds.Undefined);
            }
        }

        public static DelegateCommand NFluxDeclarationPrintingCommand
        {
            get
            {
                if (_nFluxDeclarationPrintingCommand == null)
                {
                    _nFluxDeclarationPrintingCommand = new DelegateCommand("NFluxDeclarationPrintingCommand", typeof(InputEffluentStockForm), NFluxDeclarationPrintingCommand_Execute);
                }
                return _nFluxDeclarationPrintingCommand;
            }
        }

        /// <summary>
        /// Goes to the NFluxDeclaration case, which uses its own printing form and prints all farms
        /// while still passing the filter's FarmIds as the selected ids.
        /// </summary>
        private static void NFluxDeclarationPrintingCommand_Execute(object parameter)
        {
            if (parameter != null && parameter is InputEffluentStockModule)
            {
                LaunchPrinting(new Common.BusinessFilter.FilterBase { DefaultFilterSettings = ((InputEffluentStockModule)parameter).DefaultFilter }, ((InputEffluentStockModule)parameter).DefaultFilter.FarmIds, DocumentCodes.NFluxDeclaration, InputKinds.Undefined);
            }
        }

        #endregion

    }
}
