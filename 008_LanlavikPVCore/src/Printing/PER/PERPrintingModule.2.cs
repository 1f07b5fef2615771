/*
 * View model for the PER printing dialog, built on the farm-selection printing module. Each time
 * the document id changes, it resolves the document's code to a PERPrinting value and shows the
 * parameter tab only for PERPercentages. For that document it also loads the stored provisional
 * flag at company level. Saving writes the flag back only for PERPercentages; other PER documents
 * save no specific parameters.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Windows;

namespace Lanlavik.PV.Core.Printing.PER
{
	/// <summary>
	/// View Model of the PER Printing Form
	/// </summary>
	public class PERPrintingModule : FarmSelectionPrintingModule
	{
        #region Properties

        /// <summary>
        /// The document selected within the list
        /// </summary>
        public PERPrinting SelectedDocument { get; set; }

        /// <summary>
        /// Starts collapsed, so the parameter tab stays hidden until a PERPercentages document is
        /// chosen.
        /// </summary>
        private Visibility _paramTabItemVisibility = Visibility.Collapsed;
        /// <summary>
        /// Visibility of ParamTabItem
        /// </summary>
        public Visibility ParamTabItemVisibility
        {
            get
            {
                return _paramTabItemVisibility;
            }
            set
            {
                _paramTabItemVisibility = value;
                // Notification is raised on every assignment, even when the value is unchanged.
                RaisePropertyChanged(nameof(ParamTabItemVisibility));
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="selectedFarmModule"></param>
        public PERPrintingModule(SelectedFarmModule selectedFarmModule)
		{
			DocumentKind = DocumentKinds.PERActionsResults;
			selectedFarmModule.DocumentKind = DocumentKind;
			SelectedFarmPrintingModule = selectedFarmModule;
			// Each change of DocumentId reruns the document lookup and visibility logic in the
			// handler below.
			DocumentIdProperty.Changed += DocumentIdProperty_Changed;
        }

        #endregion

        #region Events

        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, System.Guid> e)
        {
            var selectedDocument = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);
            // The document's Code is mapped onto the PERPrinting enum by EnumHelperPV. The result
            // drives both the tab visibility and whether settings are loaded here and saved later.
            SelectedDocument = EnumHelperPV.EnumValueOf<PERPrinting>(selectedDocument.Code);
            ParamTabItemVisibility = SelectedDocument == PERPrinting.PERPercentages ? Visibility.Visible : Visibility.Collapsed;

            if (SelectedDocument == PERPrinting.PERPercentages)
            {
                BusinessResult<PERPrintingSettings> result = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadPERPrintingSettings(e.CurrentValue, PVContextLevel.Company);
                CheckBusinessResult(result);
                // If no settings are stored, IsProvisional keeps its current value; it is also
                // left untouched when switching to a non-percentage document.
                if (result?.Value != null)
                {
                    IsProvisional = result.Value.IsProvisional;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the printing is provisional
        /// </summary>
        public bool IsProvisional
        {
            get => GetValue<bool>(IsProvisionalProperty);
            set => SetValue<bool>(IsProvisionalProperty, value);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Save parameters specific to the report 
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            // Mirrors the load condition: only the PERPercentages document has a stored
            // provisional setting, so other documents skip the service call.
            if (SelectedDocument == PERPrinting.PERPercentages)
            {
                var printingSettings = new PERPrintingSettings()
                {
                    DocumentId = DocumentId,
                    IsProvisional = IsProvisional
                };
                ServiceProviderHelper<IPrintingSettingsService>.Instance.SavePERPrintingSettings(printingSettings, out BusinessResult result);
                CheckBusinessResult(result);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Property description of <see cref="IsProvisional"/>
        /// </summary>
        public static readonly ViewValueProperty<PERPrintingModule, bool> IsProvisionalProperty = new ViewValueProperty<PERPrintingModule, bool>(nameof(IsProvisional));
        #endregion
    }
}
