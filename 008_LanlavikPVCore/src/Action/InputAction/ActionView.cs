using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Core.Representation;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Action.CuadernoAction;
using Lanlavik.PV.Core.Action.InputAction.SupportUpdater;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Action.InputAction
{
#pragma warning disable 1591

    public class ActionView : EntityViewBase<Common.Action.Action>, IActionDependencyInfo
    {
        private string _actionName = String.Empty;
        private string _foregroundColor;
        private short? _isDatesToTest;
        private ToolTip _customizedToolTip;
        private Dictionary<KeyValuePair<FertiElements, Guid>, decimal?> _intakeDoseSum;
        private LookupUnit _plotUnit;
        private Dictionary<Guid, bool> _actionProdFactIsDetailedList;
        private Core.List.Crop.LookupBotanicalSpeciesDataProvider _lookupBotanicalSpeciesDataProviderContextDescription;
        private Core.Equipment.LookupEquipmentDataProvider _lookupEquipmentDataProviderDescription;
        private Core.Harvest.LookupHarvestDataProvider _lookupHarvestDataProviderDescription;
        private Core.List.Operation.LookupOperationDataProvider _lookupOperationDataProviderDescription;
        private Core.Parcels.Plot.LookupPlotDataProvider _lookupPlotDataProviderDescription;
        private Core.Supply.LookupSupplyDataProvider _lookupSupplyDataProviderDescription;
        private Core.Third.LookupThirdDataProvider _lookupThirdDataProviderDescription;
        private Core.List.Unit.LookupUnitDataProvider _lookupUnitDataProviderApplicationDescription;
        private Core.List.Crop.LookupCropDataProvider _lookupCropDataProviderDescription;
        private Core.Third.Farm.LookupFarmDataProvider _lookupFarmDataProviderDescription;
        private AspectDataProvider _aspectDataProviderContextDescription;

        public ActionView()
        {
            HasWarningProperty.Changed += HasWarningProperty_Changed;
            ActionViewInstance.Initialized += ActionViewInstance_Initialized;
            ActionViewInstance.Validating += ActionViewInstance_Validating;
            ActionDescriptionView.StartTimeProperty.Changed += TimeProperty_Changed;
            ActionDescriptionView.FinishTimeProperty.Changed += TimeProperty_Changed;
            ActionDescriptionView.StartingDateProperty.Changed += DateProperty_Changed;
            ActionDescriptionView.EndingDateProperty.Changed += DateProperty_Changed;
            ActionDescriptionView.ActionStatusIdProperty.Changing += ActionStatusIdProperty_Changing;
            ActionDescriptionView.OperationIdProperty.Changed += OperationIdProperty_Changed;
        }

        private void OperationIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionDescription, ActionDescriptionView, Guid> e)
        {
            Refresh_SurfaceUnit(e.EntityView);
        }

        /// <summary>
        /// Actualise les convertedWorkedSurface en fonction de la nouvelle Unité de Surface à utilisée pour SurfaceUnit
        /// </summary>
        /// <param name="actionDescritpionView">Description</param>
        private static void Refresh_SurfaceUnit(ActionDescriptionView actionDescritpionView)
        {
            foreach (ActionPlotView actionPlotView in actionDescritpionView.GetActionView().ActionPlots)
            {
                actionPlotView.RefreshConvertedWorkedSurface();
            }
        }

        /// <summary>
        /// Méthode qui vérifie s'il y a une incohérence entre les parcelles de l'itk et son statut
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActionStatusIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Action.ActionDescription, ActionDescriptionView, int?> e)
        {
            if (!ReferenceEquals(e.EntityView.ParentView, this))
                return;

            LookupPlotCollection lookupPlotCollection = new LookupPlotCollection();
            foreach (var item in this.ActionPlots)
            {
                lookupPlotCollection.Add(this.Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(item.PlotId));
            }
            if (lookupPlotCollection.Any(item => item != null))
            {
                ActionRule.CheckActionPlotConsistency((e.EntityView.ParentView as ActionView).UpdatingEntity, lookupPlotCollection, e.BusinessResult);
            }
        }

        private void DateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionDescription, ActionDescriptionView, DateTime?> e)
        {
            Refresh_TimeProperty(e.EntityView);
        }

        private void TimeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionDescription, ActionDescriptionView, int?> e)
        {
            Refresh_TimeProperty(e.EntityView);
        }

        /// <summary>
        /// Actualise l'Heure de Fin et la Durée en fonction des modifications apportées à l'Heure de Début.
        /// </summary>
        /// <param name="actionDescritpionView">Description d'un ITK.</param>
        private static void Refresh_TimeProperty(ActionDescriptionView actionDescritpionView)
        {
            if (actionDescritpionView.StartingDate.Equals(actionDescritpionView.EndingDate))
            {
                int? duration = actionDescritpionView.FinishTime - actionDescritpionView.StartTime;
                if (duration >= 0)
                {
                    actionDescritpionView.Duration = actionDescritpionView.FinishTime - actionDescritpionView.StartTime;
                }
            }
        }

        private void HasWarningProperty_Changed(
            object sender,
            UpdatablePropertyChangedEventArgs<Common.Action.Action, ActionView, DiagnosisInfoLevel> e)
        {
            if (!e.CurrentValue.Equals(DiagnosisInfoLevel.Warning))
            {
                e.EntityView.DiagnosisToolTip = null;
            }
        }

        [DependOn("HasWarning")]
        public string DiagnosisIcon
        {
            get
            {
                string diagnosisIcon;
                switch (HasWarning)
                {
                    case DiagnosisInfoLevel.Warning:
                        {
                            diagnosisIcon = "IconeAlerte2";
                            break;
                        }
                    case DiagnosisInfoLevel.Attention:
                        {
                            diagnosisIcon = "IconeAlerte1_5";
                            break;
                        }
                    default:
                        {
                            diagnosisIcon = "IconeAlerte1";
                            break;
                        }
                }
                return diagnosisIcon;
            }
        }

        public string DiagnosisEmpty { get; set; }

        public string DiagnosisToolTip
        {
            get => GetValue(DiagnosisToolTipProperty);
            set => SetValue(DiagnosisToolTipProperty, value);
        }

        public DiagnosisInfoLevel HasWarning
        {
            get => GetValue(HasWarningProperty);
            set => SetValue(HasWarningProperty, value);
        }

        private Parcels.Diagnosis _diagnosis;

        public Parcels.Diagnosis Diagnosis
        {
            get
            {
                return _diagnosis;
            }
            set
            {
                if (_diagnosis == value) return;

                _diagnosis = value;

                RaisePropertyChanged(nameof(Diagnosis));
                RaisePropertyChanged(nameof(DiagnosisIcon));
            }
        }

        public bool IsPostTreatment
        {
            get
            {
                Guid? operationId = this.ActionDescription?.OperationId;

                if (!GuidHelper.IsNullOrEmpty(operationId))
                {
                    LookupOperation lookupOperation = this.LookupOperationDataProviderDescription.GetEntity(operationId.Value);
                    if (lookupOperation != null && lookupOperation.IsPostTreatment)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal void InitializePostTreatmentQuantities()
        {
            if (this.ActionSupplies != null)
            {
                foreach (var supply in this.ActionSupplies)
                {
                    supply.InitializePostTreatmentQuantities(null);
                }
            }
        }

        private BusinessResult<LookupSupplyCollection> GetLookupSupplies(IEnumerable<Guid> supplyIds)
        {
            BusinessResult<LookupSupplyCollection> result = new BusinessResult<LookupSupplyCollection>();

            List<Guid> notInCacheSupplyIds;
            result.Value = new LookupSupplyCollection(this.LookupSupplyDataProviderDescription.GetEntitiesInCache(supplyIds, out notInCacheSupplyIds));

            if (notInCacheSupplyIds.Any())
            {
                LookupSupplyFilter filter = new LookupSupplyFilter
                {
                    IdsToLoad = new HashSet<Guid>(notInCacheSupplyIds),
                    DataKinds = DataKinds.Full,
                    LoadingLevel = LoadingLevel.FullInfo
                };
                BusinessResult<IEnumerable<LookupSupply>> businessResult = this.LookupSupplyDataProviderDescription.GetEntities(filter);
                result.Merge(businessResult);
                if (CheckBusinessResult(result) && !EnumerableHelper.IsNullOrEmpty(businessResult.Value))
                {
                    result.Value.AddRange(businessResult.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Calculs le PVActionInfoLevel en fonction des niveaux du correspondants au différentes actions.
        /// </summary>
        /// <returns></returns>
        public Common.Action.ActionInfoLevels CalculateActionInfoLevel()
        {
            Common.Action.ActionInfoLevels actionInfoLevel = Common.Action.ActionInfoLevels.None;
            // Description
            if (ActionDescription?.IsModified == true)
            {
                actionInfoLevel |= Common.Action.ActionInfoLevels.Description;
            }
            // Action Plot
            if (ActionPlots?.IsModified == true)
            {
                actionInfoLevel |= Common.Action.ActionInfoLevels.ActionPlot;
            }
            // Action Equipment
            if (ActionEquipments != null)
            {
                if (ActionEquipments.IsModified || ActionEquipments.IsModifying)
                {
                    actionInfoLevel |= Common.Action.ActionInfoLevels.ActionPlot;
                    actionInfoLevel |= Common.Action.ActionInfoLevels.ActionEquipment;
                }
            }
            // Action Third
            if (ActionThirds != null)
            {
                if (ActionThirds.IsModified || ActionThirds.IsModifying)
                {
                    actionInfoLevel |= Common.Action.ActionInfoLevels.ActionPlot;
                    actionInfoLevel |= Common.Action.ActionInfoLevels.ActionThird;
                }
            }
            // Action Harvest
            if (ActionHarvests != null && ActionHarvests.IsModified)
            {
                actionInfoLevel |= Common.Action.ActionInfoLevels.Description;
                actionInfoLevel |= Common.Action.ActionInfoLevels.ActionPlot;
                actionInfoLevel |= Common.Action.ActionInfoLevels.ActionHarvest;
            }
            // Action Supply
            if (ActionSupplies != null && ActionSupplies.IsModified)
            {
                actionInfoLevel |= Common.Action.ActionInfoLevels.Description;
                actionInfoLevel |= Common.Action.ActionInfoLevels.ActionPlot;
                actionInfoLevel |= Common.Action.ActionInfoLevels.ActionSupply;
            }
            // ActionDocument
            if (ActionDocuments != null)
            {
                if (ActionDocuments.IsModified || ActionDocuments.IsModifying)
                {
                    actionInfoLevel |= Common.Action.ActionInfoLevels.ActionDocument;
                }
            }
            // ActionCostComput
            if (ActionEquipments != null && ActionThirds != null && ActionSupplies != null)
            {
                LookupOperation operation = this.LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);
                if (operation != null)
                {
                    if (operation.IsHarvestVisible == 1 && ActionHarvests != null || operation.IsHarvestVisible == 0)
                    {
                        actionInfoLevel |= Common.Action.ActionInfoLevels.ActionCostComput;
                    }
                }
            }
            // ActionRealTime
            actionInfoLevel |= Common.Action.ActionInfoLevels.WorkingEffortComput;

            return actionInfoLevel;
        }

        public void RaiseActionDocumentsChanged()
        {
            base.RaisePropertyChanged(nameof(ActionDocuments));
        }

        internal void SaveActionProdFactsIsDetailedValues()
        {
            _actionProdFactIsDetailedList = new Dictionary<Guid, bool>();

            if (this.ActionEquipments != null)
            {
                foreach (ActionEquipmentView equipment in this.ActionEquipments)
                {
                    UpdateActionProdFactIsDetailedList(equipment.ProdFactId, equipment.IsDetailed);
                }
            }

            if (this.ActionThirds != null)
            {
                foreach (ActionThirdView third in this.ActionThirds)
                {
                    UpdateActionProdFactIsDetailedList(third.ProdFactId, third.IsDetailed);
                }
            }

            if (this.ActionHarvests != null)
            {
                foreach (ActionHarvestView harvest in this.ActionHarvests)
                {
                    UpdateActionProdFactIsDetailedList(harvest.ProdFactId, harvest.IsDetailed);
                }
            }

            if (this.ActionSupplies != null)
            {
                foreach (ActionSupplyView supply in this.ActionSupplies)
                {
                    UpdateActionProdFactIsDetailedList(supply.ProdFactId, supply.IsDetailed);
                }
            }
        }

        private void UpdateActionProdFactIsDetailedList(Guid prodFactId, bool isDetailed)
        {
            if (GuidHelper.IsNullOrEmpty(prodFactId))
            {
                return;
            }

            if (!_actionProdFactIsDetailedList.ContainsKey(prodFactId))
            {
                _actionProdFactIsDetailedList.Add(prodFactId, isDetailed);
                return;
            }

            _actionProdFactIsDetailedList[prodFactId] = isDetailed;
        }

        internal void CollapseSupplies()
        {
            if (this.ActionSupplies != null)
            {
                foreach (var supply in this.ActionSupplies)
                {
                    supply.IsCollapsed = false;
                }
            }
        }

        /// <summary>
        /// Détermine les données prodfacts d'ITK à mettre à jours (divise, ...) en fonction des paramètres ajoutés, modifiés ou supprimés sur les parcelles d'un ITK.
        /// </summary>
        /// <param name="addedSupportIds">Liste des parcelles ajoutés où on se base sur leur ID pour determiner celles à ajouter</param>
        /// <param name="updates">Liste des parcelles modifiés où on se base sur leur ancien et nouveau Id.</param>
        /// <param name="deletedSupports">Liste des supports supprimés.</param>
        public void UpdateActionSupportProdFacts(List<Guid> addedSupportIds, List<SupportUpdate> updates, List<ActionPlotView> deletedSupports)
        {
            // Détermination de la liste des Ids des modifications.
            Dictionary<Guid, Guid> updateIds = new Dictionary<Guid, Guid>();
            if (updates != null)
            {
                foreach (var update in updates)
                {
                    updateIds.Add(update.OldSupportId, update.NewSuppportId);
                }
            }

            List<Guid> deletedSupportIds = null;
            if (deletedSupports != null)
            {
                deletedSupportIds = deletedSupports.Select(item => item.SupportId).ToList();
            }

            // Mettre à jour les données Supply.
            this.UpdateActionSupportSupplyData(addedSupportIds, updateIds, deletedSupportIds);

            // Mettre à jour les données Third.
            this.UpdateActionSupportThirdData(addedSupportIds, updates, deletedSupports);

            // Mettre à jour les données Equipment.
            this.UpdateActionSupportEquipmentData(addedSupportIds, updateIds, deletedSupportIds);

            // Mettre à jour les données Harvest.
            this.UpdateActionSupportHarvestData(addedSupportIds, updates, deletedSupportIds);
        }

        public void UpdateActionSupportEquipmentData(List<Guid> addedSupportIds, Dictionary<Guid, Guid> updatedSupportIds, List<Guid> deletedSupportIds)
        {
            var change = new EquipmentChange { Action = this };
            change.UpdateEquipmentData(addedSupportIds, updatedSupportIds, deletedSupportIds);
        }

        public void UpdateActionSupportThirdData(List<Guid> addedSupportIds, List<SupportUpdate> updates, List<ActionPlotView> deletedSupports)
        {
            var change = new ThirdChange { Action = this };
            change.UpdateThirdData(addedSupportIds, updates, deletedSupports);
        }

        public void UpdateActionSupportHarvestData(List<Guid> addedSupportIds, List<SupportUpdate> updates, List<Guid> deletedSupportIds)
        {
            var change = new HarvestChange { Action = this, IsQuantityKept = SettingsManager.GetSettings<ActionSettings>().ActionDomainSettings.IsHarvestYieldKept == 0 };

            change.UpdateHarvestData(addedSupportIds, updates, deletedSupportIds);
        }

        public void UpdateActionSupportSupplyData(List<Guid> addedSupportIds, Dictionary<Guid, Guid> updatedSupportIds, List<Guid> deletedSupportIds = null)
        {
            var change = new SupplyChange { Action = this, IsQuantityKept = SettingsManager.GetSettings<ActionSettings>().ActionDomainSettings.IsSupplyYieldKept == 0 };

            change.UpdateSupplyData(addedSupportIds, updatedSupportIds, deletedSupportIds, this.LookupPlotDataProviderDescription);
        }

        private decimal ConvertToReferenceUnit(decimal quantityToConvert, Guid actualUnitId)
        {
            var currentUnit = LookupUnitDataProviderApplicationDescription.GetEntity(actualUnitId);
            if (currentUnit != null)
            {
                return quantityToConvert * currentUnit.Conversion;
            }
            return decimal.Zero;
        }

        public void UpdateProdFactFooters()
        {
            base.RaisePropertyChanged(nameof(ActionEquipmentsDuration));
            base.RaisePropertyChanged(nameof(ActionThirdsDuration));
            base.RaisePropertyChanged(nameof(Surface));
        }
        private decimal ConvertFromReferenceUnit(decimal quantityToConvert, Guid convertUnitId)
        {
            var convertUnit = LookupUnitDataProviderApplicationDescription.GetEntity(convertUnitId);
            if (convertUnit != null && convertUnit.Conversion != decimal.Zero)
            {
                return quantityToConvert / convertUnit.Conversion;
            }
            return decimal.Zero;
        }
        public ConfigurationType GetCurrentConfiguration()
        {
            PVModule<Common.Action.Action, ActionView> module = this.Module as PVModule<Common.Action.Action, ActionView>;
            return module.CurrentServiceProvider.CurrentConfigurationType;
        }

        // Cette méthode renvoi la liste des supports prodfacts (ActionSupportSupply) dont la supply a été sélectionnée.
        // (on récupére tous les actionSupplies actif ou non, on vérifie dns la méthode la validité des itk.)
        private List<ActionSupportSupplyView> GetActionSupportSupplies(List<Guid> supplyIds, List<Guid> supportIds, bool actionCoefficientPossibleTest)
        {
            List<ActionSupportSupplyView> actionSupportSupplies = null;
            if (ActionSupplies != null && ActionSupplies.Any())
            {
                actionSupportSupplies = ActionSupplies
                                        .Where(item => (item.ActionSupportProdFacts != null) && (supplyIds == null || supplyIds.Contains(item.ProdFactId)))
                                        .SelectMany(item => item.ActionSupportProdFacts)
                                        .Where(item => supportIds == null || supportIds.Contains(item.SupportId))
                                        .Distinct()
                                        .ToList();

                if (actionCoefficientPossibleTest)
                {
                    actionSupportSupplies.RemoveAll(item => !IsGetActionCoefficientPossible(item.SupportId, null));
                }
            }

            return actionSupportSupplies;
        }

        private List<ActionSupportSupplyView> GetParentPlotActionSupportSupplies()
        {
            List<ActionSupportSupplyView> actionSupportSupplies = new List<ActionSupportSupplyView>();

            Guid? supportId = null;
            if (base.ParentView is IActionSupportInfo)
            {
                supportId = ((IActionSupportInfo)base.ParentView).SupportId;
            }
            else
            {
                supportId = this.ActionPlots.CurrentItem?.SupportId;
            }

            if (!GuidHelper.IsNullOrEmpty(supportId) && this.ActionSupplies != null)
            {
                foreach (ActionSupplyView actionSupply in this.ActionSupplies)
                {
                    if (actionSupply.ActionSupportProdFacts != null)
                    {
                        foreach (ActionSupportSupplyView actionSupportSupply in actionSupply.ActionSupportProdFacts)
                        {
                            if (actionSupportSupply.SupportId == supportId.Value)
                            {
                                actionSupportSupplies.Add(actionSupportSupply);
                            }
                        }
                    }
                }
            }

            return actionSupportSupplies;
        }

        #region Evenement

        private void ActionViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Common.Action.Action, ActionView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.AfterMatching) return;

            var actionView = sender as ActionView;
            if (actionView?.ActionPlots != null
                && !actionView.ActionPlots.DataTotal.IsInitialized)
            {
                actionView.ActionPlots.DataTotal.AddSum(ActionPlotView.WorkedSurfaceProperty.Name);
                actionView.ActionPlots.InitTotals();
            }
        }


        #endregion

        private void ActionViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Action.Action, ActionView> e)
        {
            if (e.EntityView.ActionPlots != null)
            {
                foreach (var actionPlotView in e.EntityView.ActionPlots)
                {
                    BusinessResult result = new BusinessResult();

                    new ActionRule().CheckActionPlot(actionPlotView.UpdatingEntity, actionPlotView.IsSurfaceKindRequiredField(), result);
                    e.BusinessResult.Merge(result);
                }
            }
        }

        public void ThrowDrenchVolumeRequiredError()
        {
            if (!IsPostTreatment)
            {
                BusinessResult businessResult = new BusinessResult();
                businessResult.EntitiesRef[Entity].PropertiesRef["ActionDescription"].EntityChildRef[Entity.ActionDescription].PropertiesRef["DrenchVolumeByHa"].Violations.Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Info, "Core.Action.Message.DrenchVolumeRequired");
                ThrowBusinessResult(businessResult);
            }
        }

        private string GetFertiActionNames(FertiElements fertiElement)
        {
            string computedActionNames = string.Empty;

            // Get plot supply(ies)
            string formatedActionName = "{0:##0} {1}";
            string computedActionDefaultSeparator = "\r\n";

            var actionSupportSupplies = GetParentPlotActionSupportSupplies();
            if (actionSupportSupplies != null)
            {
                StringBuilder computedActionNameArray = new StringBuilder();
                foreach (var actionSupportSupply in actionSupportSupplies)
                {
                    decimal? dose;
                    if (fertiElement == FertiElements.N && actionSupportSupply.HasIntakeBeforeWinter)
                    {
                        dose = actionSupportSupply.GetIntakeDoseBeforeWinter(fertiElement);
                    }
                    else
                    {
                        dose = actionSupportSupply.GetActionMineralIntakeDose(fertiElement);
                        if (!dose.HasValue)
                        {
                            dose = actionSupportSupply.GetActionOrganicIntakeDose(fertiElement);
                        }
                    }
                    if (dose != 0)
                    {
                        computedActionNameArray.Append(string.Format(CultureInfo.CurrentCulture, formatedActionName, dose, computedActionDefaultSeparator));
                    }
                }
                computedActionNames = computedActionNameArray.ToString();
            }

            if (!string.IsNullOrEmpty(computedActionNames))
            {
                computedActionNames = computedActionNames.Substring(0, computedActionNames.Length - computedActionDefaultSeparator.Length);
            }

            return computedActionNames;
        }

        public FontStyle ActionIntakeNCellFontStyle
        {
            get
            {
                if (HasIntakeBeforeWinter)
                {
                    return FontStyles.Italic;
                }
                else
                {
                    return FontStyles.Normal;
                }
            }
        }

        public string ActionIntakeNToolTip
        {
            get
            {
                if (!HasIntakeBeforeWinter)
                {
                    return null;
                }
                else
                {
                    return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.BeforeWinterIntake");
                }
            }
        }

        public decimal? GetSupportActionIntakeDoseSum(FertiElements fertiElement, Guid supportId)
        {
            // Support Worked Surface * intake dose
            decimal? intakeDoseSum = decimal.Zero;
            if (ActionSupplies != null)
            {
                foreach (ActionSupplyView actionSupplyView in ActionSupplies)
                {
                    if (actionSupplyView.ActionSupportProdFacts != null)
                    {
                        foreach (ActionSupportSupplyView actionSupportSupplyView in actionSupplyView.ActionSupportProdFacts)
                        {
                            if (actionSupportSupplyView.SupportId == supportId)
                            {
                                decimal? intakeDose = actionSupportSupplyView.GetActionIntakeDose(fertiElement);

                                ActionPlotView actionPlotView = GetActionPlotView(actionSupportSupplyView.SupportId);
                                if (actionPlotView != null)
                                {
                                    LookupPlot lookupPlot = this.LookupPlotDataProviderDescription.GetEntity(actionPlotView.PlotId);
                                    if (lookupPlot != null)
                                    {
                                        decimal? supportIntakeDose = intakeDose * actionPlotView.WorkedSurface;

                                        intakeDose = supportIntakeDose / lookupPlot.Surface;
                                    }
                                }

                                if (intakeDose.HasValue)
                                {
                                    intakeDoseSum = intakeDoseSum + intakeDose;
                                }
                            }
                        }
                    }
                }
            }
            return intakeDoseSum;
        }

        public ActionSupportSupplyCollection GetActionIntakeDoseSum()
        {
            ActionSupportSupplyCollection actionSupportSupplies = null;
            if (this.ActionPlots != null && this.ActionPlots.Any())
            {
                actionSupportSupplies = new ActionSupportSupplyCollection();

                decimal? intakeDoseSumN;
                decimal? organicIntakeDoseSumN;
                ActionSupportSupplyView actionSupportSupplyView;

                decimal? actionMineralIntakeDoseSumN;
                decimal? actionOrganicIntakeDoseSumN;
                foreach (ActionPlotView actionPlotView in this.ActionPlots)
                {
                    intakeDoseSumN = 0;
                    organicIntakeDoseSumN = 0;
                    foreach (ActionSupplyView actionSupplyView in this.ActionSupplies.Where(item => item.ActionSupportProdFacts != null && item.ActionSupportProdFacts.Any()))
                    {
                        actionSupportSupplyView = actionSupplyView.ActionSupportProdFacts.FirstOrDefault(item => item.SupportId == actionPlotView.SupportId);
                        if (actionSupportSupplyView != null)
                        {
                            actionMineralIntakeDoseSumN = intakeDoseSumN + actionSupportSupplyView.ActionMineralIntakeDoseN;
                            intakeDoseSumN = actionMineralIntakeDoseSumN;
                            actionOrganicIntakeDoseSumN = organicIntakeDoseSumN + actionSupportSupplyView.ActionOrganicIntakeDoseN;
                            organicIntakeDoseSumN = actionOrganicIntakeDoseSumN;
                        }
                    }

                    //Mise a jour du contenu de actionSupportSupplyView qui nous servira a renvoyer les coefficients fertilisants du plus après "APIUserActionCoefficient"
                    actionSupportSupplies.Add(new ActionSupportSupply { SupportId = actionPlotView.SupportId, ActionMineralIntakeDoseN = intakeDoseSumN, ActionOrganicIntakeDoseN = organicIntakeDoseSumN });
                }
            }
            return actionSupportSupplies;
        }

        public decimal? GetMemorizedSupportActionIntakeDoseSum(FertiElements fertiElement, Guid supportId)
        {
            decimal? result = null;
            if (_intakeDoseSum != null)
            {
                _intakeDoseSum.TryGetValue(new KeyValuePair<FertiElements, Guid>(fertiElement, supportId), out result);
            }
            return result;
        }

        /// <summary>
        /// Permet de mémoriser pour chaque élément fertilisant ainsi que pour chaque support de l'itk la dose d'apport total calculée pour cet itk.
        /// </summary>
        public void MemorizeIntakeDose()
        {
            decimal? recordedIntakeDoseSum;
            List<Guid> supportIds = new List<Guid>();
            _intakeDoseSum = null;
            if (this.ActionPlots != null)
            {
                supportIds = this.ActionPlots.Select(item => item.SupportId).ToList();
            }
            else if (this.ActionSupplies != null && this.ActionSupplies.Count > 0)
            {
                supportIds = this.ActionSupplies[0].ActionSupportProdFacts.Select(item => item.SupportId).ToList();
            }
            foreach (Guid supportId in supportIds)
            {
                foreach (FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
                {
                    decimal? intakeDoseSum = GetSupportActionIntakeDoseSum(fertiElement, supportId);
                    if (_intakeDoseSum == null)
                        _intakeDoseSum = new Dictionary<KeyValuePair<FertiElements, Guid>, decimal?>();

                    if (!_intakeDoseSum.TryGetValue(new KeyValuePair<FertiElements, Guid>(fertiElement, supportId), out recordedIntakeDoseSum))
                    {
                        _intakeDoseSum.Add(new KeyValuePair<FertiElements, Guid>(fertiElement, supportId), intakeDoseSum);
                    }
                }
            }

        }

        public void UpdateFertiProperties()
        {
            if (ActionSupplies != null)
            {
                foreach (var actionSupply in ActionSupplies)
                {
                    if (actionSupply.ActionSupportProdFacts != null)
                    {
                        foreach (ActionSupportSupplyView actionSupportSupplyView in actionSupply.ActionSupportProdFacts)
                        {
                            foreach (FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
                            {
                                actionSupportSupplyView.UpdateFertiProperties(fertiElement);
                            }
                        }
                    }
                }
            }
        }

        public void RefreshFertiCoefficients(ActionModes updateCoefficientModes, List<Guid> supplyIds, List<Guid> supportIds = null, bool doKeepMemorizedMineralCoeff = false)
        {
            if ((updateCoefficientModes & ActionModes.Compute) == ActionModes.Compute && GetCurrentConfiguration() != ConfigurationType.Offline)
            {
                SetFertiComputeNeeded(supplyIds, supportIds, true);
            }

            if ((updateCoefficientModes & ActionModes.Reset) == ActionModes.Reset)
            {
                DeleteFertiCoefficients(supplyIds, supportIds, doKeepMemorizedMineralCoeff);

                DeleteActionIntakeDose(supplyIds, supportIds);
            }

            if ((updateCoefficientModes & ActionModes.Compute) == ActionModes.Compute)
            {
                UpdateFertiCoefficients(supplyIds, supportIds);
            }
        }

        internal void UpdateFertiCompute()
        {
            if (GetFertiComputeNeeded())
            {
                Hourglass.StartWait();
                try
                {
                    List<Guid> supportIds = ActionPlots.Select(item => item.SupportId).ToList();
                    this.UpdateFertiCoefficients(null, supportIds);
                }
                finally
                {
                    Hourglass.StopWait();
                }
            }
        }

        private bool IsGetActionCoefficientPossible(Guid supportId, List<Guid> supportIds)
        {
            bool result = false;
            if (!GuidHelper.IsNullOrEmpty(supportId))
            {
                LookupPlot lookupPlot = this.LookupPlotDataProviderDescription.GetEntity(ActionPlots.First(item => item.SupportId == supportId).PlotId);

                result = (supportIds == null || supportIds.Contains(supportId)) && FertiMethodRule.HasFertiMethod(lookupPlot, FertiElements.None);
            }
            return result;
        }

        internal void InitCoefficients(List<Guid> supplyIds, List<Guid> supportIds)
        {
            List<ActionSupportSupplyView> actionSupportSupplies = GetActionSupportSupplies(supplyIds, supportIds, false);
            if (actionSupportSupplies == null)
            {
                return;
            }

            List<Guid> mineralSupplyIds = new List<Guid>();
            var result = this.GetLookupSupplies(supplyIds);
            if (CheckBusinessResult(result) && result.Value != null)
            {
                foreach (LookupSupply lookupSupply in result.Value)
                {
                    if (FertilizerRule.IsMineralSupply(lookupSupply.SupplyKindId))
                    {
                        mineralSupplyIds.Add(lookupSupply.Id);
                    }
                }
            }
            else
            {
                mineralSupplyIds.AddRange(supplyIds);
            }

            IEnumerable<FertiElements> fertiElements = FertilizingHelper.GetAllFertiElements();
            foreach (ActionSupportSupplyView actionSupportSupply in actionSupportSupplies)
            {
                if (!actionSupportSupply.IsCoeffComputable())
                {
                    bool initCoefOnlyForOrganic = !mineralSupplyIds.Contains(actionSupportSupply.ProdFactId) && !actionSupportSupply.NeutralizingContentCa.HasValue;
                    actionSupportSupply.UpdateFertiCoefficients(ActionRule.InitFertiEquivalenceCoeffAsOne(initCoefOnlyForOrganic, null), true);
                    foreach (FertiElements fertiElement in fertiElements)
                    {
                        actionSupportSupply.UpdateFertiProperties(fertiElement);
                    }
                }
            }
        }

        internal void UpdateFertiCoefficients(List<Guid> supplyIds, List<Guid> supportIds)
        {
            if (EnumerableHelper.IsNullOrEmpty(this.ActionSupplies))
            {
                return;
            }

            this.InitCoefficients(supplyIds, supportIds);

            //Récupère l'entité action en cours de modification.
            Common.Action.Action action = this.UpdatingEntity.Clone();

            this.RemoveActionDetailsWithoutFertiComputeNeeded(action, supplyIds, supportIds);

            BusinessResult<LookupSupplyCollection> lookupResult = GetLookupSupplies(action.ActionSupplies.Select(x => x.ProdFactId));
            if (!CheckBusinessResult(lookupResult) || !lookupResult.Value.Any(x => x.SupplyCategory.HasFlag(SupplyCategories.MineralFertilizer)))
            {
                return;
            }

            FertiFormSettings fertiFormSettings = SettingsManager.GetSettings<FertiFormSettings>();

            BusinessResult<ActionSupportSupplyCollection> computedActionCoefficientResult = new BusinessResult<ActionSupportSupplyCollection>();
            computedActionCoefficientResult.Value = new ActionSupportSupplyCollection();

            if (action.ActionSupplies.First().ActionSupportProdFacts.Count <= fertiFormSettings.PlotCountByBlock)
            {
                computedActionCoefficientResult = this.ComputeActionCoefficient(action, lookupResult.Value);

                if (!this.CheckBusinessResult(computedActionCoefficientResult))
                {
                    return;
                }
            }
            else
            {
                List<Guid> supportIdsToSplit = action.ActionSupplies.First().ActionSupportProdFacts.Select(item => item.SupportId).ToList();
                while (supportIdsToSplit.Any())
                {
                    List<Guid> getActionCoeffSupportIds;
                    if (supportIdsToSplit.Count > fertiFormSettings.PlotCountByBlock)
                    {
                        getActionCoeffSupportIds = supportIdsToSplit.GetRange(0, fertiFormSettings.PlotCountByBlock);
                    }
                    else
                    {
                        getActionCoeffSupportIds = supportIdsToSplit;
                    }

                    Common.Action.Action subAction = action.Clone();
                    foreach (var actionSupply in subAction.ActionSupplies)
                    {
                        actionSupply.ActionSupportProdFacts.RemoveAll(item => !getActionCoeffSupportIds.Contains(item.SupportId));
                    }
                    subAction.ActionPlots.RemoveAll(item => !getActionCoeffSupportIds.Contains(item.SupportId));

                    BusinessResult<ActionSupportSupplyCollection> lastComputedActionCoefficientResult = this.ComputeActionCoefficient(subAction, lookupResult.Value);
                    computedActionCoefficientResult.Merge(lastComputedActionCoefficientResult);
                    if (!this.CheckBusinessResult(computedActionCoefficientResult))
                    {
                        return;
                    }
                    computedActionCoefficientResult.Value.AddRange(lastComputedActionCoefficientResult.Value);

                    if (supportIdsToSplit.Count > fertiFormSettings.PlotCountByBlock)
                    {
                        supportIdsToSplit.RemoveRange(0, fertiFormSettings.PlotCountByBlock);
                    }
                    else
                    {
                        supportIdsToSplit.Clear();
                    }
                }
            }

            if (!computedActionCoefficientResult.IsSuccess || EnumerableHelper.IsNullOrEmpty(computedActionCoefficientResult.Value))
            {
                return;
            }

            ActionRule actionRule = new ActionRule();
            IEnumerable<FertiElements> fertiElements = FertilizingHelper.GetAllFertiElements();
            foreach (ActionSupplyView actionSupplyView in this.ActionSupplies)
            {
                UpdateActionSupplyViewWithFertiCoefficients(actionSupplyView, actionRule, fertiElements, computedActionCoefficientResult.Value);
            }
        }

        private void UpdateActionSupplyViewWithFertiCoefficients(ActionSupplyView actionSupplyView, ActionRule actionRule, IEnumerable<FertiElements> fertiElements, ActionSupportSupplyCollection actionSupportSupplyCollection)
        {
            if (actionSupplyView.ActionSupportProdFacts == null) return;

            foreach (var actionSupportSupplyView in actionSupplyView.ActionSupportProdFacts)
            {
                if (actionSupportSupplyView.IsFertiComputeNeeded)
                {
                    actionSupportSupplyView.IsFertiComputeNeeded = false;
                }
                ActionSupportSupply newActionSupportSupply = actionSupportSupplyCollection.FirstOrDefault(item => GuidHelper.IsEqual(item.ProdFactId, actionSupportSupplyView.ProdFactId) && GuidHelper.IsEqual(item.SupportId, actionSupportSupplyView.SupportId));
                actionSupportSupplyView.UpdateFertiCoefficients(newActionSupportSupply, false);

                if (actionSupportSupplyView.Ratio != 0)
                {
                    foreach (FertiElements fertiElement in fertiElements)
                    {
                        actionSupportSupplyView.UpdateFertiProperties(fertiElement);
                    }
                    actionSupportSupplyView.EndEdit();
                    continue;
                }

                // Calcul du ratio.
                Array values = Enum.GetValues(typeof(FertiElements));
                FertiElements ratioFertiElement = FertiElements.None;
                decimal? intakeDose = null;
                for (int i = 0; i < values.Length && ratioFertiElement == FertiElements.None; i++)
                {
                    intakeDose = actionSupportSupplyView.GetActionIntakeDose((FertiElements)values.GetValue(i));
                    if (intakeDose.HasValue && intakeDose != 0)
                    {
                        ratioFertiElement = (FertiElements)values.GetValue(i);
                    }
                }

                // Calcul du Ratio.
                LookupSupply lookupSupply = actionSupportSupplyView.CurrentSupply;
                if (ratioFertiElement != FertiElements.None && !actionSupportSupplyView.HasEmptyActionDoseParameters(ratioFertiElement, lookupSupply))
                {
                    decimal? ratio = actionRule.GetActionRatio(ratioFertiElement, intakeDose, actionSupportSupplyView.GetFertilizerEquivalenceCoeff(ratioFertiElement),
                                                        actionSupportSupplyView.GetUseApparentCoeff(ratioFertiElement), actionSupportSupplyView.GetNeutralizingContent(ratioFertiElement), lookupSupply, GetPlotUnit(Module),
                                                        actionSupportSupplyView.SupplyLookupUnit);

                    if (ratio.HasValue)
                    {
                        actionSupportSupplyView.Ratio = ratio.Value;
                    }
                }
                else
                {
                    foreach (FertiElements fertiElement in values)
                    {
                        actionSupportSupplyView.UpdateFertiProperties(fertiElement);
                    }
                }
                actionSupportSupplyView.EndEdit();
            }
            actionSupplyView.EndEdit();
        }

        private void RemoveActionDetailsWithoutFertiComputeNeeded(Common.Action.Action action, List<Guid> supplyIds, List<Guid> supportIds)
        {
            action.ActionSupplies.RemoveAll(item => GuidHelper.IsNullOrEmpty(item.ProdFactId) || item.ActionSupportProdFacts == null || !item.ActionSupportProdFacts.Any());

            bool areToReset = this.GetFertiComputeNeeded();
            if (areToReset)
            {
                IEnumerable<Guid> isNotComputeNeededSupplyIds = this.ActionSupplies.Where(item => !item.GetFertiComputeNeeded())
                                                     .Select(item => item.ProdFactId);
                action.ActionSupplies.RemoveAll(item => isNotComputeNeededSupplyIds.Contains(item.ProdFactId));

                if (action.ActionSupplies.Any())
                {
                    IEnumerable<Guid> isNotComputeNeededSupportIds;
                    Common.Action.ActionSupply actionSupply;
                    foreach (var actionSupplyView in this.ActionSupplies)
                    {
                        if (actionSupplyView.ActionSupportProdFacts != null)
                        {
                            isNotComputeNeededSupportIds = actionSupplyView.ActionSupportProdFacts.Where(
                                        item => !item.IsFertiComputeNeeded
                                    ).Select(item => item.SupportId);

                            actionSupply = action.ActionSupplies.FirstOrDefault(item => item.ProdFactId == actionSupplyView.ProdFactId);

                            actionSupply?.ActionSupportProdFacts.RemoveAll(item => isNotComputeNeededSupportIds.Contains(item.SupportId));
                        }
                    }
                }
                action.ActionSupplies.RemoveAll(item => GuidHelper.IsNullOrEmpty(item.ProdFactId) || item.ActionSupportProdFacts == null || !item.ActionSupportProdFacts.Any());
            }

            //Remove indésirable sulpply/support prodfact.
            foreach (Common.Action.ActionSupply actionSupply in action.ActionSupplies)
            {
                actionSupply.ActionSupportProdFacts.RemoveAll(item => !IsGetActionCoefficientPossible(item.SupportId, supportIds));
            }

            action.ActionPlots.RemoveAll(item => !IsGetActionCoefficientPossible(item.SupportId, supportIds));
            action.ActionSupplies.RemoveAll(item => Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(supplyIds) && !supplyIds.Contains(item.ProdFactId));
        }



        private BusinessResult<ActionSupportSupplyCollection> ComputeActionCoefficient(Common.Action.Action action, LookupSupplyCollection lookupSupplies)
        {
            BusinessResult<ActionSupportSupplyCollection> result;

            if (ActionRule.IsActionAdvised(ActionDescription.ActionStatusId.Value))
            {
                result = ServiceProviderHelper<IFertiService>.Instance.GetFertiActionCoefficients(action, (FertiPlotCollection)null, lookupSupplies);
            }
            else
            {
                result = ServiceProviderHelper<IFertiService>.Instance.GetUserActionCoefficients(action, (PlotCollection)null, lookupSupplies);
            }

            return result;
        }

        private void DeleteFertiCoefficients(List<Guid> supplyIds, List<Guid> supportIds, bool doKeepMemorizedCoeff)
        {
            var actionSupportSupplies = this.GetActionSupportSupplies(supplyIds, supportIds, false);
            if (actionSupportSupplies == null)
            {
                return;
            }

            foreach (ActionSupportSupplyView actionSupportSupplyView in actionSupportSupplies)
            {
                actionSupportSupplyView.BeginEdit();
                foreach (FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
                {
                    actionSupportSupplyView.SetRemainsAfterWinterCoef(fertiElement, null);
                    actionSupportSupplyView.SetFertilizerContent(fertiElement, null);
                    if (doKeepMemorizedCoeff)
                    {
                        if (ActionRule.IsMemorizedCoeff(actionSupportSupplyView.UpdatingEntity, fertiElement, this.ActionDescription.ActionStatusId.Value, actionSupportSupplyView.CurrentSupply))
                        {
                            continue;
                        }
                    }
                    actionSupportSupplyView.SetFertilizerEquivalenceCoeff(fertiElement, null);
                }
                actionSupportSupplyView.UseApparentCoeffN = null;
                actionSupportSupplyView.NeutralizingContentCa = null;
            }
        }

        internal void SetFertiComputeNeeded(List<Guid> supplyIds, List<Guid> supportIds, bool value)
        {
            var actionSupportSupplies = this.GetActionSupportSupplies(supplyIds, supportIds, true);
            if (actionSupportSupplies != null)
            {
                LookupSupply lookupSupply;
                foreach (ActionSupportSupplyView actionSupportSupplyView in actionSupportSupplies)
                {
                    lookupSupply = this.LookupSupplyDataProviderDescription.GetEntity(actionSupportSupplyView.ProdFactId);
                    if (lookupSupply != null && lookupSupply.SupplyCategory == SupplyCategories.MineralFertilizer)
                    {
                        actionSupportSupplyView.BeginEdit();
                        actionSupportSupplyView.IsFertiComputeNeeded = value;
                    }
                }
            }
        }

        internal bool GetFertiComputeNeeded()
        {
            bool result = false;
            if (this.ActionSupplies != null)
            {
                result = this.ActionSupplies.Any(item => item.GetFertiComputeNeeded());
            }
            return result;
        }

        // Si on est dans le cas d'une correction d'une dose d'apport par un utilisateur, alors on remet toutes les doses d'apport a NULL .
        private void DeleteActionIntakeDose(List<Guid> supplyIds, List<Guid> supportIds)
        {
            if (this.ActionSupplies == null)
            {
                return;
            }

            var actionSupplies = this.ActionSupplies.Where(item => (item.ActionSupportProdFacts != null) && (supplyIds == null || supplyIds.Contains(item.ProdFactId)));

            foreach (FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
            {
                foreach (var actionSupplyView in actionSupplies)
                {
                    foreach (ActionSupportSupplyView actionSupportSupplyView in actionSupplyView.ActionSupportProdFacts
                                                .Where(item => supportIds == null || supportIds.Contains(item.SupportId)))
                    {
                        actionSupportSupplyView.FertiIsUpdating = true;
                        try
                        {
                            actionSupportSupplyView.SetActionIntakeDose(fertiElement, null);
                            actionSupportSupplyView.SetIntakeDoseBeforeWinter(fertiElement, null);
                        }
                        finally { actionSupportSupplyView.FertiIsUpdating = false; }
                    }

                    if (!actionSupplyView.ActionSupportProdFacts.Any(item => item.GetActionIntakeDose(fertiElement).HasValue))
                    {
                        actionSupplyView.UpdateActionIntakeDose(fertiElement);
                    }
                }
            }
        }

        public bool IsFertilizerQuantityVisible()
        {
            bool bReturn = false;

            if (this.ActionDescription != null && !GuidHelper.IsNullOrEmpty(this.ActionDescription.OperationId) && this.Module != null)
            {
                LookupOperation operation = this.LookupOperationDataProviderDescription.GetEntity(this.ActionDescription.OperationId);
                if (operation != null && operation.IsFertilizerQuantityVisible == 1)
                {
                    bReturn = true;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Retourne la vue parente par un type anonymous
        /// </summary>
        /// <returns></returns>
        public ActionView GetActionView()
        {
            return this;
        }

        /// <summary>
        /// Retourne la plot vue avec l'id du Support
        /// </summary>
        /// <param name="supportId"></param>
        /// <returns></returns>
        public ActionPlotView GetActionPlotView(Guid supportId)
        {
            ActionPlotView result = null;
            if (this.ActionPlots != null)
            {
                result = this.ActionPlots.Where(actionPlot => actionPlot.SupportId == supportId).FirstOrDefault();
            }
            return result;
        }

        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(Common.Action.ActionSummary entity)
        {
            SetValueWithoutEdit(ActionSummaryProperty, entity);
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(Common.Action.ActionDescription entity)
        {
            SetValueWithoutEdit(ActionDescriptionProperty, entity);
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(List<Common.Action.ActionPlot> entity)
        {
            SetValueWithoutEdit(ActionPlotsProperty, entity);
            RaisePropertyChanged(nameof(TotalWorkedSurface));
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(List<Common.Action.ActionSupply> entity)
        {
            SetValueWithoutEdit(ActionSuppliesProperty, entity);
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(List<Common.Action.ActionThird> entity)
        {
            SetValueWithoutEdit(ActionThirdsProperty, entity);
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(List<Common.Action.ActionEquipment> entity)
        {
            SetValueWithoutEdit(ActionEquipmentsProperty, entity);
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(List<Common.Action.ActionHarvest> entity)
        {
            SetValueWithoutEdit(ActionHarvestsProperty, entity);
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(List<Common.Action.ActionDocument> entity)
        {
            SetValueWithoutEdit(ActionDocumentsProperty, entity);
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(Common.Action.ActionWeather entity)
        {
            SetValueWithoutEdit(ActionWeatherProperty, entity);
        }
        /// <summary>
        /// Permet de renseigner les propriétés d'un élément 
        /// sans le passer en état Edited
        /// </summary>
        /// <param name="entity">Entité avec les valeurs à fixer</param>
        public void SetPropertiesWithoutEdit(Common.Action.Cuaderno.CuadernoAction entity)
        {
            SetValueWithoutEdit(CuadernoActionProperty, entity);
        }

        public short? IsDatesToTest
        {
            get
            {
                if (!_isDatesToTest.HasValue)
                {
                    _isDatesToTest = 1;
                }
                return _isDatesToTest;
            }
            set { _isDatesToTest = value; }
        }

        [DependOn("ActionDescription.StartingDate")]
        public DateTime? StartDate
        {
            get
            {
                return ActionDescription.StartingDate;
            }
            set
            {
                if (ActionDescription.StartingDate != value)
                {
                    ActionDescription.BeginEdit();
                    IsDatesToTest = 0;
                    ActionDescription.StartingDate = value?.Date;
                    IsDatesToTest = 1;
                }
            }
        }

        [DependOn("ActionDescription.EndingDate")]
        public DateTime? EndDate
        {
            get
            {
                return ActionDescription.EndingDate;
            }
            set
            {
                if (ActionDescription.EndingDate != value)
                {
                    ActionDescription.BeginEdit();
                    IsDatesToTest = 0;
                    ActionDescription.EndingDate = value?.Date;
                    IsDatesToTest = 1;
                }
            }
        }

        [DependOn("ActionDescription.OperationId")]
        public string ItemLabel
        {
            get
            {
                LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);
                if (operation != null)
                {
                    return operation.Name;
                }
                return "";
            }
        }

        [DependOn("ActionDescription.OperationId")]
        public Aspect Aspect
        {
            get
            {
                LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);
                Aspect aspect = null;
                if (operation != null && !GuidHelper.IsNullOrEmpty(operation.AspectId))
                {
                    aspect = AspectDataProviderContextDescription.AspectFromId(operation.AspectId, true);
                }
                return aspect;
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public bool IsPlanned
        {
            get
            {
                return EnumHelperPV.EnumValueOf<ActionStatuses>(ActionDescription.ActionStatusId.Value.ToString(CultureInfo.InvariantCulture)) == ActionStatuses.Planned;
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public LineStyle? CustomizedLineStyle
        {
            get
            {
                if (EnumHelperPV.EnumValueOf<ActionStatuses>(ActionDescription.ActionStatusId.Value.ToString(CultureInfo.InvariantCulture)) == ActionStatuses.Planned)
                {
                    return LineStyle.Dash;
                }
                if (EnumHelperPV.EnumValueOf<ActionStatuses>(ActionDescription.ActionStatusId.Value.ToString(CultureInfo.InvariantCulture)) == ActionStatuses.Advice)
                {
                    return LineStyle.Dot;
                }
                return LineStyle.Solid;
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public bool IsStartDateLocked
        {
            get
            {
                return EnumHelperPV.EnumValueOf<ActionStatuses>(ActionDescription.ActionStatusId.Value.ToString(CultureInfo.InvariantCulture)) == ActionStatuses.Advice;
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public bool IsEndDateLocked
        {
            get
            {
                return EnumHelperPV.EnumValueOf<ActionStatuses>(ActionDescription.ActionStatusId.Value.ToString(CultureInfo.InvariantCulture)) == ActionStatuses.Advice;
            }
        }

        public short IsCurrentItem
        {
            get => GetValue(IsCurrentItemProperty);
            set => SetValue(IsCurrentItemProperty, value);
        }

        [DependOn("IsSelected")]
        public bool IsItemSelected
        {
            get => base.IsSelected;
            set => base.IsSelected = value;
        }

        public bool IsMouseOver
        {
            get => GetValue(IsMouseOverProperty);
            set => SetValue(IsMouseOverProperty, value);
        }

        public bool IsToolTipCustomized => true;

        public bool IsIconToolTipMouseOver
        {
            get => GetValue(IsIconToolTipMouseOverProperty);
            set => SetValue(IsIconToolTipMouseOverProperty, value);
        }

        [DependOn("IsIconToolTipMouseOver")]
        public ToolTip CustomizedToolTip
        {
            get
            {
                if (IsIconToolTipMouseOver && _customizedToolTip == null)
                {
                    _customizedToolTip = new ToolTip();
                    InputActionSynthesisControl synthesisControl = new InputActionSynthesisControl();
                    synthesisControl.DataContext = this;
                    _customizedToolTip.Content = synthesisControl;
                }
                return _customizedToolTip;
            }
        }

        public RightType ToolTipIconRightType => RightType.Modify;

        [DependOn("ActionDescription.OperationId")]
        [DependOn("ActionPlots[AnyItems].SupportId")]
        public RightType GoodPraticeCellRightType
        {
            get
            {
                if (CuadernoCellRightType == RightType.Modify)
                {
                    LookupOperation operation = CurrentOperation;
                    if (operation != null)
                    {
                        if (CuadernoActionRule.GetGoodPracticeKind(operation.OperationKindId, CurrentNationalOperation) != GoodPracticeKind.None
                            || CurrentNationalOperation != null && CurrentNationalOperation.Code != null && CurrentNationalOperation.Code.Equals("T0001"))
                        {
                            return RightType.Modify;
                        }
                    }
                }
                return RightType.ReadOnly;
            }
        }

        [DependOn("ActionDescription.OperationId")]
        [DependOn("ActionPlots[AnyItems].SupportId")]
        public RightType GoodPraticeDetailCellRightType
        {
            get
            {
                if (GoodPraticeCellRightType != RightType.Modify)
                {
                    return RightType.Hide;
                }
                return RightType.Modify;
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public RightType IsDiagPhytoExcludedCellRightType
        {
            get
            {
                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed)
                {
                    if (!ActionRule.IsActionAdvised(ActionDescription.ActionStatusId.Value))
                    {
                        if (FunctionManager.Instance.GetFunction("333") != null
                            && FunctionManager.Instance.GetFunction("333").RightType.Equals(RightType.Modify))
                        {
                            return RightType.Modify;
                        }
                        return RightType.ReadOnly;
                    }
                }
                return RightType.Hide;
            }
        }

        public static RightType DiagPhytoExcludedCellRightType
        {
            get
            {
                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed)
                {
                    return RightType.ReadOnly;
                }
                return RightType.Hide;
            }
        }

        public decimal? Cost
        {
            get => GetValue(CostProperty);
            set => SetValue(CostProperty, value);
        }

        [DependOn("SpecificationAlertKind")]
        public bool SpecificationDiagnosisToolTipVisibility
        {
            get
            {
                return SpecificationAlertKind == SpecificationAPIResult.Alert || SpecificationAlertKind == SpecificationAPIResult.APIProblem;
            }
        }

        [DependOn("SpecificationAlertKind")]
        public string SpecificationDiagnosisToolTipText
        {
            get
            {
                switch (SpecificationAlertKind)
                {
                    case SpecificationAPIResult.Alert: return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.SpecificationDiagnosisAlertToolTip");
                    case SpecificationAPIResult.APIProblem: return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.SpecificationDiagnosisAPIProblemToolTip");
                    default: return string.Empty;
                }
            }
        }

        [DependOn("SpecificationAlertKind")]
        public Visibility SpecificationDiagnosisIconVisibility
        {
            get
            {
                if (SpecificationAlertKind != SpecificationAPIResult.Alert
                    && SpecificationAlertKind != SpecificationAPIResult.Compliant
                    && SpecificationAlertKind != SpecificationAPIResult.APIProblem)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        [DependOn("SpecificationAlertKind")]
        public ImageSource SpecificationDiagnosisAlertIcon
        {
            get
            {
                if (SpecificationAlertKind == SpecificationAPIResult.Alert)
                {
                    return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("Icone-454C8EB5");
                }
                if (SpecificationAlertKind == SpecificationAPIResult.Compliant)
                {
                    return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("Icone-454C8D53");
                }
                if (SpecificationAlertKind == SpecificationAPIResult.APIProblem)
                {
                    return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("Icone-45F50BEF");
                }
                return null;
            }
        }

        public SpecificationAPIResult SpecificationAlertKind
        {
            get => GetValue(SpecificationAlertKindProperty);
            set => SetValue(SpecificationAlertKindProperty, value);
        }

        public Dictionary<Guid, bool> ActionProdFactIsDetailedList => _actionProdFactIsDetailedList;

        public LookupOperation CurrentOperation
        {
            get
            {
                if (ActionDescription != null)
                {
                    return LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);
                }
                return null;
            }
        }

        public LookupOperation CurrentNationalOperation
        {
            get
            {
                LookupOperation nationalOperation = null;
                Guid? nationalId = CurrentOperation?.NationalId;
                if (!GuidHelper.IsNullOrEmpty(nationalId))
                {
                    nationalOperation = LookupOperationDataProviderDescription.GetEntity(nationalId.Value);
                    if (nationalOperation == null || !(nationalOperation.OperationSupplyKinds?.Any() ?? false))
                    {
                        LookupOperationFilter filter = new LookupOperationFilter
                        {
                            IdsToLoad = new HashSet<Guid> { nationalId.Value },
                            DataKinds = DataKinds.National,
                            LoadingLevel = LoadingLevel.FullInfo,
                            OperationInfoLevels = OperationInfoLevels.SupplyKinds
                        };
                        BusinessResult<IEnumerable<LookupOperation>> result = LookupOperationDataProviderDescription.GetEntities(filter);
                        CheckBusinessResult(result);
                        if (result.IsSuccess)
                        {
                            nationalOperation = result.Value?.FirstOrDefault(item => item.Id == nationalId.Value);
                        }
                    }
                }
                return nationalOperation;
            }
        }

        public LookupUnit PlotUnit
        {
            get
            {
                if (_plotUnit == null)
                {
                    _plotUnit = GetPlotUnit(Module);
                }
                return _plotUnit;
            }
        }

        [DependOn("ActionThirds[AnyItems].TotalPieceWorkQuantity")]
        [DependOn("ActionThirds.IsEmpty")]
        public decimal TotalPieceQuantity
        {
            get
            {
                if (ActionThirds != null && ActionThirds.Any() && Module != null)
                {
                    decimal totalQuantity = decimal.Zero;
                    foreach (ActionThirdView actionThird in ActionThirds)
                    {
                        totalQuantity += actionThird.TotalPieceWorkQuantity;
                    }
                    return totalQuantity;
                }
                return decimal.Zero;
            }
        }

        [DependOn("ActionHarvests[AnyItems].UnitId")]
        [DependOn("ActionHarvests[AnyItems].TotalActionQuantity")]
        [DependOn("ActionHarvests.IsEmpty")]
        public decimal TotalActionHarvestsQuantity
        {
            get
            {
                if (ActionHarvests != null && ActionHarvests.Any() && Module != null)
                {
                    decimal totalQuantity = decimal.Zero;
                    foreach (ActionHarvestView actionHarvest in ActionHarvests)
                    {
                        LookupHarvest lookupHarvest = LookupHarvestDataProviderDescription.GetEntity(actionHarvest.ProdFactId);
                        if (lookupHarvest != null && lookupHarvest.HarvestKind == HarvestKinds.Main)
                        {
                            totalQuantity += ConvertToReferenceUnit(actionHarvest.TotalActionQuantity, actionHarvest.UnitId);
                        }
                    }
                    return ConvertFromReferenceUnit(totalQuantity, TotalActionHarvestsUnitId);
                }
                return decimal.Zero;
            }
        }

        [DependOn("ActionHarvests[AnyItems].TotalActionRatio")]
        [DependOn("ActionHarvests[AnyItems].UnitId")]
        [DependOn("ActionHarvests.IsEmpty")]
        public decimal TotalActionHarvestsRatio
        {
            get
            {
                if (ActionPlots != null && ActionPlots.Any() && ActionHarvests != null && ActionHarvests.Any() && Module != null)
                {
                    decimal totalRatio = decimal.Zero;
                    foreach (ActionHarvestView actionHarvest in ActionHarvests)
                    {
                        LookupHarvest lookupHarvest = LookupHarvestDataProviderDescription.GetEntity(actionHarvest.ProdFactId);
                        if (lookupHarvest != null && lookupHarvest.HarvestKind == HarvestKinds.Main)
                        {
                            totalRatio += ConvertToReferenceUnit(actionHarvest.TotalActionRatio, actionHarvest.UnitId);
                        }
                    }
                    return ConvertFromReferenceUnit(totalRatio, TotalActionHarvestsUnitId);
                }
                return decimal.Zero;
            }
        }

        [DependOn("ActionHarvests[AnyItems].UnitId")]
        [DependOn("ActionHarvests.IsEmpty")]
        public Guid TotalActionHarvestsUnitId
        {
            get
            {
                if (EnumerableHelper.IsNullOrEmpty(ActionHarvests) || Module == null)
                {
                    return Guid.Empty;
                }
                LookupHarvest firstHarvest = LookupHarvestDataProviderDescription.GetEntity(ActionHarvests.First().ProdFactId);
                if (firstHarvest == null)
                {
                    return Guid.Empty;
                }
                Guid botanicalSpeciesUnitId = LookupBotanicalSpeciesDataProviderContextDescription.GetEntity(firstHarvest.BotanicalSpeciesId).UnitId;
                Guid unitId = Guid.Empty;
                foreach (ActionHarvestView actionHarvest in ActionHarvests)
                {
                    if (!GuidHelper.IsNullOrEmpty(actionHarvest.ProdFactId)
                        && LookupHarvestDataProviderDescription.GetEntity(actionHarvest.ProdFactId).HarvestKind == HarvestKinds.Main
                        && actionHarvest.UnitId != unitId)
                    {
                        if (unitId == Guid.Empty)
                        {
                            unitId = actionHarvest.UnitId;
                        }
                        else
                        {
                            return botanicalSpeciesUnitId;
                        }
                    }
                }
                return unitId;
            }
        }

        [DependOn("TotalActionHarvestsUnitId")]
        public string TotalActionHarvestsUnitSymbol
        {
            get
            {
                if (TotalActionHarvestsUnitId == Guid.Empty)
                {
                    return string.Empty;
                }
                return LookupUnitDataProviderApplicationDescription.GetEntity(TotalActionHarvestsUnitId).Symbol;
            }
        }

        [DependOn("ActionHarvests[AnyItems].TotalActionRatio")]
        [DependOn("ActionHarvests[AnyItems].UnitId")]
        [DependOn("ActionHarvests.IsEmpty")]
        public string TotalActionHarvestsRatioWithSymbol
        {
            get
            {
                if (ActionHarvests != null && ActionHarvests.Any())
                {
                    if (TotalActionHarvestsRatio != decimal.Zero)
                    {
                        return string.Format(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ProdFactRatioWithUnit"), TotalActionHarvestsRatio, TotalActionHarvestsUnitSymbol, SurfaceUnit.Symbol);
                    }
                    return string.Format(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.EmptyProdFactRatioWithUnit"), TotalActionHarvestsUnitSymbol, SurfaceUnit.Symbol);
                }
                return "0";
            }
        }

        [DependOn("ActionHarvests[AnyItems].TotalActionRatio")]
        [DependOn("ActionHarvests[AnyItems].UnitId")]
        [DependOn("ActionHarvests.IsEmpty")]
        public string TotalActionHarvestsQuantityWithSymbol
        {
            get
            {
                if (ActionHarvests != null && ActionHarvests.Any())
                {
                    if (TotalActionHarvestsRatio != decimal.Zero)
                    {
                        return string.Format(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ProdFactQuantityWithUnit"), TotalActionHarvestsQuantity, TotalActionHarvestsUnitSymbol);
                    }
                    return string.Format(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.EmptyProdFactQuantityWithUnit"), TotalActionHarvestsUnitSymbol);
                }
                return "0";
            }
        }

        [DependOn("ActionDescription.OperationId")]
        public string OperationLabel
        {
            get
            {
                if (Module != null)
                {
                    LookupOperation operation = null;
                    if (ActionDescription != null)
                    {
                        operation = LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);
                    }
                    if (operation != null)
                    {
                        return operation.Name;
                    }
                }
                return string.Empty;
            }
        }

        [DependOn("ActionDescription.Duration")]
        public string DurationLabel
        {
            get
            {
                if (ActionDescription != null)
                {
                    CommonRule commonRule = new CommonRule();
                    if (ActionDescription.Duration.HasValue)
                    {
                        return commonRule.ConvertIntInHoursMinutesString(ActionDescription.Duration.Value);
                    }
                    return commonRule.ConvertIntInHoursMinutesString(0);
                }
                return string.Empty;
            }
        }

        public List<Guid> ActionCropHarvestIds
        {
            get
            {
                List<Guid> cropIds = new List<Guid>();
                if (ActionPlots != null)
                {
                    foreach (ActionPlotView actionPlot in ActionPlots)
                    {
                        Guid cropId = actionPlot.CropId;
                        if (!GuidHelper.IsNullOrEmpty(cropId) && !cropIds.Contains(cropId))
                        {
                            cropIds.Add(cropId);
                        }
                    }
                }
                return cropIds;
            }
        }

        public List<int> ActionBotanicalSpeciesIds
        {
            get
            {
                List<int> botanicalSpeciesIds = new List<int>();
                if (ActionPlots != null)
                {
                    LookupCrop lookupCrop = null;
                    foreach (ActionPlotView actionPlot in ActionPlots)
                    {
                        Guid cropId = actionPlot.CropId;
                        if (!GuidHelper.IsNullOrEmpty(cropId))
                        {
                            lookupCrop = LookupCropDataProviderDescription.GetEntity(cropId);
                            if (lookupCrop == null)
                            {
                                LookupCropFilter filter = new LookupCropFilter
                                {
                                    IdsToLoad = new HashSet<Guid> { cropId },
                                    LoadingLevel = LoadingLevel.FullInfo,
                                    DataKinds = DataKinds.Full,
                                    CropInfoLevels = LookupCropInfoLevels.UnitAndBotSpecies
                                };
                                LookupCropDataProviderDescription.GetEntities(filter, out BusinessResult businessResult);
                                if (!businessResult.HasViolations())
                                {
                                    lookupCrop = LookupCropDataProviderDescription.GetEntity(cropId);
                                }
                                else
                                {
                                    ThrowBusinessResult(businessResult);
                                    return new List<int>();
                                }
                            }
                            if (lookupCrop != null && !botanicalSpeciesIds.Contains(lookupCrop.BotanicalSpeciesId))
                            {
                                botanicalSpeciesIds.Add(lookupCrop.BotanicalSpeciesId);
                            }
                        }
                    }
                }
                return botanicalSpeciesIds;
            }
        }

        public RightType ProdFactOverrideRightType
        {
            get
            {
                if (ActionHarvests == null || ActionHarvests.FirstOrDefault() == null)
                {
                    return RightType.ReadOnly;
                }
                return RightType.Modify;
            }
        }

        [DependOn("ActionDescription.OperationId")]
        [DependOn("ActionDescription.ActionStatusId")]
        public RightType HarvestTabItemOverrideRightType
        {
            get
            {
                if (Module != null)
                {
                    LookupOperation operation = null;
                    if (!GuidHelper.IsNullOrEmpty(ActionDescription.OperationId))
                    {
                        operation = LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);
                    }
                    if (operation != null && operation.IsHarvestVisible == 1
                        && FunctionManager.Instance.GetFunction("35") != null
                        && FunctionManager.Instance.GetFunction("35").RightType >= RightType.ReadOnly)
                    {
                        return RightType.Modify;
                    }
                    return RightType.Hide;
                }
                return RightType.Hide;
            }
        }

        /// <summary>
        /// Surface travaillée totale de l'ITK
        /// </summary>
        /// <returns></returns>
        [DependOn("ActionPlots[AnyItems].WorkedSurface")]
        public decimal Surface
        {
            get
            {
                if (this.HasPlots)
                {
                    return this.ActionPlots.Sum(item => item.WorkedSurface.Value);
                }

                return decimal.Zero;
            }
        }

        [DependOn("ActionPlots[AnyItems].ConvertedWorkedSurface")]
        public decimal ConvertedSurface
        {
            get
            {
                if (this.HasPlots)
                {
                    return this.ActionPlots.Sum(item => item.ConvertedWorkedSurface.Value);
                }

                return decimal.Zero;
            }
        }

        private bool HasLoadedPlots
        {
            get
            {
                if (Owner == null && (IsAdding || IsAdded))
                {
                    return Entity?.ActionPlots != null;
                }
                return ActionPlots != null;
            }
        }

        private bool HasPlots
        {
            get
            {
                if (Owner == null && (IsAdding || IsAdded))
                {
                    return Entity?.ActionPlots?.Count > 0;
                }
                return ActionPlots?.Count > 0;
            }
        }

        public static UnitSettings UnitSettings => SettingsManager.GetSettings<UnitSettings>();

        public static LookupUnit GetPlotUnit(IObjectProvider op)
        {
            PlotKindSurfaceUnit plotKindSurfaceUnit = ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, PlotKindSurfaceUnitType.Surface);
            return op.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plotKindSurfaceUnit.UnitId);
        }

        public LookupUnit SurfaceUnit
        {
            get
            {
                if (ActionDescription != null && ActionDescription.ActionStatusId.HasValue)
                {
                    if (!ActionRule.IsActionAdvised(ActionDescription.ActionStatusId.Value) && HasPlots)
                    {
                        LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);
                        if (operation != null)
                        {
                            if (operation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Sowing), CultureInfo.InvariantCulture)
                                || operation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Planting), CultureInfo.InvariantCulture)
                                || operation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Harvest), CultureInfo.InvariantCulture)
                                || operation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Destruction), CultureInfo.InvariantCulture))
                            {
                                LookupPlot lookupPlot = LookupPlotDataProviderDescription.GetEntity(ActionPlots.First().PlotId);
                                if (lookupPlot != null)
                                {
                                    return LookupUnitDataProviderApplicationDescription.GetEntity(lookupPlot.SurfaceUnitId);
                                }
                            }
                        }
                    }
                }
                return PlotUnit;
            }
        }

        [DependOn("PlotUnit.Symbol")]
        [DependOn("ActionPlots[AnyItems].PlotId")]
        [DependOn("ActionDescription.OperationId")]
        [DependOn("ActionDescription.ActionStatusId")]
        public Guid SurfaceUnitId
        {
            get
            {
                if (SurfaceUnit != null)
                {
                    return SurfaceUnit.Id;
                }
                return Guid.Empty;
            }
        }

        public decimal SupportWorkedSurface
        {
            get
            {
                decimal surface = decimal.Zero;
                Guid supportId = GetSupportId();

                if (supportId != Guid.Empty && this.ActionPlots != null)
                {
                    surface = this.ActionPlots.Where(item => (item.SupportId == supportId)).Select(item => item.WorkedSurface.Value).FirstOrDefault();
                }

                return surface;
            }
        }

        public decimal ConvertedSupportWorkedSurface
        {
            get
            {
                decimal convertedSurface = 0;
                PlotView plotView = this.ParentView as Parcels.Plot.InputPlot.PlotView;
                if (plotView != null)
                {
                    convertedSurface = GetConvertedSurface(this.SupportWorkedSurface, plotView.PlotSurfaces.SurfaceUnitId);
                }

                return convertedSurface;
            }
        }

        public decimal GetConvertedSurface(decimal surface, Guid surfaceUnitId)
        {
            Guid targetUnitId = ParcelRule.GetPlotKindSurfaceUnit(SettingsManager.GetSettings<UnitSettings>(), PlotKindSurfaceUnitType.Surface).UnitId;

            if (this.Module != null)
            {
                LookupUnit sourceUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(targetUnitId);
                LookupUnit targetUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(surfaceUnitId);

                decimal? convertedSurface = PlotRule.ConvertPlotSurface(surface, sourceUnit, targetUnit);
                if (convertedSurface.HasValue)
                {
                    return convertedSurface.Value;
                }
            }
            return decimal.Zero;
        }

        public decimal GetConvertedSurface(decimal surface)
        {
            return GetConvertedSurface(surface, this.SurfaceUnitId);
        }

        public decimal GetDomainSurface(decimal surface, Guid surfaceUnitId)
        {
            Guid targetUnitId = ParcelRule.GetPlotKindSurfaceUnit(SettingsManager.GetSettings<UnitSettings>(), PlotKindSurfaceUnitType.Surface).UnitId;

            LookupUnit sourceUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(surfaceUnitId);
            LookupUnit targetUnit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(targetUnitId);

            decimal? domainSurface = PlotRule.ConvertPlotSurface(surface, sourceUnit, targetUnit);
            if (domainSurface.HasValue)
            {
                return domainSurface.Value;
            }

            return decimal.Zero;
        }

        public decimal GetDomainSurface(decimal surface)
        {
            return GetDomainSurface(surface, this.SurfaceUnitId);
        }

        public int PlotInActionDuration
        {
            get
            {
                int plotDuration = 0;

                PlotView plotView = this.ParentView as Parcels.Plot.InputPlot.PlotView;
                if (plotView != null)
                {
                    plotDuration = ActionHelper.CalculateActionDuration(this.Entity, new List<Guid> { plotView.Entity.PlotDescription.SupportId });
                }

                return plotDuration;
            }
        }

        public string PlotName
        {
            get
            {
                string plotName = string.Empty;

                var supportIds = new List<Guid>();

                // On test le cas d'une 1ere action (InputActionView), aucune plotView n'est encore chargée. On prendra dans ce cas les noms des plots contenu dans action.
                if (this.ActionPlots == null)
                {
                    supportIds = this.ActionDescription.InitialPlotsIds.ToList();
                }
                else
                {
                    foreach (var actionPlotView in this.ActionPlots)
                    {
                        supportIds.Add(actionPlotView.PlotId);
                    }
                }

                BusinessResult<LookupPlotCollection> plotsResult = this.GetLookupPlots(supportIds);

                if (CheckBusinessResult(plotsResult) && plotsResult.Value != null)
                {
                    plotName = plotsResult.Value.Select(item => item.Name).FirstOrDefault();
                }

                return plotName;
            }
        }

        public PVPlotKinds PVPlotKind
        {
            get
            {
                if (this.ActionPlots != null)
                {
                    var supportIds = new List<Guid>();
                    if (this.ActionPlots == null)
                    {
                        supportIds = this.ActionDescription.InitialPlotsIds.ToList();
                    }
                    else
                    {
                        foreach (var actionPlotView in this.ActionPlots)
                        {
                            supportIds.Add(actionPlotView.PlotId);
                        }
                    }

                    BusinessResult<LookupPlotCollection> plotsResult = this.GetLookupPlots(supportIds);

                    if (CheckBusinessResult(plotsResult) && plotsResult.Value != null)
                    {
                        return EnumHelperPV.EnumValueOf<PVPlotKinds>(
                                                plotsResult.Value.Select(item => item.PVPlotKindId).FirstOrDefault()
                                                .ToString(System.Globalization.CultureInfo.CurrentCulture)
                                                );
                    }
                }

                return PVPlotKinds.Undefined;
            }

        }

        [DependOn("ActionDescription.OperationId")]
        [DependOn("ActionDescription.StartingDate")]
        public string ActionName
        {
            get
            {
                LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(this.ActionDescription.OperationId);
                if (operation != null)
                {
                    this._actionName
                        = operation.Name + " (" + string.Format(CultureInfo.CurrentCulture, "{0:d}", this.ActionDescription.StartingDate) + ")";
                }
                return this._actionName;
            }
        }

        public string SummaryImageId => "IconeInformation";

        [DependOn("ActionDescription.ActionStatusId")]
        public string ActionStatusLabel
        {
            get
            {
                ActionStatuses Id = 0;
                if (this.ActionDescription.ActionStatusId != 0)
                {
                    Id = EnumHelperPV.EnumValueOf<ActionStatuses>(this.ActionDescription.ActionStatusId.Value.ToString(CultureInfo.InvariantCulture));
                }
                switch (Id)
                {
                    case ActionStatuses.Realized: return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Realized");
                    case ActionStatuses.Planned: return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Planned");
                    case ActionStatuses.Advice: return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Advice");
                    default: return "";
                }
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public string ForegroundColor
        {
            get
            {
                _foregroundColor = System.Drawing.Color.Black.Name;

                if (ActionDescription.ActionStatusId == Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Planned), CultureInfo.InvariantCulture)
                        || ActionDescription.ActionStatusId == Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Advice), CultureInfo.InvariantCulture))
                {
                    _foregroundColor = System.Drawing.Color.Blue.Name;
                }

                return _foregroundColor;
            }
            set { _foregroundColor = value; }
        }

        public int SupportsCount
        {
            get
            {
                return this.ActionPlots == null ? this.ActionDescription?.InitialPlotsIds?.Count ?? 0 : this.ActionPlots.Count;
            }
        }

        [DependOn("ActionEquipments[AnyItems].TotalActionQuantity")]
        public string ActionEquipmentsDuration
        {
            get
            {
                int? duration = 0;

                if (this.ActionEquipments != null && this.ActionEquipments.Any())
                {
                    foreach (ActionEquipmentView actionEquipment in this.ActionEquipments)
                    {
                        duration += (int)Math.Round(Math.RoundKind.Closest, actionEquipment.TotalActionQuantity, 0);
                    }
                }

                CommonRule commonsRule = new CommonRule();
                return commonsRule.ConvertIntInHoursMinutesString((int)duration);
            }
        }

        [DependOn("ActionThirds[AnyItems].TotalActionQuantity")]
        public string ActionThirdsDuration
        {
            get
            {
                int? duration = 0;

                if (this.ActionThirds != null && this.ActionThirds.Any())
                {
                    foreach (ActionThirdView actionThird in this.ActionThirds)
                    {
                        duration += (int)Math.Round(Math.RoundKind.Closest, actionThird.TotalActionQuantity, 0);
                    }
                }

                CommonRule commonsRule = new CommonRule();
                return commonsRule.ConvertIntInHoursMinutesString((int)duration);
            }
        }

        [DependOn("ActionSupplies[AnyItems].Name")]
        public string ActionSuppliesNames
        {
            get
            {
                string actionSuppliesNames = string.Empty;
                if (this.ActionSupplies != null)
                {
                    var names =
                        this.ActionSupplies.Select(
                            supply => supply.Name);
                    actionSuppliesNames = string.Join("\r\n", names.ToArray());
                }
                return actionSuppliesNames;
            }
        }

        [DependOn("ActionPlots[AnyItems].PlotId")]
        [DependOn("ActionDescription.InitialPlotsIds")]
        public string ActionCropNames
        {
            get
            {
                string actionCropNames = string.Empty;
                if (this.ActionDescription != null)
                {
                    BusinessResult result = new BusinessResult();

                    IEnumerable<Guid> listPlotsIds;
                    if (this.ActionPlots == null)
                    {
                        listPlotsIds = this.ActionDescription.InitialPlotsIds;
                    }
                    else
                    {
                        listPlotsIds = this.ActionPlots.Select(actionPlot => actionPlot.PlotId);
                    }

                    var plotsResult = this.GetLookupPlots(listPlotsIds);

                    result.Merge(plotsResult);

                    if (result.IsSuccess)
                    {
                        IEnumerable<Guid> listCropIds = plotsResult.Value.Select(lookupPlot => lookupPlot.CropId).Distinct().ToList();

                        var cropDataProvider = this.LookupCropDataProviderDescription;
                        LookupCropFilter filter = new LookupCropFilter
                        {
                            IdsToLoad = new HashSet<Guid>(listCropIds),
                            LoadingLevel = LoadingLevel.FullInfo,
                            DataKinds = Common.DataKinds.Full,
                            CropInfoLevels = LookupCropInfoLevels.UnitAndBotSpecies
                        };

                        var cropsResult = cropDataProvider.GetEntities(filter, out BusinessResult cropBusinessResult).ToList();

                        result.Merge(cropBusinessResult);

                        if (result.IsSuccess)
                        {
                            actionCropNames = string.Join(";", cropsResult.Distinct().OrderBy(item => item.Name).Select(item => item.Name));
                        }
                    }

                    CheckBusinessResult(result);
                }
                return actionCropNames;
            }
        }

        private BusinessResult<LookupPlotCollection> GetLookupPlots(IEnumerable<Guid> plotIds)
        {
            BusinessResult<LookupPlotCollection> result = new BusinessResult<LookupPlotCollection>();
            var filter = new LookupPlotFilter
            {
                IdsToLoad = new HashSet<Guid>(plotIds),
                LoadingLevel = LoadingLevel.FullInfo,
                PlotInfoLevels = PlotInfoLevels.StaticDependency,
                RespectThreshold = false
            };
            result.Value = new LookupPlotCollection(this.LookupPlotDataProviderDescription.GetEntities(filter, out BusinessResult businessResult));
            result.Merge(businessResult);
            return result;
        }

        [DependOn("ActionPlots[AnyItems].PlotId")]
        [DependOn("ActionPlots[AnyItems].WorkedSurface")]
        [DependOn("ActionDescription.InitialTotalWorkedSurface")]
        public decimal TotalWorkedSurface
        {
            get
            {
                decimal totalSurface = 0;
                if (ActionDescription != null)
                {
                    if (!HasLoadedPlots)
                    {
                        if (ActionDescription.InitialTotalWorkedSurface.HasValue)
                        {
                            totalSurface = ActionDescription.InitialTotalWorkedSurface.Value;
                        }
                    }
                    else
                    {
                        totalSurface = Surface;
                    }
                }

                return totalSurface;
            }
        }

        [DependOn("TotalWorkedSurface")]
        [DependOn("SurfaceUnitId")]
        public decimal ConvertedTotalWorkedSurface
        {
            get
            {
                return GetConvertedSurface(TotalWorkedSurface, SurfaceUnitId);
            }
        }

        [DependOn("ActionPlots[AnyItems].PlotId")]
        [DependOn("ActionDescription.InitialPlotsIds")]
        public string ActionFarmNames
        {
            get
            {
                string actionFarmNames = string.Empty;
                if (this.ActionDescription != null)
                {
                    IEnumerable<Guid> listPlotsIds;
                    if (this.ActionPlots == null)
                    {
                        listPlotsIds = this.ActionDescription.InitialPlotsIds;
                    }
                    else
                    {
                        listPlotsIds = this.ActionPlots.Select(item => item.PlotId);
                    }

                    BusinessResult result = new BusinessResult();
                    var plotsResult = this.GetLookupPlots(listPlotsIds);

                    result.Merge(plotsResult);

                    if (result.IsSuccess)
                    {
                        IEnumerable<Guid> farmIds = plotsResult.Value.Select(lookupPlot => lookupPlot.FarmId);
                        var farmsResult = new List<LookupFarm>();
                        if (EnumerableHelper.IsNotNullOrEmpty(farmIds))
                        {
                            var farmDataProvider = this.LookupFarmDataProviderDescription;
                            LookupFarmFilter filter = new LookupFarmFilter
                            {
                                IdsToLoad = new HashSet<Guid>(farmIds),
                                LoadingLevel = LoadingLevel.FullInfo
                            };
                            farmsResult = farmDataProvider.GetEntities(filter, out BusinessResult farmBusinessResult).ToList();

                            result.Merge(farmBusinessResult);
                        }

                        if (result.IsSuccess)
                        {
                            actionFarmNames = string.Join(";", farmsResult.Distinct().OrderBy(item => item.Name).Select(item => item.Name));
                        }
                    }
                    CheckBusinessResult(result);
                }
                return actionFarmNames;
            }
        }

        [DependOn("ActionSupplies[AnyItems].UnitName")]
        public string ActionDosesNames
        {
            get
            {
                return this.GetActionDosesNames(this.SupportWorkedSurface);
            }
        }

        [DependOn("ActionSupplies[AnyItems].UnitName")]
        public string ConvertedActionDosesNames
        {
            get
            {
                return this.GetActionDosesNames(this.ConvertedSupportWorkedSurface);
            }
        }

        private string GetActionDosesNames(decimal supportWorkedSurface)
        {
            Guid supportId = this.GetSupportId();

            if (supportId == Guid.Empty || this.ActionSupplies == null)
            {
                return string.Empty;
            }

            List<ActionSupportSupplyView> actionSupportSupplyViews;

            string medianActionDoses = string.Empty;
            decimal medianDose = decimal.Zero;
            LookupSupply lookupSupply;

            string defaultSeparator = "\r\n";

            foreach (ActionSupplyView actionSupplyView in this.ActionSupplies)
            {
                actionSupportSupplyViews = new List<ActionSupportSupplyView>();
                foreach (ActionSupportSupplyView actionSupportSupplyView in actionSupplyView.ActionSupportProdFacts)
                {
                    if (GuidHelper.IsEqual(actionSupportSupplyView.SupportId, supportId))
                    {
                        actionSupportSupplyViews.Add(actionSupportSupplyView);
                    }
                }

                if (!EnumerableHelper.IsEmpty(actionSupportSupplyViews) && supportWorkedSurface > decimal.Zero)
                {
                    medianDose = actionSupportSupplyViews.First().Quantity / supportWorkedSurface;
                }

                string unitName = actionSupplyView.UnitName;

                lookupSupply = LookupSupplyDataProviderDescription.GetEntity(actionSupplyView.ProdFactId);
                if (lookupSupply != null)
                {
                    if (EnumHelperPV.EnumValueOf<SupplyKinds>(lookupSupply.SupplyKindId.ToString()) == SupplyKinds.WaterSupply)
                    {
                        medianDose /= LookupSupplyDataProviderDescription.GetConversionForWaterSupply(actionSupplyView.ProdFactId);
                        unitName = ApplicationResources.Instance.GetStringByLanguage("Core.Supply.LookupSupplyModal.MillimeterUnit", ClientContext.Current.Language);
                    }
                }

                medianActionDoses = string.Format(CultureInfo.CurrentCulture, "{0}{1:0.00} {2}{3}", medianActionDoses, medianDose, unitName, defaultSeparator);
            }

            if (medianActionDoses != string.Empty)
            {
                medianActionDoses = medianActionDoses.Substring(0, medianActionDoses.Length - defaultSeparator.Length);
            }

            return medianActionDoses;
        }

        private Guid GetSupportId()
        {
            Guid supportId = Guid.Empty;
            if (ParentView is IActionSupportInfo)
            {
                IActionSupportInfo actionSupportInfo = ParentView as IActionSupportInfo;
                if (actionSupportInfo != null)
                {
                    supportId = actionSupportInfo.SupportId;
                }
            }
            else if (ActionPlots != null)
            {
                supportId = ActionPlots.First().SupportId;
            }

            return supportId;
        }

        #region IActionDependencyInfo Members

        public string ActionDoses { get; set; }
        public ActionModes ActionMode { get; set; }

        #endregion

        /// <summary>
        /// Whether the list holding the action defers its refresh (a batch of changes is under way on the actions).
        /// </summary>
        public bool IsDeferredRefresh => (Owner as ListView<ActionView>)?.IsDeferredRefresh == true;

        #region ISortable Members

        public bool IsSortable => false;
        #endregion

        #region IItemTriggerControl Members

        public RightType DescriptionSynthesisRightType => RightType.Hide;

        #endregion

        [DependOn("ActionDescription.ActionStatusId")]
        public RightType EquipmentRightType
        {
            get
            {
                if (IsAdvised)
                {
                    return RightType.Hide;
                }
                var function = FunctionManager.Instance.GetFunction("10226");
                return function != null ? function.RightType : RightType.Hide;
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public RightType ThirdRightType
        {
            get
            {
                if (IsAdvised ||
                    (FunctionManager.Instance.GetFunction("21") != null &&
                     FunctionManager.Instance.GetFunction("21").RightType == RightType.Hide &&
                     FunctionManager.Instance.GetFunction("22") != null &&
                     FunctionManager.Instance.GetFunction("22").RightType == RightType.Hide &&
                     FunctionManager.Instance.GetFunction("23") != null &&
                     FunctionManager.Instance.GetFunction("23").RightType == RightType.Hide))
                {
                    return RightType.Hide;
                }

                return RightType.Modify;
            }
        }

        public RightType DescriptionGroupBoxRightType
        {
            get
            {
                if (IsAdvised)
                {
                    return RightType.ReadOnly;
                }
                return RightType.Modify;
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public RightType WeatherRightType
        {
            get
            {
                if (IsAdvised)
                {
                    return RightType.Hide;
                }
                return RightType.Modify;
            }
        }

        public RightType DurationInGroupBoxRightType
        {
            get
            {
                if (IsAdvised)
                {
                    return RightType.Hide;
                }
                else
                {
                    return RightType.Modify;
                }
            }
        }

        [DependOn("ActionDescription.ActionStatusId")]
        public RightType FertilizingRightType
        {
            get
            {
                if (IsAdvised)
                {
                    return RightType.ReadOnly;
                }
                return RightType.Modify;
            }
        }

        public RightType ActionDescriptionEndingDateRightType
        {
            get
            {
                var actionSetting = SettingsManager.GetSettings<ActionSettings>();
                if (actionSetting.ActionDomainSettings.EndingDateInput)
                {
                    return RightType.Modify;
                }
                return RightType.Hide;
            }
        }

        [DependOn("FertilizingRightType")]
        public RightType OperationCellOverrideRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("C_LinkedConcept_33") != null)
                {
                    if (IsAdvised && FunctionManager.Instance.GetFunction("C_LinkedConcept_33").RightType != RightType.Hide)
                    {
                        return RightType.ReadOnly;
                    }
                    return FunctionManager.Instance.GetFunction("C_LinkedConcept_33").RightType;
                }
                return RightType.Hide;
            }
        }

        [DependOn("ActionSupplies[AnyItems].ActionSupportProdFacts[AnyItems].IsFertiComputeNeeded")]
        [DependOn("ActionSupplies.Count")]
        [DependOn("ActionDescription.OperationId")]
        public RightType IsFertiComputeNeededRightType
        {
            get
            {
                RightType rightType = RightType.Hide;
                if (this.GetFertiComputeNeeded())
                {
                    if (this.IsAdvised || this.CurrentOperation == null || this.CurrentOperation.IsFertilizerQuantityVisible == 1)
                    {
                        rightType = RightType.Modify;
                    }
                }
                return rightType;
            }
        }

        [DependOn("ActionDescription.OperationId")]
        [DependOn("ActionDescription.ActionStatusId")]
        [DependOn("ActionPlots[AnyItems].PlotId")]
        public RightType SellOffActionIntakeDoseRightType
        {
            get
            {
                LookupOperation operation = base.Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(this.ActionDescription.OperationId);
                if (operation != null)
                {
                    if (EnumHelperPV.StringValueOf(OperationKinds.WastewaterSpreading).Equals(operation.OperationKindId.ToString(CultureInfo.InvariantCulture)))
                    {
                        if (base.Module.States.IsActive(CommonStates.OpenFromFertiPlot))
                        {
                            return RightType.Modify;
                        }

                        if (this.ActionDescription.ActionStatusId.HasValue && this.ActionDescription.ActionStatusId.Value != (int)ActionStatuses.Advice)
                        {
                            Function function = FunctionManager.Instance.GetFunction("125");
                            IEnumerable<LookupPlot> incompatibilityPlots = null;
                            if (!EnumerableHelper.IsNullOrEmpty(this.ActionPlots))
                            {
                                var plotIds = new HashSet<Guid>(this.ActionPlots.Select(item => item.PlotId));
                                LookupPlotFilter filter = new LookupPlotFilter
                                {
                                    IdsToLoad = plotIds,
                                    LoadingLevel = LoadingLevel.FullInfo,
                                    PlotInfoLevels = PlotInfoLevels.StaticDependency
                                };
                                incompatibilityPlots = this.LookupPlotDataProviderDescription.GetEntities(filter)?.Value.Where(item => item.FertiDescription?.FertiPlotId != null && item.FertiDescription.FertiPlotId != Guid.Empty);
                            }

                            if ((function != null && function.RightType != RightType.Hide) || !EnumerableHelper.IsNullOrEmpty(incompatibilityPlots))
                            {
                                return RightType.Modify;
                            }
                        }
                    }
                }
                return RightType.Hide;
            }
        }

        [DependOn("ActionDescription.OperationId")]
        [DependOn("ActionDescription.ActionStatusId")]
        [DependOn("ActionPlots[AnyItems].PlotId")]
        public RightType SellOffActionIntakeDoseDetailRightType
        {
            get
            {
                if (this.SellOffActionIntakeDoseRightType != RightType.Modify)
                {
                    return RightType.Hide;
                }
                else
                {
                    return RightType.ReadOnly;
                }
            }
        }

        public string FertiActionNamesN
        {
            get
            {
                return GetFertiActionNames(FertiElements.N);
            }
        }

        public string FertiActionNamesP
        {
            get
            {
                return GetFertiActionNames(FertiElements.P);
            }
        }

        public string FertiActionNamesK
        {
            get
            {
                return GetFertiActionNames(FertiElements.K);
            }
        }

        public string FertiActionNamesCa
        {
            get
            {
                return GetFertiActionNames(FertiElements.Ca);
            }
        }

        public string FertiActionNamesMG
        {
            get
            {
                return GetFertiActionNames(FertiElements.Mg);
            }
        }

        public string FertiActionNamesS
        {
            get
            {
                return GetFertiActionNames(FertiElements.S);
            }
        }

        public bool IsAdvised
        {
            get
            {
                return ActionRule.IsActionAdvised(this.ActionDescription.ActionStatusId.Value);
            }
        }

        [DependOn("ActionSupplies[AnyItems].ActionSupportProdFacts[AnyItems].IsFertiComputeNeeded")]
        [DependOn("ActionSupplies[AnyItems].ProdFactId")]
        public string DoseAfterIntakeForegroundColor
        {
            get
            {
                if (GetFertiComputeNeeded())
                {
                    return System.Drawing.Color.Gray.Name;
                }
                else
                {
                    return System.Drawing.Color.Black.Name;
                }
            }
        }

        public bool HasIntakeBeforeWinter
        {
            get
            {
                List<ActionSupportSupplyView> actionSupportSupplyViews = this.GetParentPlotActionSupportSupplies();
                if (EnumerableHelper.IsNotNullOrEmpty(actionSupportSupplyViews))
                {
                    return actionSupportSupplyViews.Any(a => a.HasIntakeBeforeWinter);
                }
                else if (EnumerableHelper.IsNotNullOrEmpty(this.ActionSupplies))
                {
                    return this.ActionSupplies.Any(a => a.HasIntakeBeforeWinter);
                }
                else
                {
                    return false;
                }
            }
        }

        public Core.List.Crop.LookupBotanicalSpeciesDataProvider LookupBotanicalSpeciesDataProviderContextDescription
        {
            get
            {
                if (_lookupBotanicalSpeciesDataProviderContextDescription == null)
                {
                    _lookupBotanicalSpeciesDataProviderContextDescription = this.Module.InstanceFor<Core.List.Crop.LookupBotanicalSpeciesDataProvider>(Core.List.Crop.LookupBotanicalSpeciesDataProvider.ContextDescription);
                }
                return _lookupBotanicalSpeciesDataProviderContextDescription;
            }
        }

        public Core.Equipment.LookupEquipmentDataProvider LookupEquipmentDataProviderDescription
        {
            get
            {
                if (_lookupEquipmentDataProviderDescription == null)
                {
                    _lookupEquipmentDataProviderDescription = this.Module.InstanceFor<Core.Equipment.LookupEquipmentDataProvider>(Core.Equipment.LookupEquipmentDataProvider.Description);
                }
                return _lookupEquipmentDataProviderDescription;
            }
        }

        public Core.Harvest.LookupHarvestDataProvider LookupHarvestDataProviderDescription
        {
            get
            {
                if (_lookupHarvestDataProviderDescription == null)
                {
                    _lookupHarvestDataProviderDescription = this.Module.InstanceFor<Core.Harvest.LookupHarvestDataProvider>(Core.Harvest.LookupHarvestDataProvider.Description);
                }
                return _lookupHarvestDataProviderDescription;
            }
        }

        public Core.List.Operation.LookupOperationDataProvider LookupOperationDataProviderDescription
        {
            get
            {
                if (_lookupOperationDataProviderDescription == null)
                {
                    _lookupOperationDataProviderDescription = this.Module.InstanceFor<Core.List.Operation.LookupOperationDataProvider>(Core.List.Operation.LookupOperationDataProvider.Description);
                }
                return _lookupOperationDataProviderDescription;
            }
        }

        public Core.Parcels.Plot.LookupPlotDataProvider LookupPlotDataProviderDescription
        {
            get
            {
                if (_lookupPlotDataProviderDescription == null)
                {
                    _lookupPlotDataProviderDescription = this.Module.InstanceFor<Core.Parcels.Plot.LookupPlotDataProvider>(Core.Parcels.Plot.LookupPlotDataProvider.Description);
                }
                return _lookupPlotDataProviderDescription;
            }
        }

        public Core.Supply.LookupSupplyDataProvider LookupSupplyDataProviderDescription
        {
            get
            {
                if (_lookupSupplyDataProviderDescription == null)
                {
                    _lookupSupplyDataProviderDescription = this.Module.InstanceFor<Core.Supply.LookupSupplyDataProvider>(Core.Supply.LookupSupplyDataProvider.Description);
                }
                return _lookupSupplyDataProviderDescription;
            }
        }

        public Core.Third.LookupThirdDataProvider LookupThirdDataProviderDescription
        {
            get
            {
                if (_lookupThirdDataProviderDescription == null)
                {
                    _lookupThirdDataProviderDescription = this.Module.InstanceFor<Core.Third.LookupThirdDataProvider>(Core.Third.LookupThirdDataProvider.Description);
                }
                return _lookupThirdDataProviderDescription;
            }
        }

        public Core.List.Unit.LookupUnitDataProvider LookupUnitDataProviderApplicationDescription
        {
            get
            {
                if (_lookupUnitDataProviderApplicationDescription == null)
                {
                    _lookupUnitDataProviderApplicationDescription = this.Module.InstanceFor<Core.List.Unit.LookupUnitDataProvider>(Core.List.Unit.LookupUnitDataProvider.ApplicationDescription);
                }
                return _lookupUnitDataProviderApplicationDescription;
            }
        }

        public Core.List.Crop.LookupCropDataProvider LookupCropDataProviderDescription
        {
            get
            {
                if (_lookupCropDataProviderDescription == null)
                {
                    _lookupCropDataProviderDescription = this.Module.InstanceFor<Core.List.Crop.LookupCropDataProvider>(Core.List.Crop.LookupCropDataProvider.Description);
                }
                return _lookupCropDataProviderDescription;
            }
        }

        public Core.Third.Farm.LookupFarmDataProvider LookupFarmDataProviderDescription
        {
            get
            {
                if (_lookupFarmDataProviderDescription == null)
                {
                    _lookupFarmDataProviderDescription = this.Module.InstanceFor<Core.Third.Farm.LookupFarmDataProvider>(Core.Third.Farm.LookupFarmDataProvider.Description);
                }
                return _lookupFarmDataProviderDescription;
            }
        }

        public AspectDataProvider AspectDataProviderContextDescription
        {
            get
            {
                if (_aspectDataProviderContextDescription == null)
                {
                    _aspectDataProviderContextDescription = this.Module.InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription);
                }
                return _aspectDataProviderContextDescription;
            }
        }

        [DependOn("ActionDescription.OperationId")]
        public RightType SupplyAppliedOverApprovedRatioRightType
        {
            get
            {
                if (this.ActionDescription.OperationId == Guid.Empty)
                {
                    return RightType.Hide;
                }

                if (FunctionManagerClientHelper.GetSolutionCountryCode() != "GB")
                {
                    return RightType.Hide;
                }
                var operation = this.LookupOperationDataProviderDescription.GetEntity(this.ActionDescription.OperationId);
                if (operation.DisplayTarget == 0)
                {
                    return RightType.Hide;
                }

                return RightType.Modify;
            }
        }

        [DependOn("ActionPlots[AnyItems].SupportId")]
        public RightType CuadernoCellRightType
        {
            get
            {
                var result = RightType.ReadOnly;
                if (this.CuadernoAction != null)
                {
                    if (this.EditState != EditState.Added && this.EditState != EditState.Adding)
                    {
                        result = RightType.Modify;
                    }
                    else
                    {
                        Guid? supportId = this.ActionPlots?.FirstOrDefault()?.SupportId;
                        if (!GuidHelper.IsNullOrEmpty(supportId))
                            result = RightType.Modify;
                    }
                }
                return result;
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get => GetValue<Guid>(IdProperty);
            set => SetValue<Guid>(IdProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ActionDescriptionView ActionDescription => GetValue<ActionDescriptionView>(ActionDescriptionProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActionPlotView> ActionPlots => GetValue<ListView<ActionPlotView>>(ActionPlotsProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActionEquipmentView> ActionEquipments => GetValue<ListView<ActionEquipmentView>>(ActionEquipmentsProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActionThirdView> ActionThirds => GetValue<ListView<ActionThirdView>>(ActionThirdsProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActionHarvestView> ActionHarvests => GetValue<ListView<ActionHarvestView>>(ActionHarvestsProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActionSupplyView> ActionSupplies => GetValue<ListView<ActionSupplyView>>(ActionSuppliesProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ActionSummaryView ActionSummary => GetValue<ActionSummaryView>(ActionSummaryProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ActionWeatherView ActionWeather => GetValue<ActionWeatherView>(ActionWeatherProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CuadernoActionView CuadernoAction => GetValue<CuadernoActionView>(CuadernoActionProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActionDocumentView> ActionDocuments => GetValue<ListView<ActionDocumentView>>(ActionDocumentsProperty);

        public static readonly ViewValueProperty<Common.Action.Action, ActionView, short> IsCurrentItemProperty = new ViewValueProperty<Common.Action.Action, ActionView, short>("IsCurrentItem");
        public static readonly ViewValueProperty<Common.Action.Action, ActionView, bool> IsMouseOverProperty = new ViewValueProperty<Common.Action.Action, ActionView, bool>("IsMouseOver");
        public static readonly ViewValueProperty<Common.Action.Action, ActionView, bool> IsIconToolTipMouseOverProperty = new ViewValueProperty<Common.Action.Action, ActionView, bool>("IsIconToolTipMouseOver");
        public static readonly ViewBase<Common.Action.Action>.ViewValueProperty<ActionView, decimal?> CostProperty = new ViewBase<Common.Action.Action>.ViewValueProperty<ActionView, decimal?>("Cost");
        public static readonly ViewBase<Common.Action.Action>.ViewValueProperty<ActionView, SpecificationAPIResult> SpecificationAlertKindProperty = new ViewBase<Common.Action.Action>.ViewValueProperty<ActionView, SpecificationAPIResult>("SpecificationAlertKind");
        public static readonly ViewValueProperty<Common.Action.Action, ActionView, string> DiagnosisToolTipProperty = new ViewValueProperty<Common.Action.Action, ActionView, string>("DiagnosisToolTip");
        public static readonly ViewValueProperty<Common.Action.Action, ActionView, DiagnosisInfoLevel> HasWarningProperty = new ViewValueProperty<Common.Action.Action, ActionView, DiagnosisInfoLevel>("HasWarning");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Action.Action, ActionView> ActionViewInstance = new EntityInstanceProperty<Common.Action.Action, ActionView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Action.Action, ActionView, Guid> IdProperty = new EntityValueProperty<Common.Action.Action, ActionView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Common.Action.Action, ActionView, Common.Action.ActionDescription, ActionDescriptionView> ActionDescriptionProperty = new EntityReferenceProperty<Common.Action.Action, ActionView, Common.Action.ActionDescription, ActionDescriptionView>("ActionDescription");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionPlot, ActionPlotView> ActionPlotsProperty = new EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionPlot, ActionPlotView>("ActionPlots");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionEquipment, ActionEquipmentView> ActionEquipmentsProperty = new EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionEquipment, ActionEquipmentView>("ActionEquipments");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionThird, ActionThirdView> ActionThirdsProperty = new EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionThird, ActionThirdView>("ActionThirds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionHarvest, ActionHarvestView> ActionHarvestsProperty = new EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionHarvest, ActionHarvestView>("ActionHarvests");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionSupply, ActionSupplyView> ActionSuppliesProperty = new EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionSupply, ActionSupplyView>("ActionSupplies");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Common.Action.Action, ActionView, Common.Action.ActionSummary, ActionSummaryView> ActionSummaryProperty = new EntityReferenceProperty<Common.Action.Action, ActionView, Common.Action.ActionSummary, ActionSummaryView>("ActionSummary");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Common.Action.Action, ActionView, Common.Action.ActionWeather, ActionWeatherView> ActionWeatherProperty = new EntityReferenceProperty<Common.Action.Action, ActionView, Common.Action.ActionWeather, ActionWeatherView>("ActionWeather");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Common.Action.Action, ActionView, Common.Action.Cuaderno.CuadernoAction, CuadernoActionView> CuadernoActionProperty = new EntityReferenceProperty<Common.Action.Action, ActionView, Common.Action.Cuaderno.CuadernoAction, CuadernoActionView>("CuadernoAction");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionDocument, ActionDocumentView> ActionDocumentsProperty = new EntityListProperty<Common.Action.Action, ActionView, Common.Action.ActionDocument, ActionDocumentView>("ActionDocuments");
    }
#pragma warning restore 1591
}
