/*
 * Part of the soil analysis input module that duplicates one selected analysis, together with its
 * map geometry. It also lists the analyses that can be located on the map, builds the map legend
 * and gathers the Ids to print. Two helpers snapshot an analysis's method ids and element content
 * class ids, keyed by the string value of the matching enum member. The duplicate command can run
 * only with exactly one selected item that is not being edited. Running it saves pending changes,
 * copies the current item into a new entity and saves again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    using SoilAnalysis = Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis;

    public partial class InputSoilAnalysisModule : PVModule<SoilAnalysis, SoilAnalysisView>
    {
        internal static readonly ObjectDescription<InputSoilAnalysisModule> MapDescription = new ObjectDescription<InputSoilAnalysisModule>(ObjectScope.Dynamic);
        public static readonly ViewBase<ListOfEntities<SoilAnalysis>>.ViewValueProperty<InputSoilAnalysisModule, int> DefaultFilterSettingsFarmGroupCompaniesCountProperty =
            new ViewBase<ListOfEntities<SoilAnalysis>>.ViewValueProperty<InputSoilAnalysisModule, int>("DefaultFilterSettingsFarmGroupCompaniesCount");

        /// <summary>
        /// Clearing first means each call replaces the previous snapshot instead of adding to it. A
        /// micronutrient method id is recorded only when it has a value.
        /// </summary>
        private void MemorizeSoilAnalysisMethods(SoilAnalysis soilAnalisys)
        {
            MemorizedSoilAnalysisMethods.Clear();

            // When Micronutrients is null, none of the six micronutrient entries is recorded.
            if (soilAnalisys.Micronutrients != null)
            {
                if (soilAnalisys.Micronutrients.BoronMethodId.HasValue)
                {
                    MemorizedSoilAnalysisMethods.Add(MicronutrientsAnalysisDatas.Boron.StringValueOf(), soilAnalisys.Micronutrients.BoronMethodId.Value);
                }

                if (soilAnalisys.Micronutrients.CopperMethodId.HasValue)
                {
                    MemorizedSoilAnalysisMethods.Add(MicronutrientsAnalysisDatas.Copper.StringValueOf(), soilAnalisys.Micronutrients.CopperMethodId.Value);
                }

                if (soilAnalisys.Micronutrients.IronMethodId.HasValue)
                {
                    MemorizedSoilAnalysisMethods.Add(MicronutrientsAnalysisDatas.Iron.StringValueOf(), soilAnalisys.Micronutrients.IronMethodId.Value);
                }

                if (soilAnalisys.Micronutrients.ManganeseMethodId.HasValue)
                {
                    MemorizedSoilAnalysisMethods.Add(MicronutrientsAnalysisDatas.Manganese.StringValueOf(), soilAnalisys.Micronutrients.ManganeseMethodId.Value);
                }

                if (soilAnalisys.Micronutrients.MolybdenumMethodId.HasValue)
                {
                    MemorizedSoilAnalysisMethods.Add(MicronutrientsAnalysisDatas.Molybdenum.StringValueOf(), soilAnalisys.Micronutrients.MolybdenumMethodId.Value);
                }

                if (soilAnalisys.Micronutrients.ZincMethodId.HasValue)
                {
                    MemorizedSoilAnalysisMethods.Add(MicronutrientsAnalysisDatas.Zinc.StringValueOf(), soilAnalisys.Micronutrients.ZincMethodId.Value);
                }
            }

            if (soilAnalisys.Elements != null)
            {
                // Unlike the micronutrients, the phosphorus method id is stored whenever Elements
                // exists, with no check on whether it has a value.
                MemorizedSoilAnalysisMethods.Add(ElementsAnalysisDatas.Phosphorus.StringValueOf(), soilAnalisys.Elements.PhosphorusMethodId);
            }
        }

        /// <summary>
        /// Clears the snapshot, then stores the five element content class ids whenever Elements is
        /// present. When Elements is null, the snapshot stays empty.
        /// </summary>
        private void MemorizeElementContentClasses(SoilAnalysis soilAnalysis)
        {
            MemorizedElementContentClasses.Clear();

            if (soilAnalysis.Elements != null)
            {
                MemorizedElementContentClasses.Add(ElementsAnalysisDatas.Phosphorus.StringValueOf(), soilAnalysis.Elements.PhosphorusElementClassId);
                MemorizedElementContentClasses.Add(ElementsAnalysisDatas.Potassium.StringValueOf(), soilAnalysis.Elements.PotassiumElementClassId);
                MemorizedElementContentClasses.Add(ElementsAnalysisDatas.Magnesium.StringValueOf(), soilAnalysis.Elements.MagnesiumElementClassId);
                MemorizedElementContentClasses.Add(ElementsAnalysisDatas.TotalNitrogen.StringValueOf(), soilAnalysis.Elements.TotalNitrogenElementClassId);
                MemorizedElementContentClasses.Add(ElementsAnalysisDatas.OrganicMatter.StringValueOf(), soilAnalysis.Elements.OrganicMatterElementClassId);
            }
        }

        /// <summary>
        /// A flat projection of an item's description fields plus its entity key, built only for
        /// items that can be located on the map.
        /// </summary>
        public class LocalisableSoilAnalysis
        {
            public DateTime? Date { get; set; }
            public String Name { get; set; }
            public EntityKey Key { get; set; }
            public String Number { get; set; }
            public String LaboratoryName { get; set; }
        }

        /// <summary>
        /// Builds a new list on every read. It keeps only items whose IsLocalisable is true and
        /// creates each Key from the item's KeyOfEntity.
        /// </summary>
        public List<LocalisableSoilAnalysis> LocalisableObjects
        {
            get
            {
                return CurrentItems
                    .Where(item => item.IsLocalisable)
                    .Select(item => new LocalisableSoilAnalysis()
                       {
                           Date = item.Description.Date,
                           Name = item.Description.Name,
                           Number = item.Description.Number,
                           Key = EntityKey.Create(item.KeyOfEntity),
                           LaboratoryName = item.Description.LaboratoryName
                       })
                    .ToList();
            }
        }

        /// <summary>
        /// Uses the same IsLocalisable filter as LocalisableObjects but stops at the first match
        /// instead of building the list.
        /// </summary>
        public override Boolean HasLocalisableObjects()
        {
            return CurrentItems.Any(item => item.IsLocalisable);
        }

        public override void ComputeLegend()
        {
            // Without a map engine there is no legend to update.
            if (MapEngine == null)
            {
                return;
            }

            UpdateObjectKindLegend(true, LegendTotalisationTypes.Count);
        }

        /// <summary>
        /// Creates an independent copy of the given view's entity with a new Id, today's date and
        /// an empty number, then adds it to CurrentItems.
        /// </summary>
        public void DuplicateSoilAnalysis(SoilAnalysisView soilAnalysisView)
        {
            SoilAnalysis soilAnalysis = new SoilAnalysis();

            // If any of the three detail parts is not loaded, all three levels are loaded together
            // before the copy, so the duplicate does not lack them.
            if (soilAnalysisView.Elements == null || soilAnalysisView.Granulometry == null || soilAnalysisView.Micronutrients == null)
            {
                LoadData(SoilAnalysisInfoLevels.Elements | SoilAnalysisInfoLevels.Granulometry | SoilAnalysisInfoLevels.Micronutrients);
            }

            // The deep copy goes into a fresh instance, so editing the duplicate leaves the source
            // entity untouched.
            CloneableManager.DeepCopy(soilAnalysisView.Entity, soilAnalysis);

            // Date, Id and Number are reset after the copy, so the duplicate does not reuse the
            // source's identity or number.
            soilAnalysis.Description.Date = System.DateTime.Today;
            soilAnalysis.Id = Guid.NewGuid();
            soilAnalysis.Description.Number = "";

            // Geometry is duplicated only when the source analysis has a non-empty map object id;
            // otherwise the copy keeps whatever the deep copy gave it.
            if (!GuidHelper.IsNullOrEmpty(soilAnalysisView.Entity.MapObjectId))
            {
                if (PVMapEngine != null)
                {
                    // With a map engine, the object fetched from the active sheet is given a new
                    // Id, added to the sheet, and that Id is linked to the duplicate.
                    GeoObject geoObject = PVMapEngine.Content.Map.ActiveSheet.Get(soilAnalysisView.Entity.MapObjectId).Get();

                    geoObject.Id = Guid.NewGuid();

                    PVMapEngine.Content.Map.ActiveSheet.Add(geoObject);
                    soilAnalysis.MapObjectId = geoObject.Id;
                }
                else
                {
                    BusinessResult businessResult;
                    // Without a map engine, the service duplicates the map object and returns its
                    // new id. The business result is then passed to CheckBusinessResult.
                    soilAnalysis.MapObjectId = ServiceProviderHelper<IInputSoilAnalysisService>.Instance.DuplicateMapObjectSoilAnalysis(soilAnalysisView.Entity.MapObjectId, out businessResult);

                    CheckBusinessResult(businessResult);
                }
            }

            // The duplicate is only added to the item list here; the command's second save stores
            // it.
            CurrentItems.AddEntity(soilAnalysis);
        }

        /// <summary>
        /// These attributes name the paths the command state depends on: list emptiness, current
        /// position, the current item's editing, modified and added flags, and the selection of any
        /// item.
        /// </summary>
        [DependOnAttribute("CurrentItems.IsEmpty")]
        [DependOnAttribute("CurrentItems.CurrentPosition")]
        [DependOnAttribute("CurrentItems.CurrentItem.IsEditing")]
        [DependOnAttribute("CurrentItems.CurrentItem.IsModified")]
        [DependOnAttribute("CurrentItems.CurrentItem.IsAdded")]
        [DependOnAttribute("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand DuplicateSoilAnalysisCommand
        {
            get { return GetValue(DuplicateSoilAnalysisCommandProperty); }
        }

        public static readonly ViewCommandProperty<InputSoilAnalysisModule> DuplicateSoilAnalysisCommandProperty = new ViewCommandProperty<InputSoilAnalysisModule>(
            "DuplicateSoilAnalysisCommand",
            DuplicateSoilAnalysisCommandProperty_Execute,
            DuplicateSoilAnalysisCommandProperty_CanExecute);

        /// <summary>
        /// Enabled only when exactly one item is selected and that item is neither editing nor
        /// modifying. No selection or several selections disable the command.
        /// </summary>
        private static void DuplicateSoilAnalysisCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputSoilAnalysisModule> e)
        {
            // Gestion de l'autorisation de la command
            e.CanExecute = false;

            // Verification que un item est sélectionné
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.SelectedItems != null && e.EntityView.CurrentItems.SelectedItems.Count == 1
                    && !e.EntityView.CurrentItems.SelectedItems[0].IsEditing
                    && !e.EntityView.CurrentItems.SelectedItems[0].IsModifying)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private static void DuplicateSoilAnalysisCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSoilAnalysisModule> e)
        {
            InputSoilAnalysisModule entityView = e.EntityView;

            //Si un item est sélectionné
            if (entityView.CurrentItems.CurrentItem != null)
            {
                // Pending changes are saved first, and duplication goes ahead only if that save
                // succeeds.
                if (entityView.Manager.SaveExecutedDefault(sender))
                {
                    //Si le save c'est bien passé
                    if (e.EntityView.CurrentItems.SelectedItems.Count == 1)
                    {
                        // The current item is duplicated, not SelectedItems[0]. The second save
                        // then stores the new copy, and Handled is set to true only when that save
                        // fails.
                        entityView.DuplicateSoilAnalysis(e.EntityView.CurrentItems.CurrentItem);
                        e.Handled = !entityView.Manager.SaveExecutedDefault(sender);
                    }
                }
            }
        }

        #region IPrintModule Members

        /// <summary>
        /// Uses the selected items when there are any, otherwise all current items. It keeps those
        /// visible in the master list that are not traces, and optionally only those with a map
        /// object. Example: five items with two selected, one of them a trace, give a single Id.
        /// </summary>
        public List<Guid> PrintingSelectedIds(Boolean onlyWithGeometry)
        {
            IEnumerable<SoilAnalysisView> displayedItems = this.CurrentItems;

            if (this.CurrentItems.SelectedItems.Count != 0)
            {
                displayedItems = this.CurrentItems.SelectedItems;
            }

            displayedItems = displayedItems.Where(item => item.IsVisibleInMaster && !item.IsTrace);

            if (onlyWithGeometry)
            {
                displayedItems = displayedItems.Where(item => item.MapObjectId != Guid.Empty);
            }

            return displayedItems.Select(item => item.Id).ToList();
        }

        /// <summary>
        /// Matches by Id against the Ids of DeletedEntities, not by reference.
        /// </summary>
        private Boolean IsDeletedEntity(SoilAnalysis item) { return DeletedEntities.Select(analys => analys.Id).Contains(item.Id); }

        #endregion
    }
}
