/*
 * Wraps a harvest year for list display, exposing Id, YearId and IsVisible through statically
 * registered property descriptors. It orders rows by year and decides per row whether the
 * visibility cell may be edited. That decision uses the row's previous and next years, fetched
 * from the application-scoped lookup provider, and the default harvest year taken from the
 * context's filter settings. Rows still being added are judged against the existing year they are
 * placed relative to. Display text marks the default year with a resource string.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;

namespace Lanlavik.PV.Core.List.HarvestYear
{
  public class HarvestYearView:EntityViewBase<Lanlavik.PV.Common.List.HarvestYear.HarvestYear>, IComparable
  {
    /// <summary>
    /// Sorts by YearId ascending: it returns -1 when the other row's year is greater, 0 when equal,
    /// and 1 otherwise, so 2020 against 2021 gives -1. obj must be a HarvestYearView or the cast
    /// throws.
    /// </summary>
    public int CompareTo(object obj)
    {
      int yearId = this.YearId;
      int yearIdComparandObj = ((HarvestYearView)obj).YearId;

      if (yearIdComparandObj > Convert.ToInt16(yearId))
      {
        return -1;
      }
      else if (yearIdComparandObj == yearId)
      {
        return 0;
      }
      else
      {
        return 1;
      }
    }
    /// <summary>
    /// Returns Modification when the IsVisible cell may be edited and Consultation otherwise; each
    /// read makes several provider lookups.
    /// </summary>
    public RightType IsVisibleCellOverrideRightType
    {
      get
      {
        BusinessResult businessResultTmp = new BusinessResult();
        // The first and last flags decide which neighbours are fetched: a first year gets no
        // previous year and a last year gets no next one.
        bool checkFirstHarvestYear = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsFirstHarvestYear(this.Id);
        bool checkLastHarvestYear = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).IsLastHarvestYear(this.Id);
        Guid defaultHarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
        LookupHarvestYear defaultHarvestYearEntity = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(defaultHarvestYearId);
        Guid actualHarvestYearId = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(this.Id, NavigationMode.None);
        LookupHarvestYear actualHarvestYear = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(actualHarvestYearId);
        LookupHarvestYear previousHarvestYear = null;
        LookupHarvestYear nextHarvestYear = null;

        // For an unsaved row, the cell is editable only if the row precedes the year it is placed
        // against and that year is visible. Adding 2019 before a visible 2020 gives Modification,
        // before a hidden 2020 gives Consultation, and a later or unresolved year gives
        // Consultation.
        if (this.IsAdding)
        {
          if(actualHarvestYear != null &&
            this.YearId < actualHarvestYear.YearId)
          {
            if (actualHarvestYear.IsVisible == 1)
            {
              return RightType.Modification;
            }
            else
            {
              return RightType.Consultation;
            }
          }
          return RightType.Consultation;
        }
        // Any exception while fetching neighbours gives Consultation instead of propagating.
        try
        {
          if (!checkFirstHarvestYear)
          {
            Guid previousHarvestYearId = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(this.Id, NavigationMode.Previous);
            previousHarvestYear = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(previousHarvestYearId);
          }
          if (!checkLastHarvestYear)
          {
            Guid nextHarvestYearId = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(this.Id, NavigationMode.Next);
            nextHarvestYear = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(nextHarvestYearId);
          }
        }
        catch
        {
          return RightType.Consultation;
        }

        // CurrentHarvestYearId is Default -> Consultation Only
        if(defaultHarvestYearEntity != null &&
          this.YearId == defaultHarvestYearEntity.YearId)
        {
          return RightType.Consultation;
        }

        // The first year is editable when the next year is visible. A middle year is editable only
        // at the border where a hidden year is followed by a visible one: with 2018 hidden and
        // 2020 visible, 2019 gives Modification. A last year keeps nextHarvestYear null and never
        // gets Modification here.
        if (checkFirstHarvestYear)
        {
          if (nextHarvestYear != null &&
            nextHarvestYear.IsVisible == 1)
          {
            return RightType.Modification;
          }
        }
        else
        {
          if (previousHarvestYear != null &&
            previousHarvestYear.IsVisible == 0 &&
            nextHarvestYear != null &&
            nextHarvestYear.IsVisible == 1)
          {
            return RightType.Modification;
          }
        }
        ThrowBusinessResult(businessResultTmp);
        // Reached when no rule grants Modification.
        return RightType.Consultation;
      }
    }
    /// <summary>
    /// For the default filter year, the year is passed as the argument of a resource string; any
    /// other row shows the plain invariant year.
    /// </summary>
    public string DefaultYearId
    {
      get
      {
        if (PVContextManager.DefaultFilterSettings.HarvestYearId == this.Id)
        {
          return ApplicationResources.Instance.GetString("Core.List.HarvestYear.InputHarvestYearForm.DefaultHarvestYearId", this.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        return this.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
    }
    /// <summary>
    /// Each accessor below reads and writes its value through the matching descriptor with GetValue
    /// and SetValue.
    /// </summary>
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView>HarvestYearViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView>();
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, Guid>("Id");
    public System.Guid Id { get { return (this.GetValue<Guid>(IdProperty)); } set{ this.SetValue<Guid>(IdProperty, value); }}
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, int> YearIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, int>("YearId");
    public int YearId { get { return (this.GetValue<int>(YearIdProperty)); } set{ this.SetValue<int>(YearIdProperty, value); }}
    /// <summary>
    /// IsVisible is a short flag, and the rights logic tests it against 1 for visible and 0 for
    /// hidden.
    /// </summary>
    public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, short> IsVisibleProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, short>("IsVisible");
    public short IsVisible { get { return (this.GetValue<short>(IsVisibleProperty)); } set{ this.SetValue<short>(IsVisibleProperty, value); }}
  }
}
