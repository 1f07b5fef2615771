/*
 * Exposes a soil analysis lookup entry to the view through entity-backed Date, Name and Number
 * properties. It also derives the label brush from the analysis date and the current harvest year.
 * The harvest year is resolved through the owning LookupSoilAnalysisModule's filter, so this view
 * relies on its parent view being that module.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
  /// <summary>
  /// <see cref="LookupSoilAnalysisView" /> class.
  /// </summary>
  public class LookupSoilAnalysisView : EntityViewBase<LookupSoilAnalysis>
  {
    #region properties for ViewModel

    public static readonly EntityValueProperty<LookupSoilAnalysis, LookupSoilAnalysisView, DateTime?> DateProperty = new EntityValueProperty<LookupSoilAnalysis, LookupSoilAnalysisView, DateTime?>("Date");

    /// <summary>Gets or sets the Date value.</summary>
    public DateTime? Date
    {
      get { return GetValue(DateProperty); }
      set { SetValue(DateProperty, value); }
    }

    public static readonly EntityValueProperty<LookupSoilAnalysis, LookupSoilAnalysisView, string> NameProperty = new EntityValueProperty<LookupSoilAnalysis, LookupSoilAnalysisView, string>("Name");

    /// <summary>Gets or sets the Name value.</summary>
    public string Name
    {
      get { return GetValue(NameProperty); }
      set { SetValue(NameProperty, value); }
    }

    public static readonly EntityValueProperty<LookupSoilAnalysis, LookupSoilAnalysisView, string> NumberProperty = new EntityValueProperty<LookupSoilAnalysis, LookupSoilAnalysisView, string>("Number");

    /// <summary>Gets or sets the Number value.</summary>
    public string Number
    {
      get { return GetValue(NumberProperty); }
      set { SetValue(NumberProperty, value); }
    }

    #endregion properties for ViewModel

    #region properties for view

    /// <inheritdoc cref="SoilAnalysisUIRule.SoilAnalysisLabelColor"/>
    [Lanlavik.Data.DependOn("Date")]
    public System.Windows.Media.Brush SoilAnalysisLabelColor
    {
      // Recomputed when Date changes. The rule receives a null year when no harvest year entity is
      // found.
      get { return SoilAnalysisUIRule.ForegroundColor(Date, CurrentHarvestYear); }
    }

    public int? CurrentHarvestYear
    {
      get
      {
        // The current harvest year Id comes from the parent module's lookup filter. It is looked
        // up through the harvest year data provider every time this property is read.
        var harvestYear = this.Module.InstanceFor(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity((this.ParentView as LookupSoilAnalysisModule).Params.Entity.CurrentHarvestYearId);
        // Gives the entity's YearId, or null when no harvest year matches.
        return harvestYear == null ? (int?)null : harvestYear.YearId;
      }
    }
    #endregion properties for view
  }
}
