using System;
using System.ComponentModel;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer
{
	public class FertilizerComponentDataSetView : EntityViewBase<FertilizerComponentDataSet>
    {
        #region properties
		
		/// <summary>
		/// Property Id,
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return base.GetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)IdProperty);
			}
			set
			{
				base.SetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)IdProperty, value);
			}
		}
		
		/// <summary>
		/// Property HarvestYearId,
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> HarvestYearId
		{
			get
			{
				return base.GetValue<System.Nullable<System.Guid>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Guid>>)HarvestYearIdProperty);
			}
			set
			{
				base.SetValue<System.Nullable<System.Guid>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Guid>>)HarvestYearIdProperty, value);
			}
		}
		
		
		/// <summary>
		/// Property Description,
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetDescriptionView Description
		{
			get
			{
				return base.GetValue<Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetDescriptionView>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetDescriptionView>)DescriptionProperty);
			}
		}
		
		/// <summary>
		/// Property CuadernoDescription,
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.CuadernoContentSetDescriptionView CuadernoDescription
		{
			get
			{
				return base.GetValue<Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.CuadernoContentSetDescriptionView>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.CuadernoContentSetDescriptionView>)CuadernoDescriptionProperty);
			}
		}
		
		#region Resources properties

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView> FertilizerComponentDataSetViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView>();
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView, System.Guid>("Id");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView, System.Nullable<System.Guid>> HarvestYearIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView, System.Nullable<System.Guid>>("HarvestYearId");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView, Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSetDescription, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetDescriptionView> DescriptionProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView, Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSetDescription, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetDescriptionView>("Description");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView, Lanlavik.PV.Common.Supply.Fertilizer.CuadernoContentSetDescription, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.CuadernoContentSetDescriptionView> CuadernoDescriptionProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Supply.Fertilizer.FertilizerComponentDataSet, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.FertilizerComponentDataSetView, Lanlavik.PV.Common.Supply.Fertilizer.CuadernoContentSetDescription, Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer.CuadernoContentSetDescriptionView>("CuadernoDescription");
		
		#endregion
		#endregion
    }
}
