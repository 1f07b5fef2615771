using System;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Farmtrack;

namespace Lanlavik.PV.Core.Farmtrack.WizardFarmtrackImport
{
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public partial class FarmtrackImportParamView : EntityViewBase<FarmtrackImportParam>
	{
#region EntityInstance
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<FarmtrackImportParam, FarmtrackImportParamView> FarmtrackImportParamViewInstance = new EntityInstanceProperty<FarmtrackImportParam, FarmtrackImportParamView>();
#endregion // EntityInstance
#region Properties
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? BeginDate 
		{ 
			get { return GetValue(BeginDateProperty); }
			set { SetValue(BeginDateProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? EndDate 
		{ 
			get { return GetValue(EndDateProperty); }
			set { SetValue(EndDateProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid HarvestYearId 
		{ 
			get { return GetValue(HarvestYearIdProperty); }
			set { SetValue(HarvestYearIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid FarmId 
		{ 
			get { return GetValue(FarmIdProperty); }
			set { SetValue(FarmIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public String Token 
		{ 
			get { return GetValue(TokenProperty); }
			set { SetValue(TokenProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Int64? ResourceId 
		{ 
			get { return GetValue(ResourceIdProperty); }
			set { SetValue(ResourceIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Int32? GeofenceThreshold 
		{ 
			get { return GetValue(GeofenceThresholdProperty); }
			set { SetValue(GeofenceThresholdProperty, value); }
		}
#endregion // Properties
#region Constructor
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public FarmtrackImportParamView()
		{
		}
#endregion //Constructor
#region EntityValueProperty
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, DateTime?> BeginDateProperty = new EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, DateTime?>("BeginDate");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, DateTime?> EndDateProperty = new EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, DateTime?>("EndDate");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, Guid> HarvestYearIdProperty = new EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, Guid>("HarvestYearId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, Guid> FarmIdProperty = new EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, Guid>("FarmId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, String> TokenProperty = new EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, String>("Token");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, Int64?> ResourceIdProperty = new EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, Int64?>("ResourceId");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, Int32?> GeofenceThresholdProperty = new EntityValueProperty<FarmtrackImportParam, FarmtrackImportParamView, Int32?>("GeofenceThreshold");
#endregion // EntityValueProperty
	}
}
