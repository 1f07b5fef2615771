/*
 * Holds the state behind the harvest print dialog, including which action statuses to print: 1 for
 * realized and 2 for planned. The constructor sets up the plot filter on the shared selection
 * module and turns the initial status list into the two check flags. Afterwards, toggling a flag
 * adds or removes its id, then re-checks that at least one status is selected. When neither is
 * selected, a required-field error is raised and the print commands are disabled. The chosen ids
 * are copied into the document parameters when the print task is prepared.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using IApplicationResources = Lanlavik.ApplicationResources;

namespace Lanlavik.PV.Core.Printing.Harvest;

/// <summary>
/// Classe responsable du document Récolte / Récolte prévisionnelle.
/// </summary>
public sealed class HarvestPrintingModule : PlotSelectionPrintingModule
{
    #region Membres

    #region Propriétés

    /// <summary>
    /// View property that backs the realized-actions check; its Changed event is wired in the
    /// constructor.
    /// </summary>
    public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Engine.Printing.DocumentParametersBase>.ViewValueProperty<HarvestPrintingModule, bool> IsRealizedActionProperty = new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Engine.Printing.DocumentParametersBase>.ViewValueProperty<HarvestPrintingModule, bool>("IsRealizedAction");

    #endregion

    #region Evenements

    private void IsRealizedActionPropertyChanged(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Engine.Printing.DocumentParametersBase, HarvestPrintingModule, bool> e)
    {

        // Checking adds id 1 to the list, unchecking removes it, and the validation is then
        // refreshed.
        if (e.CurrentValue)
        {
            this.ActionStatusIds.Add(1);
        }
        else
        {
            this.ActionStatusIds.Remove(1);
        }
        this.CheckActionStatuses();
    }
    #endregion
    public bool IsRealizedAction
    {
        get { return GetValue(IsRealizedActionProperty); }
        set { SetValue(IsRealizedActionProperty, value); }
    }
    public static readonly Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Engine.Printing.DocumentParametersBase>.ViewValueProperty<HarvestPrintingModule, bool> IsPlannedActionProperty = new Lanlavik.Windows.Data.Internal.ViewBase<Lanlavik.PV.Engine.Printing.DocumentParametersBase>.ViewValueProperty<HarvestPrintingModule, bool>("IsPlannedAction");
    private void IsPlannedActionPropertyChanged(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Lanlavik.PV.Engine.Printing.DocumentParametersBase, HarvestPrintingModule, bool> e)
    {

        // Same as the realized handler, but for id 2, the planned status.
        if (e.CurrentValue)
        {
            this.ActionStatusIds.Add(2);
        }
        else
        {
            this.ActionStatusIds.Remove(2);
        }
        this.CheckActionStatuses();
    }

    public bool IsPlannedAction
    {
        get { return GetValue(IsPlannedActionProperty); }
        set { SetValue(IsPlannedActionProperty, value); }
    }

    /// <summary>
    /// Used as the field that the missing-status error is attached to, and filled with a localized
    /// title.
    /// </summary>
    public string ActionGroupBoxHeader { get; set; }

    /// <summary>
    /// Ids of the statuses of the actions printed (1 realized, 2 planned), handed to the document parameters printed.
    /// </summary>
    public List<int> ActionStatusIds { get; set; }

    #endregion

    #region Constructeurs

    /// <summary>
    /// Constructeur de la classe HarvestPrintingModule
    /// </summary>
    public HarvestPrintingModule(SelectedPlotModule selectedPlotPrintingModule, IEnumerable<int> actionStatusIds)
    {
        // The selection module is given the same document kind, so both modules describe the
        // harvest document.
        this.DocumentKind = Common.Printing.DocumentKinds.Harvest;
        selectedPlotPrintingModule.DocumentKind = this.DocumentKind;

        // Main and secondary plots are shown, while undersown plots and traces are hidden.
        selectedPlotPrintingModule.PlotFilterSettings = new Lanlavik.PV.Common.Parcels.Plot.PlotFilterSettings();
        selectedPlotPrintingModule.PlotFilterSettings.IsMainPlotVisible = 1;
        selectedPlotPrintingModule.PlotFilterSettings.IsSecondaryPlotVisible = 1;
        selectedPlotPrintingModule.PlotFilterSettings.IsUndersownPlotVisible = 0;
        selectedPlotPrintingModule.PlotFilterSettings.IsTraceVisible = 0;
        selectedPlotPrintingModule.IsUndersownCropNotManaged = true;

        this.SelectedPlotPrintingModule = selectedPlotPrintingModule;
        // A null or empty argument gives a list of [1], so only realized actions are checked.
        // Otherwise the list is copied and keeps duplicates and any other ids. For example, {2, 5}
        // checks only IsPlannedAction while keeping 5 in the list.
        if (actionStatusIds == null || !actionStatusIds.Any())
        {
            this.ActionStatusIds = [1];
        }
        else
        {
            this.ActionStatusIds = new List<int>(actionStatusIds);
        }
        foreach (var id in this.ActionStatusIds)
        {
            if (id == 1)
            {
                this.IsRealizedAction = true;
            }
            else if (id == 2)
            {
                this.IsPlannedAction = true;
            }
        }
        // The handlers are subscribed after the flags are first set, so those initial sets do not
        // add ids again or run the validation.
        IsPlannedActionProperty.Changed += this.IsPlannedActionPropertyChanged;
        IsRealizedActionProperty.Changed += this.IsRealizedActionPropertyChanged;
        ActionGroupBoxHeader = IApplicationResources.Instance.GetString("Core.Printing.Harvest.HarvestPrintingForm.Actions");
    }

    private void CheckActionStatuses()
    {
        Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
        // Both flags clear means nothing would be printed, so an error marks the actions group as
        // required; otherwise any earlier business result is cleared.
        if (!this.IsPlannedAction && !this.IsRealizedAction)
        {
            businessResult.AddError<string>(() => ActionGroupBoxHeader, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Required, IApplicationResources.Instance.GetString("Core.Printing.Harvest.Message.ActionStatusesError"));
        }
        else
        {
            this.ClearBusinessResult();
        }
        this.CheckBusinessResult(businessResult);
    }

    /// <summary>
    /// The print task's document parameters carry the action statuses chosen.
    /// </summary>
    protected override Lanlavik.PV.Engine.Printing.PrintingTaskPVParameters InitializePrintingTaskPVParameters()
    {
        Lanlavik.PV.Engine.Printing.PrintingTaskPVParameters printingTaskPVParameters = base.InitializePrintingTaskPVParameters();
        // The new list holds a copy of the ids, so later toggles in the dialog do not change
        // parameters already built.
        printingTaskPVParameters.DocumentParameters.ActionStatusIds = new List<int>(this.ActionStatusIds);
        return printingTaskPVParameters;
    }

    protected override bool PrintingCommandsCanExecute()
    {
        // Printing is blocked while no action status is selected; otherwise the base rules decide.
        if (!this.IsPlannedAction && !this.IsRealizedAction)
        {
            return false;
        }
        else
        {
            return base.PrintingCommandsCanExecute();
        }
    }
    #endregion
}
