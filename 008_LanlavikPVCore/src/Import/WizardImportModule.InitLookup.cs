/*
 * Sets up the import wizard's lookups. It subscribes handlers to lookup Initialize events, keyed
 * by view property ids, and each handler narrows its filter parameters before the lookup loads.
 * Those parameters include third kinds, farm group, company, loading level, geometry kinds, DBF
 * columns and plot ids. The handlers read shared state: _defaultFilter, the current item's
 * recognition rows and converter, several right-type properties and _importVisualCommunication.
 * InitLookupChoiceFile and InitLookupOption must run before those lookups open, or the handlers
 * never fire. Other handlers fill plot recognitions on first display, set a country's default SRS
 * and forward a wait-dialog cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.Rights;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Supply;

namespace Lanlavik.PV.Core.Import
{

    partial class WizardImportModule
    {
        /// <summary>
        /// Scopes the supplier or external-third lookup by the farm group of the current
        /// recognition row. If function "127" exists with a right below Full, the user's default
        /// farm group and company are used. Otherwise the row's farm group is used only when it is
        /// the user's sole default farm group.
        /// </summary>
        private void WizardImportModule_Initialize2(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            Guid farmGroupId;
            // On the supplier association step the farm group comes from the current supplier row;
            // on any other step it comes from the current external-third row. Both paths assume
            // that list and its CurrentItem are set.
            if (WizardManager.CurrentStep.Id == AssoSupplier)
            {
                e.Params.ThirdKinds = ThirdKinds.LookupSupplier;
                farmGroupId = CurrentItem.IEAssociations.RecoSuppliers.CurrentItem.FarmGroupId;
            }
            else
            {
                e.Params.ThirdKinds = ThirdKinds.LookupOthers;
                farmGroupId = CurrentItem.IEAssociations.RecoExternalThirds.CurrentItem.FarmGroupId;
            }

            e.Params.LoadingLevel = LoadingLevel.Light;

            // Force the company and the farm group to an empty value to load ALL third regardless of the user rights
            if (FunctionManager.Instance.GetFunction("127") != null && FunctionManager.Instance.GetFunction("127").RightType != RightType.Full)
            {
                e.Params.FarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(_defaultFilter);
                e.Params.CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId(_defaultFilter);
            }
            else
            {
                // Together the checks mean the defaults hold exactly this one farm group. Example:
                // defaults {A} with row A uses A, while defaults {A,B} with row A goes to the else
                // branch.
                if (_defaultFilter.FarmGroupIds.Contains(farmGroupId) && _defaultFilter.FarmGroupIds.Count == 1)
                {
                    e.Params.FarmGroupId = farmGroupId;
                    if (!e.Params.FarmGroupId.IsNullOrEmpty())
                    {
                        // The company is read from the service result's Value with no violation
                        // check.
                        e.Params.CompanyId = ServiceProviderHelper<IImportService>.Instance.GetCompanyIdForFarmGroup(e.Params.FarmGroupId).Value;
                    }
                }
                else
                {
                    // When no single farm group applies, the ids are limited to Guid.Empty with
                    // LoadingLevel.None.
                    e.Params.IdsToLoad = new HashSet<Guid>() { Guid.Empty };
                    e.Params.LoadingLevel = LoadingLevel.None;
                }

                // A single default company replaces whatever company was set above, including the
                // one returned by the service.
                if (_defaultFilter.CompanyIds.Count == 1)
                {
                    e.Params.CompanyId = _defaultFilter.CompanyIds[0];
                }
            }

            // This runs last, so typed criteria switch the level to Complete even after the else
            // branch set None. It only needs the row's farm group to be among the defaults,
            // whatever their count. The criteria text becomes the filter value.
            if (e.FilterParams != null && _defaultFilter.FarmGroupIds.Contains(farmGroupId))
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
        }

        /// <summary>
        /// Scopes the farm lookup by company. One default farm group gives that group, plus its
        /// company if the group entity is found. Several groups give a company only if all of them
        /// share one. No groups gives an empty id set with LoadingLevel.None.
        /// </summary>
        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Light;
            e.Params.ThirdKinds = ThirdKinds.Farm;

            if (_defaultFilter.FarmGroupIds.Count == 1)
            {
                e.Params.FarmGroupId = _defaultFilter.FarmGroupIds[0];
                // If GetEntity returns null, FarmGroupId stays set but CompanyId is left as it
                // was.
                LookupFarmGroup farmGroup = InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(_defaultFilter.FarmGroupIds[0]);
                if (farmGroup != null)
                {
                    e.Params.CompanyId = farmGroup.CompanyId;
                }
            }
            else if (_defaultFilter.FarmGroupIds.Count > 1)
            {
                BusinessResult<Dictionary<Guid, Guid>> result = GetFarmGroupsCompanyIds(_defaultFilter.FarmGroupIds);
                // Example: {A→C1, B→C1} has one distinct value, so C1 is used; {A→C1, B→C2} has
                // two, so nothing loads. Violations or a null Value also lead to the else branch.
                // FarmGroupId is not set in this case.
                if (!result.HasViolations() && result.Value != null && result.Value.Values.Distinct().Count() == 1)
                {
                    // All values are equal here, so any returned company is the shared one.
                    e.Params.CompanyId = result.Value.Values.First();
                }
                else
                {
                    e.Params.LoadingLevel = LoadingLevel.None;
                    e.Params.IdsToLoad = new HashSet<Guid>();
                }
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.None;
                e.Params.IdsToLoad = new HashSet<Guid>();
            }
        }

        /// <summary>
        /// Maps each farm group id to its company id with one GetEntities call limited to the given
        /// ids. Duplicate input ids collapse in the HashSet. On violations, Value is left
        /// unassigned and the violations are not copied into the returned result. ToDictionary
        /// throws if the provider returns the same id twice.
        /// </summary>
        private BusinessResult<Dictionary<Guid, Guid>> GetFarmGroupsCompanyIds(List<Guid> farmGroupIds)
        {
            var result = new BusinessResult<Dictionary<Guid, Guid>>();

            var filter = new LookupFarmGroupFilter();
            filter.LoadingLevel = LoadingLevel.None;
            filter.IdsToLoad = new HashSet<Guid>(farmGroupIds);
            BusinessResult<IEnumerable<LookupFarmGroup>> farmGroups = InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntities(filter);

            if (!farmGroups.HasViolations())
            {
                result.Value = farmGroups.Value.ToDictionary(item => item.Id, item => item.CompanyId);
            }

            return result;
        }

        private void InitLookupChoiceFile()
        {
            // The overload bound by += is the one whose event-args filter type matches this
            // event's delegate.
            LookupImportModule.LookupEvents[IEParametersBaseView<ImportParameters>.IdProperty].Initialize += WizardImportModule_Initialize;
        }

        /// <summary>
        /// Each subscription below binds the overload or handler whose filter type matches that
        /// lookup's event.
        /// </summary>
        private void InitLookupOption()
        {
            // Règles de filtrage des Lookup dans le deuxième onglet du wizard demandées dans la PV-1046
            LookupSrsModule.LookupEvents[IEConverterView.VisualSrsIdProperty].Initialize += WizardImportModule_Initialize;

            LookupCountryModule.LookupEvents[IEConverterView.VisualSRSCountryIdProperty].Initialize += WizardImportModule_Initialize;

            LookupObjectBusinessKindModule.LookupEvents[IEConverterView.VisualObjectKindIdProperty].Initialize += LookupEventsManager_Initialize;

            LookupLayerDXFModule.LookupEvents[IEConverterView.LayerProperty].Initialize += WizardImportModule_Initialize1;

            LookupSupplyModule.LookupEvents[VisualImportOptionView.FertilizerIdProperty].Initialize += Initialize_LookupSupply;

            // Both the preconisation content column and the fertilizer element column header share
            // one handler, so both see the same list of already used headers.
            LookupDBFColumnsModule.LookupEvents[VisualImportOptionView.DataFileColumnNameForPrecoContentProperty].Initialize += WizardImportModule_InitializeVisualOptionImportDBFColumnLookUp;
            LookupDBFColumnsModule.LookupEvents[ColumnHeaderFertiElementView.ColumnHeaderProperty].Initialize += WizardImportModule_InitializeVisualOptionImportDBFColumnLookUp;
            LookupDBFColumnsModule.LookupEvents[IEConverterView.VisualColumnNameProperty].Initialize += LookupEventsManager_Initialize1;
        }

        /// <summary>
        /// Acts only with a Full intra-plot options right; otherwise the parameters stay as the
        /// lookup built them. It passes the file's DBF columns and the headers already assigned,
        /// which go in as ElementsAffected.
        /// </summary>
        private void WizardImportModule_InitializeVisualOptionImportDBFColumnLookUp(object sender, InitializeLookupModuleEventArgs<LookupDBFColumnsFilter> e)
        {
            if (IntraPlotOptionsRightType == RightType.Full)
            {
                e.Params.LoadingLevel = LoadingLevel.Light;
                e.Params.DBFColumns = _importVisualCommunication.GetDBFColumns();
                e.Params.ElementsAffected = GetVisualImportOptionAffectedDBFColumns();
            }
        }

        /// <summary>
        /// Collects the non-empty ColumnHeader of each fertilizer element row in order, keeping
        /// duplicates. It returns an empty list when no row has one.
        /// </summary>
        private List<string> GetVisualImportOptionAffectedDBFColumns()
        {
            var res = new List<string>();
            foreach (var item in CurrentItem.VisualImportOpt.ColumnHeaderFertiElement)
            {
                if (!StringHelper.IsNullOrEmpty(item.ColumnHeader))
                {
                    res.Add(item.ColumnHeader);
                }
            }
            return res;
        }

        /// <summary>
        /// Only the first import concept is read, so ImportConcepts must hold at least one entry.
        /// </summary>
        private void WizardImportModule_Initialize1(object sender, InitializeLookupModuleEventArgs<LookupLayerDXFFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Light;

            // On ne garde que les couches valides pour les concepts Points, Lignes et Polygones (mais géré par feuille)
            var concept = CurrentItem.ImportConcepts[0].Concept;
            // Plot, area and point-depth-analysis imports accept polygon layers only, at
            // LoadingLevel.None. Any concept other than these and IEObject keeps Light with no
            // ObjectKinds set.
            if (concept == Concept.IEPlot || concept == Concept.IEArea || concept == Concept.IEPointDepthAnalysis)
            {
                e.Params.ObjectKinds = new List<GeometryType>() { GeometryType.Polygon };
                e.Params.LoadingLevel = LoadingLevel.None;
            }
            else if (concept == Concept.IEObject)
            {
                // For object imports the allowed kinds are the sheet's managed geometries.
                e.Params.ObjectKinds = _sheetGeometryManaged;
                e.Params.LoadingLevel = LoadingLevel.None;
            }
        }

        /// <summary>
        /// With a Full column-override right, the column-name lookup gets the file's DBF columns at
        /// LoadingLevel.None; otherwise nothing is changed.
        /// </summary>
        private void LookupEventsManager_Initialize1(object sender, InitializeLookupModuleEventArgs<LookupDBFColumnsFilter> e)
        {
            if (DBFColumnOverrideRightType == RightType.Full)
            {
                e.Params.LoadingLevel = LoadingLevel.None;
                e.Params.DBFColumns = _importVisualCommunication.GetDBFColumns();
            }
        }

        /// <summary>
        /// Scopes the business-kind lookup to the sheet's business kind, only with a Full override
        /// right. With a Full layers right it uses the selected layer's object kinds and AllType.
        /// Otherwise it uses the file's geometry type.
        /// </summary>
        private void LookupEventsManager_Initialize(object sender, InitializeLookupModuleEventArgs<LookupObjectBusinessKindFilter> e)
        {
            if (ObjectBusinessKindOverrideRightType == RightType.Full)
            {
                e.Params.SheetBusinessKindId = _sheetBusinessKindId;
                e.Params.LoadingLevel = LoadingLevel.Light;

                if (LayersOverrideRightType == RightType.Full)
                {
                    if (CurrentItem.IEConverter.Layer != null)
                    {
                        // The returned layer is used without a null check.
                        var lookupLayer = InstanceFor<LookupLayerDXFDataProvider>(LookupLayerDXFDataProvider.ContextDescription).GetEntity(CurrentItem.IEConverter.Layer);
                        e.Params.ObjectKinds = lookupLayer.ObjectKinds;
                    }
                    e.Params.AllType = true;
                }
                else
                {
                    // Area variants map to their base type: PointArea to Point, LineArea to Line
                    // and PolygonArea to Polygon. Other types pass through unchanged.
                    var geomType = _importVisualCommunication.GetGeometryTypeManaged();
                    e.Params.GeometryType = geomType;
                    if (geomType == GeometryType.PointArea)
                    {
                        e.Params.GeometryType = GeometryType.Point;
                    }
                    if (geomType == GeometryType.LineArea)
                    {
                        e.Params.GeometryType = GeometryType.Line;
                    }
                    if (geomType == GeometryType.PolygonArea)
                    {
                        e.Params.GeometryType = GeometryType.Polygon;
                    }
                }
            }
        }

        private void RecoPlotsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEAssociationsView> e)
        {
            // Charger les parcelles en automatique uniquement si c'est la première fois que l'on reconnaît les parcelles
            if (CurrentEntity.IEAssociations.RecoPlots == null)
            {
                // The association list is cast through object to the plot recognition list type.
                CurrentEntity.IEAssociations.RecoPlots = (List<PlotRecognition>)(object)_importVisualCommunication.GetIEAssociation(Concept.IEPlot);

                if (CurrentEntity.IEAssociations.RecoPlots != null && CurrentEntity.IEAssociations.RecoPlots.Count > 0)
                {
                    LookupPlotFilter plotFilter = new LookupPlotFilter();
                    // Only Recognized rows are kept, and their PlotId is read with .Value, so
                    // those rows must carry a plot id.
                    var ids = CurrentEntity.IEAssociations.RecoPlots.Where(item => item.State == RecognitionState.Recognized).Select(plot => plot.PlotId.Value).ToList();
                    plotFilter.IdsToLoad = new HashSet<Guid>(ids);
                    plotFilter.LoadingLevel = LoadingLevel.None;

                    BusinessResult result;
                    // The returned entities are not kept here; only the business result is passed
                    // on to CheckBusinessResult.
                    InstanceFor<LookupMainPlotDataProvider>(LookupMainPlotDataProvider.ContextDescription).GetEntities(plotFilter, out result);
                    CheckBusinessResult(result);
                }
            }
        }

        /// <summary>
        /// Scopes the plot lookup by the current row's farm and harvest year, falling back to the
        /// user's defaults. It lists plot ids already used by recognition rows and sets a fixed set
        /// of display columns.
        /// </summary>
        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Light;

            //Si le champ contient déjà une valeur, la farmId et la HY de la ligne de reconnaissance sont utilisés
            if (CurrentItem.IEAssociations.RecoPlots != null && CurrentItem.IEAssociations.RecoPlots.CurrentItem != null)
            {
                //Si la farmId n'est pas null
                if (!CurrentItem.IEAssociations.RecoPlots.CurrentItem.FarmId.IsNullOrEmpty())
                {
                    //On vide la liste des exploitations
                    e.Params.FarmIds.Clear();
                    //On ajoute la farmId de la ligne
                    e.Params.FarmIds.Add(CurrentItem.IEAssociations.RecoPlots.CurrentItem.FarmId);
                }
                else
                {
                    //On vide la liste des exploitations
                    e.Params.FarmIds.Clear();
                    //On met toutes les exploitations de l'utilisateur
                    e.Params.FarmIds.AddRange(_defaultFilter.FarmIds);
                }

                //Si la HarvestYearId n'est pas null
                if (!CurrentItem.IEAssociations.RecoPlots.CurrentItem.HarvestYearId.IsNullOrEmpty())
                {
                    //On ajoute la HarvestId
                    e.Params.HarvestYearIds = new List<Guid>() { CurrentItem.IEAssociations.RecoPlots.CurrentItem.HarvestYearId };
                }
                else
                {
                    //On ajoute la HY en cours
                    e.Params.HarvestYearIds = new List<Guid>() { _defaultFilter.HarvestYearId };
                }
            }

            // AffectedIds is created on the first row only, so an empty RecoPlots leaves it as it
            // was.
            if (CurrentItem.IEAssociations.RecoPlots != null)
            {
                foreach (var recognition in CurrentItem.IEAssociations.RecoPlots)
                {
                    if (e.Params.AffectedIds == null)
                    {
                        e.Params.AffectedIds = new List<Guid>();
                    }
                    // Rows with no plot id, or with the id built from RecoImported.New, are not
                    // counted as used.
                    if (!recognition.PlotId.IsNullOrEmpty() && recognition.PlotId != new Guid(RecoImported.New.StringValueOf()))
                    {
                        e.Params.AffectedIds.Add(recognition.PlotId.Value);
                    }
                }
                if (CurrentItem.IEAssociations.RecoPlots.CurrentItem != null)
                {
                    // This is a null check rather than IsNullOrEmpty, so any assigned id,
                    // including the New marker, becomes CurrentPlotId.
                    if (CurrentItem.IEAssociations.RecoPlots.CurrentItem.PlotId != null)
                    {
                        // PV-30363 : On est obligé d'enlever la parcelle courante car elle est forcément créée
                        e.Params.CurrentPlotId = CurrentItem.IEAssociations.RecoPlots.CurrentItem.PlotId.Value;
                    }
                }
            }

            // These column flags are set on every call, whatever the recognition state.
            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = false;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
        }

        /// <summary>
        /// Sets the converter's SRS to the chosen country's default SRS. The SRS is fetched by id
        /// first; the fetched list and its business result are not used further here. If the
        /// country is not found, the SRS stays unchanged.
        /// </summary>
        private void VisualSRSCountryIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<IEConverter, IEConverterView, int> e)
        {
            var theCountry = InstanceFor<LookupCountryDataProvider>(LookupCountryDataProvider.ContextDescription).GetEntity(e.CurrentValue);
            if (theCountry != null)
            {
                LookupSrsFilter srsfilter = new LookupSrsFilter();
                srsfilter.IdsToLoad = new HashSet<int>();
                srsfilter.LoadingLevel = LoadingLevel.None;
                srsfilter.IdsToLoad.Add(theCountry.DefaultSRSId);
                BusinessResult result;
                InstanceFor<LookupSrsDataProvider>(LookupSrsDataProvider.Description).GetEntities(srsfilter, out result);
                CurrentItem.IEConverter.VisualSrsId = theCountry.DefaultSRSId;
            }
        }

        /// <summary>
        /// Leaves the parameters untouched, so the country lookup loads with its own default
        /// filter.
        /// </summary>
        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCountryFilter> e)
        {
        }

        /// <summary>
        /// Only ever sets the flag to true; nothing here resets it.
        /// </summary>
        private void WizardWaitManager_IsCancelledChanged(object sender, EventArgs e)
        {
            _importVisualCommunication.IsUserCancelled = true;
        }
    }
}
