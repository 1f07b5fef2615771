namespace Lanlavik.PV.Core.Economic
{
    using System;
    using System.CodeDom.Compiler;
    using Lanlavik.PV.Common.Economic.Action;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>Entity view over action plot.</summary>
    public class PlotView : EntityViewBase<Plot>
    {
        #region Descriptions
        /// <summary>Definition of the PlotViewInstance view's property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Plot, PlotView> PlotViewInstance = new EntityInstanceProperty<Plot, PlotView>();
        #endregion

        #region Properties
        /// <summary>Definition of the <see cref="Id" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, System.Guid> IdProperty = new EntityValueProperty<Plot, PlotView, System.Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }

            set
            {
                SetValue(IdProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="SupportId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, System.Guid> SupportIdProperty = new EntityValueProperty<Plot, PlotView, System.Guid>("SupportId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SupportId
        {
            get
            {
                return GetValue(SupportIdProperty);
            }

            set
            {
                SetValue(SupportIdProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="Surface" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, decimal?> SurfaceProperty = new EntityValueProperty<Plot, PlotView, decimal?>("Surface");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Surface
        {
            get
            {
                return GetValue(SurfaceProperty);
            }

            set
            {
                SetValue(SurfaceProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="RealizedYield" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, decimal?> RealizedYieldProperty = new EntityValueProperty<Plot, PlotView, decimal?>("RealizedYield");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? RealizedYield
        {
            get
            {
                return GetValue(RealizedYieldProperty);
            }

            set
            {
                SetValue(RealizedYieldProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="RealizedYieldUnitId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, System.Guid?> RealizedYieldUnitIdProperty = new EntityValueProperty<Plot, PlotView, System.Guid?>("RealizedYieldUnitId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid? RealizedYieldUnitId
        {
            get
            {
                return GetValue(RealizedYieldUnitIdProperty);
            }

            set
            {
                SetValue(RealizedYieldUnitIdProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="YieldUnitId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, System.Guid?> YieldUnitIdProperty = new EntityValueProperty<Plot, PlotView, System.Guid?>("YieldUnitId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid? YieldUnitId
        {
            get
            {
                return GetValue(YieldUnitIdProperty);
            }

            set
            {
                SetValue(YieldUnitIdProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="ObjectiveYield" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, decimal?> ObjectiveYieldProperty = new EntityValueProperty<Plot, PlotView, decimal?>("ObjectiveYield");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ObjectiveYield
        {
            get
            {
                return GetValue(ObjectiveYieldProperty);
            }

            set
            {
                SetValue(ObjectiveYieldProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="HarvestQuantity" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, decimal?> HarvestQuantityProperty = new EntityValueProperty<Plot, PlotView, decimal?>("HarvestQuantity");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? HarvestQuantity
        {
            get
            {
                return GetValue(HarvestQuantityProperty);
            }

            set
            {
                SetValue(HarvestQuantityProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="RealVineFeetNumber" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, int?> RealVineFeetNumberProperty = new EntityValueProperty<Plot, PlotView, int?>("RealVineFeetNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? RealVineFeetNumber
        {
            get
            {
                return GetValue(RealVineFeetNumberProperty);
            }

            set
            {
                SetValue(RealVineFeetNumberProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="CropId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, System.Guid?> CropIdProperty = new EntityValueProperty<Plot, PlotView, System.Guid?>("CropId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid? CropId
        {
            get
            {
                return GetValue(CropIdProperty);
            }

            set
            {
                SetValue(CropIdProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="IsDifferentUnitKindCode" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, bool?> IsDifferentUnitKindCodeProperty = new EntityValueProperty<Plot, PlotView, bool?>("IsDifferentUnitKindCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsDifferentUnitKindCode
        {
            get
            {
                return GetValue(IsDifferentUnitKindCodeProperty);
            }

            set
            {
                SetValue(IsDifferentUnitKindCodeProperty, value);
            }
        }

        /// <summary>Definition of the <see cref="UnitKindCode" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Plot, PlotView, string> UnitKindCodeProperty = new EntityValueProperty<Plot, PlotView, string>("UnitKindCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string UnitKindCode
        {
            get
            {
                return GetValue(UnitKindCodeProperty);
            }

            set
            {
                SetValue(UnitKindCodeProperty, value);
            }
        }
        #endregion
    }
}
