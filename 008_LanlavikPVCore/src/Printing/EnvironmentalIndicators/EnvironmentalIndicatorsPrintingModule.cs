using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Printing.EnvironmentalIndicators
{
    /// <summary>Contrôleurs des indicateurs environnementaux.</summary>
    public class EnvironmentalIndicatorsPrintingModule : FarmSelectionPrintingModule
    {
        /// <summary>Description de la propriété NDisplayOnly.</summary>
        public static readonly ViewValueProperty<EnvironmentalIndicatorsPrintingModule, short> IsNDisplayOnlyProperty = new ViewValueProperty<EnvironmentalIndicatorsPrintingModule, short>("IsNDisplayOnly");

        /// <summary>Description de la propriété IsAdditionalInfosDisplay.</summary>
        public static readonly ViewValueProperty<EnvironmentalIndicatorsPrintingModule, short> IsAdditionalInfosDisplayProperty = new ViewValueProperty<EnvironmentalIndicatorsPrintingModule, short>("IsAdditionalInfosDisplay");
        /// <summary>Nouvelle instance de la boîte de dialogue d'impression des indicateurs environnementaux</summary>
        /// <param name="selectedFarmPrintingModule">Exploitations sélectionnées.</param>
        public EnvironmentalIndicatorsPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
            : base()
        {
            // The document kind is set first and then copied to the selection module, so both
            // modules print the same kind of document.
            DocumentKind = DocumentKinds.OrthoimageEnvaIndicators;
            selectedFarmPrintingModule.DocumentKind = DocumentKind;
            // The selection module is stored only after it carries the document kind.
            this.SelectedFarmPrintingModule = selectedFarmPrintingModule;
            // Capte l'évènement de changement du document
            DocumentIdProperty.Changed += new EventHandler<Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid>>(DocumentIdProperty_Changed);
        }

        /// <summary>
        /// When the chosen document changes, its saved display options are loaded into this module.
        /// </summary>
        private void DocumentIdProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            // The return value is not used; only the lookup call is made.
            this.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);
            // The options are loaded at the farm level for the newly chosen document id.
            var settingsRes = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadEnvironmentalIndicatorsPrintingSettings(e.CurrentValue, PVContextLevel.Exploitation);
            // The business result is checked before its value is read.
            base.CheckBusinessResult(settingsRes);
            // When the result or its value is null, the two options keep what they held before.
            if (settingsRes?.Value != null)
            {
                IsNDisplayOnly = settingsRes.Value.IsNDisplayOnly;
                this.IsAdditionalInfosDisplay = settingsRes.Value.IsAdditionalInfosDisplay;
            }
        }

        /// <summary>Permet de récupérer ou de définir une valeur sur la propriété IsNDisplayOnly du Module.</summary>
        public short IsNDisplayOnly
        {
            get { return GetValue(IsNDisplayOnlyProperty); }
            set { SetValue(IsNDisplayOnlyProperty, value); }
        }
        /// <summary>Permet de récupérer ou de définir une valeur sur la propriété IsAdditionalInfosDisplay du Module.</summary>
        public short IsAdditionalInfosDisplay
        {
            get { return GetValue(IsAdditionalInfosDisplayProperty); }
            set { SetValue(IsAdditionalInfosDisplayProperty, value); }
        }

        /// <summary>Permet d'enregistrer les paramètres spécifiques au document.</summary>
        protected override void SaveSpecificParameters()
        {
            // Only the document id and the two display flags are saved for this document.
            EnvironmentalIndicatorsPrintingSettings paramsPlotEvol = new EnvironmentalIndicatorsPrintingSettings()
            {
                DocumentId = this.DocumentId,
                IsAdditionalInfosDisplay = this.IsAdditionalInfosDisplay,
                IsNDisplayOnly = this.IsNDisplayOnly
            };
            ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveEnvironmentalIndicatorsPrintingSettings(paramsPlotEvol, out BusinessResult res);
            // A failed save is reported through the same check that the load uses.
            base.CheckBusinessResult(res);
        }

    }

}
