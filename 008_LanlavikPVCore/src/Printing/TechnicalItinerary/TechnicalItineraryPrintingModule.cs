using System;

using Lanlavik.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows.Data.PropertyDescription;


namespace Lanlavik.PV.Core.Printing.TechnicalItinerary
{
    /// <summary>
    /// The module for the printing of the technical itinerary.
    /// </summary>
    public class TechnicalItineraryPrintingModule : PlotSelectionPrintingModule
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="TechnicalItineraryPrintingModule"/> class.
        /// </summary>
        /// <param name="selectedPlotPrintingModule">The selected plot printing module.</param>
        public TechnicalItineraryPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            // The selection module gets the same document kind, so both modules work on the same
            // kind of document.
            this.DocumentKind = DocumentKinds.TechnicalItinerary;
            selectedPlotPrintingModule.DocumentKind = this.DocumentKind;
            this.SelectedPlotPrintingModule = selectedPlotPrintingModule;

            DocumentIdProperty.Changing += DocumentIdProperty_Changing;
        }

        private void DocumentIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            // le choix d'un document déclenche ici le choix des parcelles.

            // on mémorise le code du document sélectionné
            LookupDocument tpd = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.ProposedValue);
            // If the id matches no document, the previous DocumentCode is kept.
            if (tpd != null)
            {
                this.SelectedPlotPrintingModule.DocumentCode = tpd.Code;
            }


            // si on ne fait pas l'initialisation...
            if (!e.CurrentValue.IsNullOrEmpty() && e.CurrentValue != e.ProposedValue)
            {
                // When an override right is set, the plots are reloaded through the default filter
                // settings instead of the plain load.
                if (this.SelectedPlotPrintingModule.DefaultFilterSettingEntitiesOverrideRightType != Lanlavik.Rights.RightType.None)
                    this.SelectedPlotPrintingModule.LoadDataDefaultFilterSettings();
                else
                    this.SelectedPlotPrintingModule.LoadData();
            }
        }

    }
}
