/*
 * Declares, as static read-only fields, the named view values and commands that the plot synthesis
 * module exposes to its view. Each value property is typed by the module and by the value it
 * carries, and some take an initial value as a second constructor argument. Each command property
 * pairs a name with a static execute handler, and two of them also take a can-execute handler.
 * Every name string equals its field name without the "Property" suffix, so a rename should change
 * both together. No initializer reads another field, so the textual order in which static fields
 * are initialized does not affect their values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;

namespace Lanlavik.PV.Core.Parcels.Plot
{
  /// <summary>
  /// Module permettant l'affichage et le traitement du cockpit.
  /// </summary>
  public partial class PlotSynthesisModule : UIItemModule<Cockpit, CockpitView>
  {
    #region Properties

    /// <summary>
    /// Starts as false, while IsTfiComplete below starts as true, so the two flags begin in
    /// opposite states until the module sets them.
    /// </summary>
    public static readonly ViewValueProperty<PlotSynthesisModule, Boolean> IFTComputedProperty = new("IFTComputed", false);

    public static readonly ViewValueProperty<PlotSynthesisModule, Boolean> IsTfiCompleteProperty = new("IsTfiComplete", true);

    /// <summary>
    /// These caption texts get no initial value here, so they keep the value type's default unless
    /// the base property type assigns something else.
    /// </summary>
    public static readonly ViewValueProperty<PlotSynthesisModule, String> GlobalValuePerPlotSurfaceUnitButtonContentProperty = new("GlobalValuePerPlotSurfaceUnitButtonContent");

    public static readonly ViewValueProperty<PlotSynthesisModule, String> GlobalValuePerYieldUnitButtonContentProperty = new("GlobalValuePerYieldUnitButtonContent");

    public static readonly ViewValueProperty<PlotSynthesisModule, Boolean> DisplayEconomicalGraphicProperty = new("DisplayEconomicalGraphic");

    public static readonly ViewValueProperty<PlotSynthesisModule, String> UnitEconomicalGraphicsProperty = new("UnitEconomicalGraphics");

    public static readonly ViewValueProperty<PlotSynthesisModule, String> CurrentHarvestYearProperty = new("CurrentHarvestYear");

    public static readonly ViewValueProperty<PlotSynthesisModule, String> PreviousHarvestYearProperty = new("PreviousHarvestYear");

    /// <summary>
    /// Holds a list of doubles, whereas CropYieldAxesYMin further down is a single double.
    /// </summary>
    public static readonly ViewValueProperty<PlotSynthesisModule, List<double>> AxisYMaxProperty = new("AxisYMax");

    public static readonly ViewValueProperty<PlotSynthesisModule, String> CropYieldUnitNameProperty = new("CropYieldUnitName");

    public static readonly ViewValueProperty<PlotSynthesisModule, double> CropYieldAxesYMinProperty = new("CropYieldAxesYMin");

    public static readonly ViewValueProperty<PlotSynthesisModule, String> CropDistributionDonutTitleProperty = new("CropDistributionDonutTitle");

    public static readonly ViewValueProperty<PlotSynthesisModule, Boolean> IsMixedCropUnitKindProperty = new("IsMixedCropUnitKind");

    /// <summary>
    /// AmountKind and ChartKind get no explicit initial value, unlike the two operation kinds
    /// further down, which pass one.
    /// </summary>
    public static readonly ViewValueProperty<PlotSynthesisModule, AmountKind> AmountKindProperty = new("AmountKind");

    public static readonly ViewValueProperty<PlotSynthesisModule, ChartKind> ChartKindProperty = new("ChartKind");

    /// <summary>
    /// The handler is passed as a method group inside a static field initializer, so
    /// CropTonCommandProperty_Execute and every other handler named here must be a static method.
    /// </summary>
    public static readonly ViewCommandProperty<PlotSynthesisModule> CropTonCommandProperty = new("CropTonCommand", CropTonCommandProperty_Execute);

    public static readonly ViewCommandProperty<PlotSynthesisModule> OpenInputFieldCommandProperty = new("OpenInputFieldCommand", OpenInputFieldCommandProperty_Execute);

    public static readonly ViewCommandProperty<PlotSynthesisModule> PlotSupplyIFTPrintingCommandProperty = new("PlotSupplyIFTPrintingCommand", PlotSupplyIFTPrintingCommandProperty_Execute);

    public static readonly ViewCommandProperty<PlotSynthesisModule> PlotSupplySignedIFTPrintingCommandProperty = new("PlotSupplySignedIFTPrintingCommand", PlotSupplySignedIFTPrintingCommandProperty_Execute);

    public static readonly ViewCommandProperty<PlotSynthesisModule> MarginCropDataTablePrintingCommandProperty = new("MarginCropDataTablePrintingCommand", MarginCropDataTablePrintingCommandProperty_Execute);

    public static readonly ViewCommandProperty<PlotSynthesisModule> HarvestStockCommandProperty = new("HarvestStockCommand", HarvestStockCommandProperty_Execute);

    /// <summary>
    /// With ByCrop here and TimeCost on the next field, operation data starts grouped by crop and
    /// showing time cost.
    /// </summary>
    public static readonly ViewValueProperty<PlotSynthesisModule, OperationGroupingKind> OperationGroupingKindProperty = new("OperationGroupingKind", OperationGroupingKind.ByCrop);

    public static readonly ViewValueProperty<PlotSynthesisModule, OperationDisplayedDataKind> OperationDisplayedDataKindProperty = new("OperationDisplayedDataKind", OperationDisplayedDataKind.TimeCost);

    public static readonly ViewValueProperty<PlotSynthesisModule, Boolean> CanDisplayOperationChartsProperty = new("CanDisplayOperationCharts");

    public static readonly ViewValueProperty<PlotSynthesisModule, Boolean> DisplayTimeOutMessageProperty = new("DisplayTimeOutMessage");

    public static readonly ViewCommandProperty<PlotSynthesisModule> OperationDisplayedDataKindCommandProperty = new("OperationDisplayedDataKindCommand", OperationDisplayedDataKindCommandProperty_Execute);

    public static readonly ViewCommandProperty<PlotSynthesisModule> ComparisonOperationPrintingCommandProperty = new("ComparisonOperationPrintingCommand", ComparisonOperationPrintingCommandProperty_Execute);

    public static readonly ViewCommandProperty<PlotSynthesisModule> OngoingWorkPrintingCommandProperty = new("OngoingWorkPrintingCommand", OngoingWorkPrintingCommandProperty_Execute);

    public static readonly ViewValueProperty<PlotSynthesisModule, string> ToolTipTextProperty = new("ToolTipText");

    /// <summary>
    /// CopyTo and Delete are the only commands here given a third argument, a static can-execute
    /// handler that is consulted in addition to the execute handler.
    /// </summary>
    public static readonly ViewCommandProperty<PlotSynthesisModule> CopyToCommandProperty = new("CopyToCommand", CopyToCommandProperty_Execute, CopyToCommandProperty_CanExecute);

    public static readonly ViewCommandProperty<PlotSynthesisModule> DeleteCommandProperty = new("DeleteCommand", DeleteCommandProperty_Execute, DeleteCommandProperty_CanExecute);

    #endregion
  }
}
