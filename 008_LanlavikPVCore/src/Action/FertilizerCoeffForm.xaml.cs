/*
 * Shows and prepares the fertilizer coefficient view of one action. The form builds a read-only
 * module from the action and then passes in the access right. The module loads the action's plots
 * with their fertilization results to decide whether apparent N coefficients are shown and, for
 * inclusive-dose formulas, to reset equivalence coefficients to one. It then loads the local
 * fertilizer products to set IsOrganicSupply, loads their national counterparts, and only after
 * that binds the action as CurrentEntity. Two commands open information dialogs about N
 * coefficients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Action;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Fertilizer;

namespace Lanlavik.PV.Core.Action
{
  /// <summary>
  /// Interaction logic for FertilizerCoeffForm.xaml
  /// </summary>
  public partial class FertilizerCoeffForm : Lanlavik.Progiciel.Windows.UIForm
  {
    private void InitializeModule(Common.Action.Action action, Lanlavik.State state)
    {
      Module = new FertilizerCoeffModule(action);
      // A null state leaves the module's states untouched.
      if (state != null) Module.States.Include(state);
    }

    public new FertilizerCoeffModule Module
    {
      get => (FertilizerCoeffModule)InternalModule;
      set => InternalModule = value;
    }

    public FertilizerCoeffForm(Common.Action.Action action, RightType supplyRightType, Lanlavik.State state)
    {
      InitializeComponent();

      // The module must exist before its right type can be set, so this order matters.
      InitializeModule(action, state);
      Module.FertilizerCoeffRightType = supplyRightType;
    }
  }

  public class FertilizerCoeffModule : UIItemModule<Common.Action.Action, Core.Action.InputAction.ActionView>
  {
    private RightType _warningColumnRightType = RightType.Visible;
    /// <summary>
    /// Starts hidden and is switched to visible when any plot uses the F_X_CAUMSW formula; it is
    /// never reset afterwards.
    /// </summary>
    private RightType _useApparentCoeffNRightType = RightType.Hidden;

    /// <summary>
    /// Runs in ReadOnly mode; the plot load result is checked before the loop reads result.Value.
    /// </summary>
    public FertilizerCoeffModule(Common.Action.Action action) : base(UIModuleBaseOptions.ReadOnly)
    {
      // Requests only ids and labels, with fertilization descriptions, for the distinct plots of
      // the action.
      LookupPlotFilter lookupPlotFilter = new LookupPlotFilter { LoadingLevel = LoadingLevel.IdAndLabel, IdsToLoad = new HashSet<Guid>(action.ActionPlots.Select(item => item.PlotId)), PlotInfoLevels = PlotInfoLevels.WithFertiDescription};
      BusinessResult<List<LookupPlot>> result = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(lookupPlotFilter);
      CheckBusinessResult(result);

      ActionSupportSupply actionSupportSupply;

      foreach (LookupPlot lookupPlot in result.Value)
      {
        string mainFormulaCode;
        // Advised actions read the N result from FertiPlotResults and others from PlotResults; a
        // missing fertilization description gives a null code.
        if (ActionRule.IsActionAdvised(action.ActionDescription.ActionStatusId))
        {
          mainFormulaCode = lookupPlot.FertiDescription?.FertiPlotResults[FertiElements.N]?.MainFormulaCode;
        }
        else
        {
          mainFormulaCode = lookupPlot.FertiDescription?.PlotResults[FertiElements.N]?.MainFormulaCode;
        }

        if (mainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
        {
          _useApparentCoeffNRightType = RightType.Visible;
        }
        if (FertiMethodRule.IsInclusiveDoseMainFormula(mainFormulaCode))
        {
          // Each plot with an inclusive-dose formula needs a matching support among the first
          // supply's entries, since First throws when none matches; that entry's equivalence
          // coefficient is then initialized as one.
          actionSupportSupply = action.ActionSupplies[0].ActionSupportProdFacts
                .First(item => item.SupportId == lookupPlot.SupportId);

          ActionRule.InitFertiEquivalenceCoeffAsOne(false, actionSupportSupply);
        }
      }

      // Loads the action's products as local fertilizer data for the action's harvest year.
      LookupSupplyFilter supplyFilter = new LookupSupplyFilter
      {
        LoadingLevel = LoadingLevel.IdAndLabel,
        IdsToLoad = new HashSet<Guid>(action.ActionSupplies.Select(item => item.ProdFactId)),
        DataKinds = DataKinds.Local,
        SupplyCategories = SupplyCategories.ProductFertilizer,
        CurrentHarvestYearId = action.ActionDescription.HarvestYearId
      };
      var resultLocalSupply = InstanceFor<LookupSupplyDataProvider>().GetEntities(supplyFilter);
      // On failure the error is reported and the entity is still bound, with the product counted
      // as not organic.
      if (resultLocalSupply == null || !resultLocalSupply.IsSuccess)
      {
        if (resultLocalSupply != null) CheckBusinessResult(resultLocalSupply);
        CurrentEntity = action;
        return;
      }

      IEnumerable<LookupSupply> supplyList = resultLocalSupply.Value;
      // Organic status comes from the first product returned only; no product means not organic.
      if (supplyList.IsNotNullOrEmpty()) IsOrganicSupply = FertilizerRule.IsOrganicSupply(supplyList.First().SupplyKindId);
      else IsOrganicSupply = false;

      // Infos administratives
      supplyFilter.LoadingLevel = LoadingLevel.IdAndLabel;
      // The second load reuses the filter, switching to national data for the products that
      // reference a national supply; it is skipped when none does.
      supplyFilter.IdsToLoad = new HashSet<Guid>(resultLocalSupply.Value.Where(item => item.NationalSupplyId != null).Select(item => item.NationalSupplyId.Value));
      supplyFilter.DataKinds = DataKinds.National;
      if (supplyFilter.IdsToLoad.IsNotNullOrEmpty())
      {
        resultLocalSupply = InstanceFor<LookupSupplyDataProvider>().GetEntities(supplyFilter);
        if (resultLocalSupply == null || !resultLocalSupply.IsSuccess) CheckBusinessResult(resultLocalSupply);
      }

      // Set last, once the loads are done.
      CurrentEntity = action;
    }

    public bool IsOrganicSupply { get; private set; } = false;

    /// <summary>
    /// Recomputed on every read: hidden unless the first supply allows coefficient warnings and at
    /// least one support entry lacks a good coefficient; for example, three entries with one bad
    /// give Visible.
    /// </summary>
    public RightType WarningColumnRightType
    {
      get
      {
        _warningColumnRightType = RightType.Hidden;
        if (CurrentItem.ActionSupplies[0] != null && CurrentItem.ActionSupplies[0].CanWarnAboutCoefficientCalc)
        {
          foreach (Core.Action.InputAction.ActionSupportSupplyView acSSUPv in CurrentItem.ActionSupplies[0].ActionSupportProdFacts)
          { 
            if (!acSSUPv.HasGoodCoefficient()) _warningColumnRightType = RightType.Visible;
          }
        }
        return _warningColumnRightType; 
      }
    }

    /// <summary>
    /// Decided once in the constructor from the plots' main formulas.
    /// </summary>
    public RightType UseApparentCoeffNRightType => _useApparentCoeffNRightType;

    /// <summary>
    /// Droits d'accès de la forme d'édition de coefficient
    /// </summary>
    public RightType FertilizerCoeffRightType
    {
      // Stored as a view value so bindings see the right type set by the form.
      get => GetValue(FertilizerCoeffRightTypeProperty);
      set => SetValue(FertilizerCoeffRightTypeProperty, value);
    }
    /// <summary>
    /// Propriété des droits d'accès de la forme d'édition de coefficient
    /// </summary>
    public static readonly ViewValueProperty<FertilizerCoeffModule, RightType> FertilizerCoeffRightTypeProperty = new ViewValueProperty<FertilizerCoeffModule, RightType>("FertilizerCoeffRightType");


    /// <summary>
    /// Commande pour afficher l'information d'un coefficient d'azote
    /// </summary>
    public ViewCommand DisplayFertilizerNCoeffInfoCommand => GetValue(DisplayFertilizerNCoeffInfoCommandProperty);
    /// <summary>
    /// Propriété de la commande pour afficher l'information d'un coefficient d'azote
    /// </summary>
    public static readonly ViewCommandProperty<FertilizerCoeffModule> DisplayFertilizerNCoeffInfoCommandProperty =
      new ViewCommandProperty<FertilizerCoeffModule>(nameof(DisplayFertilizerNCoeffInfoCommand), DisplayFertilizerNCoeffInfoCommandProperty_Execute);

    /// <summary>
    /// Opens the general N coefficient information dialog with only an OK button; the module's
    /// state is not used.
    /// </summary>
    private static void DisplayFertilizerNCoeffInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<FertilizerCoeffModule> e)
    {
      FertilizerNCoeffInfoFormProxy uiproxy = new FertilizerNCoeffInfoFormProxy();
      uiproxy.ShowDialog(DialogHostButton.OK);
    }



    /// <summary>
    /// Commande pour afficher l'information d'un coefficient d'azote organique
    /// </summary>
    public ViewCommand DisplayFertilizerNCoeffOrganicInfoCommand => GetValue(DisplayFertilizerNCoeffOrganicInfoCommandProperty);
    /// <summary>
    /// Propriété de la commande pour afficher l'information d'un coefficient d'azote organique
    /// </summary>
    public static readonly ViewCommandProperty<FertilizerCoeffModule> DisplayFertilizerNCoeffOrganicInfoCommandProperty =
      new ViewCommandProperty<FertilizerCoeffModule>(nameof(DisplayFertilizerNCoeffOrganicInfoCommand), DisplayFertilizerNCoeffOrganicInfoCommandProperty_Execute);

    /// <summary>
    /// Passes the current action status so the dialog shows either the advised explanation or the
    /// planned and realized one; the form is disposed after it closes.
    /// </summary>
    private static void DisplayFertilizerNCoeffOrganicInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<FertilizerCoeffModule> e)
    {
      using (var uiproxy = new FertilizerNCoeffOrganicInfoForm(e.EntityView.CurrentItem.ActionDescription.CurrentActionStatus))
      {
        uiproxy.ShowDialog(DialogHostButton.OK);
      }
    }

  }
}
