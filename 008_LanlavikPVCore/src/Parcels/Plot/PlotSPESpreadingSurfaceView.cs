using System;
using Lanlavik.Data;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Common;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>Vue de l'entité {d:Link Lanlavik.PV.Common.Parcels.Plot.PlotSPESpreadingSurface} (Surface d'Epandage)</summary>
    public class PlotSPESpreadingSurfaceView : EntityViewBase<PlotSPESpreadingSurface>, ISPESpreadingSurfaceView
    {
        public static readonly ViewValueProperty<PlotSPESpreadingSurfaceView, decimal?> ConvertedSpreadingSurfaceProperty = new ViewValueProperty<PlotSPESpreadingSurfaceView, decimal?>("ConvertedSpreadingSurface");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView> PlotSPESpreadingSurfaceViewInstance = new EntityInstanceProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, Guid> SPEKindIdProperty = new EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, Guid>("SPEKindId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, decimal?> SpreadingSurfaceProperty = new EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, decimal?>("SpreadingSurface");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, string> SPEKindNameProperty = new EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, string>("SPEKindName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, int?> OrderProperty = new EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, int?>("Order");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, short?> IsManagedProperty = new EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, short?>("IsManaged");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, SpeCalculationOrigin> IsSurfaceCalculatedProperty = new EntityValueProperty<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, SpeCalculationOrigin>("IsSurfaceCalculated");

        public PlotSPESpreadingSurfaceView() : base()
        {
            ConvertedSpreadingSurfaceProperty.Changed += ConvertedSpreadingSurfaceProperty_Changed;
        }
        private void ConvertedSpreadingSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSPESpreadingSurface, PlotSPESpreadingSurfaceView, decimal?> e)
        {
            if (e.EntityView != this) return;
            if (e.PropertyChangeTrigger == Windows.Data.PropertyDescription.PropertyChangeTrigger.UserInterface)
            {
                IsManualModification = true;
            }
            else
            {
                IsManualModification = false;
            }
        }

        #region Getters/Setters
        public string CauseOriginal { get; set; }
        public PlotSurfacesView PlotSurfacesView
        {
            get
            {
                return this.ParentView as PlotSurfacesView;
            }
        }

        [DependOn("SpreadingSurface")]
        [DependOn("PlotSurfacesView.Surface")]
        public decimal ExcludedSurface
        {
            get
            {
                var excludedSurface = default(decimal);

                var plotSurfaceView = this.PlotSurfacesView;

                if (plotSurfaceView != null)
                {
                    // Calcul de la "surface à exclure" obtenu par la différence de la surface de la parcelle avec une surface d'épandage
                    excludedSurface = plotSurfaceView.Surface.GetValueOrDefault() - this.SpreadingSurface.GetValueOrDefault();
                }

                var decimalNumber = GetDecimalNumberSettings();
                return Lanlavik.Math.Round( Lanlavik.Math.RoundKind.Default, excludedSurface, decimalNumber);
            }
        }

        [DependOn("SpreadingSurface")]
        public decimal? RoundedSpreadingSurface
        {
            get
            {
                if (this.SpreadingSurface == null)
                {
                    return null;
                }

                var decimalNumber = GetDecimalNumberSettings();
                return Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Default, this.SpreadingSurface.Value, decimalNumber);
            }
            set
            {
                this.SpreadingSurface = value;
            }
        }

        [DependOn("IsSurfaceCalculated")]
        public string ExcludedSurfaceIconId
        {
            get
            {
                switch (this.IsSurfaceCalculated)
                {
                    case SpeCalculationOrigin.Manual:
                        return null;
                    case SpeCalculationOrigin.Exclusion:
                        return "IconeSurfaceExclue";
                    case SpeCalculationOrigin.PlanSat:
                        return "IconePlanEpandage";
                }

                throw new NotSupportedException();
            }
        }

        [DependOn("IsSurfaceCalculated")]
        public string Causes
        {
            get
            {
                return this.IsSurfaceCalculated == SpeCalculationOrigin.Manual ? string.Empty : this.CauseOriginal;
            }
        }
        #endregion

        #region ConvertedSpreadingSurface
        static PlotSPESpreadingSurfaceView()
        {
            SpreadingSurfaceProperty.MinValue = 0;
        }

        // select First(x=>x.PlotKindId == 1) -> Because only area is shown at SPE level
        private static int GetDecimalNumberSettings()
        {
            var decimalNumber = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == 1).DecimalNumber;
            return decimalNumber;
        }

        [DependOn("SpreadingSurface")]
        [DependOn("PlotSurfacesView.Surface")]
        public decimal? ConvertedExcludedSurface
        {
            get
            {
                var excludedSurface = default(decimal);

                var plotSurfaceView = this.PlotSurfacesView;

                if (plotSurfaceView != null)
                {
                    var plotSurface = plotSurfaceView.ConvertedSurface.HasValue ? plotSurfaceView.ConvertedSurface.Value : decimal.Zero;
                    var speSuface = this.ConvertedSpreadingSurface.HasValue ? this.ConvertedSpreadingSurface.Value : decimal.Zero;

                    // Calcul de la "surface à exclure" obtenu par la différence de la surface de la parcelle avec une surface d'épandage
                    excludedSurface = plotSurface - speSuface;
                }

                var decimalNumber = GetDecimalNumberSettings();
                return Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Default, excludedSurface, decimalNumber);
            }
        }

        [DependOn("SpreadingSurface")]
        public decimal? ConvertedRoundedSpreadingSurface
        {
            get
            {
                var convertedSpreadingSurface = this.ConvertedSpreadingSurface;
                if (convertedSpreadingSurface == null)
                {
                    return null;
                }

                var decimalNumber = GetDecimalNumberSettings();
                return Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Default, convertedSpreadingSurface.Value, decimalNumber);
            }
            set
            {
                SpreadingSurface = PlotSurfacesView.GetDomainSurface(value);
            }
        }

        [DependOn("SpreadingSurface")]
        public decimal? ConvertedSpreadingSurface
        {
            get
            {
                if (PlotSurfacesView == null)
                {
                    return null;
                }

                return PlotSurfacesView.GetConvertedSurface(SpreadingSurface);
            }
            set
            {
                this.SetValue(ConvertedSpreadingSurfaceProperty, value);
                this.BeginEdit();
                SpreadingSurface = PlotSurfacesView.GetDomainSurface(value);
            }
        }

        [DependOn("SpreadingSurface")]
        public decimal? SpreadingSurfaceForGroup
        {
            get
            {
                if (PlotSurfacesView.IsSameSurfaceUnitInGroup.HasValue)
                {
                    if (PlotSurfacesView.IsSameSurfaceUnitInGroup.Value)
                    {
                        return this.ConvertedSpreadingSurface;
                    }
                }

                return SpreadingSurface;
            }
        }

        [DependOn("ExcludedSurface")]
        public decimal? ExcludedSurfaceForGroup
        {
            get
            {
                if (PlotSurfacesView.IsSameSurfaceUnitInGroup.HasValue)
                {
                    if (PlotSurfacesView.IsSameSurfaceUnitInGroup.Value)
                    {
                        return this.ConvertedExcludedSurface;
                    }
                }

                return this.ExcludedSurface;
            }
        }

        public bool IsManualModification { get; set; }
        #endregion

        #region Methods
        public void RefreshSpreadingSurface()
        {
            this.RaisePropertyChanged("SpreadingSurface");
        }
        #endregion

        #region Entity properties
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SPEKindId
        {
            get { return this.GetValue<Guid>(SPEKindIdProperty); }
            set { this.SetValue<Guid>(SPEKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SpreadingSurface
        {
            get { return this.GetValue<decimal?>(SpreadingSurfaceProperty); }
            set { this.SetValue<decimal?>(SpreadingSurfaceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SPEKindName
        {
            get { return this.GetValue<string>(SPEKindNameProperty); }
            set { this.SetValue<string>(SPEKindNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Order
        {
            get { return this.GetValue<int?>(OrderProperty); }
            set { this.SetValue<int?>(OrderProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsManaged
        {
            get { return this.GetValue<short?>(IsManagedProperty); }
            set { this.SetValue<short?>(IsManagedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SpeCalculationOrigin IsSurfaceCalculated
        {
            get { return this.GetValue<SpeCalculationOrigin>(IsSurfaceCalculatedProperty); }
            set { this.SetValue<SpeCalculationOrigin>(IsSurfaceCalculatedProperty, value); }
        }
        #endregion
    }
}
