namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// The positions of the tabs of the import settings screen (InputBOImportModule.CurrentTabControlIndex). The first tab
    /// (0, the description) is always shown and is the one the screen falls back to; the scheduling tab is the fourth (3),
    /// as the module's format change reads it; the others follow the order the module checks them in (numbers chosen).
    /// </summary>
    public enum ImportParametersTabItemPosition
    {
        BOImportedData = 1,
        BORights = 2,
        BOPlanification = 3,
        BOAssociations = 4
    }
}
