/*
 * Sets up the printing module for the fertilizer spreading summary by plot and gives the embedded
 * plot selection module the same document kind. When the document id changes, the handler copies
 * the found document's code to the selection module. If a different document was already chosen,
 * it also reloads the plot data.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Printing.FertilizerSummary
{
    /// <summary>
    /// This class represents the module for <see cref="FertiPlotFertilizerSummaryPrintingForm"/> form.
    /// </summary>
    public class FertiPlotFertilizerSummaryPrintingModule : PlotSelectionPrintingModule
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the  <see cref="FertiPlotFertilizerSummaryPrintingModule"/> class.
        /// </summary>
        public FertiPlotFertilizerSummaryPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            DocumentKind = DocumentKinds.FertilizerSpreadingSummaryPlots;
            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;
            // The subscription lasts for the module's lifetime, so each later document id change
            // passes through the handler below.
            DocumentIdProperty.Changing += DocumentIdProperty_Changing;
        }

        void DocumentIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, System.Guid> e)
        {
            // The lookup uses the proposed id before it is applied; when no document is found, the
            // previous DocumentCode is kept.
            var lookupDocument = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.ProposedValue);

            if (lookupDocument != null)
            {
                SelectedPlotPrintingModule.DocumentCode = lookupDocument.Code;
            }

            // No reload on the first choice or when the same id is set again: empty to A only
            // updates the code, while A to B also reloads.
            if (!e.CurrentValue.IsNullOrEmpty() && e.CurrentValue != e.ProposedValue)
            {
                // A non-None override right type selects the reload that uses the default filter
                // settings; None uses the plain load.
                if (SelectedPlotPrintingModule.DefaultFilterSettingEntitiesOverrideRightType != RightType.None)
                {
                    SelectedPlotPrintingModule.LoadDataDefaultFilterSettings();
                }
                else
                {
                    SelectedPlotPrintingModule.LoadData();
                }
            }
        }
        #endregion
    }
}
