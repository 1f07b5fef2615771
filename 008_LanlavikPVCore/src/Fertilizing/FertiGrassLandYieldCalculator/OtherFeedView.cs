using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Fertilizing.FertiGrassLandYieldCalculator
{
    public class OtherFeedView : EntityViewBase<OtherFeed>
    { 
        public decimal? Quantity => AverageYield * Surface;

        #region EntityViewBase<T>.EntityType Implementation

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<OtherFeed, OtherFeedView> OtherFeedViewInstance = new EntityInstanceProperty<OtherFeed, OtherFeedView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OtherFeed, OtherFeedView, string> CropNameProperty = new EntityValueProperty<OtherFeed, OtherFeedView, string>("CropName");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CropName
        {
            get { return GetValue<string>(CropNameProperty); }
            set { SetValue<string>(CropNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OtherFeed, OtherFeedView, decimal?> SurfaceProperty = new EntityValueProperty<OtherFeed, OtherFeedView, decimal?>("Surface");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Surface
        {
            get { return GetValue<decimal?>(SurfaceProperty); }
            set { SetValue<decimal?>(SurfaceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<OtherFeed, OtherFeedView, decimal?> AverageYieldProperty = new EntityValueProperty<OtherFeed, OtherFeedView, decimal?>("AverageYield");
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? AverageYield
        {
            get { return GetValue<decimal?>(AverageYieldProperty); }
            set { SetValue<decimal?>(AverageYieldProperty, value); }
        }
        #endregion
    }
}
