namespace Lanlavik.PV.Core.Printing.FodderBalance
{
    using Lanlavik.PV.Common.Printing;
    #region Inherited classes

    /// <summary>
    /// Represent the fodder balance printing module
    /// </summary>
    public class FodderBalancePrintingModule
        : FarmSelectionPrintingModule
    {
        /// <summary>
        /// Constructor with data
        /// </summary>
        /// <param name="selectedFarmModule">The module concerning the selection of farm (Selected farm)</param>
        public FodderBalancePrintingModule(SelectedFarmModule selectedFarmModule)
        {
            // The kind is copied to the selection module so both modules work with the same
            // document kind.
            this.DocumentKind = DocumentKinds.FodderBalance;
            selectedFarmModule.DocumentKind = this.DocumentKind;
            // Kept so the base module can reach the farm selection.
            this.SelectedFarmPrintingModule = selectedFarmModule;
        }
    }
    #endregion
}
