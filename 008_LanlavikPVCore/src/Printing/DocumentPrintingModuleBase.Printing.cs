using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Core.Printing
{
    public partial class DocumentPrintingModuleBase<TDocumentParameters>
    {
        /// <summary>
        /// Saves the module's own parameters, then runs the print task of the chosen document through the printing
        /// manager; its violations are shown by the module.
        /// </summary>
        partial void ExecutePrinting(PrintingKinds printingKind)
        {
            SaveSpecificParameters();
            PrintingTaskPVParameters printingTaskPVParameters = InitializePrintingTaskPVParameters();
            printingTaskPVParameters.PrintingKind = printingKind;
            var businessResult = new BusinessResult();
            new DocumentPrintingManager().Execute(null, printingTaskPVParameters, businessResult);
            CheckBusinessResult(businessResult);
        }
    }
}
