using System;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer
{
	public class FertilizerDescriptionView : EntityViewBase<FertilizerDescription>
	{
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FertilizerDescription, FertilizerDescriptionView> FertilizerDescriptionViewInstance = new EntityInstanceProperty<FertilizerDescription, FertilizerDescriptionView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Int16>> UsedProperty = new EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Int16>>("Used");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Guid>> FarmGroupIdProperty = new EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Guid>>("FarmGroupId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Guid>> FertiFertilizerIdProperty = new EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Guid>>("FertiFertilizerId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Int32>> NitrogenFertilizerKindIdProperty = new EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Int32>>("NitrogenFertilizerKindId");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Int16>> FertilizerTypeIdProperty = new EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Int16>>("FertilizerTypeId");

		/// <summary>
		/// Actif si l'engrais est selon norme ou agrée.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Boolean>> IsStandardizedOrApprovedProperty = new EntityValueProperty<FertilizerDescription, FertilizerDescriptionView, System.Nullable<System.Boolean>>("IsStandardizedOrApproved");

		/// <summary>
		/// Initializes a new instance of the <see cref="FertilizerDescriptionView" /> class.
		/// </summary>
		public FertilizerDescriptionView()
		{
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> Used { get { return GetValue<System.Nullable<System.Int16>>(UsedProperty); } set { SetValue<System.Nullable<System.Int16>>(UsedProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> FarmGroupId { get { return GetValue<System.Nullable<System.Guid>>(FarmGroupIdProperty); } set { SetValue<System.Nullable<System.Guid>>(FarmGroupIdProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> FertiFertilizerId { get { return GetValue<System.Nullable<System.Guid>>(FertiFertilizerIdProperty); } set { SetValue<System.Nullable<System.Guid>>(FertiFertilizerIdProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int32> NitrogenFertilizerKindId { get { return GetValue<System.Nullable<System.Int32>>(NitrogenFertilizerKindIdProperty); } set { SetValue<System.Nullable<System.Int32>>(NitrogenFertilizerKindIdProperty, value); } }

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Int16> FertilizerTypeId { get { return GetValue<System.Nullable<System.Int16>>(FertilizerTypeIdProperty); } set { SetValue<System.Nullable<System.Int16>>(FertilizerTypeIdProperty, value); } }

		/// <summary>
		/// Actif si l'engrais est selon norme ou agrée.
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Boolean> IsStandardizedOrApproved { get { return GetValue<System.Nullable<System.Boolean>>(IsStandardizedOrApprovedProperty); } set { SetValue<System.Nullable<System.Boolean>>(IsStandardizedOrApprovedProperty, value); } }
	}
}
