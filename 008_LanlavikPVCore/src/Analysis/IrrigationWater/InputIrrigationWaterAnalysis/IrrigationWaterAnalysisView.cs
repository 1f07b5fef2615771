namespace Lanlavik.PV.Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysis
{
    using Lanlavik.PV.Common.Analysis.IrrigationWater;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.CodeDom.Compiler;

    /// <summary>
    /// Class that describes a view for <see cref="IrrigationWaterAnalysis"/> entitie. 
    /// </summary>
    public class IrrigationWaterAnalysisView : EntityViewBase<IrrigationWaterAnalysis>
    {
        #region Static Properties
        /// <summary>
        /// Static value representing the view of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityInstanceProperty<IrrigationWaterAnalysis, IrrigationWaterAnalysisView> IrrigationWaterAnalysisViewInstance = new EntityInstanceProperty<IrrigationWaterAnalysis, IrrigationWaterAnalysisView>();
        /// <summary>
        /// Static value representing the Id property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityValueProperty<IrrigationWaterAnalysis, IrrigationWaterAnalysisView, Guid> IdProperty = new EntityValueProperty<IrrigationWaterAnalysis, IrrigationWaterAnalysisView, Guid>("Id");
        /// <summary>
        /// Static value representing the Elements property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityReferenceProperty<IrrigationWaterAnalysis, IrrigationWaterAnalysisView, Lanlavik.PV.Common.Analysis.IrrigationWater.IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView> ElementsProperty = new EntityReferenceProperty<IrrigationWaterAnalysis, IrrigationWaterAnalysisView, Lanlavik.PV.Common.Analysis.IrrigationWater.IrrigationWaterAnalysisElements, IrrigationWaterAnalysisElementsView>("Elements");
        /// <summary>
        /// Static value representing the Description property of this class. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public static readonly EntityReferenceProperty<IrrigationWaterAnalysis, IrrigationWaterAnalysisView, Lanlavik.PV.Common.Analysis.IrrigationWater.IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView> DescriptionProperty = new EntityReferenceProperty<IrrigationWaterAnalysis, IrrigationWaterAnalysisView, Lanlavik.PV.Common.Analysis.IrrigationWater.IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView>("Description");
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the property Id. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public Guid Id
        {
            get
            {
                return GetValue<Guid>(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        /// <summary>
        /// Gets the property Elements. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public IrrigationWaterAnalysisElementsView Elements
        {
            get
            {
                return GetValue<IrrigationWaterAnalysisElementsView>(ElementsProperty);
            }
        }

        /// <summary>
        /// Gets the property Description. 
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator","12.34.0.0")]
        public IrrigationWaterAnalysisDescriptionView Description
        {
            get
            {
                return GetValue<IrrigationWaterAnalysisDescriptionView>(DescriptionProperty);
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="IrrigationWaterAnalysisView"/> class.
        /// </summary>
        public IrrigationWaterAnalysisView()
        {
        }
    }
}
