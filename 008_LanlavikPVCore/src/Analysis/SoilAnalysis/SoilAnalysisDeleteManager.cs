/*
 * Deletes soil analyses chosen in a list module by sending their Ids to the soil analysis input
 * service. For messages it names each one by its name and short date. A deleted entry is hidden by
 * clearing its description's visible flag.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
  /// <summary>
  /// The <see cref="SoilAnalysisDeleteManager" /> class.
  /// </summary>
  public class SoilAnalysisDeleteManager : EntityDeleteManager<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView, Guid>
  {
    #region constructor
    /// <inheritdoc cref="SoilAnalysisDeleteManager" />
    public SoilAnalysisDeleteManager(Windows.Data.UIListModule<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView> module)
      : base(module)
    {
      // Sets the resource path used for delete messages to the soil analysis section.
      DeleteMessagesPath = "Core.Analysis.SoilAnalysis";
    }
    #endregion constructor
    #region methods
    /// <inheritdoc cref="EntityDeleteManager{TEntity,TEntityView,TEntityId}.DeleteEntities" />
    protected override void DeleteEntities(List<Guid> ids, out Data.BusinessResult businessResult)
    {
      // The whole Id list goes to the service in one call, and its business result is handed back
      // through the out parameter.
      businessResult = ServiceModel.ServiceProviderHelper<IInputSoilAnalysisService>.Instance.DeleteSoilAnalyses(ids);
    }

    /// <inheritdoc cref="EntityDeleteManager{TEntity,TEntityView,TEntityId}.GetName" />
    protected override string GetName(SoilAnalysisView view)
    {
      return ApplicationResources.Instance.GetString("Core.Analysis.SoilAnalysis.InputSoilAnalysisForm.SoilAnalysisNameAndDate",
        view.Description.Name,
        string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:d}", view.Description.Date));
    }

    /// <inheritdoc cref="EntityDeleteManager{TEntity,TEntityView,TEntityId}.UpdateEntityView" />
    protected override void UpdateEntityView(SoilAnalysisView view)
    {
      if (view != null)
      {
        if (view.Entity.Description.IsVisible == true)
        {
          view.Entity.Description.IsVisible = false;
        }
        // Raised even when the flag was already false, so bindings on the description view read
        // IsVisible again.
        SoilAnalysisDescriptionView.IsVisibleProperty.RaiseProperty(view.Description);
      }
    }
    #endregion methods
  }
}
