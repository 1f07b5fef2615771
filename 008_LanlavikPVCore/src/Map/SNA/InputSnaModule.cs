/*
 * Map module for SNA entities that is read-only: it can load, show and build a legend for them,
 * but it cannot add, delete or save them. The constructor routes the manager's load and save
 * events to handlers here. It also hooks the farm and business-kind lookups, so both are set up by
 * the same SetFilter overloads that LoadCaches uses. Loading makes two passes with a clone of the
 * shared Filter. One count call sizes a progress window, then a loop fetches pages with
 * LastLoadedId as a cursor until a page comes back empty. ComputeLegend builds either the standard
 * object-kind legend or a farm legend with one point entry and one polygon entry per aspect.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.Representation.Legend.SNA;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Core.Map.SNA
{
    /// <summary>
    /// Module d'interaction carte pour l'entité <see cref="Sna"/>
    /// </summary>
    public partial class InputSnaModule : PVModule<Sna, SnaView>
    {
        /// <summary>
        /// Description of <see cref="InputSnaModule"/>
        /// </summary>
        internal static ObjectDescription<InputSnaModule> Description = new ObjectDescription<InputSnaModule>(ObjectScope.Current);
        /// <summary>
        /// Backing field for Filter. It is created on first access, so DefaultFilter,
        /// GetBusinessFilter and the load handler all share one SnaFilter instance.
        /// </summary>
        SnaFilter _filter;

        /// <summary>
        /// Filtre de recherche
        /// </summary>
        public SnaFilter Filter
        {
            get
            {
                if (_filter == null) _filter = new SnaFilter();
                return _filter;
            }
        }

        /// <summary>
        /// Gets or sets the default filter.
        /// </summary>
        /// <value>
        /// The default filter.
        /// </value>
        public override Common.Settings.DefaultFilterSettings DefaultFilter
        {
            get
            {
                // The default settings live on the shared filter rather than on the module, so
                // SetFilter(LookupFarmFilter) reads its FarmIds from here.
                return Filter.DefaultFilterSettings;
            }
            set
            {
                Filter.DefaultFilterSettings = value;
            }
        }

        /// <summary>
        /// Gets the business filter.
        /// </summary>
        /// <returns></returns>
        public override FilterBase GetBusinessFilter()
        {
            return Filter;
        }


        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public InputSnaModule()
            : base(new UIModuleOption[] { UIModuleBaseOptions.ReadOnly })
        {
            // The manager's load and save go through the handlers below instead of running without
            // them.
            Manager.LoadExecuted += new EventHandler<Windows.Data.ExecutedEventArgs>(Manager_LoadExecuted);
            Manager.SaveExecuted += new EventHandler<Windows.Data.ExecutedEventArgs>(Manager_SaveExecuted);

            // Each lookup's Initialize event is keyed on the SnaView property it edits, and its
            // filter receives the same settings as LoadCaches.
            LookupFarmModule.LookupEvents[SnaView.FarmIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmFilter>>(LookupFarm_Initialize);
            LookupObjectBusinessKindModule.LookupEvents[SnaView.ObjectBusinessKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupObjectBusinessKindFilter>>(LookupObjectBusinessKind_Initialize);
        }

        private void LookupObjectBusinessKind_Initialize(object sender, InitializeLookupModuleEventArgs<LookupObjectBusinessKindFilter> e)
        {
            SetFilter(e.Params);
        }

        private void LookupFarm_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            SetFilter(e.Params);
        }

        private void SetFilter(LookupObjectBusinessKindFilter filter)
        {
            // The business kinds are loaded minimally, with all types included, and are limited to
            // the business kind of the current map sheet.
            filter.LoadingLevel = LoadingLevel.Minimalist;
            filter.AllType = true;
            filter.SheetBusinessKindId = MapCategorySheetView.LookupSheet.SheetBusinessKind.Id;
        }

        private void SetFilter(LookupFarmFilter filter)
        {
            // The farms are fully loaded, and only the farm ids of the default filter are fetched;
            // the HashSet drops duplicate ids.
            filter.LoadingLevel = LoadingLevel.Full;
            filter.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
        }

        /// <summary>
        /// LoadData
        /// </summary>
        public void LoadData()
        {
            // Runs the manager's default load, then fills the lookups for business kinds and
            // farms.
            Manager.LoadExecutedDefault(this);
            LoadCaches();
        }

        /// <summary>
        /// Queries both lookup providers with the lookup filters. The returned entities are not
        /// kept here, and only each BusinessResult is checked.
        /// </summary>
        private void LoadCaches()
        {
            LookupObjectBusinessKindFilter bkFilter = new LookupObjectBusinessKindFilter();
            SetFilter(bkFilter);
            // The same variable receives both out results, so each one is checked right after its
            // own call, before it is overwritten.
            BusinessResult result;
            InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).GetEntities(bkFilter, out result);
            CheckBusinessResult(result);

            LookupFarmFilter farmFilter = new LookupFarmFilter();
            SetFilter(farmFilter);
            InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(farmFilter, out result);
            CheckBusinessResult(result);
        }

        /// <summary>
        /// Replaces the default save: the SNA are computed elsewhere, and this read-only module neither adds, deletes nor
        /// edits one, so it has nothing to send.
        /// </summary>
        private void Manager_SaveExecuted(object sender, Windows.Data.ExecutedEventArgs e)
        {
        }

        private void Manager_LoadExecuted(object sender, Windows.Data.ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();

            // Works on a clone, so that toggling RespectThreshold and moving LastLoadedId leaves
            // the shared Filter untouched.
            SnaFilter filter = (SnaFilter)Filter.Clone();
            // The count ignores the threshold, and its total is used only to size the wait window
            // and cap its position.
            filter.RespectThreshold = false;
            BusinessResult<int> countReturn = ServiceModel.ServiceProviderHelper<IInputSnaService>.Instance.Count(filter);
            result.Merge(countReturn);

            // The pages are loaded with the threshold on, and each Load returns the batch that
            // follows LastLoadedId.
            filter.RespectThreshold = true;
            List<Sna> allSna = new List<Sna>();
            // An empty Guid makes the first Load start from the beginning.
            filter.LastLoadedId = Guid.Empty;
            string waitMessage = ApplicationResources.Instance.GetString("Core.Map.SNA.Sna.LoadingMessage");
            using (Wait waitWindow = new Wait(countReturn.Value, waitMessage, true))
            {
                while (true)
                {
                    BusinessResult<List<Sna>> partialReturn = ServiceModel.ServiceProviderHelper<IInputSnaService>.Instance.Load(filter);

                    // Errors from every page are merged into the one result and are checked only
                    // after the loop ends.
                    result.Merge(partialReturn);

                    // An empty page is the only way out of the loop.
                    if (partialReturn.Value.Count == 0)
                        break;

                    allSna.AddRange(partialReturn.Value);

                    // Moves the cursor to the Id of the last entity received. For example, with a
                    // count of 2500 and pages of 1000, the loop reads 1000, 2000 and then 2500
                    // entities, and the fourth page is empty and ends the loop.
                    filter.LastLoadedId = allSna[allSna.Count - 1].Id;
                    // Math.Min keeps the progress position at or below the counted total if more
                    // entities arrive than were counted.
                    waitWindow.Position = Math.Min(allSna.Count, countReturn.Value);
                }
            }
            // CurrentEntities is replaced only if the merged count and page results pass the
            // check; otherwise the loaded list is discarded.
            if (CheckBusinessResult(result))
                CurrentEntities.LoadFrom(allSna);
        }

        /// <summary>
        /// Surface unit cached by SurfaceLookupUnit.
        /// </summary>
        LookupUnit _surfaceLookupUnit = null;
        /// <summary>
        /// Gets the surface look up unit.
        /// </summary>
        /// <value>
        /// The surface look up unit.
        /// </value>
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                // Computed once. If UnitSettings is null, the unit stays null and is tried again
                // on the next access.
                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    // The plot kind id is the string value of PlotKindSurfaceUnitType.Plot, parsed
                    // as an int with the invariant culture.
                    int plotKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Plot), CultureInfo.InvariantCulture);
                    // First throws InvalidOperationException when no surface unit entry has this
                    // plot kind id.
                    Guid lookupUnitDataProviderId = UnitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == plotKindId).UnitId;
                    _surfaceLookupUnit = InstanceFor<Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider>(Lanlavik.PV.Core.List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(lookupUnitDataProviderId);
                }
                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Indique si l'on peut supprimer les objets carte de ce module
        /// </summary>
        public override bool CanDeleteMapObject
        {
            get
            {
                // Map objects of this module can never be deleted.
                return false;
            }
        }

        /// <summary>
        /// Indique si l'on peut ajouter les objets carte de ce module
        /// </summary>
        public override bool CanAddMapObject
        {
            get
            {
                // Map objects of this module can never be added.
                return false;
            }

        }

        /// <summary>
        /// Computes the legend.
        /// </summary>
        public override void ComputeLegend()
        {
            // La méthode peut être appelée depuis le constructeur de la feuille, avant que le moteur cartographique n'ait été initialisé
            if (MapEngine == null)
                return;

            // The standard theme uses the object-kind legend with surface totals, and everything
            // below is skipped.
            if (CurrentTheme.Theme == Theme.Standard)
            {
                UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface, null);
            }
            else
            {
                // Starts at Consultation and is raised to Creation only in the farm theme, and
                // only when both checks on function "20" report creation.
                RightType rightType = RightType.Consultation;
                List<KeyValuePair<LegendMaker<SnaView>.Item, GeometryType>> legendItems;
                string title;
                if (CurrentTheme.Theme == Theme.FarmId)
                {
                    // All the farms of the current items are fetched in one lookup call, then
                    // keyed by Id for the legend maker.
                    BusinessResult<List<LookupFarm>> result_Farms = FarmDataProvider.GetEntities(new LookupFarmFilter(CurrentItems.Select(item => item.FarmId)));
                    CheckBusinessResult(result_Farms);

                    // The legend maker returns pairs of a legend item and the geometry type it
                    // applies to.
                    legendItems = new FarmSnaLegendMaker()
                    {
                        DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                        Farms = result_Farms.Value.ToDictionary(item => item.Id),
                        Inputs = CurrentItems,
                    }.GetItemLegendsWithGeometryType();

                    title = ApplicationResources.Instance.GetString("Core.Map.SNA.Sna.Farm");

                    if (Windows.Rights.FunctionManager.Instance.GetFunction("20").RightType == RightType.Creation
                        && FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "20"))
                        rightType = RightType.Creation;
                }
                else
                {
                    // Any theme other than Standard and FarmId throws here.
                    throw new NotImplementedException();
                }

                // The aspects of every legend item are loaded before AspectFromId reads them in
                // the loop.
                LoadAspects(legendItems.Select(item => item.Key.AspectId));
                List<LegendItem> legendItem = new List<LegendItem>();

                // Sorting by aspect id keeps the entries of one aspect next to each other in the
                // legend.
                legendItems = legendItems.OrderBy(it => it.Key.AspectId).ToList();
                foreach (var it in legendItems)
                {
                    Aspect aspect = AspectDataProvider.AspectFromId(it.Key.AspectId);         

                    // Point entries carry a zero percentage and a zero surface. When the same
                    // aspect also has a polygon entry, the point entry gets Order 2 and NoAccess
                    // on its theme value; otherwise it gets Order 1 and Consultation.
                    if (it.Value == GeometryType.Point)
                    {
                        LegendItem item = new LegendItem()
                        {
                            MapLegendItem = new MapLegendItem()
                            {
                                AspectId = it.Key.AspectId,
                                Percentage = 0,
                                Surface = 0,
                                ThemeValue = it.Key.Label
                            },
                            Aspect = new Aspect()
                            {
                                Id = aspect.Id,
                                AspectPoint = aspect.AspectPoint
                            },
                            AspectRightType = rightType,
                            SurfaceFormat = SurfaceFormat,
                            Order = legendItems.Any(it2 => it2.Key.AspectId == aspect.Id && it2.Value == GeometryType.Polygon) ? 2 : 1,
                            ThemeValueRightType = legendItems.Any(it2 => it2.Key.AspectId == aspect.Id && it2.Value == GeometryType.Polygon) ? RightType.NoAccess : RightType.Consultation
                        };
                        legendItem.Add(item);   
                    }

                    // Polygon entries take their percentage and surface from the legend maker and
                    // only carry the surface aspect.
                    if (it.Value == GeometryType.Polygon)
                    {
                        LegendItem item = new LegendItem()
                        {
                            MapLegendItem = new MapLegendItem()
                            {
                                AspectId = it.Key.AspectId,
                                Percentage = it.Key.Percentage,
                                Surface = it.Key.Surface,
                                ThemeValue = it.Key.Label
                            },
                            Aspect = new Aspect()
                            {
                                Id = aspect.Id,
                                AspectSurface = aspect.AspectSurface
                            },
                            AspectRightType = rightType,
                            SurfaceFormat = SurfaceFormat,
                            ThemeValueRightType = RightType.Consultation
                        };

                        legendItem.Add(item);
                    }

                }

                // The farm legend is shown with string values and no totalisation.
                UpdateLegend(legendItem, title, true, true, LegendTotalisationTypes.None, LegendValueTypes.String);
            }
        }

        /// <summary>
        /// The farm provider is fetched through InstanceFor on each access instead of being stored.
        /// </summary>
        Third.Farm.LookupFarmDataProvider FarmDataProvider
        {
            get
            {
                return InstanceFor<Third.Farm.LookupFarmDataProvider>(LookupFarmDataProvider.Description);
            }
        }

        /// <summary>
        /// Titre de la feuille en cours de création
        /// </summary>
        public override string TitleModificationId
        {
            // Resource key used for the title of a sheet of this domain.
            get { return "ReferenceResources.PV.Sheet_Domain.SNA"; }
        }
    }
}
