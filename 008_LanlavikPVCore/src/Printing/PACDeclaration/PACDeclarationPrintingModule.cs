using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing;
namespace Lanlavik.PV.Core.Printing.PACDeclaration;

/// <summary>
/// Classe responsable du document Déclaration P.A.C.
/// </summary>
public class PACDeclarationPrintingModule : FarmSelectionPrintingModule
{
    #region Membres

    #region Constructeur

    /// <summary>
    /// Constructeur de la classe PACDeclarationPrintingModule
    /// </summary>
    public PACDeclarationPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
    {
        // The same document kind is passed to the farm selection module below, so both sides
        // target one document.
        this.DocumentKind = DocumentKinds.PACFormular;

        selectedFarmPrintingModule.DocumentKind = this.DocumentKind;
        this.SelectedFarmPrintingModule = selectedFarmPrintingModule;
    }
    #endregion
}
#endregion
