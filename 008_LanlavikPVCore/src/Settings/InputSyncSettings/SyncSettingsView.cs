using System;
using System.Collections.Generic;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.ComponentModel;
using System.Data;
using Lanlavik.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.BusinessFilter;

namespace Lanlavik.PV.Core.Settings.InputSyncSettings
{
    public class SyncSettingsView : SettingsBaseView<SyncSettings>
    {
        #region field automatically generated (3)

        /// <summary>Identifies the <see cref="SyncOnLogOn"/> dependency property.</summary>
        public static readonly ViewValueProperty<SyncSettingsView, bool> SyncOnLogOnProperty = new ViewValueProperty<SyncSettingsView, bool>("SyncOnLogOn", false);
        /// <summary>Identifies the <see cref="SyncOnLogOut"/> dependency property.</summary>
        public static readonly ViewValueProperty<SyncSettingsView, bool> SyncOnLogOutProperty = new ViewValueProperty<SyncSettingsView, bool>("SyncOnLogOut", false);

        #endregion field automatically generated (3)

        #region Properties automatically generated (6)

        public bool SyncOnLogOn
        {
            get
            {
                return base.GetValue<bool>(SyncOnLogOnProperty);
            }
            set
            {
                base.SetValue(SyncOnLogOnProperty, value);
            }
        }

        public bool SyncOnLogOut
        {
            get
            {
                return base.GetValue<bool>(SyncOnLogOutProperty);
            }
            set
            {
                base.SetValue(SyncOnLogOutProperty, value);
            }
        }

        #endregion Properties automatically generated (6)

        #region class automatically generated (35)
        #region Entities automatically generated (3)

        /// <summary>Describes the entity instance property for .</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView> SyncSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView>();

        #endregion Entities automatically generated (3)

        #region Entity properties automatically generated (32)

        /// <summary>Describes the thirdid property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Guid> ThirdIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Guid>("ThirdId");

        /// <summary>Describes the issyncpreviousharvestyear property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>> IsSyncPreviousHarvestYearProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>>("IsSyncPreviousHarvestYear");

        /// <summary>Describes the issynccurrentharvestyear property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>> IsSyncCurrentHarvestYearProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>>("IsSyncCurrentHarvestYear");

        /// <summary>Describes the issyncnextharvestyear property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>> IsSyncNextHarvestYearProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>>("IsSyncNextHarvestYear");

        /// <summary>Describes the enableactiondatefilter property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>> EnableActionDateFilterProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>>("EnableActionDateFilter");

        /// <summary>Describes the startingactionfilterdate property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<System.DateTime>> StartingActionFilterDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<System.DateTime>>("StartingActionFilterDate");

        /// <summary>Describes the endingactionfilterdate property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<System.DateTime>> EndingActionFilterDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<System.DateTime>>("EndingActionFilterDate");

        /// <summary>Describes the executionmode property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, Lanlavik.PV.Common.TaskPVExecutionMode> ExecutionModeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, Lanlavik.PV.Common.TaskPVExecutionMode>("ExecutionMode");

        /// <summary>Describes the synconorganismmobilitymodechanged property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>> SyncOnOrganismMobilityModeChangedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>>("SyncOnOrganismMobilityModeChanged");

        /// <summary>Describes the farmgroupthreshold property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>> FarmGroupThresholdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>>("FarmGroupThreshold");

        /// <summary>Describes the syncbasketfarmgroupids property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Guid> SyncBasketFarmGroupIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Guid>("SyncBasketFarmGroupIds");

        /// <summary>Describes the oldsyncbasketfarmgroupids property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Guid> OldSyncBasketFarmGroupIdsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Guid>("OldSyncBasketFarmGroupIds");

        /// <summary>Describes the syncdaysleft property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>> SyncDaysLeftProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>>("SyncDaysLeft");

        /// <summary>Describes the cancelcountleft property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>> CancelCountLeftProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<short>>("CancelCountLeft");

        /// <summary>Describes the lastchecked property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<System.DateTime>> LastCheckedDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<System.DateTime>>("LastCheckedDate");

        /// <summary>Describes the lastfinished property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<System.DateTime>> LastFinishedDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<System.DateTime>>("LastFinishedDate");

        /// <summary>Describes the isrealizedactionreadonly property.</summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<bool>> IsRealizedActionReadonlyProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.SyncSettings, SyncSettingsView, System.Nullable<bool>>("IsRealizedActionReadonly");

        /// <summary>Gets the value for thirdid.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ThirdId
        {
            get
            {
                return this.GetValue<System.Guid>(ThirdIdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(ThirdIdProperty, value);
            }
        }

        /// <summary>Gets the value for issyncpreviousharvestyear.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsSyncPreviousHarvestYear
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(IsSyncPreviousHarvestYearProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(IsSyncPreviousHarvestYearProperty, value);
            }
        }

        /// <summary>Gets the value for issynccurrentharvestyear.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsSyncCurrentHarvestYear
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(IsSyncCurrentHarvestYearProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(IsSyncCurrentHarvestYearProperty, value);
            }
        }

