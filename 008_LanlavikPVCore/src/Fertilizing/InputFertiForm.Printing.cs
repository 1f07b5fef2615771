namespace Lanlavik.PV.Core.Fertilizing
{
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Core.Fertilizing.Printing;
    using Lanlavik.PV.Core.Printing;
    using Lanlavik.PV.Core.Printing.FodderBalance;
    using Lanlavik.PV.Core.Printing.PER;
    using Lanlavik.Windows.Input;

    /// <summary>
    /// Permet de gérer l'impression de plan de fumure
    /// </summary>
    public partial class InputFertiForm
    {
        /// <summary>
        /// Commande envoyant la liste des parcelles à l'impression des bilans fourragers
        /// </summary>
        private static DelegateCommand _fodderBalancePrintingCommand;

        /// <summary>
        /// Permet d'obtenir la commande d'impression d'un bilan fourragers
        /// </summary>
        public static DelegateCommand FodderBalancePrintingCommand
        {
            get
            {
                // Created lazily and shared by all instances; the lazy creation has no lock, so
                // first use is expected on the UI thread.
                if (_fodderBalancePrintingCommand == null)
                {
                    _fodderBalancePrintingCommand = new DelegateCommand("PrintFodderBalanceCommand", typeof(InputFertiForm), FodderBalancePrintingCommand_Execute);
                }

                return _fodderBalancePrintingCommand;
            }
        }

        /// <summary>
        /// méthode d'action sur le bouton d'impression des bilans fourragers
        /// </summary>
        /// <param name="parameter"> le module de l'impression PPF</param>
        private static void FodderBalancePrintingCommand_Execute(object parameter)
        {
            DocumentPrintingParameters documentPrintingParameters = new DocumentPrintingParameters();
            // The parameter must be an InputFertiModule whose FertiPlotFilter and
            // DefaultFilterSettings are not null, otherwise the cast or the access throws.
            documentPrintingParameters.InputFilter = ((InputFertiModule)parameter).FertiPlotFilter;
            // The report covers the farms of the saved filter, not the plots selected in the grid.
            documentPrintingParameters.SelectedIds = ((InputFertiModule)parameter).FertiPlotFilter.DefaultFilterSettings.FarmIds;
            documentPrintingParameters.InputKind = InputKinds.InputFerti;

            DetailPrintingParameters detailPrintingParameters = new FarmSelectionPrintingParameters();
            ((FarmSelectionPrintingParameters)detailPrintingParameters).FarmPrinting = FarmPrintings.None | FarmPrintings.Fodderbalance;
            documentPrintingParameters.DetailPrintingParameters = detailPrintingParameters;

            // The form is disposed once the modal dialog closes.
            using (FodderBalancePrintingForm result = new FodderBalancePrintingForm(((InputFertiModule)parameter).FertiPlotFilter.DefaultFilterSettings))
            {
                result.ShowDialog(documentPrintingParameters);
            }
        }

        /// <summary>
        /// Commande envoyant la liste des parcelles à l'impression du PER
        /// </summary>
        private static DelegateCommand _pERPrintingCommand;

        /// <summary>
        /// Permet d'obtenir la commande d'impression du PER
        /// </summary>
        public static DelegateCommand PERPrintingCommand
        {
            get
            {
                // Same lazy shared pattern as the fodder balance command, with the same non-null
                // module requirements.
                if (InputFertiForm._pERPrintingCommand == null)
                {
                    InputFertiForm._pERPrintingCommand = new DelegateCommand("PERPrintingCommand", typeof(InputFertiForm), PERPrintingCommand_Execute);
                }

                return _pERPrintingCommand;
            }
        }

        /// <summary>
        /// méthode d'action sur le bouton d'impression du PER
        /// </summary>
        /// <param name="parameter"> le module de l'impression PPF</param>
        private static void PERPrintingCommand_Execute(object parameter)
        {
            DocumentPrintingParameters documentPrintingParameters = new DocumentPrintingParameters();
            documentPrintingParameters.InputFilter = ((InputFertiModule)parameter).FertiPlotFilter;
            documentPrintingParameters.SelectedIds = ((InputFertiModule)parameter).FertiPlotFilter.DefaultFilterSettings.FarmIds;
            documentPrintingParameters.InputKind = InputKinds.InputFerti;

            DetailPrintingParameters detailPrintingParameters = new FarmSelectionPrintingParameters();
            ((FarmSelectionPrintingParameters)detailPrintingParameters).FarmPrinting = FarmPrintings.None | FarmPrintings.PER;
            documentPrintingParameters.DetailPrintingParameters = detailPrintingParameters;

            using (PERPrintingForm result = new PERPrintingForm(((InputFertiModule)parameter).FertiPlotFilter.DefaultFilterSettings))
            {
                result.ShowDialog(documentPrintingParameters);
            }
        }
    }
}
