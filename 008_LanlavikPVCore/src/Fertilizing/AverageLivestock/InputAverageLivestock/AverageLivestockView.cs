using System;
using System.CodeDom.Compiler;
using System.Text;
using System.Windows.Media;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.Data;
using AverageLivestockEntity = Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock;
using AverageLivestockFertilizerEntity = Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestockFertilizer;
using FortnightMeadowPresenceEntity = Lanlavik.PV.Common.Fertilizing.AverageLivestock.FortnightMeadowPresence;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock.InputAverageLivestock {
    /// <summary>
    /// Vue 'AverageLivestock'.
    /// </summary>
    public class AverageLivestockView : EntityViewBase<AverageLivestockEntity> {
        #region Propriétés
        [DependOnAttribute("AnimalCategoryId")]
        public String Name { get; set; }

        [DependOnAttribute("AnimalCategoryId")]
        public Int32 AnimalCategoryKindId { get; set; }

        [DependOnAttribute("AnimalCategoryId")]
        public String LivestockKind { get; set; }

        [DependOnAttribute("AnimalCategoryId")]
        public Int32 LivestockKindId { get; set; }

        [DependOnAttribute("AnimalCategoryId")]
        [DependOnAttribute("Quantity")]
        public Nullable<Decimal> LivestockUnit { get; set; }

        [DependOnAttribute("AnimalCategoryId")]
        public ImageSource ImageSource { get; set; }

        [DependOnAttribute("N")]
        [DependOnAttribute("Quantity")]
        public Decimal NTotal { get { Decimal quantity = (Quantity.HasValue ? Quantity.Value : 0); return (N.HasValue ? N.Value : 0) * quantity; } }

        [DependOnAttribute("N")]
        [DependOnAttribute("Quantity")]
        [DependOnAttribute("AttendanceTime")]
        public Decimal NFarm { get { Decimal quantity = (Quantity.GetValueOrDefault()); Decimal n =(N.GetValueOrDefault()); Decimal attendanceTime = (AttendanceTime.GetValueOrDefault()); return (n * quantity) * (attendanceTime / 12); } }

        [DependOnAttribute("AnimalCategoryId")]
        public Rights.RightType AttendanceTimeRightType {
            get {
                if (LivestockKindId == 4) {
                    return Rights.RightType.Locked;
                } else {
                    return Rights.RightType.Editable;
                }
            }
        }

        [DependOnAttribute("AnimalCategoryId")]
        public Rights.RightType IsLockedRightType {
            get {
                if (IsLocked.HasValue && IsLocked.Value == 0) {
                    return Rights.RightType.Editable;
                } else {
                    return Rights.RightType.Locked;
                }
            }
        }

        [DependOnAttribute("AnimalCategoryId")]
        public Rights.RightType IsUsedRightType {
            get {
                if (IsNManageableUsed.HasValue && IsNManageableUsed.Value == 1) {
                    return Rights.RightType.Editable;
                } else {
                    return Rights.RightType.Hidden;

                }
            }
        }

        [DependOnAttribute("AnimalCategoryId")]
        public Rights.RightType IsLockedAndIsUsedRightType {
            get {
                if (IsNManageableUsed.HasValue && IsNManageableUsed.Value == 1) {
                    if (IsLocked.HasValue && IsLocked.Value == 0) {
                        return Rights.RightType.Editable;
                    } else {
                        return Rights.RightType.Locked;
                    }
                } else {
                    return Rights.RightType.Hidden;
                }
            }
        }
        #endregion

        #region Propriétés calculées
        [DependOnAttribute("AverageLivestockFertilizers[AnyItems].Distribution")]
        public Decimal DistributionSum {
            get {
                Decimal total = new Decimal();
                foreach (AverageLivestockFertilizerView averageLivestockFertilizer in AverageLivestockFertilizers) {
                    total += averageLivestockFertilizer.Distribution.HasValue ? averageLivestockFertilizer.Distribution.Value : Decimal.Zero;
                }

                return total;
            }
        }

        [DependOnAttribute("AverageLivestockFertilizers[AnyItems].ProducedQuantity")]
        public Decimal ProducedQuantitySum {
            get {
                Decimal total = new Decimal();
                foreach (AverageLivestockFertilizerView averageLivestockFertilizer in AverageLivestockFertilizers) {
                    total += averageLivestockFertilizer.ProducedQuantity;
                }

                return total;
            }
        }

        [DependOnAttribute("N")]
        [DependOnAttribute("NManageable")]
        [DependOnAttribute("Quantity")]
        [DependOnAttribute("BuildingPresence")]
        [DependOnAttribute("AttendanceTime")]
        public Decimal AnnualNManageable {
            get {
                Decimal buildingPresence = BuildingPresence.GetValueOrDefault();
                Decimal quantity = Quantity.GetValueOrDefault();

                if (IsNManageableUsed.HasValue) {
                    if (IsNManageableUsed.Value == 1) {
                        if (NManageable.HasValue) {
                            if (NManageable.Value > Decimal.Zero) {
                                return (quantity * NManageable.Value * buildingPresence) / 12;
                            }
                        }
                    }
                }

                return (quantity * N.GetValueOrDefault() * buildingPresence) / 12;
            }
        }

        [DependOnAttribute("N")]
        [DependOnAttribute("NManageable")]
        [DependOnAttribute("Quantity")]
        [DependOnAttribute("BuildingPresence")]
        [DependOnAttribute("AttendanceTime")]
        public Decimal AnnualNNotManageable => NFarm - AnnualNManageable;

        [DependOnAttribute("P")]
        [DependOnAttribute("Quantity")]
        [DependOnAttribute("AttendanceTime")]
        public Decimal PFarm { get { Decimal quantity = (Quantity.GetValueOrDefault()); Decimal p = (P.GetValueOrDefault()); Decimal attendanceTime = (AttendanceTime.GetValueOrDefault()); return (p * quantity) * (attendanceTime / 12); } }

        [DependOnAttribute("P")]
        [DependOnAttribute("Quantity")]
        [DependOnAttribute("BuildingPresence")]
        [DependOnAttribute("AttendanceTime")]
        public Decimal AnnualPManageable {
            get {
                Decimal buildingPresence = BuildingPresence == null ? 0 : (Decimal)BuildingPresence;
                Decimal attendanceTime = AttendanceTime == null ? 0 : (Decimal)AttendanceTime;
                return attendanceTime > 0 ? PFarm * buildingPresence / attendanceTime : 0;
            }
        }

        [DependOnAttribute("P")]
        [DependOnAttribute("Quantity")]
        [DependOnAttribute("BuildingPresence")]
        [DependOnAttribute("AttendanceTime")]
        public Decimal AnnualPNotManageable => PFarm - AnnualPManageable;

        #endregion

        #region Animal control
        [DependOnAttribute("FortnightMeadowPresences[AnyItems].CourseTime")]
        public Decimal CourseTimeMonthCount => AverageLivestockRule.ComputeCourseTimeMonth(UpdatingEntity);

        [DependOnAttribute("FortnightMeadowPresences[AnyItems].DailyDurationMeadowPresence")]
        public Decimal MeadowPresenceMonthCount => AverageLivestockRule.ComputeMeadowPresenceMonth(UpdatingEntity);

        [DependOnAttribute("FortnightMeadowPresences[AnyItems].DailyDurationBarnPresence")]
        public Decimal BarnPresenceMonthCount => AverageLivestockRule.ComputeBarnPresenceMonth(UpdatingEntity);

        [DependOnAttribute("FortnightMeadowPresences[AnyItems].DailyDurationMeadowPresence")]
        [DependOnAttribute("FortnightMeadowPresences[AnyItems].DailyDurationBarnPresence")]
        public Decimal FarmPresenceMonthCount => BarnPresenceMonthCount + MeadowPresenceMonthCount;

        #endregion

        [DependOnAttribute("FarmId")]
        public Rights.RightType CanAddAverageLivestockFertilizer => GuidHelper.IsNullOrEmpty(FarmId) ? Rights.RightType.Locked : Rights.RightType.Editable;

        #region absent data
        [DependOnAttribute("AbsentUGB")]
        [DependOnAttribute("AbsentDay")]
        public Decimal? AbsentsPerYear => AbsentUGB * AbsentDay / 365;

        [DependOnAttribute("AbsentUGB")]
        [DependOnAttribute("AbsentDay")]
        public String ToolTipAbsents => (AbsentUGB.HasValue && AbsentDay.HasValue) ? Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.AverageLivestock.InputAverageLivestockForm.ToolTipAbsentsValue", AbsentUGB.Value.ToString("0.###"), AbsentDay.Value.ToString("0.##")) : Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.AverageLivestock.InputAverageLivestockForm.ToolTipAbsentsEmpty");
        #endregion

        #region Propriétés de l'entité
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<AverageLivestockEntity, AverageLivestockView> AverageLivestockViewInstance = new EntityInstanceProperty<AverageLivestockEntity, AverageLivestockView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Guid> IdProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Guid> AnimalCategoryIdProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Guid>("AnimalCategoryId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Guid> HarvestYearIdProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Guid>("HarvestYearId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Guid> FarmIdProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Guid>("FarmId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> QuantityProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("Quantity");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> BuildingPresenceProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("BuildingPresence");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> MeadowPresenceProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("MeadowPresence");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> AttendanceTimeProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("AttendanceTime");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> NProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("N");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> NManageableProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("NManageable");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> PProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("P");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> KProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("K");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int16>> IsNManageableUsedProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int16>>("IsNManageableUsed");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int16>> IsLockedProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int16>>("IsLocked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<AverageLivestockEntity, AverageLivestockView, AverageLivestockFertilizerEntity, AverageLivestockFertilizerView> AverageLivestockFertilizersProperty = new EntityListProperty<AverageLivestockEntity, AverageLivestockView, AverageLivestockFertilizerEntity, AverageLivestockFertilizerView>("AverageLivestockFertilizers");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<AverageLivestockEntity, AverageLivestockView, FortnightMeadowPresenceEntity, FortnightMeadowPresenceView> FortnightMeadowPresencesProperty = new EntityListProperty<AverageLivestockEntity, AverageLivestockView, FortnightMeadowPresenceEntity, FortnightMeadowPresenceView>("FortnightMeadowPresences");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> CourseTimeProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("CourseTime");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int32>> MilkProductionProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int32>>("MilkProduction");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> TotalConcentrateProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("TotalConcentrate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int16>> PotatoOrBeetFodderProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int16>>("PotatoOrBeetFodder");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int16>> FreeStallProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int16>>("FreeStall");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, FertilizerProductionKind> FertilizerProductionProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, FertilizerProductionKind>("FertilizerProduction");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> AbsentUGBProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("AbsentUGB");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> CourseTimeDayProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("CourseTimeDay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> MeadowPresenceDayProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("MeadowPresenceDay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> MeadowPresenceHourProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("MeadowPresenceHour");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int32>> AverageDailyGainProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int32>>("AverageDailyGain");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int32>> LiveWeightProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Int32>>("LiveWeight");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> AbsentDayProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("AbsentDay");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> CourseTimeNumberProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("CourseTimeNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> MeadowPresenceNumberProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("MeadowPresenceNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> CustomFodderConsumptionProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("CustomFodderConsumption");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> SummeringNumberProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("SummeringNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> SummeringDaysProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("SummeringDays");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> SummeringConcentrateProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("SummeringConcentrate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>> GrassConsumptionProperty = new EntityValueProperty<AverageLivestockEntity, AverageLivestockView, Nullable<Decimal>>("GrassConsumption");

        static AverageLivestockView() {
            AverageDailyGainProperty.MaxValue = 999999;
            LiveWeightProperty.MaxValue = 9999;
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid AnimalCategoryId {
            get { return GetValue<Guid>(AnimalCategoryIdProperty); }
            set { SetValue<Guid>(AnimalCategoryIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid HarvestYearId {
            get { return GetValue<Guid>(HarvestYearIdProperty); }
            set { SetValue<Guid>(HarvestYearIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FarmId {
            get { return GetValue<Guid>(FarmIdProperty); }
            set { SetValue<Guid>(FarmIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> Quantity {
            get { return GetValue<Nullable<Decimal>>(QuantityProperty); }
            set { SetValue<Nullable<Decimal>>(QuantityProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> BuildingPresence {
            get { return GetValue<Nullable<Decimal>>(BuildingPresenceProperty); }
            set { SetValue<Nullable<Decimal>>(BuildingPresenceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> MeadowPresence {
            get { return GetValue<Nullable<Decimal>>(MeadowPresenceProperty); }
            set { SetValue<Nullable<Decimal>>(MeadowPresenceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> AttendanceTime {
            get { return GetValue<Nullable<Decimal>>(AttendanceTimeProperty); }
            set { SetValue<Nullable<Decimal>>(AttendanceTimeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> N {
            get { return GetValue<Nullable<Decimal>>(NProperty); }
            set { SetValue<Nullable<Decimal>>(NProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> NManageable {
            get { return GetValue<Nullable<Decimal>>(NManageableProperty); }
            set { SetValue<Nullable<Decimal>>(NManageableProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> P {
            get { return GetValue<Nullable<Decimal>>(PProperty); }
            set { SetValue<Nullable<Decimal>>(PProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> K {
            get { return GetValue<Nullable<Decimal>>(KProperty); }
            set { SetValue<Nullable<Decimal>>(KProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Int16> IsNManageableUsed {
            get { return GetValue<Nullable<Int16>>(IsNManageableUsedProperty); }
            set { SetValue<Nullable<Int16>>(IsNManageableUsedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Int16> IsLocked {
            get { return GetValue<Nullable<Int16>>(IsLockedProperty); }
            set { SetValue<Nullable<Int16>>(IsLockedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<AverageLivestockFertilizerView> AverageLivestockFertilizers {
            get { return GetValue<ListView<AverageLivestockFertilizerView>>(AverageLivestockFertilizersProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<FortnightMeadowPresenceView> FortnightMeadowPresences {
            get { return GetValue<ListView<FortnightMeadowPresenceView>>(FortnightMeadowPresencesProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> CourseTime {
            get { return GetValue<Nullable<Decimal>>(CourseTimeProperty); }
            set { SetValue<Nullable<Decimal>>(CourseTimeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Int32> MilkProduction {
            get { return GetValue<Nullable<Int32>>(MilkProductionProperty); }
            set { SetValue<Nullable<Int32>>(MilkProductionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> TotalConcentrate {
            get { return GetValue<Nullable<Decimal>>(TotalConcentrateProperty); }
            set { SetValue<Nullable<Decimal>>(TotalConcentrateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Int16> PotatoOrBeetFodder {
            get { return GetValue<Nullable<Int16>>(PotatoOrBeetFodderProperty); }
            set { SetValue<Nullable<Int16>>(PotatoOrBeetFodderProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Int16> FreeStall {
            get { return GetValue<Nullable<Int16>>(FreeStallProperty); }
            set { SetValue<Nullable<Int16>>(FreeStallProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FertilizerProductionKind FertilizerProduction {
            get { return GetValue<FertilizerProductionKind>(FertilizerProductionProperty); }
            set { SetValue<FertilizerProductionKind>(FertilizerProductionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> AbsentUGB {
            get { return GetValue<Nullable<Decimal>>(AbsentUGBProperty); }
            set { SetValue<Nullable<Decimal>>(AbsentUGBProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> CourseTimeDay {
            get { return GetValue<Nullable<Decimal>>(CourseTimeDayProperty); }
            set { SetValue<Nullable<Decimal>>(CourseTimeDayProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> MeadowPresenceDay {
            get { return GetValue<Nullable<Decimal>>(MeadowPresenceDayProperty); }
            set { SetValue<Nullable<Decimal>>(MeadowPresenceDayProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> MeadowPresenceHour {
            get { return GetValue<Nullable<Decimal>>(MeadowPresenceHourProperty); }
            set { SetValue<Nullable<Decimal>>(MeadowPresenceHourProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Int32> AverageDailyGain {
            get { return GetValue<Nullable<Int32>>(AverageDailyGainProperty); }
            set { SetValue<Nullable<Int32>>(AverageDailyGainProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Int32> LiveWeight {
            get { return GetValue<Nullable<Int32>>(LiveWeightProperty); }
            set { SetValue<Nullable<Int32>>(LiveWeightProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> AbsentDay {
            get { return GetValue<Nullable<Decimal>>(AbsentDayProperty); }
            set { SetValue<Nullable<Decimal>>(AbsentDayProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> CourseTimeNumber {
            get { return GetValue<Nullable<Decimal>>(CourseTimeNumberProperty); }
            set { SetValue<Nullable<Decimal>>(CourseTimeNumberProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> MeadowPresenceNumber {
            get { return GetValue<Nullable<Decimal>>(MeadowPresenceNumberProperty); }
            set { SetValue<Nullable<Decimal>>(MeadowPresenceNumberProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> CustomFodderConsumption {
            get { return GetValue<Nullable<Decimal>>(CustomFodderConsumptionProperty); }
            set { SetValue<Nullable<Decimal>>(CustomFodderConsumptionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> SummeringNumber {
            get { return GetValue<Nullable<Decimal>>(SummeringNumberProperty); }
            set { SetValue<Nullable<Decimal>>(SummeringNumberProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> SummeringDays {
            get { return GetValue<Nullable<Decimal>>(SummeringDaysProperty); }
            set { SetValue<Nullable<Decimal>>(SummeringDaysProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> SummeringConcentrate {
            get { return GetValue<Nullable<Decimal>>(SummeringConcentrateProperty); }
            set { SetValue<Nullable<Decimal>>(SummeringConcentrateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<Decimal> GrassConsumption {
            get { return GetValue<Nullable<Decimal>>(GrassConsumptionProperty); }
            set { SetValue<Nullable<Decimal>>(GrassConsumptionProperty, value); }
        }
        #endregion
    }
}
