using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Export
{
  /// <summary>
  /// Wizard Export module rules helper.
  /// </summary>
  public static class WizardExportModuleRules
  {
    /// <summary>
    /// Checks the consistency of the start and end dates for an export CUE task.
    /// </summary>
    /// <param name="view">Model view whose dates must be checked.</param>
    public static BusinessResult CheckConsistencyDatesForExportCUE(WizardExport.ExportParametersView view)
    {
      var result = new BusinessResult();

      // A missing date is never reported here, only an end date strictly earlier than the start;
      // missing dates are covered by CheckMissingDatesForExportCUE.
      if (DateHelper.IsLessThan(view.ExportFilterDatas.EndingDate, view.ExportFilterDatas.StartingDate))
      {
        // Both fields get the same error so the user sees the conflict on each date, not only on
        // the one that was edited last.
        result.AddError(() => view.ExportFilterDatas.EndingDate, BusinessErrorKindsPV.FieldRef.Consistency,
          "Core.Export.WizardExportForm.DatesExportCueConsistencyErrorMessage");
        result.AddError(() => view.ExportFilterDatas.StartingDate, BusinessErrorKindsPV.FieldRef.Consistency,
          "Core.Export.WizardExportForm.DatesExportCueConsistencyErrorMessage");
      }
      return result;
    }

    /// <summary>
    /// Checks the required dates for an export CUE task.
    /// </summary>
    /// <param name="view">Model view whose dates must be checked.</param>
    public static BusinessResult CheckMissingDatesForExportCUE(WizardExport.ExportParametersView view)
    {
      var result = new BusinessResult();

      // One missing date flags both fields, so the pair is always reported together even when only
      // one is empty.
      if (!view.ExportFilterDatas.StartingDate.HasValue || !view.ExportFilterDatas.EndingDate.HasValue)
      {
        result.AddError(() => view.ExportFilterDatas.EndingDate, BusinessErrorKindsPV.FieldRef.Required,
          "Core.Export.WizardExportForm.DatesExportCueMissingErrorMessage");
        result.AddError(() => view.ExportFilterDatas.StartingDate, BusinessErrorKindsPV.FieldRef.Required,
          "Core.Export.WizardExportForm.DatesExportCueMissingErrorMessage");
      }

      return result;
    }

    /// <summary>
    /// Init CUE export parameters
    /// </summary>
    internal static void InitializeExportCueParameters(WizardExportModule module)
    {
      // BeginEdit comes first so the defaults below belong to the open edit and can be rolled back
      // with the rest of it.
      module.CurrentItem.ExportFilterDatas.BeginEdit();

      module.CurrentItem.ExportFilterDatas.IsDiferential = true;
      // Differential default: the range runs from one month ago to now, e.g. from 15 March to 15
      // April; both values come from separate reads of the clock.
      module.CurrentItem.ExportFilterDatas.StartingDate = DateTime.Now.AddMonths(-1);
      module.CurrentItem.ExportFilterDatas.EndingDate = DateTime.Now;
    }
  }
}
