/*
 * Deletes the selected harvest years of a list module through the input harvest-year service,
 * identifying each one by its year number. Delete messages are looked up under a path containing
 * an %Activity% token.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Contracts.List.HarvestYear;

namespace Lanlavik.PV.Core.List.HarvestYear
{
  public class HarvestYearDeleteManager : EntityDeleteManager<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, Guid>
  {
    public HarvestYearDeleteManager(UIListModule<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView> module)
      : base(module)
    {
      this.DeleteMessagesPath = "Core.List.HarvestYear.%Activity%";
    }

    /// <summary>
    /// A fresh BusinessResult per call stops violations from an earlier delete leaking in. The
    /// service gives it out.
    /// </summary>
    protected override void DeleteEntities(System.Collections.Generic.List<Guid> ids, out Lanlavik.Data.BusinessResult businessResult)
    {
      businessResult = new Lanlavik.Data.BusinessResult();
      ServiceProviderHelper<IInputHarvestYearService>.Instance.DeleteHarvestYears(ids, out businessResult);
    }

    protected override void UpdateEntityView(HarvestYearView view)
    {
      // Each processed view adds its year as invariant text to NameList, e.g. "2020", matching
      // what GetName returns for the same view.
      NameList.Add(view.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    protected override string GetName(HarvestYearView view)
    {
      return view.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
  }
}
