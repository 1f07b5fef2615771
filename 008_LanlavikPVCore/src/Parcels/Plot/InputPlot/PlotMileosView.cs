using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.ComponentModel;
using Lanlavik.Resources;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows;
using Lanlavik.PV.Engine.Mileos;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot {
    /// <summary>
    /// Permet de manipuler l'entité <see cref="PlotMileos">PlotMileos</see>. Cette classe bénéficie du support complet de commande annuler/refaire (Undo/Redo) et du support des indications de modification dans l'interface graphique.
    /// </summary>
    public class PlotMileosView : EntityViewBase<PlotMileos> {
        public static readonly ViewBase<PlotMileos>.ViewCommandProperty<PlotMileosView> VerifyCommandProperty =
            new ViewBase<PlotMileos>.ViewCommandProperty<PlotMileosView>(
                "VerifyCommand",
                VerifyCommandProperty_Execute,
                VerifyCommandProperty_CanExecute);

        public static readonly ViewBase<PlotMileos>.ViewValueProperty<PlotMileosView, string> MileosMessageProperty =
            new ViewBase<PlotMileos>.ViewValueProperty<PlotMileosView, string>("MileosMessage");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotMileos, PlotMileosView> PlotMileosViewInstance =
            new EntityInstanceProperty<PlotMileos, PlotMileosView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, DateTime?> Raising30PercentDateProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, DateTime?>("Raising30PercentDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, DateTime?> ActiveGrowthDateProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, DateTime?>("ActiveGrowthDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, DateTime?> StabilizedGrowthDateProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, DateTime?>("StabilizedGrowthDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, DateTime?> HaulmSenescenceDateProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, DateTime?>("HaulmSenescenceDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, DateTime?> HaulmStrippingDateProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, DateTime?>("HaulmStrippingDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, string> WeatherStationConstructorProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, string>("WeatherStationConstructor");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, string> StationConstructorCodeProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, string>("StationConstructorCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, int?> MileosPlotIdProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, int?>("MileosPlotId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, DateTime?> ObservationDateProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, DateTime?>("ObservationDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PlotMileos, PlotMileosView, PlotMileosRainCorrection, PlotMileosRainCorrectionView> RainCorrectionsProperty =
            new EntityListProperty<PlotMileos, PlotMileosView, PlotMileosRainCorrection, PlotMileosRainCorrectionView>("RainCorrections");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileos, PlotMileosView, Guid?> MileosTechnicianIdProperty =
            new EntityValueProperty<PlotMileos, PlotMileosView, Guid?>("MileosTechnicianId");

        static PlotMileosView() {
            StationConstructorCodeProperty.MaxLength = 40;
            WeatherStationConstructorProperty.MaxLength = 40;
        }

        /// <summary>
        /// Commande de vérification de l'existence du boitier.
        /// </summary>
        [DependOn(nameof(WeatherStationConstructor))]
        [DependOn(nameof(StationConstructorCode))]
        public ViewCommand VerifyCommand => GetValue(VerifyCommandProperty);

        private static void VerifyCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PlotMileosView> e) {
            if (string.IsNullOrEmpty(e.EntityView.WeatherStationConstructor) || string.IsNullOrEmpty(e.EntityView.StationConstructorCode)) {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        private static void VerifyCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotMileosView> e) {
            var result = e.EntityView.Module.InstanceOf<IMileosManagerService>()
                .CheckWeatherStationExists(e.EntityView.WeatherStationConstructor, e.EntityView.StationConstructorCode);

            if (!e.EntityView.CheckBusinessResult(result))
                return;

            if (result.Value) {
                DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Mileos.Message.DeviceExist"));
            }
            else {
                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Mileos.Message.DeviceNotExist"));
            }
        }

        /// <summary>
        /// Get ou Set la propriété MileosMessage qui contient le message de retour de la fonction de vérification Mileos.
        /// </summary>
        public string MileosMessage {
            get => GetValue(MileosMessageProperty);
            set => SetValue(MileosMessageProperty, value);
        }
        public static RightType DatasRightType => FunctionManager.Instance.GetFunction("304").RightType;

        public RightType RainCorrectionsRightType {
            get => Module.States.IsActive(CommonStates.GroupedInputState) ? RightType.Hidden : RightType.Enabled;
        }

        [DependOn(nameof(MileosMessage))]
        public RightType MileosMessageRightType {
            get => !string.IsNullOrEmpty(MileosMessage) ? RightType.ReadOnly : RightType.Hidden;
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? Raising30PercentDate {
            get => GetValue(Raising30PercentDateProperty);
            set => SetValue(Raising30PercentDateProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? ActiveGrowthDate {
            get => GetValue(ActiveGrowthDateProperty);
            set => SetValue(ActiveGrowthDateProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? StabilizedGrowthDate {
            get => GetValue(StabilizedGrowthDateProperty);
            set => SetValue(StabilizedGrowthDateProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? HaulmSenescenceDate {
            get => GetValue(HaulmSenescenceDateProperty);
            set => SetValue(HaulmSenescenceDateProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? HaulmStrippingDate {
            get => GetValue(HaulmStrippingDateProperty);
            set => SetValue(HaulmStrippingDateProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string WeatherStationConstructor {
            get => GetValue(WeatherStationConstructorProperty);
            set => SetValue(WeatherStationConstructorProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string StationConstructorCode {
            get => GetValue(StationConstructorCodeProperty);
            set => SetValue(StationConstructorCodeProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MileosPlotId {
            get => GetValue(MileosPlotIdProperty);
            set => SetValue(MileosPlotIdProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? ObservationDate {
            get => GetValue(ObservationDateProperty);
            set => SetValue(ObservationDateProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<PlotMileosRainCorrectionView> RainCorrections => GetValue(RainCorrectionsProperty);

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? MileosTechnicianId {
            get => GetValue(MileosTechnicianIdProperty);
            set => SetValue(MileosTechnicianIdProperty, value);
        }
	}

	/// <summary>
	/// Permet de manipuler l'entité <see cref="PlotMileosRainCorrection">PlotMileosRainCorrection</see>. Cette classe bénéficie du support complet de commande annuler/refaire (Undo/Redo) et du support des indications de modification dans l'interface graphique.
	/// </summary>
	public class PlotMileosRainCorrectionView : EntityViewBase<PlotMileosRainCorrection>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotMileosRainCorrection, PlotMileosRainCorrectionView> PlotMileosRainCorrectionViewInstance =
            new EntityInstanceProperty<PlotMileosRainCorrection, PlotMileosRainCorrectionView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileosRainCorrection, PlotMileosRainCorrectionView, DateTime?> DateProperty =
            new EntityValueProperty<PlotMileosRainCorrection, PlotMileosRainCorrectionView, DateTime?>("Date");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileosRainCorrection, PlotMileosRainCorrectionView, decimal?> BeforeTreatmentProperty =
            new EntityValueProperty<PlotMileosRainCorrection, PlotMileosRainCorrectionView, decimal?>("BeforeTreatment");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotMileosRainCorrection, PlotMileosRainCorrectionView, decimal?> AfterTreatmentProperty =
            new EntityValueProperty<PlotMileosRainCorrection, PlotMileosRainCorrectionView, decimal?>("AfterTreatment");

        static PlotMileosRainCorrectionView()
        {
            PlotMileosRainCorrectionViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<PlotMileosRainCorrection, PlotMileosRainCorrectionView>>(PlotMileosRainCorrectionViewInstance_SetDefaultValues);
            PlotMileosRainCorrectionViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<PlotMileosRainCorrection, PlotMileosRainCorrectionView>>(PlotMileosRainCorrectionViewInstance_Validating);
            BeforeTreatmentProperty.Changing += BeforeTreatmentProperty_Changing;
            AfterTreatmentProperty.Changing += AfterTreatmentProperty_Changing;
        }

        private static void BeforeTreatmentProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotMileosRainCorrection, PlotMileosRainCorrectionView, decimal?> e) {
            CheckRainValue(e, nameof(BeforeTreatment));
        }

        private static void AfterTreatmentProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotMileosRainCorrection, PlotMileosRainCorrectionView, decimal?> e) {
            CheckRainValue(e, nameof(AfterTreatment));
        }

        private static void CheckRainValue(UpdatablePropertyChangingEventArgs<PlotMileosRainCorrection, PlotMileosRainCorrectionView, decimal?> e, string valueProperty) {
            if (e.ProposedValue.HasValue) {
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, 0, 150, e.EntityView, valueProperty, e.BusinessResult);
            }
        }

        private static void PlotMileosRainCorrectionViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PlotMileosRainCorrection, PlotMileosRainCorrectionView> e) {
            var view = e.EntityView.ParentView as PlotMileosView;
            e.BusinessResult.Merge(PlotRule.CheckPlotMileosRainCorrection(view.UpdatingEntity.RainCorrections, view.RainCorrections.IndexOf(e.EntityView)));
        }

        private static void PlotMileosRainCorrectionViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PlotMileosRainCorrection, PlotMileosRainCorrectionView> e) {
            PlotRule.InitializePlotMileosRainCorrection(e.NewEntity);
            e.IsRecordable = true;
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DateTime? Date {
            get => GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? BeforeTreatment {
            get => GetValue(BeforeTreatmentProperty);
            set => SetValue(BeforeTreatmentProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? AfterTreatment {
            get => GetValue(AfterTreatmentProperty);
            set => SetValue(AfterTreatmentProperty, value);
        }
    }
}
