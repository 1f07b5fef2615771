using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Map.Spreading.Filter.SpreadingUnitBusinessFilter;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Right;

using PlotKind = Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType;

namespace Lanlavik.PV.Core.Map.Spreading
{
    using Advice = Lanlavik.PV.Common.Advice.Advice;

    /// <summary>
    /// Module des unités d'épandage.
    /// </summary>
    public partial class InputSpreadingUnitModule : PVModule<SpreadingUnit, SpreadingUnitView>
    {
        #region Variables

        private string _surfaceFormat;
        private LookupUnit _surfaceLookupUnit;
        private SPEKindCollection _speKinds;
        private SpeSpreadingSurface _speSpreadingSurface;
        private RightType _groupedInputRightType;
        private RightType _detailRightType;
        private List<SpreadingUnitView> _mergingViews;
        private Dictionary<Guid, Advice> _advicesByFarmId;
        private int _advicesOpenedCount;
        private bool _isFilterLoaded;

        #endregion

        #region Propriétés

        /// <summary>
        ///  Obtient le format de la superficie.
        /// </summary>
        ///	<value> Format de la superficie. </value>
        public override string SurfaceFormat
        {
            get
            {
                // The result is cached on first read; without unit settings it is cached as an
                // empty format and is never recomputed.
                if (_surfaceFormat == null)
                {
                    if (UnitSettings != null)
                    {
                        _surfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Spreading);
                    }
                    else
                    {
                        _surfaceFormat = "";
                    }
                }

                return _surfaceFormat;
            }
        }

