using System.CodeDom.Compiler;
using Lanlavik.Data;
using static Lanlavik.Math;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class SPESpreadingSurfaceView : EntityViewBase<SPESpreadingSurface>, ISPESpreadingSurfaceView
    {
        /// <summary>Vue de l'instance.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityInstanceProperty<SPESpreadingSurface, SPESpreadingSurfaceView>
            SPESpreadingSurfaceViewInstance = new EntityInstanceProperty<SPESpreadingSurface, SPESpreadingSurfaceView>();
        
        /// <summary>Identifiant de l'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, System.Guid> SPEKindIdProperty = new EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, System.Guid>("SPEKindId");
        
        /// <summary>Surface d'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, decimal?> SpreadingSurfaceProperty = new EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, decimal?>("SpreadingSurface");
        
        /// <summary>Libellé du type d'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, string> SPEKindNameProperty = new EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, string>("SPEKindName");
        
        /// <summary>Numéro de priorité de l'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, int?> OrderProperty = new EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, int?>("Order");
        
        /// <summary>Type de gestion de l'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, short?> IsManagedProperty = new EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, short?>("IsManaged");
        
        /// <summary>flag correspondant cocher ou non le CheckBox épandage</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]

        public static readonly EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, SpeCalculationOrigin> IsSurfaceCalculatedProperty = new EntityValueProperty<SPESpreadingSurface, SPESpreadingSurfaceView, SpeCalculationOrigin>("IsSurfaceCalculated");

        static SPESpreadingSurfaceView()
        {
            ((ValuePropertyDescriptor<SPESpreadingSurface, SPESpreadingSurfaceView, decimal?>)SpreadingSurfaceProperty).MinValue = 0;
        }

        /// <summary>Cause originale de la surface exclue.</summary>
        public string CauseOriginal { get; set; }

        /// <summary>Vue de l'unité d'épandage parent</summary>
        public SpreadingUnitView SpreadingUnitView
        {
            get { return ParentView as SpreadingUnitView; }
        }

        /// <summary>Surface exclue de l'épandage.</summary>
        [DependOn("SpreadingSurface")]
        [DependOn("SpreadingUnitView.Surface")]
        public decimal ExcludedSurface
        {
            get
            {
                decimal surface = 0;
                SpreadingUnitView spreadingUnitView = SpreadingUnitView;
                if (spreadingUnitView != null)
                {
                    surface = spreadingUnitView.Surface.GetValueOrDefault() - SpreadingSurface.GetValueOrDefault();
                }

                // Renvoi la surface exclue arrondie
                int decimalNumber = GetDecimalNumberSettings();
                return Round(RoundKind.Standard, surface, decimalNumber);
            }
        }

        /// <summary>Nom de l'icone à afficher si une surface exclue.</summary>
        [DependOn("IsSurfaceCalculated")]
        public string ExcludedSurfaceIconId
        {
            get
            {
                switch (IsSurfaceCalculated)
                {
                    case SpeCalculationOrigin.UserInput:
                        return null;

                    case SpeCalculationOrigin.Calculated:
                        return "IconeSurfaceExclue";

                    default:
                        throw new System.NotSupportedException();
                }
            }
        }

        /// <summary>Affiche les causes des surfaces exclues.</summary>
        [DependOn("IsSurfaceCalculated")]
        public string Causes
        {
            get { return IsSurfaceCalculated == SpeCalculationOrigin.UserInput ? string.Empty : CauseOriginal; }
        }

        private static int GetDecimalNumberSettings()
        {
            return SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection
                                  .First(unit => unit.PlotKindId == 4).DecimalNumber;
        }

        public void RefreshSpreadingSurface()
        {
            RaisePropertyChanged(nameof(SPESpreadingSurfaceView.SpreadingSurface));
        }

        /// <summary>Identifiant de l'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SPEKindId
        {
            get { return GetValue<System.Guid>(SPEKindIdProperty); }
            set { SetValue<System.Guid>(SPEKindIdProperty, value); }
        }

        /// <summary>Surface d'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SpreadingSurface
        {
            get { return GetValue<decimal?>(SpreadingSurfaceProperty); }
            set { SetValue<decimal?>(SpreadingSurfaceProperty, value); }
        }

        /// <summary>Libellé du type d'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SPEKindName
        {
            get { return GetValue<string>(SPEKindNameProperty); }
            set { SetValue<string>(SPEKindNameProperty, value); }
        }

        /// <summary>Numéro de priorité de l'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Order
        {
            get { return GetValue<int?>(OrderProperty); }
            set { SetValue<int?>(OrderProperty, value); }
        }

        /// <summary>Type de gestion de l'épandage.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsManaged
        {
            get { return GetValue<short?>(IsManagedProperty); }
            set { SetValue<short?>(IsManagedProperty, value); }
        }

        /// <summary>flag correspondant cocher ou non le CheckBox épandage</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SpeCalculationOrigin IsSurfaceCalculated
        {
            get { return GetValue<SpeCalculationOrigin>(IsSurfaceCalculatedProperty); }
            set { SetValue<SpeCalculationOrigin>(IsSurfaceCalculatedProperty, value); }
        }
    }
}
