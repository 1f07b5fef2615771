#region auto generated
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.Mobility.Test.SynchronizationTest
{
	public class SyncTaskView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Sync.SyncTask>
	{
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView> SyncTaskViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView>();

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return base.GetValue<System.Guid>(IdProperty);
			}
			set
			{
				base.SetValue<System.Guid>(IdProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, System.Guid>("Id");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ClientContractAssembly
		{
			get
			{
				return base.GetValue<string>(ClientContractAssemblyProperty);
			}
			set
			{
				base.SetValue<string>(ClientContractAssemblyProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string> ClientContractAssemblyProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string>("ClientContractAssembly");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ServerContractAssembly
		{
			get
			{
				return base.GetValue<string>(ServerContractAssemblyProperty);
			}
			set
			{
				base.SetValue<string>(ServerContractAssemblyProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string> ServerContractAssemblyProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string>("ServerContractAssembly");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ClientContractVersion
		{
			get
			{
				return base.GetValue<string>(ClientContractVersionProperty);
			}
			set
			{
				base.SetValue<string>(ClientContractVersionProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string> ClientContractVersionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string>("ClientContractVersion");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ServerContractVersion
		{
			get
			{
				return base.GetValue<string>(ServerContractVersionProperty);
			}
			set
			{
				base.SetValue<string>(ServerContractVersionProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string> ServerContractVersionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string>("ServerContractVersion");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ClientContract
		{
			get
			{
				return base.GetValue<string>(ClientContractProperty);
			}
			set
			{
				base.SetValue<string>(ClientContractProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string> ClientContractProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string>("ClientContract");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ServerContract
		{
			get
			{
				return base.GetValue<string>(ServerContractProperty);
			}
			set
			{
				base.SetValue<string>(ServerContractProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string> ServerContractProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string>("ServerContract");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Sync.SyncDirection Direction
		{
			get
			{
				return base.GetValue<Lanlavik.PV.Sync.SyncDirection>(DirectionProperty);
			}
			set
			{
				base.SetValue<Lanlavik.PV.Sync.SyncDirection>(DirectionProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Sync.SyncDirection> DirectionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Sync.SyncDirection>("Direction");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Name
		{
			get
			{
				return base.GetValue<string>(NameProperty);
			}
			set
			{
				base.SetValue<string>(NameProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, string>("Name");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> Order
		{
			get
			{
				return base.GetValue<System.Nullable<int>>(OrderProperty);
			}
			set
			{
				base.SetValue<System.Nullable<int>>(OrderProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, System.Nullable<int>> OrderProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, System.Nullable<int>>("Order");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Sync.SyncConcept Concept
		{
			get
			{
				return base.GetValue<Lanlavik.PV.Common.Sync.SyncConcept>(ConceptProperty);
			}
			set
			{
				base.SetValue<Lanlavik.PV.Common.Sync.SyncConcept>(ConceptProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Common.Sync.SyncConcept> ConceptProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Common.Sync.SyncConcept>("Concept");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.DataKinds DataKind
		{
			get
			{
				return base.GetValue<Lanlavik.PV.Common.DataKinds>(DataKindProperty);
			}
			set
			{
				base.SetValue<Lanlavik.PV.Common.DataKinds>(DataKindProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Common.DataKinds> DataKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Common.DataKinds>("DataKind");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.Windows.Data.ListView<SyncVersionsView> LastSyncVersions
		{
			get
			{
				return base.GetValue<Lanlavik.Windows.Data.ListView<SyncVersionsView>>(LastSyncVersionsProperty);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Sync.SyncVersions, SyncVersionsView> LastSyncVersionsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Sync.SyncVersions, SyncVersionsView>("LastSyncVersions");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Sync.SyncTaskExecutionOptions ExecutionOptions
		{
			get
			{
				return base.GetValue<Lanlavik.PV.Common.Sync.SyncTaskExecutionOptions>(ExecutionOptionsProperty);
			}
			set
			{
				base.SetValue<Lanlavik.PV.Common.Sync.SyncTaskExecutionOptions>(ExecutionOptionsProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Common.Sync.SyncTaskExecutionOptions> ExecutionOptionsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.SyncTask, SyncTaskView, Lanlavik.PV.Common.Sync.SyncTaskExecutionOptions>("ExecutionOptions");
	}
}
#endregion
