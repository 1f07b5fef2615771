/*
 * Opens the stock price supply printing dialog for the items of an open supply input form. Both
 * Print overloads follow the same steps. They save the form's executed defaults through the
 * module's manager, build fresh document parameters from the module's stock filter, and show a new
 * printing form with those parameters. The parameterized overload also passes the caller's
 * selected ids, document code and preview flag, and reports whether the dialog was confirmed.
 */
namespace Lanlavik.PV.Core.Printing.SupplySelection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Core.Printing.StockPriceSupply;
    using Lanlavik.PV.Core.Economic.Supply;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.Progiciel.Windows;
    using PVPrintingTaskPVParameters = Engine.Printing.PrintingTaskPVParameters;

    public class SupplyPrinter
    {
        /// <summary>
        /// The input form that supplies the manager and the stock filter; Module reads through it
        /// on every access.
        /// </summary>
        readonly InputStockPriceSupplyForm _supplyForm;

        public InputStockPriceSupplyModule Module
        {
            get
            {
                return _supplyForm.Module;
            }
        }

        public SupplyPrinter(InputStockPriceSupplyForm supplyForm)
        {
            _supplyForm = supplyForm;
        }

        public SupplyPrinter()
        {

        }

        public void Print()
        {
            // This runs before the parameters are built, so the defaults are saved before the
            // dialog opens.
            Module.Manager.SaveExecutedDefault(_supplyForm);
            DocumentPrintingParameters printingParameter = BuildPrintingParameters();
            BuildPrintForm().ShowDialog(printingParameter);
        }

        public bool Print(PVPrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            bool returnValue = false;
            Module.Manager.SaveExecutedDefault(_supplyForm);
            DocumentPrintingParameters printingParameters = BuildPrintingParameters();
            printingParameters.SelectedIds = selectedIds;
            printingParameters.DocumentCode = taskParameters.DocumentCode;
            ((SupplySelectionPrintingParameters)printingParameters.DetailPrintingParameters).ChangeFilterPreviewExecuting = changeFilterPreviewExecuting;
            using (UIForm form = BuildPrintForm())
            {
                // OK yields true, while Cancel and any other result yield false. The using block
                // disposes the form in every case.
                switch (form.ShowDialog(printingParameters))
                {
                    case Windows.DialogResult.OK:
                        returnValue = true;
                        break;

                    case Windows.DialogResult.Cancel:
                    default:
                        returnValue = false;
                        break;
                }
            }
            return returnValue;
        }

        private UIForm BuildPrintForm()
        {
            return new StockPriceSupplyPrintingForm();
        }

        private DocumentPrintingParameters BuildPrintingParameters()
        {
            // Selected ids start empty and the document code defaults to stock supply by article;
            // the parameterized Print overwrites both.
            return new DocumentPrintingParameters
            {
                InputFilter = Module.StockFilter,
                SelectedIds = new List<Guid>(),
                DocumentCode = DocumentCodes.StockSupplyByArticle,
                InputKind = Common.Lookup.InputKinds.Standard,
                DetailPrintingParameters = new SupplySelectionPrintingParameters()
            };
        }
    }
}
