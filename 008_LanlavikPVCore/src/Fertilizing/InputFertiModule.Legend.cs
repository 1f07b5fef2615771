/*
 * Builds the map legend for the fertilizing input module, choosing the path from the current
 * theme's kind and then its theme value. Numeric and raster themes load a numeric legend
 * definition for the theme id and settings mode, whose unit feeds the header. Object-kind and
 * group themes use the shared legend updates. Every other theme goes through FertiPlotLegendMaker,
 * whose items are turned into LegendItem objects once their aspects are loaded. The
 * surface-totalised branches share the SAU surface taken once at the start as their reference.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de saisie d'interventions (Fertilisations ...)
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Methods

        /// <inheritdoc />
        public override void ComputeLegend()
        {
            // Without a map engine nothing is drawn, so the method returns before any service
            // call.
            if (MapEngine == null) { return; }
            // Computed once and passed as surfaceReference to every branch that totals by surface;
            // the raster branch does not use it.
            decimal sauSurface = FertiPlotLegendMaker.GetSauSurface(this);

            if (CurrentTheme.ThemeKind == ThemeKind.Numeric)
            {
                var result = ServiceProviderHelper<Map.Legends.INumericLegendService>.Instance.Load(CurrentTheme.Id, PVContextManager.CurrentSettingMode);
                // The result is checked before its Value.UnitId is read to build the header.
                CheckBusinessResult(result);
                this.UpdateLegend(FertiPlotFilter, RightType.Read, FertiPlotLegendMaker.GetNumericThemeValueHeader(CurrentTheme.Theme, this, result.Value.UnitId), true, false,
                    LegendTotalisationTypes.Surface, valueTypes: LegendValueTypes.String, surfaceReference: sauSurface);
            }
            else if (CurrentTheme.ThemeKind == ThemeKind.Raster)
            {
                var result = ServiceProviderHelper<Map.Legends.INumericLegendService>.Instance.Load(CurrentTheme.Id, PVContextManager.CurrentSettingMode);
                CheckBusinessResult(result);
                // The raster legend gets no filter, and its right type comes from the function
                // registered under AspectRule.LegendObjectKindRightCode; the unit entity is looked
                // up only to label the header.
                this.UpdateLegend(null, FunctionManager.Instance.GetFunction(AspectRule.LegendObjectKindRightCode).RightType,
                    PlotLegendMaker.GetRasterThemeValueHeader(CurrentTheme.Theme, InstanceFor(LookupUnitDataProvider.ApplicationDescription).GetEntity(result.Value.UnitId)),
                    false, valueTypes: LegendValueTypes.String);
            }
            else
            {
                switch (CurrentTheme.Theme)
                {
                    case Theme.ObjectKind:
                        UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface, sauSurface: sauSurface);
                        break;
                    case Common.Map.Theme.Group:
                        // The legend is read-only only when function "91" has Read rights and
                        // IsRightTypeCreation also reports true for it; for example, Read rights
                        // with creation false give ReadWrite.
                        RightType fOurnituresRightType = FunctionManager.Instance.GetFunction("91").RightType == RightType.Read && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91")
                            ? RightType.Read
                            : RightType.ReadWrite;
                        this.UpdateLegend(FertiPlotFilter, fOurnituresRightType, ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.Crop"), true, true, LegendTotalisationTypes.Surface,
                            valueTypes: LegendValueTypes.String, surfaceReference: sauSurface);
                        break;
                    default:
                        var fertiLegendMaker = new FertiPlotLegendMaker(this);
                        fertiLegendMaker.MakeLegend();
                        CheckBusinessResult(fertiLegendMaker.Result.BusinessResult);
                        // Aspects for all item ids are loaded first; the projection below then
                        // reads each aspect's surface through AspectDataProvider.AspectFromId.
                        LoadAspects(fertiLegendMaker.Result.Items.Select(item => item.AspectId));
                        // One legend item per maker item; all of them share the maker's single
                        // AspectRightType.
                        var legendItems = fertiLegendMaker.Result.Items.Select(item => new LegendItem
                        {
                            MapLegendItem = new MapLegendItem
                            {
                                AspectId = item.AspectId,
                                Percentage = item.Percentage,
                                Surface = item.Surface,
                                ThemeValue = item.Label
                            },
                            Aspect = new Aspect
                            {
                                Id = item.AspectId,
                                AspectSurface = AspectDataProvider.AspectFromId(item.AspectId, false).AspectSurface
                            },
                            AspectRightType = fertiLegendMaker.Result.AspectRightType,
                            SurfaceFormat = SurfaceFormat

                        }).ToList();

                        var defaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId);

                        // Dates are shown only for the crop-history theme when function "239"
                        // grants no right and no item uses the theme variable's default aspect;
                        // one default-aspect item switches back to String. TrueForAll is true on
                        // an empty list, so no items with the other two conditions met also gives
                        // DateTime.
                        LegendValueTypes valueTypes = CurrentTheme.Theme == Common.Map.Theme.CropHistory && FunctionManager.Instance.GetFunction("239").RightType == RightType.None && legendItems.TrueForAll(it => it.Aspect.Id != defaultAspectId)
                            ? LegendValueTypes.DateTime
                            : LegendValueTypes.String;
                        this.UpdateLegend(legendItems, fertiLegendMaker.Result.LegendHeader, true, true, LegendTotalisationTypes.Surface, valueTypes: valueTypes, surfaceReference: sauSurface);
                        break;
                }
            }
        }

        #endregion
    }
}
