using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
  /// <summary>
  /// The <see cref="SoilAnalysisBusinessFilterModule" /> class.
  /// </summary>
  public class SoilAnalysisBusinessFilterModule : UIItemModule<SoilAnalysisFilter, EntityViewBase<SoilAnalysisFilter>>, IBusinessFilterModule
  {
    #region fields

    /// <summary>
    /// Set by the first LoadFilter call and never reset here, so the filter entity is built only
    /// once per module instance.
    /// </summary>
    private bool _isLoad = false;

    #endregion fields

    #region properties

    /// <inheritdoc cref="InputDefaultFilterSettingsModule"/>
    public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

    /// <inheritdoc cref="IPVModule" />
    public IPVModule HostModule { get; set; }

    #endregion properties

    #region constructor    
    /// <summary>
    /// Initializes a new instance of the <see cref="SoilAnalysisBusinessFilterModule" /> class.
    /// </summary>
    /// <param name="defaultFilterSettingsModule">Default filter settings module.</param>
    public SoilAnalysisBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
    {
      this.DefaultFilterSettingsModule = defaultFilterSettingsModule;
      // The handler writes into CurrentEntity, so a FilterChanged raised before LoadFilter has
      // created the entity is skipped; LoadFilter then takes the settings module's current entity.
      DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
    }
    #endregion constructor
    #region methods
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DefaultFilterSettingsChangedEventArgs" /> instance containing the event data.</param>
    private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
    {
      // Replaces the filter's settings with the changed set passed in the event rather than
      // merging into the old one.
      if (CurrentEntity == null)
      {
        return;
      }
      CurrentEntity.DefaultFilterSettings = e.ChangedFilters;
    }

    /// <inheritdoc cref="IBusinessFilterModule.DefaultFilterSettingsChanged"/>
    public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
    {

    }

    /// <inheritdoc cref="IBusinessFilterModule.ClearFilter"/>
    public void ClearFilter()
    {

    }

    /// <inheritdoc cref="IBusinessFilterModule.LoadFilter"/>
    public void LoadFilter()
    {
      // Repeated calls keep the existing filter entity, so later changes to
      // DefaultFilterSettingsModule.CurrentEntity arrive only through FilterChanged.
      if (_isLoad)
      {
        return;
      }
      _isLoad = true;

      // The new filter takes the settings module's current entity as its default settings.
      this.CurrentEntity = new SoilAnalysisFilter
      {
        DefaultFilterSettings = this.DefaultFilterSettingsModule.CurrentEntity
      };
    }

    /// <inheritdoc cref="IBusinessFilterModule.SaveFilter"/>
    public void SaveFilter()
    {

    }
    #endregion methods

    #region constructor
    /// <inheritdoc cref="SoilAnalysisBusinessFilterModule" />
    public SoilAnalysisBusinessFilterModule()
    {
    }
    #endregion constructor
  }
}
