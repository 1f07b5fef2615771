/*
 * Builds a tabbed filter window for a map view, with one tab per requested sheet kind, each bound
 * to a sub-module of MapModeFilterModule. The same module also receives the save, clear and
 * filter-change calls. The constructor sets the module first, then builds the tab list, then sets
 * override rights from the map kind and the sheet kinds. Each Loaded event reconciles the
 * ExtendedTabControl with BusinessFilterTabs, flags tabs whose kind is in the module's InErrors
 * set, and selects the tab chosen through SetCurrentTab. The SelectionChanged handler recolours
 * the headers and is attached on Loaded and detached on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Map.Znt.Filter;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.BusinessFilter
{
    public class MapModeFilterForm : BusinessFilterForm
    {
        /// <summary>
        /// Created on the first Loaded and kept afterwards, so its items survive later loads and
        /// only missing tabs are added then.
        /// </summary>
        private ExtendedTabControl _tabControl;
        /// <summary>
        /// Kind of the tab to select and highlight on the next Loaded. Until SetCurrentTab is
        /// called it holds the enum's default value.
        /// </summary>
        private SheetBusinessKindKind _currentTabOnOpen;

        /// <summary>
        /// Typed view over the base InternalModule; the getter throws InvalidCastException if
        /// InternalModule holds a different module type.
        /// </summary>
        public MapModeFilterModule Module
        {
            get { return (MapModeFilterModule)InternalModule; }
            set { InternalModule = value; }
        }

        private void InitializeModule(MapModeFilterModule mapModeFilterModule)
        {
            Module = mapModeFilterModule;
        }

        public MapModeFilterForm(List<SheetBusinessKindKind> sheetBusinessKindKinds, MapKind mapKind, MapModeFilterModule mapModeFilterModule)
        {
            // Must run before GenerateTabs, because every Create...Item method reads a sub-module
            // from Module.
            InitializeModule(mapModeFilterModule);
            InitContent();
            GenerateTabs(sheetBusinessKindKinds);
            UpdateRightType(sheetBusinessKindKinds, mapKind);

            // Tab controls are built only in the Loaded handler, so nothing appears in the tab
            // control before the form is loaded.
            Loaded += new RoutedEventHandler(MapModeFilterForm_Loaded);
            Unloaded += new RoutedEventHandler(MapModeFilterForm_Unloaded);

            MinWidth = 500;
            // Incorporation maps get a shorter window. The tab control height is MinHeight - 50,
            // so 225 gives 175 and 400 gives 350.
            MinHeight = mapKind == MapKind.Incorporation ? 225 : 400;
        }

        /// <summary>
        /// Makes BusinessFilterTabs match the given kinds by adding missing tabs and dropping stale
        /// ones, so it can be called again on an existing form. Example: existing [Plot, Islet]
        /// with input [Islet, SIE] adds SIE, removes Plot, and leaves [Islet, SIE].
        /// </summary>
        public void GenerateTabs(List<SheetBusinessKindKind> sheetBusinessKindKinds)
        {
            if (BusinessFilterTabs == null)
            {
                BusinessFilterTabs = new List<BusinessFilterTabItem>();
            }

            foreach (SheetBusinessKindKind sheetBusinessKindKind in sheetBusinessKindKinds)
            {
                // The check runs against the list as it grows, so a kind repeated in the input
                // gets only one tab, and tabs kept from an earlier call are reused rather than
                // recreated.
                if (!BusinessFilterTabs.Select(item => item.AssociatedForm).Contains(sheetBusinessKindKind))
                {
                    switch (sheetBusinessKindKind)
                    {
                        // SoilAnalysisMap is accepted but gets no tab. It still counts in
                        // UpdateRightType, and it keeps SheetBusinessKindKindToTabHeader from ever
                        // being asked for its header.
                        case SheetBusinessKindKind.SoilAnalysisMap:
                            break;
                        case SheetBusinessKindKind.Plot:
                            BusinessFilterTabs.Add(CreatePlotItem());
                            break;
                        case SheetBusinessKindKind.Islet:
                            BusinessFilterTabs.Add(CreateIsletItem());
                            break;
                        case SheetBusinessKindKind.ALRARIX:
                            BusinessFilterTabs.Add(CreateALRARIXIsletItem());
                            break;
                        case SheetBusinessKindKind.CadastralPlot:
                            BusinessFilterTabs.Add(CreateCadastralPlotItem());
                            break;
                        case SheetBusinessKindKind.ExcludedArea:
                            BusinessFilterTabs.Add(CreateExcludedAreaItem());
                            break;
                        case SheetBusinessKindKind.ExcludedZntArea:
                            BusinessFilterTabs.Add(CreateExcludedZntAreaItem());
                            break;
                        case SheetBusinessKindKind.ExcludedSPArea:
                            BusinessFilterTabs.Add(CreateExcludedSPAreaItem());
                            break;
                        case SheetBusinessKindKind.SIE:
                            BusinessFilterTabs.Add(CreateSIEItem());
                            break;
                        case SheetBusinessKindKind.SpreadingUnit:
                            BusinessFilterTabs.Add(CreateSpreadingUnitItem());
                            break;
                        case SheetBusinessKindKind.FertiPlot:
                            BusinessFilterTabs.Add(CreateFertiPlotItem());
                            break;
                        default:
                            // An unlisted kind throws here, and tabs added earlier in the same
                            // call stay in the list.
                            throw new NotSupportedException();
                    }
                }
            }

            // Iterates over a copy, because removing from the list being enumerated would throw
            // InvalidOperationException.
            foreach (BusinessFilterTabItem businessFilterTabItem in BusinessFilterTabs.ToList())
            {
                if (!sheetBusinessKindKinds.Contains(businessFilterTabItem.AssociatedForm))
                {
                    BusinessFilterTabs.Remove(businessFilterTabItem);
                }
            }
        }

        /// <summary>
        /// The fertilising-plan tab has only an additional filter and no saveable filter.
        /// </summary>
        private BusinessFilterTabItem CreateFertiPlotItem()
        {
            BusinessFilterTabItem item = new BusinessFilterTabItem();
            item.AdditionalBusinessFilter = new FertiPlotAdditionalBusinessFilter();
            item.DataContext = Module.FertiPlotFilterModule;
            item.AssociatedForm = SheetBusinessKindKind.FertiPlot;
            return item;
        }

        /// <summary>
        /// Plot is the only tab built here that gets a SaveableBusinessFilter besides its
        /// additional filter.
        /// </summary>
        private BusinessFilterTabItem CreatePlotItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.SaveableBusinessFilter = new PlotSaveableBusinessFilter();
            businessFilterTabItem.AdditionalBusinessFilter = new PlotAdditionalBusinessFilter();
            businessFilterTabItem.DataContext = Module.PlotFilterModule;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.Plot;
            return businessFilterTabItem;
        }

        private BusinessFilterTabItem CreateIsletItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.AdditionalBusinessFilter = new AdditionalIsletFilter();
            businessFilterTabItem.DataContext = Module.IsletFilterModule;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.Islet;
            return businessFilterTabItem;
        }

        /// <summary>
        /// Uses the same filter control type as the Islet tab but binds it to
        /// ALRARIXIsletFilterModule, so the two tabs look alike but edit separate data.
        /// </summary>
        private BusinessFilterTabItem CreateALRARIXIsletItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.AdditionalBusinessFilter = new AdditionalIsletFilter();
            businessFilterTabItem.DataContext = Module.ALRARIXIsletFilterModule;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.ALRARIX;
            return businessFilterTabItem;
        }

        private BusinessFilterTabItem CreateCadastralPlotItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.AdditionalBusinessFilter = new CadastralPlotAdditionalBusinessFilter();
            businessFilterTabItem.DataContext = Module.CadastralPlotFilterModule;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.CadastralPlot;
            return businessFilterTabItem;
        }

        private BusinessFilterTabItem CreateExcludedAreaItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.AdditionalBusinessFilter = new ExcludedAreaBusinessFilterControl();
            businessFilterTabItem.DataContext = Module.ExcludedAreaFilterModule;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.ExcludedArea;
            return businessFilterTabItem;
        }

        private BusinessFilterTabItem CreateExcludedSPAreaItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.AdditionalBusinessFilter = new ExcludedSPAreaBusinessFilterControl();
            businessFilterTabItem.DataContext = Module.ExcludedSPAreaFilterModule;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.ExcludedSPArea;
            return businessFilterTabItem;
        }

        private BusinessFilterTabItem CreateExcludedZntAreaItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.AdditionalBusinessFilter = new ExcludedZntAreaBusinessFilterControl();
            businessFilterTabItem.DataContext = Module.ExcludedZntArea;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.ExcludedZntArea;
            return businessFilterTabItem;
        }

        private BusinessFilterTabItem CreateSIEItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.AdditionalBusinessFilter = new AdditionalSIEFilterControl();
            businessFilterTabItem.DataContext = Module.SIEFilterModule;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.SIE;
            return businessFilterTabItem;
        }

        private BusinessFilterTabItem CreateSpreadingUnitItem()
        {
            BusinessFilterTabItem businessFilterTabItem = new BusinessFilterTabItem();
            businessFilterTabItem.AdditionalBusinessFilter = new AdditionalSpreadingUnitFilter();
            businessFilterTabItem.DataContext = Module.SpreadingUnitFilterModule;
            businessFilterTabItem.AssociatedForm = SheetBusinessKindKind.SpreadingUnit;
            return businessFilterTabItem;
        }

        /// <summary>
        /// All three overrides are reset to None first, so rights from an earlier call never carry
        /// over. Map kinds not listed in the switch, like Tillage, leave all three at None.
        /// </summary>
        public void UpdateRightType(List<SheetBusinessKindKind> sheetBusinessKindKinds, MapKind mapKind)
        {
            FarmsOverrideRightType = RightType.None;
            HarvestYearOverrideRightType = RightType.None;
            FarmsGroupOverrideRightType = RightType.None;
            switch (mapKind)
            {
                case MapKind.Aggregation:
                case MapKind.Import:
                case MapKind.Suivi:
                    // Example: an Aggregation map with [Plot, SoilAnalysisMap] gets the farm right
                    // from function "19", Visitor for harvest year, and the soil-analysis
                    // farm-group right.
                    FarmsOverrideRightType = FunctionManager.Instance.GetFunction("19").RightType;
                    HarvestYearOverrideRightType = RightType.Visitor;
                    if (!sheetBusinessKindKinds.Contains(SheetBusinessKindKind.SoilAnalysisMap))
                        break;
                    FarmsGroupOverrideRightType = InputSoilAnalysisModule.GetFarmGroupOverrideRightType();
                    break;
                // Incorporation never sets a farm-group right, even when SoilAnalysisMap is in the
                // list.
                case MapKind.Incorporation:
                    FarmsOverrideRightType = FunctionManager.Instance.GetFunction("19").RightType;
                    HarvestYearOverrideRightType = RightType.Visitor;
                    break;
                case MapKind.SoilAnalysis:
                    FarmsGroupOverrideRightType = InputSoilAnalysisModule.GetFarmGroupOverrideRightType();
                    // A soil-analysis map always sets farm-group rights; farm and harvest-year
                    // rights are added only when plots, islets or ALRARIX islets are also shown.
                    if (!sheetBusinessKindKinds.Contains(SheetBusinessKindKind.Plot) &&
                        !sheetBusinessKindKinds.Contains(SheetBusinessKindKind.Islet) &&
                        !sheetBusinessKindKinds.Contains(SheetBusinessKindKind.ALRARIX))
                        break;
                    FarmsOverrideRightType = FunctionManager.Instance.GetFunction("19").RightType;
                    HarvestYearOverrideRightType = RightType.Visitor;
                    break;
                case MapKind.Tillage:
                    break;
                case MapKind.Spreading:
                    // Spreading sets only the farm right, and harvest year and farm group stay
                    // None.
                    FarmsOverrideRightType = FunctionManager.Instance.GetFunction("19").RightType;
                    break;
            }
        }

        /// <summary>
        /// InErrors is the module's own set, so clearing it here resets the module's error state
        /// before the base class and then the module react to the new settings.
        /// </summary>
        public override void OnFilterChanged(DefaultFilterSettings defaultFilterSettings)
        {
            InErrors.Clear();
            base.OnFilterChanged(defaultFilterSettings);
            Module.DefaultFilterSettingsChanged(defaultFilterSettings);
        }

        /// <summary>
        /// Saving and clearing are delegated entirely to the module that backs every tab.
        /// </summary>
        protected override void SaveFilter()
        {
            Module.SaveFilter();
        }

        public override void ClearFilter()
        {
            Module.ClearFilter();
        }

        /// <summary>
        /// Runs on every load. It puts the module into edit mode and then brings the tab control up
        /// to date with the current BusinessFilterTabs.
        /// </summary>
        private void MapModeFilterForm_Loaded(object sender, RoutedEventArgs e)
        {
            Module.BeginEdit();
            if (_tabControl == null)
            {
                _tabControl = new ExtendedTabControl();
                _tabControl.Width = 610;
                _tabControl.Height = MinHeight - 50;
            }
            // Subscribed on each load and removed in Unloaded, so repeated load/unload cycles do
            // not stack handlers.
            _tabControl.SelectionChanged += TabControl_SelectionChanged;

            // With no tabs the control is taken out of the content panel. The casts assume Content
            // is a StackPanel and throw otherwise.
            if (BusinessFilterTabs.Count == 0)
            {
                ((StackPanel)Content).Children.Remove(_tabControl);
            }
            else if (!((StackPanel)Content).Children.Contains(_tabControl))
            {
                ((StackPanel)Content).Children.Add(_tabControl);
            }

            // Kept as the fallback selection in case no tab matches _currentTabOnOpen.
            var selectedValue = _tabControl.SelectedValue;

            // Every tab is hidden first, and only tabs whose kind is still in BusinessFilterTabs
            // are shown again below. Tabs for dropped kinds therefore stay in Items but collapsed.
            foreach (ExtendedTabItem tabItem in _tabControl.Items)
            {
                FunctionManager.SetOverrideVisibility(tabItem, Visibility.Collapsed);
            }

            // The shared message is shown whenever any kind has an error, independently of the
            // per-tab error markers.
            if (InErrors.Any())
            {
                FunctionManager.SetOverrideVisibility(Message, Visibility.Visible);
            }
            else
            {
                FunctionManager.SetOverrideVisibility(Message, Visibility.Collapsed);
            }

            foreach (BusinessFilterTabItem businessFilterTabItem in BusinessFilterTabs)
            {
                bool found = false;
                foreach (ExtendedTabItem item in _tabControl.Items)
                {
                    // Matches by kind rather than by instance, so a tab built on an earlier load
                    // is reused. The cast assumes every tab's Content is a BusinessFilterTabItem.
                    found = ((BusinessFilterTabItem)item.Content).AssociatedForm == businessFilterTabItem.AssociatedForm;
                    if (found)
                    {
                        FunctionManager.SetOverrideVisibility(item, Visibility.Visible);
                        Visibility visibility = Visibility.Collapsed;
                        if (InErrors.Contains(businessFilterTabItem.AssociatedForm))
                        {
                            visibility = Visibility.Visible;
                        }
                        // Existing tabs get a fresh header so their error marker reflects the
                        // current InErrors. The tab that will be selected is painted white up
                        // front.
                        item.Header = new TabFilterHeader
                        {
                            Text = SheetBusinessKindKindToTabHeader(businessFilterTabItem.AssociatedForm),
                            ErrorVisibility = visibility,
                            Foreground = businessFilterTabItem.AssociatedForm == _currentTabOnOpen ? Brushes.White : Application.Current.Resources["InternalTabItemForeground"] as SolidColorBrush
                        };
                        break;
                    }
                }
                // New tabs get no foreground here. TabControl_SelectionChanged colours them when
                // the selection changes.
                if (!found)
                {
                    Visibility visibility = Visibility.Collapsed;
                    if (InErrors.Contains(businessFilterTabItem.AssociatedForm))
                    {
                        visibility = Visibility.Visible;
                    }
                    _tabControl.Items.Add(new ExtendedTabItem
                    {
                        Content = businessFilterTabItem,
                        Header = new TabFilterHeader
                        {
                            Text = SheetBusinessKindKindToTabHeader(businessFilterTabItem.AssociatedForm),
                            ErrorVisibility = visibility
                        }
                    });
                }
            }

            // Searches all items, including collapsed ones, for the requested kind. If none
            // matches, the selection from before reconciliation is restored.
            var currentTab = _tabControl.Items.Cast<ExtendedTabItem>().FirstOrDefault(item => ((BusinessFilterTabItem)item.Content).AssociatedForm == _currentTabOnOpen);
            _tabControl.SelectedValue = currentTab ?? selectedValue;
        }

        private void MapModeFilterForm_Unloaded(object sender, RoutedEventArgs e)
        {
            _tabControl.SelectionChanged -= TabControl_SelectionChanged;
        }

        /// <summary>
        /// Repaints every header: the selected tab white, the others with the
        /// InternalTabItemForeground resource. The as-cast on the resource yields null if the
        /// resource is missing or is not a SolidColorBrush.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (ExtendedTabItem tabItem in _tabControl.Items)
            {
                if (_tabControl.SelectedItem == tabItem)
                {
                    (tabItem.Header as TabFilterHeader).Foreground = Brushes.White;
                }
                else
                {
                    (tabItem.Header as TabFilterHeader).Foreground = Application.Current.Resources["InternalTabItemForeground"] as SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Live view of the module's error set, used both for the message and for the per-tab error
        /// markers.
        /// </summary>
        public HashSet<SheetBusinessKindKind> InErrors
        {
            get { return Module.InErrors; }
        }

        /// <summary>
        /// Maps a sheet kind to its localised tab title. Any kind without a case, SoilAnalysisMap
        /// included, throws NotSupportedException.
        /// </summary>
        private String SheetBusinessKindKindToTabHeader(SheetBusinessKindKind kind)
        {
            switch (kind)
            {
                case SheetBusinessKindKind.Plot:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlotForm.Title");
                case SheetBusinessKindKind.FertiPlot:
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.FertilizingPlan");
                case SheetBusinessKindKind.Islet:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.IsletListTitle");
                case SheetBusinessKindKind.CadastralPlot:
                    return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.FormTitle");
                case SheetBusinessKindKind.ALRARIX:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.ALRARIXIslet");
                case SheetBusinessKindKind.ExcludedArea:
                    return ApplicationResources.Instance.GetString("Core.Map.Spreading.ExcludedArea.FilterTitle");
                case SheetBusinessKindKind.SIE:
                    return ApplicationResources.Instance.GetString("Core.Map.SIE.InputSIEForm.FormTitle");
                case SheetBusinessKindKind.SpreadingUnit:
                    return ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SpreadingUnit");
                case SheetBusinessKindKind.ExcludedSPArea:
                    return ApplicationResources.Instance.GetString("Core.Map.Spreading.ExcludedSPArea.Title");
                case SheetBusinessKindKind.ExcludedZntArea:
                    return ApplicationResources.Instance.GetString("Core.Map.Znt.ExcludedZntArea.FilterTitle");
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only stored here. It takes effect on the next Loaded, which selects that tab and paints
        /// its header white.
        /// </summary>
        public void SetCurrentTab(SheetBusinessKindKind kind)
        {
            _currentTabOnOpen = kind;
        }
    }
}
