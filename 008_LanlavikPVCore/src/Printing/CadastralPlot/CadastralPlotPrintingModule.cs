/*
 * Sets up the cadastral plot printing view model. The constructor sets the document kind to
 * CadastralPlotPrinting and copies that kind onto the given selection module, so both modules
 * agree. It then stores that module as the selection that the base class works from.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing.CadastralPlotSelection;

namespace Lanlavik.PV.Core.Printing.CadastralPlot
{
    /// <summary>
    /// Modèle de vue d'impression des parcelles cadastrales.
    /// </summary>
    public class CadastralPlotPrintingModule : CadastralPlotSelectionPrintingModule
    {
        #region Constructeur
        /// <summary>
        /// CadastralPlotPrintingModule Constructor
        /// </summary>
        public CadastralPlotPrintingModule(SelectedCadastralPlotModule selectedCadastralPlotPrintingModule)
            : base()
        {
            DocumentKind = Common.Printing.DocumentKinds.CadastralPlotPrinting;
            selectedCadastralPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedCadastralPlotPrintingModule = selectedCadastralPlotPrintingModule;
        }
        #endregion Constructeur
    }
}
