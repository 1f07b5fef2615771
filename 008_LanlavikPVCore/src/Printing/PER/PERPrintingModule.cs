using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing;
namespace Lanlavik.PV.Core.Printing.PER;
/// <summary>
/// Fichier responsable du document Programme d'Equipement Rationalisé.
/// </summary>
public class PERPrintingModule : FarmSelectionPrintingModule
{
    #region Constructeur

    /// <summary>
    /// Constructeur de la classe
    /// </summary>
    public PERPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
    {
        // The kind is set before it is copied to the farm selection module, so both share it.
        base.DocumentKind = DocumentKinds.PprHarvestYield;

        selectedFarmPrintingModule.DocumentKind = this.DocumentKind;
        this.SelectedFarmPrintingModule = selectedFarmPrintingModule;
    }
    #endregion
}
