/*
 * Builds the print parameters and the summary text for a farm-based printing or export selection.
 * InitializeDocumentParametersBase turns the caller's printing parameters into a
 * DocumentParametersBase keyed by the selected-farm concept. It chooses where the filter settings
 * come from: the input filter when it carries default settings, otherwise the application-wide
 * defaults. It records that choice in IsFilterBase and looks up the next harvest year. LoadData
 * then reads FarmIds, IsExportMode and IsFilterBase to pick one of nine localized summaries and
 * stores it in DefaultFilterSettingEntities. The overload that takes settings first copies farm
 * and harvest year data into the module and writes the next harvest year into DocumentParameters,
 * which must already be set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Contracts.List.HarvestYear;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Resources;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing;

public class SelectedFarmModule : UICustomModule<Farm>, ISelectionModule
{
    #region Attributes

    private DocumentKinds _documentKind;
    private DocumentParametersBase _documentParameters;
    private string _defaultFilterSettingEntities;
    private List<Guid> _farmIds;
    private List<Guid> _selectedIds;
    private Guid _harvestYearId;
    private List<SortedColumn> _sortColumns;
    /// <summary>
    /// Set by InitializeDocumentParametersBase or the public setter: true when the input filter
    /// supplied the settings, false when PVContextManager defaults were used. LoadData reads it to
    /// choose between the filter-base and default-settings wording.
    /// </summary>
    private bool _isFilterBase;

    #endregion

    #region Properties

    public DocumentKinds DocumentKind
    {
        get
        {
            return _documentKind;
        }
        set
        {
            _documentKind = value;
        }
    }

    public DocumentParametersBase DocumentParameters
    {
        get
        {
            return _documentParameters;
        }
        set
        {
            _documentParameters = value;
        }
    }

    public List<Guid> FarmIds
    {
        get
        {
            return _farmIds;
        }
        set
        {
            _farmIds = value;
        }
    }

    public Guid HarvestYearId
    {
        get
        {
            return _harvestYearId;
        }
        set
        {
            _harvestYearId = value;
        }
    }

    /// <summary>
    /// This is the only property here that raises a change notification, so a bound view is told
    /// when LoadData replaces the summary text.
    /// </summary>
    public string DefaultFilterSettingEntities
    {
        get
        {
            return _defaultFilterSettingEntities;
        }
        set
        {
            _defaultFilterSettingEntities = value;
            RaisePropertyChanged("DefaultFilterSettingEntities");
        }
    }

    public List<Guid> SelectedIds
    {
        get
        {
            return _selectedIds;
        }
        set
        {
            _selectedIds = value;
        }
    }

    public List<SortedColumn> SortColumns
    {
        get
        {
            return _sortColumns;
        }
        set
        {
            _sortColumns = value;
        }
    }

    public bool IsFilterBase
    {
        get
        {
            return _isFilterBase;
        }
        set
        {
            _isFilterBase = value;
        }
    }

    /// <summary>
    /// Property to get or set whether it is a selection form for exported file.
    /// </summary>
    public bool IsExportMode { get; set; }

    #endregion

    #region Construction

    public SelectedFarmModule()
        : base()
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads only SelectedIds and InputFilter from the printing parameters. The returned object is
    /// not stored in DocumentParameters, so the caller decides where it goes. DataContext and
    /// sorted columns stay null and DocumentIds starts empty.
    /// </summary>
    public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
    {
        List<Guid> selectedIds = documentPrintingParameters.SelectedIds;
        // Stays Guid.Empty when the service reports violations or returns no value, so a missing
        // next harvest year yields Guid.Empty rather than an error.
        Guid nextHarvestYearId = Guid.Empty;

        //Selection parameters
        SelectedConceptParameters selectedFarmConcept = new SelectedConceptParameters();
        selectedFarmConcept.ReportConceptKind = ReportConceptKinds.SelectedFarm;
        selectedFarmConcept.SelectedIds = selectedIds;
        selectedFarmConcept.SortedColumns = null;

        //Document parameters
        DocumentParametersBase documentParameters = new DocumentParametersBase();
        documentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
        documentParameters.DataContext = null;
        documentParameters.DocumentIds = new List<Guid>();
        documentParameters.UniqueFieldsParameters = new UniqueFieldsParameters();

        //Fill the selection dictionary to contain selected farm id
        documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.SelectedFarm, selectedFarmConcept);

        //Get input filter
        FilterBase inputFilter = CloneableManager.DeepCopy(documentPrintingParameters.InputFilter);

        //Create default filter settings
        DefaultFilterSettings newDefaultFilterSettings = new DefaultFilterSettings();

        // Both the filter and its DefaultFilterSettings must be present to use the caller's
        // settings; otherwise all four id values come from PVContextManager. IsFilterBase records
        // which source was used, and that later changes LoadData's wording.
        if (inputFilter != null && inputFilter.DefaultFilterSettings != null)
        {
            newDefaultFilterSettings.FarmIds = inputFilter.DefaultFilterSettings.FarmIds;
            newDefaultFilterSettings.HarvestYearId = inputFilter.DefaultFilterSettings.HarvestYearId;
            newDefaultFilterSettings.CompanyIds = inputFilter.DefaultFilterSettings.CompanyIds;
            newDefaultFilterSettings.FarmGroupIds = inputFilter.DefaultFilterSettings.FarmGroupIds;
            IsFilterBase = true;
        }
        else
        {
            newDefaultFilterSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
            newDefaultFilterSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
            newDefaultFilterSettings.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
            newDefaultFilterSettings.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
            IsFilterBase = false;
        }
        documentParameters.DefaultFilterSettings = newDefaultFilterSettings;

        //Get next harvest year Id
        var result = ServiceProviderHelper<IInputHarvestYearService>.Instance.GetNextHarvestYearId(newDefaultFilterSettings.HarvestYearId);
        // Violations are dropped silently here, unlike in LoadData(DefaultFilterSettings), which
        // passes the result to CheckBusinessResult.
        if (!result.HasViolations())
        {
            if (result.Value.HasValue)
            {
                nextHarvestYearId = result.Value.Value;
            }
        }
        documentParameters.NextHarvestYearId = nextHarvestYearId;

        return documentParameters;
    }

    /// <summary>
    /// Picks the resource key by three tests: export mode, farm count (a null list counts as zero)
    /// and, outside export mode only, IsFilterBase. Only the multi-farm keys get an argument, the
    /// count formatted in the current culture. For example, 3 farms outside export mode with
    /// IsFilterBase true uses FarmsFilterBaseSelection with the argument "3".
    /// </summary>
    public void LoadData()
    {
        // Export mode ignores IsFilterBase, so it has three messages where the other branch has
        // six.
        if (IsExportMode)
        {
            if (FarmIds == null || FarmIds.Count == 0)
            {
                DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.ZeroFarmExportSelection");
            }
            else if (FarmIds.Count == 1)
            {
                DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.FarmExportSelection");
            }
            else
            {
                List<string> parameters = new List<string> { FarmIds.Count.ToString(CultureInfo.CurrentCulture) };
                DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.FarmsExportSelection", parameters.ToArray());
            }
        }
        else
        {
            if (FarmIds == null || FarmIds.Count == 0)
            {
                if (IsFilterBase)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.ZeroFarmFilterBaseSelection");
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.ZeroFarmDefaultFilterSettingsSelection");
                }
            }
            else if (FarmIds.Count == 1)
            {
                if (IsFilterBase)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.FarmFilterBaseSelection");
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.FarmDefaultFilterSettingsSelection");
                }
            }
            else
            {
                List<string> parameters = new List<string> { FarmIds.Count.ToString(CultureInfo.CurrentCulture) };
                if (IsFilterBase)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.FarmsFilterBaseSelection", parameters.ToArray());
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFarmForm.FarmsDefaultFilterSettingsSelection", parameters.ToArray());
                }
            }
        }
    }

    /// <summary>
    /// A null argument skips the copying and the service call but still refreshes the summary text
    /// from the current FarmIds.
    /// </summary>
    public void LoadData(DefaultFilterSettings defaultFilterSettings)
    {
        if(defaultFilterSettings != null)
        {
            FarmIds = defaultFilterSettings.FarmIds;
            HarvestYearId = defaultFilterSettings.HarvestYearId;
            // The selection starts with every farm from the settings. After this line both
            // properties refer to the same list object, so changing one list in place changes the
            // other.
            SelectedIds = FarmIds;
            BusinessResult<Guid?> result = ServiceProviderHelper<IInputHarvestYearService>.Instance.GetNextHarvestYearId(HarvestYearId);
            // The result goes to CheckBusinessResult before IsSuccess is tested. When a value
            // comes back, DocumentParameters must be non-null because its NextHarvestYearId is
            // written. Without a value, the previous NextHarvestYearId is kept.
            CheckBusinessResult(result);
            if (result.IsSuccess)
            {
                if (result.Value.HasValue)
                {
                    DocumentParameters.NextHarvestYearId = result.Value.Value;
                }
            }
        }

        // Runs in every case after FarmIds may have been replaced, so the farm count in the
        // message matches the new settings.
        LoadData();
    }

    #endregion
}