        /// <summary>
        /// Superficie avec l'unité.
        /// </summary>
        public string SurfaceWithUnit
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SurfaceWithUnit", SurfaceLookupUnit.Symbol);
            }
        }

        /// <summary>
        /// Identifiant des ressources du titre en création.
        /// </summary>
        public override string TitleAddId
        {
            get { return "Core.Map.Spreading.SpreadingUnit.CreateSpreadingUnit"; }
        }

        /// <summary>
        /// Identifiant des ressources du titre en modification. 
        /// </summary>
        public override string TitleModificationId
        {
            get { return "Core.Map.Spreading.SpreadingUnit.SpreadingUnit"; }
        }

        /// <summary>
        /// Obtient l'unité de la surface selon l'unité globale de l'utilisateur.
        /// </summary>
        ///	<value> Unité de la surface. </value>
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                int plotKindId = (int)PlotKind.Spreading;
                Guid unitId;

                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    // First() throws an exception if the unit settings define no unit for the
                    // spreading plot kind.
                    unitId = UnitSettings.PlotKindSurfaceUnitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId == plotKindId)
                                                                       .Select(plotKindUnit => plotKindUnit.UnitId).First();

                    _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }
                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Obtient la nature de la carte supportée par le module.
        /// </summary>
        public override MapKind MapKind
        {
            get { return MapKind.SpreadingMap; }
        }

        /// <summary>
        /// Obtient la superficie de l'écart de la coupe.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].Surface")]
        public decimal CutGapSurface
        {
            get
            {
                decimal surface;

                if (!IsCutting)
                {
                    return decimal.Zero;
                }

                surface = CutViews.Sum(item => item.Surface.Value);

                // The digit count is the number of characters after the last '.' in SurfaceFormat;
                // for a format "0.00" that is 4 - (1 + 1) = 2 digits. With no '.', LastIndexOf
                // gives -1, so the whole format length is used as the digit count, and an empty
                // format gives 0.
                return Math.Round(Math.RoundKind.ToEven, surface,  this.SurfaceFormat.Length - (this.SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));
            }
        }

        /// <summary>
        /// Obtient la superficie de l'écart de la coupe.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].PlanSurface")]
        public decimal CutGapPlanSurface
        {
            get
            {
                decimal PlanSurface;

                // When the cutting view has no plan surface, the gap is 0, which avoids reading
                // .Value on a null plan surface.
                if (!IsCutting || CuttingView.PlanSurface == null)
                {
                    return decimal.Zero;
                }

                PlanSurface = CutViews.Sum(item => item.PlanSurface.Value);

                return Math.Round(Math.RoundKind.ToEven, PlanSurface, this.SurfaceFormat.Length - (this.SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));
            }
        }

        /// <summary>
        /// Obtient si la modale de coupe doit être ouverte.
        /// </summary>
        public override bool NeedOpenCutModale
        {
            get { return false; }
        }

        /// <summary>
        /// Avant la coupe.
        /// </summary>
        public override void BeforeCut()
        {
            // Item save mode is turned off for the length of the cut so the pieces are not saved
            // one by one; FinalizeCut turns it back on.
            RemoveOption(UIListModuleOptions.ItemSaveMode);
            base.BeforeCut();
        }

        /// <summary>
        /// Finaliser la coupe.
        /// </summary>
        public override void FinalizeCut()
        {
            AddOption(UIListModuleOptions.ItemSaveMode);
            base.FinalizeCut();
        }

        #endregion

        #region Droits

        /// <summary>
        /// Obtient une valeur indiquant si l'objet géographique peut être créé
        /// </summary>
        public override bool CanAddMapObject
        {
            get
            {
                if (LookupActiveSheet == null)
                {
                    return false;
                }

                // On a spreading sheet, creation also requires that at least one farm advice is
                // not closed and that the user holds the creation right on "261".
                if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.Spreading)
                {
                    return (base.CanAddMapObject
                        && !AreSpreadingAdvicesAllClosed
                        && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "261"));
                }

                return base.CanAddMapObject;
            }
        }

        /// <summary>
        /// Obtient une valeur indiquant si l'objet géographique peut être supprimé
        /// </summary>
        public override bool CanDeleteMapObject
        {
            get
            {
                if (IsMainSheetActive)
                {
                    // On the main sheet, deleting and modifying a shape both follow the input
                    // right, so they are disabled while any selected farm advice is closed.
                    return (base.CanDeleteMapObject && InputRightType == RightType.Modification);
                }

                return base.CanDeleteMapObject;
            }
        }

        /// <summary>
        /// Obtient une valeur indiquant si l'objet géographique peut être modifié
        /// </summary>
        public override bool CanModifyMapObject
        {
            get
            {
                if (IsMainSheetActive)
                {
                    return (base.CanModifyMapObject && (InputRightType == RightType.Modification));
                }

                return base.CanModifyMapObject;
            }
        }

        /// <summary>
        /// Droit d'saisi sur les Unités Spatiales d'épandage
        /// </summary>
        public RightType InputRightType
        {
            get { return GetValue(InputRightTypeProperty); }
            private set { SetValue(InputRightTypeProperty, value); }
        }

        /// <summary>
        /// Evalue les droits de saisi sur les Unités Spatiales d'épandage
        /// </summary>
        private RightType EvalInputRightType()
        {
            // The consultation check on right "261" takes precedence over any advice state.
            if (FunctionManagerClientHelper.IsRightTypeConsultation(
                FunctionManager.Instance, "261"))
            {
                return RightType.Consultation;
            }

            if (AreSpreadingAdvicesAllOpened)
            {
                return RightType.Modification;
            }

            if (AreSpreadingAdvicesAllClosed)
            {
                return RightType.Consultation;
            }

            // Once the all-open and all-closed cases are ruled out, the advices are mixed, so a
            // single selected unit whose farm advice is closed is enough to make the whole
            // selection read-only. An empty selection returns Modification here.
            if (CurrentItems.SelectedItems.Any(item => !IsAdviceOpen(item.FarmId)))
            {
                return RightType.Consultation;
            }
            else
            {
                return RightType.Modification;
            }
        }
        #endregion
        #region Filtre

        /// <summary>
        /// Obtient les filtres du module. 
        /// </summary>
        public SpreadingUnitFilter SpreadingUnitFilter
        {
            get
            {
                return (BusinessFilterModule as SpreadingUnitBusinessFilterModule).CurrentEntity;
            }
            set
            {
                (BusinessFilterModule as SpreadingUnitBusinessFilterModule).CurrentEntity = value;
            }
        }

        /// <summary>
        /// Obtient ou met en place une valeur indiquant si le filtre est appliqué.
        /// </summary>
        public override bool HasBusinessFilterApplied
        {
            get
            {
                // The filter counts as applied either when the spreading unit filter is not empty
                // or when a secondary sheet filter is applied; the setter does not change this
                // result.
                return !SpreadingUnitFilter.IsEmpty() || HasSecondarySheetBusinessFilterApplied;
            }
            set
            {
                base.HasBusinessFilterApplied = value;
            }
        }

        /// <summary>
        /// Obtient le filtre courant du module 
        /// </summary>
        /// <returns>Le filtre courant du module</returns>
        public override Common.BusinessFilter.FilterBase GetBusinessFilter()
        {
            return SpreadingUnitFilter;
        }

        #endregion

        #region Droits Assistants

        /// <summary>
        /// Droits de l'apposition des surcharges des droits de l'assistant d'assolement
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType SecondaryObjectWizardImportOverrideRightType
        {
            get
            {
                if (this.IsMapMode && LookupActiveSheet != null)
                {
                    if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.Filter
                        || LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.FilterOffline)
                    {
                        if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.Transform)
                        {
                            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "170")
                                && LookupActiveSheet.RightLinkLevel == RightLinkLevel.CompanyFarm)
                                || (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "171")
                                    && LookupActiveSheet.RightLinkLevel == RightLinkLevel.Farm))
                            {
                                return RightType.Modification;
                            }
                        }
                    }
                    return RightType.Nothing;
                }

                return RightType.Nothing;
            }
        }

        /// <summary>
        /// Droits de l'exportation des surcharges des droits de l'assistant d'assolement
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType SecondaryObjectWizardExportOverrideRightType
        {
            get
            {
                if (this.IsMapMode && LookupActiveSheet != null)
                {
                    if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.Filter
                        || LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.FilterOffline)
                    {
                        if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.Transform)
                        {
                            if ((FunctionManagerClientHelper.HasRight(
                                FunctionManager.Instance, "170", RightKind.Classic)
                                && LookupActiveSheet.RightLinkLevel == RightLinkLevel.CompanyFarm)
                                || (FunctionManagerClientHelper.HasRight(
                                FunctionManager.Instance, "171", RightKind.Classic)
                                    && LookupActiveSheet.RightLinkLevel == RightLinkLevel.Farm))
                            {
                                return RightType.Modification;
                            }
                        }
                    }
                    return RightType.Nothing;
                }

                return RightType.Nothing;
            }
        }

        /// <summary>
        /// Obtient le titre relatif à l'import des objets secondaires.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public string ImportSecondaryObjectTitle
        {
            get
            {
                if (LookupActiveSheet != null)
                {
                    if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.Filter
                        || LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.FilterOffline)
                    {
                        return ApplicationResources.Instance.GetString(
                            "Core.Parcels.Plot.Message.ImportDraw");
                    }
                }
                return string.Empty;
            }
        }

        #endregion

        #region Cycle de vie (Construction)

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputSpreadingUnitModule" />.
        /// </summary>
        public InputSpreadingUnitModule(SpreadingUnitBusinessFilterModule filterModule)
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            this.BusinessFilterModule = filterModule;
            if (this.BusinessFilterModule != null)
            {
                this.BusinessFilterModule.HostModule = this;
            }
            _speSpreadingSurface = new SpeSpreadingSurface();
            _advicesByFarmId = new Dictionary<Guid, Advice>();
            InitEvents();
            InitLookupEvents();
            AddNotifier();
            CurrentItems.SelectionChanged += new NotifyCollectionChangedEventHandler(CurrentItems_SelectionChanged);
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputSpreadingUnitModule" />.
        /// </summary>
        public InputSpreadingUnitModule() : this(null) { }

        /// <summary>
        /// Obtient les droits de l'apposition des surcharges des assistants d'écarts / d'exclusion.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType ExclusionCauseWizardImportOverrideRightType
        {
            get
            {
                if (IsMapMode && LookupActiveSheet != null)
                {
                    if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SpreadingWithObject)
                    {
                        // Both branches test the same right "185", so in practice the condition
                        // needs that right plus a company-farm or farm link level.
                        if ((FunctionManagerClientHelper.IsRightTypeCreation(
                            FunctionManager.Instance, "185")
                            && LookupActiveSheet.RightLinkLevel == RightLinkLevel.CompanyFarm)
                            || (FunctionManagerClientHelper.IsRightTypeCreation(
                            FunctionManager.Instance, "185")
                                && LookupActiveSheet.RightLinkLevel == RightLinkLevel.Farm))
                        {
                            return RightType.Modification;
                        }
                    }
                    return RightType.Nothing;
                }

                return RightType.Nothing;
            }
        }
        #endregion
        
        /// <summary>
        /// Contrôle si la ville peut être mise à  jour.
        /// </summary>
        /// <param name="sender"> Source de l'événement. </param>
        /// <param name="e"> Événement d'argument de la propriété. </param>
        private void CityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SpreadingUnit, SpreadingUnitView, string> e)
        {
            if((FunctionManagerClientHelper.IsRightTypeCreation(
                FunctionManager.Instance, "31")
                || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(
                FunctionManager.Instance, "31"))))
            {
                // Vérification que la ville de l'unité géographique appartient au référentiel.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() != Common.CustomerKind.MitaVik && InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.CurrentValue) == true)
                {
                    // The referential city id is replaced by the id of the matching city; this
                    // only happens when the user has the creation or add-from-referential right on
                    // "31".
                    CurrentItems.CurrentItem.CityId = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.CurrentValue).Id;
                }
            }
        }

        /// <summary>
        /// Se produit quand l'élément actuel (Current) dans la collection interne est modifié.
        /// </summary>
        ///	<param name="sender"> L'objet source de l'événement. </param>
        /// <param name="e"> Les arguments associés à l'événement. </param>
        private void CurrentItems_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // All rights depend on the selection, so they are re-evaluated before the commands are
            // refreshed; RefreshCommands runs last so it sees the new values.
            EvalDetailRightType();
            InputRightType = EvalInputRightType();
            GroupedInputRightType = EvalGroupedSpreadingUnitRightType();
            RefreshCommands();
        }

        #region Droits de la saisie groupée d'Unités d'Epandage

        /// <summary>
        /// Evalue les droits de la saisie groupée d'Unités d'Epandage
        /// </summary>
        private RightType EvalGroupedSpreadingUnitRightType()
        {
            // Unlike the detail input right, a consultation-only right on "261" gives Nothing
            // here, and an empty selection gives Consultation before any advice is checked.
            if (FunctionManagerClientHelper.IsRightTypeConsultation(
                FunctionManager.Instance, "261"))
            {
                return RightType.Nothing;
            }

            if (CurrentItems == null || CurrentItems.SelectedItems.Count == 0)
            {
                //aucune unité n'est sélectionnée
                return RightType.Consultation;
            }

            if (AreSpreadingAdvicesAllOpened)
            {
                return RightType.Modification;
            }

            if (AreSpreadingAdvicesAllClosed)
            {
                return RightType.Consultation;

            }

            if (CurrentItems.SelectedItems.Any(item => !IsAdviceOpen(item.FarmId)))
            {
                return RightType.Consultation;
            }

            return RightType.Modification;
        }

        /// <summary>
        /// Obtient le droit de la saisie groupée d'Unités d'Epandage
        /// </summary>
        public RightType GroupedInputRightType
        {
            get { return _groupedInputRightType; }
            private set
            {
                if (_groupedInputRightType == value)
                {
                    return;
                }

                _groupedInputRightType = value;
                RaisePropertyChanged("GroupedInputRightType");
            }
        }
        #endregion

        #region Droits saisie du détail a unité d'épandage

        /// <summary>
        /// Calcul la saisie du détail d'une parcelle sur une carte.
        /// </summary>
        private void EvalDetailRightType()
        {
            // Detail input is only possible when exactly one unit is selected.
            DetailRightType = CurrentItems.SelectedItems.Count == 1 ? RightType.Modification : RightType.Consultation;
        }

        /// <summary>
        /// Obtient le droit de la saisie du détail d'une unité d'épandage
        /// </summary>
        public RightType DetailRightType
        {
            get { return _detailRightType; }
            private set
            {
                if (_detailRightType == value)
                {
                    return;
                }

                _detailRightType = value;
                RaisePropertyChanged("DetailRightType");
            }
        }
        #endregion

        /// <summary>
        /// Contrôle la coupe d'un objet géographique
        /// </summary>
        /// <param name="businessResult">Résultat métier à remplir</param>
        public override void CanCutGeo(BusinessResult businessResult)
        {
            if (!this.IsMapMode)
            {
                businessResult.AddWarning(BusinessErrorKinds.Empty, "Core.Map.Spreading.SpreadingUnit.ImpossibleCutRequiredDraw");
                return;
            }
            
            base.CanCutGeo(businessResult);
            SpreadingUnitRule.CheckSpreadingUnit(CurrentItems.CurrentItem.UpdatingEntity, businessResult);

            if (businessResult.HasViolations())
            {
                businessResult.AddError(BusinessErrorKinds.Empty, 
                    "Core.Map.Spreading.SpreadingUnit.ImpossibleCutHasError");
            }
        }

        /// <summary>
        /// Obtient la coupe effectué
        /// </summary>
        /// <param name="cuttingEntity">entité de la coupe</param>
        /// <param name="mapObject">Objet géographique coupé</param>
        /// <returns>Entité des écarts de la coupe</returns>
        protected override SpreadingUnit GetCutEntity(Lanlavik.IC.Core.GeoObject mapObject, SpreadingUnit cuttingEntity)
        {
            double coefProrata = 1;

            // Contrôle la superficie
            if (cuttingEntity.PlanSurface > decimal.Zero && this.SurfaceLookupUnit.Conversion > decimal.Zero)
            {
                // Calcul la surface prorata
                coefProrata = (mapObject.Geometry.Area() / (double)this.SurfaceLookupUnit.Conversion) / (double)cuttingEntity.PlanSurface;
            }

            // The prorata overload runs first and the plan surface is replaced afterwards, so the
            // piece's PlanSurface is its own measured area and is not the original value scaled by
            // the coefficient.
            SpreadingUnit cutEntity = GetCutEntity(cuttingEntity, coefProrata);
            cutEntity.MapObjectId = mapObject.Id;

            // When the conversion is zero or negative, the cloned plan surface is kept unchanged
            // instead of being divided by it.
            if (this.SurfaceLookupUnit.Conversion > decimal.Zero)
            {
                // Replace la surface
                cutEntity.PlanSurface = (decimal)mapObject.Geometry.Area() / this.SurfaceLookupUnit.Conversion;
            }

            return cutEntity;
        }

        /// <summary>
        /// Obtient la coupe effectué
        /// </summary>
        /// <param name="cuttingEntity">entité de la coupe</param>
        /// <param name="coefProrata">Coefficient de prorata de la surface</param>
        /// <returns>Entité des écarts de la coupe</returns>
        protected override SpreadingUnit GetCutEntity(SpreadingUnit cuttingEntity, double coefProrata)
        {
            SpreadingUnit cutEntity = SpreadingUnitHelper.Clone(cuttingEntity);
            // A fresh identifier keeps each piece distinct from the unit being cut and from the
            // other pieces; SetCharacteristicDataIds later relies on this Id.
            cutEntity.Id = Guid.NewGuid();

            // Prorata la surface
            cutEntity.Surface = cutEntity.Surface * (decimal)coefProrata;
            foreach (SPESpreadingSurface speSpreadingSurface in cutEntity.SPESpreadingSurfaces)
            {
                speSpreadingSurface.SpreadingSurface = speSpreadingSurface.SpreadingSurface * (decimal)coefProrata;
            }

            return cutEntity;
        }

        /// <summary>
        /// Une fois les écarts coupés, cette méthode sera executé
        /// </summary>
        protected override void AfterCreatingCutViews()
        {
            // The SPE surfaces are processed before the characteristic ids are re-pointed and
            // before the base step runs, so both work on the final set of cut views.
            _speSpreadingSurface.Cutted(CutViews);
            SetCharacteristicDataIds();
            base.AfterCreatingCutViews();
        }

        /// <summary>
        /// Met à  jour les identifiants des données complémentaires (de la classe DataCharacteristic).
        /// </summary>
        private void SetCharacteristicDataIds()
        {
            foreach (SpreadingUnitView cutItem in CutViews)
            {
                if (cutItem.DataCharacteristics.IsNotNullOrEmpty())
                {
                    IList<DataCharacteristic> entities = new List<DataCharacteristic>();

                    foreach (DataCharacteristicView dataCharacteristic in cutItem.DataCharacteristics)
                    {
                        DataCharacteristic entity = dataCharacteristic.Entity;
                        // Every complementary data item is re-attached to the piece's new Id,
                        // because the clone still points at the unit that was cut.
                        entity.DataId = cutItem.Id;
                        entities.Add(entity);
                    }

                    // Met a jour sans modifif
                    cutItem.SetValueWithoutEdit(SpreadingUnitView.DataCharacteristicsProperty, entities);
                }
            }
        }
        #region Fusion

        /// <summary>
        /// Obtient les parcelles à fusionnées
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SpreadingUnitView> MergingViews()
        {
            if (IsMerging == false || _mergingViews == null)
            {
                return Enumerable.Empty<SpreadingUnitView>();
            }
            return _mergingViews;
        }

        /// <summary>
        /// Fusionne les parcelles ajoutées dans la coupe.
        /// </summary>
        public override void Merge()
        {
            BusinessResult businessResult;
            SpreadingUnitView mergedSpreadingUnitView;
            Guid spreadingPlotMapId = Guid.Empty;

            if (!this.IsMapMode)
            {
                businessResult = new BusinessResult();
                businessResult.AddWarning(BusinessErrorKinds.Empty, "Core.Map.Spreading.SpreadingUnit.ImpossibleMergeRequiredDraw");
                CheckBusinessResult(businessResult);
                return;
            }

            // Merging needs at least two selected units; with fewer, the method returns without
            // any message.
            if (CurrentItems == null || CurrentItems.SelectedItems.Count <= 1)
            {
                return;
            }

            try
            {
                // The finally block further down always restores item save mode, even on the early
                // returns and on exceptions.
                RemoveOption(UIListModuleOptions.ItemSaveMode);
                // Copie la liste 
                businessResult = new BusinessResult();
                // The selection is copied into a list because the selection changes while the
                // merge runs; MergingViews exposes this copy only while IsMerging is set.
                this._mergingViews = CurrentItems.SelectedItems.ToList();

                Hourglass.StartWait();
                try
                {
					// Only units that belong to a single farm can be merged; otherwise an error is
					// recorded and the geographic checks are skipped.
					if (this._mergingViews.Select(item => item.FarmId).Distinct().Count() > 1)
					{
						businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, 
						                              ApplicationResources.Instance.GetString("Core.Map.Spreading.Message.MergeSpreadingUnitFarmError"));											   
					}
					else
					{
						 // The merged unit takes the business kind of the first selected unit.
						 CurrentObjectBusinessKindToAdd = _mergingViews.First().ObjectBusinessKind;
                        
                        //Contrôle les contraintes géographiques.
                        spreadingPlotMapId = CheckMergeGeoConstraints(businessResult);
					}

                    // Présente le résultat
                    if (businessResult.HasViolations())
                    {
                        CheckBusinessResult(businessResult);
                        // The list is cleared before returning so that MergingViews cannot expose
                        // a merge that failed.
                        this._mergingViews = null;
                        return;
                    }
                    // Crée la nouvelle UE
                    mergedSpreadingUnitView = CreateMergedSpreadingUnit(this._mergingViews, spreadingPlotMapId);
                    _speSpreadingSurface.Merged(mergedSpreadingUnitView, _mergingViews);
                }
                finally
                {
                    Hourglass.StopWait();
                }
                // The merged unit becomes the current item before the dialog opens, so the dialog
                // edits that unit.
                base.CurrentItems.MoveCurrentTo(mergedSpreadingUnitView);
                OpenModale();
                this._mergingViews = null;
            }
            finally // Une fois toute l'opération terminée, ajoute l'option
            {
                AddOption(UIListModuleOptions.ItemSaveMode);
            }
        }
        #endregion
    }
}
