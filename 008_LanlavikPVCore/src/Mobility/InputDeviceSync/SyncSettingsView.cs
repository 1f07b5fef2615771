using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.HarvestYear;

namespace Lanlavik.PV.Core.Mobility.InputDeviceSync {
    
    
    /// <summary>
    /// Représente la vue des paramètres de synchronisation de l'application mobile.
    /// </summary>
    [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public class SyncSettingsView : SettingsBaseView<SyncSettings> {
        
        /// <summary>
        /// Identifie la propriété d'instance gérée automatique
        /// 	Lanlavik.PV.Common.Settings.SyncSettings.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SyncSettings, SyncSettingsView> SyncSettingsViewInstance = new EntityInstanceProperty<SyncSettings, SyncSettingsView>();

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique ThirdId.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Guid> ThirdIdProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Guid>("ThirdId");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// IsSyncPreviousHarvestYear.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>> IsSyncPreviousHarvestYearProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>>("IsSyncPreviousHarvestYear");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// IsSyncCurrentHarvestYear.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>> IsSyncCurrentHarvestYearProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>>("IsSyncCurrentHarvestYear");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// IsSyncNextHarvestYear.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>> IsSyncNextHarvestYearProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>>("IsSyncNextHarvestYear");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// EnableActionDateFilter.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>> EnableActionDateFilterProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>>("EnableActionDateFilter");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// StartingActionFilterDate.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<DateTime>> StartingActionFilterDateProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<DateTime>>("StartingActionFilterDate");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// EndingActionFilterDate.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<DateTime>> EndingActionFilterDateProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<DateTime>>("EndingActionFilterDate");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique ExecutionMode.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, TaskPVExecutionMode> ExecutionModeProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, TaskPVExecutionMode>("ExecutionMode");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// SyncOnOrganismMobilityModeChanged.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>> SyncOnOrganismMobilityModeChangedProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>>("SyncOnOrganismMobilityModeChanged");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// FarmGroupThreshold.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>> FarmGroupThresholdProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>>("FarmGroupThreshold");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// SyncBasketFarmGroupIds.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SyncSettings, SyncSettingsView, Guid> SyncBasketFarmGroupIdsProperty = new EntityListPrimitiveProperty<SyncSettings, SyncSettingsView, Guid>("SyncBasketFarmGroupIds");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// OldSyncBasketFarmGroupIds.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SyncSettings, SyncSettingsView, Guid> OldSyncBasketFarmGroupIdsProperty = new EntityListPrimitiveProperty<SyncSettings, SyncSettingsView, Guid>("OldSyncBasketFarmGroupIds");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique SyncDaysLeft.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>> SyncDaysLeftProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>>("SyncDaysLeft");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique CancelCountLeft.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>> CancelCountLeftProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<short>>("CancelCountLeft");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// LastCheckedDate.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<DateTime>> LastCheckedDateProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<DateTime>>("LastCheckedDate");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// LastFinishedDate.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<DateTime>> LastFinishedDateProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<DateTime>>("LastFinishedDate");

        /// <summary>
        /// Identifie la propriété de valeur gérée automatique
        /// IsRealizedActionReadonly.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<bool>> IsRealizedActionReadonlyProperty = new EntityValueProperty<SyncSettings, SyncSettingsView, Nullable<bool>>("IsRealizedActionReadonly");
        
        // Constructeur statique du type SyncSettingsView.
        static SyncSettingsView() {
            SyncSettingsViewInstance.Validating += SyncSettingsViewInstance_Validating;
        }
        
        // Méthode d'écoute de l'événement Validating de la propriété d'instance
        // SyncSettingsViewInstance.
        private static void SyncSettingsViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<SyncSettings, SyncSettingsView> e) {
            if ((e.EntityView.UpdatingEntity.IsSyncCurrentHarvestYear == 0) 
                        && (e.EntityView.UpdatingEntity.IsSyncNextHarvestYear == 0) 
                        && (e.EntityView.UpdatingEntity.IsSyncPreviousHarvestYear == 0)) {
                e.BusinessResult.EntitiesRef[e.EntityView.UpdatedEntity].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Mobility.Message.SyncDeviceSettingsHarvestYearWarning");
            }
            else {
                LookupHarvestYear harvestYearFilter = e.EntityView.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(PVContextManager.DefaultFilterSettings.HarvestYearId);
				if (harvestYearFilter != null)
                {
					if (e.EntityView.UpdatingEntity.IsSyncCurrentHarvestYear == 0
							&& !(e.EntityView.UpdatingEntity.IsSyncPreviousHarvestYear == 1
							&& (e.EntityView.Module as InputDeviceSyncModule).IsHarvestYearExist(harvestYearFilter.YearId - 1))
							&& !(e.EntityView.UpdatingEntity.IsSyncNextHarvestYear == 1
							&& (e.EntityView.Module as InputDeviceSyncModule).IsHarvestYearExist(harvestYearFilter.YearId + 1)))
				{
						e.BusinessResult.EntitiesRef[e.EntityView.UpdatedEntity].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Mobility.Message.SyncDeviceSettingsHarvestYearWarning");
				}
                }
				else
				{
					e.BusinessResult.EntitiesRef[e.EntityView.UpdatedEntity].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Mobility.Message.SyncDeviceSettingsHarvestYearWarning");
				}
            }

            e.Handled = e.BusinessResult.HasViolations();
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique ThirdId.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ThirdId {
            get {
                return base.GetValue<Guid>(ThirdIdProperty);
            }
            set {
                base.SetValue<Guid>(ThirdIdProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// IsSyncPreviousHarvestYear.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsSyncPreviousHarvestYear {
            get {
                return base.GetValue<Nullable<short>>(IsSyncPreviousHarvestYearProperty);
            }
            set {
                base.SetValue<Nullable<short>>(IsSyncPreviousHarvestYearProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// IsSyncCurrentHarvestYear.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsSyncCurrentHarvestYear {
            get {
                return base.GetValue<Nullable<short>>(IsSyncCurrentHarvestYearProperty);
            }
            set {
                base.SetValue<Nullable<short>>(IsSyncCurrentHarvestYearProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// IsSyncNextHarvestYear.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsSyncNextHarvestYear {
            get {
                return base.GetValue<Nullable<short>>(IsSyncNextHarvestYearProperty);
            }
            set {
                base.SetValue<Nullable<short>>(IsSyncNextHarvestYearProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// EnableActionDateFilter.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> EnableActionDateFilter {
            get {
                return base.GetValue<Nullable<short>>(EnableActionDateFilterProperty);
            }
            set {
                base.SetValue<Nullable<short>>(EnableActionDateFilterProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// StartingActionFilterDate.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<DateTime> StartingActionFilterDate {
            get {
                return base.GetValue<Nullable<DateTime>>(StartingActionFilterDateProperty);
            }
            set {
                base.SetValue<Nullable<DateTime>>(StartingActionFilterDateProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// EndingActionFilterDate.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<DateTime> EndingActionFilterDate {
            get {
                return base.GetValue<Nullable<DateTime>>(EndingActionFilterDateProperty);
            }
            set {
                base.SetValue<Nullable<DateTime>>(EndingActionFilterDateProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique ExecutionMode.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public TaskPVExecutionMode ExecutionMode {
            get {
                return base.GetValue<TaskPVExecutionMode>(ExecutionModeProperty);
            }
            set {
                base.SetValue<TaskPVExecutionMode>(ExecutionModeProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// SyncOnOrganismMobilityModeChanged.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> SyncOnOrganismMobilityModeChanged {
            get {
                return base.GetValue<Nullable<short>>(SyncOnOrganismMobilityModeChangedProperty);
            }
            set {
                base.SetValue<Nullable<short>>(SyncOnOrganismMobilityModeChangedProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// FarmGroupThreshold.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> FarmGroupThreshold {
            get {
                return base.GetValue<Nullable<short>>(FarmGroupThresholdProperty);
            }
            set {
                base.SetValue<Nullable<short>>(FarmGroupThresholdProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// SyncBasketFarmGroupIds.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<Guid> SyncBasketFarmGroupIds {
            get {
                return base.GetValue<IList<Guid>>(SyncBasketFarmGroupIdsProperty);
            }
            set {
                base.SetValue<IList<Guid>>(SyncBasketFarmGroupIdsProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// OldSyncBasketFarmGroupIds.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public IList<Guid> OldSyncBasketFarmGroupIds {
            get {
                return base.GetValue<IList<Guid>>(OldSyncBasketFarmGroupIdsProperty);
            }
            set {
                base.SetValue<IList<Guid>>(OldSyncBasketFarmGroupIdsProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique SyncDaysLeft.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> SyncDaysLeft {
            get {
                return base.GetValue<Nullable<short>>(SyncDaysLeftProperty);
            }
            set {
                base.SetValue<Nullable<short>>(SyncDaysLeftProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// CancelCountLeft.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> CancelCountLeft {
            get {
                return base.GetValue<Nullable<short>>(CancelCountLeftProperty);
            }
            set {
                base.SetValue<Nullable<short>>(CancelCountLeftProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// LastCheckedDate.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<DateTime> LastCheckedDate {
            get {
                return base.GetValue<Nullable<DateTime>>(LastCheckedDateProperty);
            }
            set {
                base.SetValue<Nullable<DateTime>>(LastCheckedDateProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// LastFinishedDate.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<DateTime> LastFinishedDate {
            get {
                return base.GetValue<Nullable<DateTime>>(LastFinishedDateProperty);
            }
            set {
                base.SetValue<Nullable<DateTime>>(LastFinishedDateProperty, value);
            }
        }
        
        /// <summary>
        /// Obtient ou définit la propriété de valeur gérée automatique
        /// IsRealizedActionReadonly.
        /// </summary>
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<bool> IsRealizedActionReadonly {
            get {
                return base.GetValue<Nullable<bool>>(IsRealizedActionReadonlyProperty);
            }
            set {
                base.SetValue<Nullable<bool>>(IsRealizedActionReadonlyProperty, value);
            }
        }
    }
}
