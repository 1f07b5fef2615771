/*
 * Holds the state for printing selected harvest years and builds the parameters for that print.
 * InitializeDocumentParametersBase turns printing parameters into a DocumentParametersBase with
 * one HarvestYearProgiciel concept carrying the selected ids. It takes filter defaults from the
 * input filter when that filter has them, and from PVContextManager otherwise. LoadData looks up
 * the year in HarvestYearId and writes a localized selection text into
 * DefaultFilterSettingEntities, so HarvestYearId must be set first. The remaining properties are
 * plain storage.
 */
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Resources;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows.Controls;
using System.Windows.Forms;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using System.IO.Ports;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Printing
{
    public class SelectedHarvestYearPrintingModule : UICustomModule<HarvestYear>
    {
        #region Fields
        private DocumentKinds _documentKind;
        private DocumentParametersBase _documentParameters;
        private string _defaultFilterSettingEntities;
        private List<Guid> _farmIds;
        private List<Guid> _selectedIds;
        /// <summary>
        /// Equals Guid.Empty until a caller sets HarvestYearId.
        /// </summary>
        private Guid _harvestYearId = new Guid();
        #endregion Fields

        #region Properties
        public DocumentKinds DocumentKind
        {
            get { return _documentKind; }
            set { _documentKind = value; }
        }
        public DocumentParametersBase DocumentParameters
        {
            get { return _documentParameters; }
            set { _documentParameters = value; }
        }
        
        public List<Guid> FarmIds
        {
            get { return _farmIds; }
            set { _farmIds = value; }
        }
        public Guid HarvestYearId
        {
            get { return _harvestYearId; }
            set
            {
                _harvestYearId = value;
            }
        }

        public string DefaultFilterSettingEntities
        {
            get { return _defaultFilterSettingEntities; }
            set
            {
                _defaultFilterSettingEntities = value;
            }
        }
        public List<Guid> SelectedIds
        {
            get { return _selectedIds; }
            set
            {

                _selectedIds = value;
            }
        }
        #endregion Properties

        #region constructors

        public SelectedHarvestYearPrintingModule()
            : base()
        {
        }
        #endregion constructors

        #region public methods
        /// <summary>
        /// Builds a fresh parameter object on each call and neither reads nor writes the module's
        /// own fields.
        /// </summary>
        public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
        {
            SelectedConceptParameters harvestYearParameters = new SelectedConceptParameters()
            {
                ReportConceptKind = ReportConceptKinds.HarvestYearProgiciel,
                SelectedIds = documentPrintingParameters.SelectedIds,
                SortedColumns = null
            };

            DocumentParametersBase documentParameters = new DocumentParametersBase();
            // The dictionary ends up with exactly one entry, keyed HarvestYearProgiciel;
            // DocumentIds starts empty and DataContext is null.
            documentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            documentParameters.DataContext = null;
            documentParameters.DocumentIds = new List<Guid>();
            documentParameters.UniqueFieldsParameters = new UniqueFieldsParameters();
            documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.HarvestYearProgiciel, harvestYearParameters);
            
            // The four settings below are read from the copy that CloneableManager.DeepCopy makes
            // of the input filter, not from the input filter directly.
            FilterBase filterBase = CloneableManager.DeepCopy(documentPrintingParameters.InputFilter);
            var defaultFilterSettings = new DefaultFilterSettings();
            // All four fields come from a single source, never a mix: the input filter's settings
            // when both the filter and its DefaultFilterSettings exist, otherwise the
            // application-wide PVContextManager defaults.
            if (filterBase != null && filterBase.DefaultFilterSettings != null)
            {
                defaultFilterSettings.FarmIds = filterBase.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = filterBase.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = filterBase.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = filterBase.DefaultFilterSettings.FarmGroupIds;

            }
            else
            {
                defaultFilterSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
            }
            documentParameters.DefaultFilterSettings = defaultFilterSettings;
            return documentParameters;
        }

        public void LoadData()
        {
            // Stays empty when no harvest year is found, so the message is then formatted with an
            // empty argument.
            string harvestYearId = (string.Empty);
            // Looked up through the application-scoped harvest-year lookup provider.
            LookupHarvestYear harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(HarvestYearId);
            if (harvestYear != null)
            {
                harvestYearId = harvestYear.YearId.ToString();
            }
            var parameters = new List<string> { harvestYearId };
            // The resource string is formatted with one argument, the found year's YearId as text.
            DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedHarvestYearPrintingForm.HarvestYearDefaultFilterSettingsSelection", parameters.ToArray());
        }
        #endregion public methods
    }
}
