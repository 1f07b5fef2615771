namespace Lanlavik.PV.Core.Parcels.Plot.Cuaderno
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
    
    
    public class CuadernoPlantedGrapeView: EntityViewBase<CuadernoPlantedGrape>
    {
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView> CuadernoPlantedGrapeViewInstance = new EntityInstanceProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView>();
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, short> GrassCoverActivityIdsProperty = new EntityListPrimitiveProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, short>("GrassCoverActivityIds");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<decimal>> CoverageWidthProperty = new EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<decimal>>("CoverageWidth");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<decimal>> FreeProjectionWidthProperty = new EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<decimal>>("FreeProjectionWidth");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<System.DateTime>> CoveredDateProperty = new EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<System.DateTime>>("CoveredDate");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<System.DateTime>> InertCoveredDateProperty = new EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<System.DateTime>>("InertCoveredDate");
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<short> GrassCoverActivityIds
        {
            get
            {
                return this.GetValue<System.Collections.Generic.IList<short>>(CuadernoPlantedGrapeView.GrassCoverActivityIdsProperty);
            }
            set
            {
                this.SetValue<System.Collections.Generic.IList<short>>(CuadernoPlantedGrapeView.GrassCoverActivityIdsProperty, value);
            }
        }
    
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> CoverageWidth
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(CuadernoPlantedGrapeView.CoverageWidthProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(CuadernoPlantedGrapeView.CoverageWidthProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> FreeProjectionWidth
        {
            get
            {
                return this.GetValue<System.Nullable<decimal>>(CuadernoPlantedGrapeView.FreeProjectionWidthProperty);
            }
            set
            {
                this.SetValue<System.Nullable<decimal>>(CuadernoPlantedGrapeView.FreeProjectionWidthProperty, value);
            }
        }

        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> CoveredDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(CuadernoPlantedGrapeView.CoveredDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(CuadernoPlantedGrapeView.CoveredDateProperty, value);
            }
        }
        
        [GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> InertCoveredDate
        {
            get
            {
                return this.GetValue<System.Nullable<System.DateTime>>(CuadernoPlantedGrapeView.InertCoveredDateProperty);
            }
            set
            {
                this.SetValue<System.Nullable<System.DateTime>>(CuadernoPlantedGrapeView.InertCoveredDateProperty, value);
            }
        }
        
        static CuadernoPlantedGrapeView()
        {
            ApplyCuadernoSurfaceFormat(CoverageWidthProperty);
            ApplyCuadernoSurfaceFormat(FreeProjectionWidthProperty);
        }

        private static void ApplyCuadernoSurfaceFormat(EntityValueProperty<CuadernoPlantedGrape, CuadernoPlantedGrapeView, System.Nullable<decimal>> property)
        {
            property.FixedDecimal = true;
            property.FixedInteger = true;
            property.FormatText = "########.##";
            property.FilterChar = "-";
            property.FilterCharMode = Lanlavik.Windows.Controls.FilterCharMode.Ascii;
        }
    }
}
