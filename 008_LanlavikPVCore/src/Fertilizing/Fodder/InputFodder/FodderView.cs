using Lanlavik.PV.Common.Fertilizing.Fodder;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.Fodder.InputFodder
{
    public class FodderView : EntityViewBase<Common.Fertilizing.Fodder.Fodder>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Fertilizing.Fodder.Fodder, FodderView> FodderViewInstance = new EntityInstanceProperty<Common.Fertilizing.Fodder.Fodder, FodderView>();

        #region EntityViewBase<T>.EntityType Implementation

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, Guid> IdProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, Guid>("Id");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, Guid> FodderKindIdProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, Guid>("FodderKindId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FodderKindId
        {
            get { return GetValue<Guid>(FodderKindIdProperty); }
            set { SetValue<Guid>(FodderKindIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?> QuantityProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?>("Quantity");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Quantity
        {
            get { return GetValue<decimal?>(QuantityProperty); }
            set { SetValue<decimal?>(QuantityProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?> DryMatterProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?>("DryMatter");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? DryMatter
        {
            get { return GetValue<decimal?>(DryMatterProperty); }
            set { SetValue<decimal?>(DryMatterProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, FodderCode> FodderCodeIdProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, FodderCode>("FodderCodeId");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FodderCode FodderCodeId
        {
            get { return GetValue<FodderCode>(FodderCodeIdProperty); }
            set { SetValue<FodderCode>(FodderCodeIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?> SurfaceProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?>("Surface");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Surface
        {
            get { return GetValue<decimal?>(SurfaceProperty); }
            set { SetValue<decimal?>(SurfaceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?> NProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?>("N");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? N
        {
            get { return GetValue<decimal?>(NProperty); }
            set { SetValue<decimal?>(NProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?> PProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, decimal?>("P");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? P
        {
            get { return GetValue<decimal?>(PProperty); }
            set { SetValue<decimal?>(PProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, int?> StandardYieldProperty = new EntityValueProperty<Common.Fertilizing.Fodder.Fodder, FodderView, int?>("StandardYield");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? StandardYield
        {
            get { return GetValue<int?>(StandardYieldProperty); }
            set { SetValue<int?>(StandardYieldProperty, value); }
        }
        #endregion
    }
}
