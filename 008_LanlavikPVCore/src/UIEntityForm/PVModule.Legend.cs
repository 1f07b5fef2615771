/*
 * Drives the map legend, theme settings and label visibility for a list module shown as a map. A
 * legend is built either from LegendItem lists made in memory (object kinds, virtual sheets, the
 * Ndvi sheet kind) or from a legend service queried by sheet, theme and filter. Both paths load
 * the aspects, attach images and fill one Legends object, which a module with a parent borrows
 * from that parent. RefreshLegend either delegates to the current module's ComputeLegend or picks
 * a legend by sheet kind. A theme change, from the ShowThemeSettings handshake or from
 * ThemeVariableChanged, refreshes aspects and labels for the geometries loaded on the sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Core.Map.Legends;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.UIEntityForm
{
    /// <summary>
    /// PVModule.
    /// </summary>
    /// <typeparam name="TEntity">The entity type.</typeparam>
    /// <typeparam name="TEntityView">The entity view type.</typeparam>
    public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule
    where TEntity : class
    where TEntityView : ViewBase<TEntity>
    {
        #region PVModule Members

        /// <summary>
        /// SetLabelVisible.
        /// </summary>
        /// <param name="value">A bool.</param>
        protected void SetLabelVisible(bool value)
        {
            // The flag is stored as a short, 1 for visible and 0 for hidden, so the bool is mapped
            // onto that before comparing and before storing.
            MapSettings mapSettings = MapSettings;

            // When the stored flag already matches, the method returns early, so repeated calls
            // with the same value neither persist the settings nor notify listeners.
            if (mapSettings.MapUserSettings.IsLabelVisible == (value ? (short)1 : (short)0))
            {
                return;
            }

            mapSettings.MapUserSettings.IsLabelVisible = (short)(value ? 1 : 0);
            // The settings are persisted first and then broadcast, so listeners that receive the
            // same MapSettings instance see the new flag.
            SettingsManager.UpdateSettings(mapSettings);
            InstanceFor<UINotifier<InputMapSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.InputMapSettingsNotifierDescription).Notify(new InputMapSettingsNotifierEventArgs { Settings = mapSettings });
        }

        #endregion PVModule Members

        #region UIMapForm Members
        
        /// <summary>
        /// Gets a value indicating whether the current sheet have user labels.
        /// </summary>
        [DependOn("ActiveSheetId")]
        public bool CurrentSheetHaveUserLabels
        {
            get
            {
                // The result depends only on whether the active sheet lookup has user labels, and
                // the attribute names ActiveSheetId as the property it depends on.
                if (!(UIMapHelper.HaveUserLabels(LookupActiveSheet)))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the CurrentSheetShowLabelsRightType field.
        /// </summary>
        [DependOn("ActiveSheetId")]
        public RightType CurrentSheetShowLabelsRightType
        {
            get
            {
                // A sheet without user labels yields RightType.None, whatever rights the user
                // holds.
                if (!(UIMapHelper.HaveUserLabels(LookupActiveSheet)))
                {
                    return RightType.None;
                }
                else
                {
                    // Otherwise the right comes from the function registered under that code, so
                    // the label right follows the user's rights configuration and not the sheet
                    // itself.
                    return FunctionManager.Instance.GetFunction("10227").RightType;
                }
            }
        }

        #endregion UIMapForm Members

        #region Theme

        /// <summary>
        /// Gets the view command to access the theme settings dialog.
        /// </summary>
        public ViewCommand ThemeSettingsCommand
        {
            get
            {
                return GetValue<ViewCommand>(ThemeSettingsCommandProperty);
            }
        }

        /// <summary>
        /// The handler is static, and e.EntityView is the module that raised the command; all work
        /// goes through that instance.
        /// </summary>
        private static void ThemeSettingsCommand_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            MapCategorySheetView mapCategorySheetView = e.EntityView.SheetModule.GetMapCategorySheetView(e.EntityView.ActiveSheetId);

            ThemeSettingsEventArgs eventArgs = new ThemeSettingsEventArgs(mapCategorySheetView);

            PVModule<TEntity, TEntityView> module = e.EntityView;

            // The dialog itself lives with the subscribers of ShowThemeSettings, which report the
            // user's choice by setting eventArgs.DialogResult. Nothing below runs unless that
            // result is Ok.
            module.OnShowThemeSettings(eventArgs);

            if (eventArgs.DialogResult == Lanlavik.Windows.DialogResult.Ok)
            {
                // This collects the ids of every geometry held by the engine for the edited sheet,
                // in storage-id order, so labels and aspects are rebuilt only for objects already
                // loaded.
                List<Guid> loadedItemsGeometriesIds = (from item in module.MapEngine.Content.Map.Sheets.Get(mapCategorySheetView.SheetId).GetGeometries(GeometryOrder.StorageId)
                    select item.Id).ToList();
                
                module.RefreshLabels(mapCategorySheetView, loadedItemsGeometriesIds);

                // Label styles are pushed for every sheet of every map category in the current
                // item, not only the edited sheet. Each pair carries a sheet id and the
                // LabelAspect entity being edited for that sheet.
                module.PVMapEngine.UpdateLabelStyles((from mapCategoryView in module.SheetModule.CurrentItem.MapCategories from mapCategorySheetView1 in mapCategoryView.MapCategorySheets select new KeyValuePair<Guid, LabelAspect>(mapCategorySheetView1.SheetId, mapCategorySheetView1.MapSheetSettings.LabelAspect.UpdatingEntity)));
                
                // The Mono theme kind skips the aspect refresh. CurrentTheme can be null when the
                // active sheet has no theme variable, and the aspects are then refreshed as well.
                if (module.CurrentTheme?.ThemeKind != ThemeKind.Mono)
                {
                    module.RefreshMapAspects(mapCategorySheetView, loadedItemsGeometriesIds);
                }
            }
        }

        /// <summary>
        /// Theme Settings event.
        /// </summary>
        public event EventHandler<ThemeSettingsEventArgs> ShowThemeSettings;

        private void OnShowThemeSettings(ThemeSettingsEventArgs e)
        {
            // With no subscriber the event args are returned untouched, so the caller's refresh
            // depends only on the DialogResult that ThemeSettingsEventArgs starts with.
            if(ShowThemeSettings != null)
            {
                ShowThemeSettings(this, e);
            }
        }

        #region Cache

        /// <summary>
        /// Initialiser la mise en cache des lookups Theme.
        /// </summary>
        private void InitializeLookupThemeCache()
        {
            // Every theme lookup is requested at LoadingLevel.All. The returned list and the
            // business result are thrown away, so the call is made only for its effect on the
            // provider.
            LookupThemeDataProvider provider = InstanceFor<LookupThemeDataProvider>(LookupThemeDataProvider.Description);
            LookupThemeFilter filter = new LookupThemeFilter { LoadingLevel = LoadingLevel.All };
            BusinessResult business;
            provider.GetEntities(filter, out business);
        }

        /// <summary>
        /// Initialiser la mise en cache des lookups ObjectKind.
        /// </summary>
        private void InitializeLookupObjectKindCache()
        {
            // This follows the same pattern as the theme cache: it loads every object-kind lookup
            // and keeps none of the result.
            LookupObjectKindDataProvider provider = InstanceFor<LookupObjectKindDataProvider>(LookupObjectKindDataProvider.Description);
            LookupObjectKindFilter filter = new LookupObjectKindFilter { LoadingLevel = LoadingLevel.All };
            BusinessResult business;
            provider.GetEntities(filter, out business);
        }

        #endregion Cache
        #endregion Theme

        #region Legend

        /// <summary>
        /// Gets the legend.
        /// </summary>
        public Legends Legend
        {
            get
            {
                // A module with a parent returns the parent's legend, and that parent may defer to
                // its own parent in turn. The whole chain therefore writes into the topmost
                // module's _legends.
                return _parentModule != null ? _parentModule.Legend : _legends;
            }
        }

        /// <summary>
        /// Efface la légende.
        /// </summary>
        private void HideLegend()
        {
            // The legend is only collapsed. Its items and totals stay in place until the next
            // UpdateLegend overwrites them.
            Legend.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Update le legend lié aux types d'objets (ObjectKind), checkable, totalled as the active sheet's objects
        /// measure: lengths on a sheet of linear objects, surfaces on a sheet of surface objects, counts otherwise.
        /// </summary>
        protected void UpdateObjectKindLegend()
        {
            // The null-conditional chain gives null when there is no active sheet or no business
            // kind, and a null kind falls through to Count.
            SheetBusinessKindKind? sheetKind = LookupActiveSheet?.SheetBusinessKind?.SheetBusinessKindKind;
            // For example, a sheet of kind ObjetsLineaires gets Length totals, ObjetsSurfaciques
            // gets Surface totals, and any other kind or null gets Count.
            LegendTotalisationTypes totType = sheetKind == SheetBusinessKindKind.ObjetsLineaires ? LegendTotalisationTypes.Length
                : sheetKind == SheetBusinessKindKind.ObjetsSurfaciques ? LegendTotalisationTypes.Surface
                : LegendTotalisationTypes.Count;
            UpdateObjectKindLegend(true, totType);
        }

        /// <summary>
        /// Update le legend lié aux types d'objets (ObjectKind).
        /// </summary>
        /// <param name="checkable">A bool.</param>
        /// <param name="totType">The totalisation type. <see cref="LegendTotalisationTypes"/>.</param>
        /// <param name="sauSurface">An optional value of SAU surface.</param>
        protected void UpdateObjectKindLegend(bool checkable, LegendTotalisationTypes totType, decimal? sauSurface = null)
        {
            string themeValueLegendHeader = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.ObjectKind");
            List<LegendItem> legendItems;
            // Virtual sheets are marked by the value 1. Their legend lists the sheet's declared
            // object kinds without measures, which is why totType is forced to None and any value
            // passed in is overridden.
            if (LookupActiveSheet.SheetBusinessKind.IsVirtualSheet == 1)
            {
                legendItems = GetVirtualLegendByObjectKind();
                totType = LegendTotalisationTypes.None;
            }
            else
            {
                legendItems = GetLegendByObjectBusinessKind();
            }
            
            // The object-kind legend is always sortable and text-valued. The sauSurface value is
            // passed through unchanged as the surface reference.
            UpdateLegend(legendItems, themeValueLegendHeader, checkable, true, totType, LegendValueTypes.String, sauSurface);
        }

        /// <summary>
        /// Update le legend à partir d'une liste d'items.
        /// </summary>
        /// <param name="items">A list of <see cref="LegendItem"/>.</param>
        /// <param name="themeValueLegendHeader">The Header of the Theme value.</param>
        /// <param name="checkable">A bool.</param>
        /// <param name="sortable">A bool.</param>
        /// <param name="totType">The type of totalization of lengths, measures and numbers.</param>  
        /// <param name="valueTypes">The kind of theme value (a text by default).</param>
        /// <param name="surfaceReference">An optional value of SAU surface.</param>
        protected void UpdateLegend(List<LegendItem> items, string themeValueLegendHeader, bool checkable, bool sortable = false, LegendTotalisationTypes totType = LegendTotalisationTypes.None, LegendValueTypes valueTypes = LegendValueTypes.String, decimal? surfaceReference = null)
        {
            // Aspects for every item are loaded in one batch before the images are resolved,
            // because the image step reads the items' aspect data.
            LoadAspects(items.Select(item => item.MapLegendItem.AspectId));

            UpdateImageLegendItems(items);

            Legend.Visibility = Visibility.Visible;
            Legend.Items = items;
            Legend.ThemeValueHeader = themeValueLegendHeader;
            // When no surface unit is set, the header falls back to a localized label, so the
            // legend header is never left empty.
            Legend.SurfaceHeader = SurfaceLookupUnit != null ? SurfaceLookupUnit.Symbol : ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Surface");
            // All three totals are summed for every call, whatever totType says. The
            // TotalisationType set below is stored alongside them and does not change these sums.
            Legend.TotalSurface = items.Sum(item => item.MapLegendItem.Surface);
            Legend.TotalCount = items.Sum(item => item.MapLegendItem.Number);
            Legend.TotalLength = items.Sum(item => item.MapLegendItem.Length);

            Legend.Checkable = checkable;
            // The surface reference row is shown only when a value is supplied. Otherwise it is
            // hidden and its total is reset to 0, so a figure from an earlier legend does not
            // remain.
            if (surfaceReference.HasValue)
            {
                Legend.SauSurfaceVisibility = Visibility.Visible;
                Legend.TotalSauSurface = surfaceReference.Value;
            }
            else
            {
                Legend.SauSurfaceVisibility = Visibility.Collapsed;
                Legend.TotalSauSurface = 0;
            }

            Legend.Sortable = sortable;
            Legend.TotalisationType = totType;
            Legend.ValueType = valueTypes;
        }

        /// <summary>
        /// Update le legend.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="aspectRightType">The right to the aspects.</param>
        /// <param name="themeValueLegendHeader">The Header of the Theme value.</param>
        /// <param name="checkable">A bool.</param>
        /// <param name="sortable">A bool.</param>
        /// <param name="totType">The type of totalization of lengths, measures and numbers.</param>  
        /// <param name="valueTypes">The kind of theme value (a text by default).</param>
        /// <param name="surfaceReference">An optional value of SAU surface.</param>
        protected void UpdateLegend(FilterBase filter, RightType aspectRightType, string themeValueLegendHeader, bool checkable, bool sortable = false, LegendTotalisationTypes totType = LegendTotalisationTypes.None, LegendValueTypes valueTypes = LegendValueTypes.String, decimal? surfaceReference = null)
        {
            // The legend lines come from the service, keyed by the sheet of MapCategorySheetView,
            // the current theme's id, the filter and the current setting mode. CheckBusinessResult
            // is called before legend.Value is read.
            BusinessResult<MapLegendBloc> legend = ServiceProviderHelper<ILegendService>.Instance.Load(MapCategorySheetView.SheetId, CurrentTheme.Id, filter, PVContextManager.CurrentSettingMode);
            CheckBusinessResult(legend);

            List<MapLegendItem> legendItems = new List<MapLegendItem>();

            foreach (MapLegendLine line in legend.Value.Items)
            {
                MapLegendItem item = new MapLegendItem();
                item.AspectId = line.Aspect.Id;
                item.ThemeValue = line.Label;
                // A line with no measure or no count contributes 0, so it still appears in the
                // legend and adds nothing to the totals.
                item.Surface = line.Measure ?? 0;
                item.Number = line.Count ?? 0;

                legendItems.Add(item);
            }

            LoadAspects(legendItems.Select(item => item.AspectId));

            // Percentages are computed before the unit conversion. Scaling every surface by one
            // factor does not change their shares, so the order does not affect the result.
            MakePercents(legendItems, totType);
            // The factor is the inverse of the unit's Conversion value. For example, with a
            // Conversion of 10000, a measure of 25000 becomes 2.5 in the display unit.
            ConvertSurfaces(legendItems, 1.0 / (double)SurfaceLookupUnit.Conversion);

            // Each legend item gets a new Aspect holding only the id and the AspectSurface taken
            // from the aspect provider, together with the caller's aspect right and the module's
            // surface format.
            List<LegendItem> items = legendItems.Select(item => new LegendItem
            {
                MapLegendItem = item,
                Aspect = new Aspect
                {
                    Id = item.AspectId,
                    AspectSurface = AspectDataProvider.AspectFromId(item.AspectId, false).AspectSurface
                },
                AspectRightType = aspectRightType,
                SurfaceFormat = SurfaceFormat
            }).ToList();

            // Order records the position in which the service returned the lines, so a sortable
            // legend can return to that order.
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Order = i;
            }

            UpdateImageLegendItems(items);

            Legend.Visibility = Visibility.Visible;
            Legend.Items = items;
            Legend.ThemeValueHeader = themeValueLegendHeader;
            Legend.SurfaceHeader = SurfaceLookupUnit != null ? SurfaceLookupUnit.Symbol : ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Surface");
            Legend.TotalSurface = items.Sum(item => item.MapLegendItem.Surface);
            Legend.TotalCount = items.Sum(item => item.MapLegendItem.Number);
            Legend.TotalLength = items.Sum(item => item.MapLegendItem.Length);

            Legend.Checkable = checkable;
            if (surfaceReference.HasValue)
            {
                Legend.SauSurfaceVisibility = Visibility.Visible;
                Legend.TotalSauSurface = surfaceReference.Value;
            }
            else
            {
                Legend.SauSurfaceVisibility = Visibility.Collapsed;
                Legend.TotalSauSurface = 0;
            }

            Legend.Sortable = sortable;
            Legend.TotalisationType = totType;
            Legend.ValueType = valueTypes;
        }

        /// <summary>
        /// Replace les items du legend en utilisant le module courant.
        /// </summary>
        public void RefreshLegend()
        {
            // The legend is recomputed only while the module is in map mode, and in any other mode
            // it is left as it is.
            if (!IsMapMode)
            {
                return;
            }

            // With no current module a fallback chosen by sheet kind builds the legend. Otherwise
            // the current module's ComputeLegend, which subclasses can override, decides the
            // content.
            if(_currentModule == null)
            {
                ComputeLegendWithoutModule();
            }
            else
            {
                _currentModule.ComputeLegend();
            }
        }

        private static void ConvertSurfaces(IList<MapLegendItem> items, double factor)
        {
            foreach (MapLegendItem item in items)
            {
                // The conversion goes through double, so the decimal surfaces lose precision
                // beyond double's range of digits. A result too large for decimal throws
                // OverflowException.
                item.Surface = (decimal)((double)item.Surface * factor);
            }
        }

        private static void MakePercents(IList<MapLegendItem> items, LegendTotalisationTypes totType)
        {
            // An empty list returns before totType is examined, so even an unhandled totalisation
            // type does not throw in that case.
            if (items.Count == 0)
            {
                return;
            }

            Func<MapLegendItem, decimal> getValue;

            // The switch picks which measure the percentages share, and None leaves every
            // Percentage unchanged. Any enum value not listed here throws NotImplementedException.
            switch (totType)
            {
                case LegendTotalisationTypes.None:
                    return;
                case LegendTotalisationTypes.Surface:
                    getValue = item => item.Surface;
                    break;
                case LegendTotalisationTypes.Length:
                    getValue = item => item.Length;
                    break;
                case LegendTotalisationTypes.Count:
                    getValue = item => item.Number;
                    break;
                default:
                    throw new NotImplementedException();
            }

            decimal total = items.Sum(item => getValue(item));

            foreach (MapLegendItem item in items)
            {
                // Each percentage is the item's share of the total. For example, surfaces of 30
                // and 10 give a total of 40 and percentages of 75 and 25. A zero total gives 0 for
                // every item instead of dividing by zero.
                item.Percentage = total != 0 ? getValue(item) * 100 / total : 0;
            }
        }

        private void UpdateImageLegendItems(List<LegendItem> legendItems)
        {
            foreach (LegendItem item in legendItems)
            {
                // Only items whose aspect has a point style get an image. Every other item keeps
                // whatever Image it already had.
                if (item.Aspect != null && item.Aspect.AspectPoint != null)
                {
                    // The image is looked up by the point style's ImageId through the context's
                    // image provider, with one lookup for each qualifying item.
                    item.Image = InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).KeyToImage(item.Aspect.AspectPoint.ImageId);
                }
            }
        }

        #endregion Legend

        #region Map

        /// <summary>
        /// Gets le thème courant.
        /// </summary>
        public LookupTheme CurrentTheme
        {
            get
            {
                // The theme is resolved again on each read, through the sheet module and the theme
                // lookup provider. Code that reads it several times in a row repeats those
                // lookups.
                MapCategorySheetView categorySheetView = null;
                if (LookupActiveSheet != null)
                {
                    categorySheetView = SheetModule.GetMapCategorySheetView(LookupActiveSheet.Id);
                }
                
                // Having no active sheet, no category sheet view, or an empty ThemeVariableId all
                // mean there is no theme, and null is returned.
                if (categorySheetView == null || categorySheetView.MapSheetSettings.ThemeVariableId == Guid.Empty)
                {
                    return null;
                }

                return InstanceFor<LookupThemeDataProvider>(LookupThemeDataProvider.Description).GetEntity(categorySheetView.MapSheetSettings.ThemeVariableId);
            }
        }

        /// <summary>
        /// Notifie le changement de modèle pour les aspects et la légende.
        /// </summary>
        public void ThemeVariableChanged()
        {
            // Aspects are refreshed first for the geometries loaded on the active sheet, then the
            // legend, then the labels. The trace comes last and records the theme in force after
            // the change.
            RefreshMapAspects(ToolManager.IO.GetIdGeometriesLoaded(ActiveSheetId).ToList());
            RefreshLegend();
            RefreshLabels();
            SendTraceThemeVariableChanged();
        }

        private void SendTraceThemeVariableChanged()
        {
            // Nothing is traced when no theme is active, so the event never carries a null theme.
            if (CurrentTheme == null)
            {
                return;
            }

            TraceEventParameters eventParameters = new TraceEventParameters();
            // Both values are formatted with the invariant culture, so the traced text does not
            // change with the user's locale.
            eventParameters.SetProperty("SheetBusinessKindKind", FormattableString.Invariant($"{LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind}"));
            eventParameters.SetProperty("Theme", FormattableString.Invariant($"{CurrentTheme.Theme}"));
            Trace.TrackEvent("Lanlavik.PV.Core.UIEntityForm.PVModule.ThemeVariableChanged", eventParameters);
        }

        /// <summary>
        /// Calcule le legend d'un module sans module.
        /// </summary>
        private void ComputeLegendWithoutModule()
        {
            // A null active sheet also makes CurrentTheme null, so the short-circuit hides the
            // legend before the sheet's business kind is dereferenced.
            if (CurrentTheme == null || LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Unknown)
            {
                HideLegend();
                return;
            }

            if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Ndvi)
            {
                // The Ndvi sheet kind gets a fixed legend built from the aspect provider. It is
                // neither checkable nor sortable and carries no totals.
                NdviLegendMaker ndviLegendMaker = new NdviLegendMaker(AspectDataProvider);
                List<LegendItem> legendItems = ndviLegendMaker.Make();

                UpdateLegend(legendItems, ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.NdviTheme"), false, false, LegendTotalisationTypes.None, LegendValueTypes.String, null);
            }
            else if (UIMapHelper.IsRasterSheet(LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind))
            {
                // Raster sheets, as judged by UIMapHelper, show no legend at all.
                HideLegend();
            }
            else
            {
                // Any other sheet shows its object kinds as a read-only list (not checkable)
                // without totals.
                UpdateObjectKindLegend(false, LegendTotalisationTypes.None, null);
            }
        }

        /// <summary>
        /// Compute the legend considering the current module.
        /// </summary>
        public virtual void ComputeLegend()
        {
            // The base behaviour is a checkable object-kind legend totalled by surface, and
            // overriding modules replace it with their own legend.
            UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface, null);
        }

        private List<LegendItem> GetVirtualLegendByObjectKind()
        {
            // The dictionary is keyed by ObjectBusinessKind, so a kind that appears more than once
            // on the sheet yields a single legend item. The first occurrence supplies its aspect
            // and name.
            Dictionary<ObjectBusinessKind, LegendItem> dict = new Dictionary<ObjectBusinessKind, LegendItem>();

            foreach (ObjectBusinessKind item in LookupActiveSheet.SheetBusinessKind.ObjectBusinessKinds)
            {
                dict.TryGetValue(item, out var legendItem);

                if (legendItem == null)
                {
                    legendItem = new LegendItem
                    {
                        MapLegendItem = new MapLegendItem
                        {
                            AspectId = item.Aspect.Id,
                            ThemeValue = item.Name
                        },
                        AspectRightType = FunctionManager.Instance.GetFunction(AspectRule.LegendObjectKindRightCode).RightType
                    };

                    // A missing right is raised to View, so every object-kind entry stays visible
                    // in the legend even without the legend right.
                    if (legendItem.AspectRightType == RightType.None)
                    {
                        legendItem.AspectRightType = RightType.View;
                    }
                    
                    dict.Add(item, legendItem);
                }
            }

            // All aspect ids are loaded in one batch, and each item is then given its full aspect
            // from the provider without a further load (the false argument).
            LoadAspects(dict.Values.Select(legend => legend.MapLegendItem.AspectId));
            foreach (LegendItem legendItem in dict.Values)
            {
                legendItem.Aspect = AspectDataProvider.AspectFromId(legendItem.MapLegendItem.AspectId, false);
            }

            return dict.Values.ToList();
        }

        #endregion Map
    }
}
