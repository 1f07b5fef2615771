namespace Lanlavik.PV.Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysis
{
    using Lanlavik.Data;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.CodeDom.Compiler;
    using Lanlavik.PV.Common.Analysis.IrrigationWater;
    using Lanlavik.Rights;

    /// <summary>
    /// Class that describes a view for <see cref="IrrigationWaterAnalysisDescription"/> entitie. 
    /// </summary>
    public class IrrigationWaterAnalysisDescriptionView : EntityViewBase<IrrigationWaterAnalysisDescription>
    {
        #region Static Properties
        /// <summary>
        /// Static value representing the view of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityInstanceProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView> IrrigationWaterAnalysisDescriptionViewInstance = new EntityInstanceProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView>();
        /// <summary>
        /// Static value representing the IrrigationKindId property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, int?> IrrigationKindIdProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, int?>("IrrigationKindId");
        /// <summary>
        /// Static value representing the AnalysisDate property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, DateTime?> AnalysisDateProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, DateTime?>("AnalysisDate");
        /// <summary>
        /// Static value representing the CollectDate property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, DateTime?> CollectDateProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, DateTime?>("CollectDate");
        /// <summary>
        /// Static value representing the Name property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, string> NameProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, string>("Name");
        /// <summary>
        /// Static value representing the Number property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, string> NumberProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, string>("Number");
        /// <summary>
        /// Static value representing the Comment property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, string> CommentProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, string>("Comment");
        /// <summary>
        /// Static value representing the FarmGroupId property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, Guid> FarmGroupIdProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, Guid>("FarmGroupId");
        /// <summary>
        /// Static value representing the LaboratoryId property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, Guid?> LaboratoryIdProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, Guid?>("LaboratoryId");
        /// <summary>
        /// Static value representing the IsVisible property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, bool?> IsVisibleProperty = new EntityValueProperty<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, bool?>("IsVisible");
        #endregion
        [Lanlavik.Data.DependOnAttribute("FarmGroupId")]
        public Lanlavik.Rights.RightType LaboratoryOverrideRightType
        {
            get
            {
                if (GuidHelper.IsNullOrEmpty(FarmGroupId))
                    return RightType.Read;
                else
                    return RightType.LocalWrite;
            }
        }
        #region Properties
        /// <summary>
        /// Gets or sets the property IrrigationKindId. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public int? IrrigationKindId
        {
            get
            {
                return GetValue<int?>(IrrigationKindIdProperty);
            }
            set
            {
                SetValue(IrrigationKindIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the property AnalysisDate. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public DateTime? AnalysisDate
        {
            get
            {
                return GetValue<DateTime?>(AnalysisDateProperty);
            }
            set
            {
                SetValue(AnalysisDateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the property CollectDate. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public DateTime? CollectDate
        {
            get
            {
                return GetValue<DateTime?>(CollectDateProperty);
            }
            set
            {
                SetValue(CollectDateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the property Name. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public string Name
        {
            get
            {
                return GetValue<string>(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the property Number. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public string Number
        {
            get
            {
                return GetValue<string>(NumberProperty);
            }
            set
            {
                SetValue(NumberProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the property Comment. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public string Comment
        {
            get
            {
                return GetValue<string>(CommentProperty);
            }
            set
            {
                SetValue(CommentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the property FarmGroupId. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public Guid FarmGroupId
        {
            get
            {
                return GetValue<Guid>(FarmGroupIdProperty);
            }
            set
            {
                SetValue(FarmGroupIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the property LaboratoryId. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public Guid? LaboratoryId
        {
            get
            {
                return GetValue<Guid?>(LaboratoryIdProperty);
            }
            set
            {
                SetValue(LaboratoryIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the property IsVisible. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public bool? IsVisible
        {
            get
            {
                return GetValue<bool?>(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="IrrigationWaterAnalysisDescriptionView"/> class.
        /// </summary>
        public IrrigationWaterAnalysisDescriptionView()
        {
        }
    }
}
