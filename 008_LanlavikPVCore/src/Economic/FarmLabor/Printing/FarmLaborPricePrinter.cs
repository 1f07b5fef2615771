/*
 * Runs farm labor report printing for the price form. Both Print overloads first save any pending
 * edit on the form's module. They then build DocumentPrintingParameters from the requested report
 * kind and the module's selected ThirdIds, and open a FarmLaborReportPrintingForm on a clone of a
 * filter. The menu overload shows a warning instead of printing when the filter or the selection
 * spans more than one farm group. The task overload skips that check, replaces the selected ids
 * with its own, and reports whether the dialog ended with OK.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.FarmLabor;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Printing.Third;
using Lanlavik.PV.Core.Printing.Third.FarmLaborReport;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Economic.FarmLabor.Printing
{
  /// <summary>
  /// Every member reaches the module through the wrapped form, so the form must already have its
  /// module assigned.
  /// </summary>
  internal class FarmLaborPricePrinter
  {
    private readonly InputFarmLaborPriceForm _farmLaborPriceForm;

    public FarmLaborPricePrinter(InputFarmLaborPriceForm form)
    {
      _farmLaborPriceForm = form;
    }

    public InputFarmLaborPriceModule Module
    {
      get { return _farmLaborPriceForm.Module; }
    }

    internal void Print(FarmLaborPrintings farmLaborPrintings)
    {
      // A pending edit is committed through the manager's default save before any parameters are
      // built.
      if (this.Module.IsEditing)
      {
        this.Module.Manager.SaveExecutedDefault(_farmLaborPriceForm);
      }

      // Printing covers a single farm group. Either several group ids in the filter or selected
      // rows from different groups stop it. Example: a filter holding only group A, with selected
      // rows in A and B, still produces the warning.
      if (this.Module.DefaultFilter.FarmGroupIds.Count > 1 || IsSeveralFarmGroup())
      {
        // The farm-group warning is chosen only when function "19" and the
        // ThirdInputFarmLaborSaisieHeuresChantiers function both exist with Update rights. In
        // every other case the farm warning is shown.
        if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("19") != null
          && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("19").RightType == RightType.Update
          && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction(FunctionTag.ThirdInputFarmLaborSaisieHeuresChantiers)!=null
          && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction(FunctionTag.ThirdInputFarmLaborSaisieHeuresChantiers).RightType == RightType.Update)
        {
          DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.FarmLaborReportFarmGroupWarning"));
        }
        else
        {
          DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.FarmLaborReportFarmWarning"));
        }
        return;
      }
      var form = BuildPrintForm(this.Module.DefaultFilter);
      form.ShowDialog(BuildPrintingParameters(farmLaborPrintings));
    }

    /// <summary>
    /// Teste si les items sélectionnés appartiennent à plusieurs Exploitations
    /// </summary>
    private bool IsSeveralFarmGroup()
    {
      System.Guid firstLanlavikIdGroup = System.Guid.Empty;

      if (this.Module.CurrentItems != null && this.Module.CurrentItems.SelectedItems != null && this.Module.CurrentItems.SelectedItems.Count > 0)
      {
        foreach (var item in this.Module.CurrentItems.SelectedItems)
        {

          // Guid.Empty means no group has been seen yet, so a row with an empty FarmGroupId does
          // not fix the reference; the next non-empty id does. Example: ids Empty, A, B take A as
          // the reference and return true at B.
          if (firstLanlavikIdGroup == System.Guid.Empty)
          {
            firstLanlavikIdGroup = item.FarmGroupId;
          }

          if (item.FarmGroupId != firstLanlavikIdGroup)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Lance l'impression à partir des paramètres de la tâche et indique si elle a été validée.
    /// </summary>
    internal bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
    {
      var ioResult = false;
      if (this.Module.IsEditing)
      {
        this.Module.Manager.SaveExecutedDefault(_farmLaborPriceForm);
      }
      // The task's ids overwrite those read from the module. The preview flag is set on the
      // FarmLaborSelectionPrintingParameters that BuildPrintingParameters creates.
      var parameters = BuildPrintingParameters(taskParameters.FarmLaborPrinting);
      parameters.SelectedIds = selectedIds;
      parameters.DetailPrintingParameters.ChangeFilterPreviewExecuting = changeFilterPreviewExecuting;

      // This overload takes its filter from the task's document parameters, not from the module,
      // and disposes the dialog after use.
      using (var feedbackForm = BuildPrintForm(taskParameters.DocumentParameters.DefaultFilterSettings))
      {
        var result = feedbackForm.ShowDialog(parameters);

        // si l'utilisateur a demandé d'arreter le job en cours.
        switch (result)
        {
          // Only OK counts as validated; Cancel, Retry and every other result give false.
          case DialogResult.OK:
            ioResult = true;
            break;
          case DialogResult.Cancel:
          case DialogResult.Retry:
          default:
            ioResult = false;
            break;
        }
      }
      return ioResult;
    }

    /// <summary>
    /// The form receives a clone of the given filter, so changes made in the dialog do not reach
    /// the original filter.
    /// </summary>
    private UIForm BuildPrintForm(PV.Common.Settings.DefaultFilterSettings defaultFilterSettings)
    {
      var defaultFilter = (PV.Common.Settings.DefaultFilterSettings)defaultFilterSettings.Clone();
      // Besides the cloned filter, the dialog gets the price form's current format state.
      return new FarmLaborReportPrintingForm(
        _farmLaborPriceForm.FormatStateManager.GetFormatState(),
                defaultFilter
       );
    }

    /// <summary>
    /// Retourne le document à imprimer à partir du paramètre.
    /// </summary>
    private static DocumentCodes DocumentCode(FarmLaborPrintings printing)
    {
      switch (printing)
      {
        case FarmLaborPrintings.FarmLaborReport:
          return DocumentCodes.FarmLaborReport;
        case FarmLaborPrintings.FarmLaborReportByMonth:
          return DocumentCodes.FarmLaborReportByMonth;
        case FarmLaborPrintings.FarmLaborReportByCrop:
          return DocumentCodes.FarmLaborReportByCrops;
        case FarmLaborPrintings.FarmLaborReportByField:
          return DocumentCodes.FarmLaborReportByFields;
        case FarmLaborPrintings.FarmLaborReportByOperation:
          return DocumentCodes.FarmLaborReportByOperation;
        case FarmLaborPrintings.FarmLaborReportByGroup:
          return DocumentCodes.FarmLaborReportByFarmGroup;
        // A report kind without a mapping yields DocumentCodes.Unknown instead of throwing.
        default:
          return DocumentCodes.Unknown;
      }
    }

    /// <summary>
    /// SelectedIds is read from the module's current selection at call time.
    /// </summary>
    private DocumentPrintingParameters BuildPrintingParameters(FarmLaborPrintings printing)
    {
      return new DocumentPrintingParameters
      {
        SelectedIds = this.Module.PrintingSelectedIds(),
        DocumentCode = DocumentCode(printing),
        InputKind = PV.Common.Lookup.InputKinds.Third,
        DetailPrintingParameters = new FarmLaborSelectionPrintingParameters()
      };
    }

  }
}
