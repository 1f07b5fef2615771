using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Core.Printing.SpreadingUnitSelection
{
    /// <summary>
    /// Module d'impression d'une selection d'unités d'épandage
    /// </summary>
    public class SpreadingUnitSelectionPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
    {
        private SelectedSpreadingUnitModule _selectedSpreadingUnitModule;
        private bool _changeFilterPreviewExecuting;

        /// <summary>
        /// Prévisualisation de GéoPrésat suite au changement du filtre
        /// </summary>
        public bool ChangeFilterPreviewExecuting
        {
            get { return _changeFilterPreviewExecuting; }
            set { _changeFilterPreviewExecuting = value; }
        }

        /// <summary>
        /// Modèle d'impression de la liste des unités d'épandage
        /// </summary>
        public SpreadingUnitPrintings SpreadingUnitPrinting { get; set; }

        /// <summary>
        /// Le module de la sélection d'unités d'épandage
        /// </summary>
        public SelectedSpreadingUnitModule SelectedSpreadingUnitModule
        {
            get
            {
                return _selectedSpreadingUnitModule;
            }
            set
            {
                _selectedSpreadingUnitModule = value;
            }
        }

        /// <summary>
        /// Initialisation des paramètres d'impression
        /// </summary>
        /// <param name="documentPrintingParameters"></param>
        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            // Only this parameter type carries a print model; other types leave
            // SpreadingUnitPrinting unchanged.
            if (documentPrintingParameters.DetailPrintingParameters is SpreadingUnitSelectionPrintingParameters)
            {
                SpreadingUnitPrinting = (documentPrintingParameters.DetailPrintingParameters as SpreadingUnitSelectionPrintingParameters).SpreadingUnitPrinting;
            }

            //Preview GéoPrésat
            ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
        }
    }
}
