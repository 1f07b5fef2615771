namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock.InputAverageLivestock
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Entity view over a fertilizer (effluent) an average livestock produces (<see cref="AverageLivestockFertilizer"/>):
    /// its share of the outputs and the quantity of manageable nitrogen that share produces (kept by the view, computed by
    /// the module from the livestock's annual manageable N).
    /// </summary>
    public class AverageLivestockFertilizerView : EntityViewBase<AverageLivestockFertilizer>
    {
        #region Descriptions
        /// <summary>Definition of the AverageLivestockFertilizerViewInstance view's property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView> AverageLivestockFertilizerViewInstance = new EntityInstanceProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView>();

        /// <summary>Definition of the <see cref="AverageLivestockId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, Guid> AverageLivestockIdProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, Guid>("AverageLivestockId");

        /// <summary>Definition of the <see cref="FertilizerId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, Guid> FertilizerIdProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, Guid>("FertilizerId");

        /// <summary>Definition of the <see cref="FarmGroupId" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, Guid?> FarmGroupIdProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, Guid?>("FarmGroupId");

        /// <summary>Definition of the <see cref="OutputsKind" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, OutputsKind> OutputsKindProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, OutputsKind>("OutputsKind");

        /// <summary>Definition of the <see cref="Distribution" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?> DistributionProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?>("Distribution");

        /// <summary>Definition of the <see cref="IsLocked" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, short?> IsLockedProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, short?>("IsLocked");

        /// <summary>Definition of the <see cref="N" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?> NProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?>("N");

        /// <summary>Definition of the <see cref="P" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?> PProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?>("P");

        /// <summary>Definition of the <see cref="K" /> property</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?> KProperty = new EntityValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal?>("K");

        /// <summary>Definition of the <see cref="ProducedQuantity" /> property</summary>
        public static readonly ViewValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal> ProducedQuantityProperty = new ViewValueProperty<AverageLivestockFertilizer, AverageLivestockFertilizerView, decimal>("ProducedQuantity");
        #endregion

        #region Properties
        /// <summary>Gets or sets the value of the AverageLivestockId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid AverageLivestockId
        {
            get
            {
                return GetValue(AverageLivestockIdProperty);
            }

            set
            {
                SetValue(AverageLivestockIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the FertilizerId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid FertilizerId
        {
            get
            {
                return GetValue(FertilizerIdProperty);
            }

            set
            {
                SetValue(FertilizerIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the FarmGroupId property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? FarmGroupId
        {
            get
            {
                return GetValue(FarmGroupIdProperty);
            }

            set
            {
                SetValue(FarmGroupIdProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the OutputsKind property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public OutputsKind OutputsKind
        {
            get
            {
                return GetValue(OutputsKindProperty);
            }

            set
            {
                SetValue(OutputsKindProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the Distribution property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Distribution
        {
            get
            {
                return GetValue(DistributionProperty);
            }

            set
            {
                SetValue(DistributionProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the IsLocked property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsLocked
        {
            get
            {
                return GetValue(IsLockedProperty);
            }

            set
            {
                SetValue(IsLockedProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the N property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? N
        {
            get
            {
                return GetValue(NProperty);
            }

            set
            {
                SetValue(NProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the P property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? P
        {
            get
            {
                return GetValue(PProperty);
            }

            set
            {
                SetValue(PProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the K property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? K
        {
            get
            {
                return GetValue(KProperty);
            }

            set
            {
                SetValue(KProperty, value);
            }
        }

        /// <summary>Gets or sets the value of the ProducedQuantity property.</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal ProducedQuantity
        {
            get
            {
                return GetValue(ProducedQuantityProperty);
            }

            set
            {
                SetValue(ProducedQuantityProperty, value);
            }
        }
        #endregion
    }
}