        /// <summary>Gets the value for issyncnextharvestyear.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsSyncNextHarvestYear
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(IsSyncNextHarvestYearProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(IsSyncNextHarvestYearProperty, value);
            }
        }

        /// <summary>Gets the value for enableactiondatefilter.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> EnableActionDateFilter
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(EnableActionDateFilterProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(EnableActionDateFilterProperty, value);
            }
        }

        /// <summary>Gets the value for startingactionfilterdate.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> StartingActionFilterDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(StartingActionFilterDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(StartingActionFilterDateProperty, value);
            }
        }

        /// <summary>Gets the value for endingactionfilterdate.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> EndingActionFilterDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(EndingActionFilterDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(EndingActionFilterDateProperty, value);
            }
        }

        /// <summary>Gets the value for executionmode.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.TaskPVExecutionMode ExecutionMode
        {
            get
            {
                return this.GetValue<Lanlavik.PV.Common.TaskPVExecutionMode>(ExecutionModeProperty);
            }
            set
            {
                this.SetValue<Lanlavik.PV.Common.TaskPVExecutionMode>(ExecutionModeProperty, value);
            }
        }

        /// <summary>Gets the value for synconorganismmobilitymodechanged.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> SyncOnOrganismMobilityModeChanged
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(SyncOnOrganismMobilityModeChangedProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(SyncOnOrganismMobilityModeChangedProperty, value);
            }
        }

        /// <summary>Gets the value for farmgroupthreshold.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> FarmGroupThreshold
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(FarmGroupThresholdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(FarmGroupThresholdProperty, value);
            }
        }

        /// <summary>Gets the value for syncbasketfarmgroupids.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> SyncBasketFarmGroupIds
        {
            get
            {
                return this.GetValue<System.Collections.Generic.IList<System.Guid>>(SyncBasketFarmGroupIdsProperty);
            }
            set
            {
                this.SetValue<System.Collections.Generic.IList<System.Guid>>(SyncBasketFarmGroupIdsProperty, value);
            }
        }

        /// <summary>Gets the value for oldsyncbasketfarmgroupids.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> OldSyncBasketFarmGroupIds
        {
            get
            {
                return this.GetValue<System.Collections.Generic.IList<System.Guid>>(OldSyncBasketFarmGroupIdsProperty);
            }
            set
            {
                this.SetValue<System.Collections.Generic.IList<System.Guid>>(OldSyncBasketFarmGroupIdsProperty, value);
            }
        }

        /// <summary>Gets the value for syncdaysleft.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> SyncDaysLeft
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(SyncDaysLeftProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(SyncDaysLeftProperty, value);
            }
        }

        /// <summary>Gets the value for cancelcountleft.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> CancelCountLeft
        {
            get
            {
                return this.GetValue<System.Nullable<short>>(CancelCountLeftProperty);
            }
            set
            {
                this.SetValue<System.Nullable<short>>(CancelCountLeftProperty, value);
            }
        }

        /// <summary>Gets the value for lastchecked.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> LastCheckedDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(LastCheckedDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(LastCheckedDateProperty, value);
            }
        }

        /// <summary>Gets the value for lastfinished.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> LastFinishedDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(LastFinishedDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(LastFinishedDateProperty, value);
            }
        }

        /// <summary>Gets the value for isrealizedactionreadonly.</summary>
        /// <returns>The value for the property.</returns>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsRealizedActionReadonly
        {
            get
            {
                return this.GetValue<System.Nullable<bool>>(IsRealizedActionReadonlyProperty);
            }
            set
            {
                this.SetValue<System.Nullable<bool>>(IsRealizedActionReadonlyProperty, value);
            }
        }

        #endregion Entity properties automatically generated (32)
        #endregion class automatically generated (35)

        static SyncSettingsView()
        {
            SyncSettingsViewInstance.Validating += SyncSettingsViewInstance_Validating;
        }

        public SyncSettingsView()
        {
        }

        /// <summary>
        /// Additional business validation
        /// </summary>
        private static void SyncSettingsViewInstance_Validating(object sender, Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<SyncSettings, SyncSettingsView> e)
        {
            if (e.EntityView.UpdatingEntity.IsSyncCurrentHarvestYear == 0 && e.EntityView.UpdatingEntity.IsSyncNextHarvestYear == 0 && e.EntityView.UpdatingEntity.IsSyncPreviousHarvestYear == 0)
            {
                e.BusinessResult.EntitiesRef[e.EntityView.UpdatedEntity].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Settings.Message.SyncDeviceSettingsHarvestYearWarning");
            }
            else
            {
                //Gets the harvestyear
                var harvestYear = e.EntityView.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(PVContextManager.DefaultFilterSettings.HarvestYearId);

                //Checks that choice of synchronization is consistent with list of available harvest years
                if (harvestYear != null)
                {
                    if (e.EntityView.UpdatingEntity.IsSyncCurrentHarvestYear == 0
                    && !(e.EntityView.UpdatingEntity.IsSyncPreviousHarvestYear == 1 && (e.EntityView.Module as InputSyncSettingsModule).IsHarvestYearExist((short)(harvestYear.YearId - 1)))
                    && !(e.EntityView.UpdatingEntity.IsSyncNextHarvestYear == 1 && (e.EntityView.Module as InputSyncSettingsModule).IsHarvestYearExist((short)(harvestYear.YearId + 1))))
                    {
                        e.BusinessResult.EntitiesRef[e.EntityView.UpdatedEntity].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Settings.Message.SyncDeviceSettingsHarvestYearWarning");
                    }
                }
                else
                {
                    e.BusinessResult.EntitiesRef[e.EntityView.UpdatedEntity].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Warning, "Core.Settings.Message.SyncDeviceSettingsHarvestYearWarning");
                }
            }

            e.Handled = e.BusinessResult.HasViolations();
        }

    }
}
