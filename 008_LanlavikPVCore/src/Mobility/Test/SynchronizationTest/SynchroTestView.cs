#region auto generated
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.Mobility.Test.SynchronizationTest
{
	public class SynchroTestView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Sync.Test.SynchroTest>
	{
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView> SynchroTestViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView>();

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
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, System.Guid>("Id");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public SynchronizationView Synchro
		{
			get
			{
				return base.GetValue<SynchronizationView>(SynchroProperty);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, Lanlavik.PV.Sync.Synchronization, SynchronizationView> SynchroProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, Lanlavik.PV.Sync.Synchronization, SynchronizationView>("Synchro");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.Windows.Data.ListView<SyncTaskView> Tasks
		{
			get
			{
				return base.GetValue<Lanlavik.Windows.Data.ListView<SyncTaskView>>(TasksProperty);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, Lanlavik.PV.Sync.SyncTask, SyncTaskView> TasksProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, Lanlavik.PV.Sync.SyncTask, SyncTaskView>("Tasks");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Parameters
		{
			get
			{
				return base.GetValue<string>(ParametersProperty);
			}
			set
			{
				base.SetValue<string>(ParametersProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string> ParametersProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string>("Parameters");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<string> BusinessLogs
		{
			get
			{
				return base.GetValue<System.Collections.Generic.IList<string>>(BusinessLogsProperty);
			}
			set
			{
				base.SetValue<System.Collections.Generic.IList<string>>(BusinessLogsProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string> BusinessLogsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string>("BusinessLogs");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<string> ErrorLogs
		{
			get
			{
				return base.GetValue<System.Collections.Generic.IList<string>>(ErrorLogsProperty);
			}
			set
			{
				base.SetValue<System.Collections.Generic.IList<string>>(ErrorLogsProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string> ErrorLogsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string>("ErrorLogs");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Collections.Generic.IList<string> WarningLogs
		{
			get
			{
				return base.GetValue<System.Collections.Generic.IList<string>>(WarningLogsProperty);
			}
			set
			{
				base.SetValue<System.Collections.Generic.IList<string>>(WarningLogsProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string> WarningLogsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string>("WarningLogs");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string ServerAddress
		{
			get
			{
				return base.GetValue<string>(ServerAddressProperty);
			}
			set
			{
				base.SetValue<string>(ServerAddressProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string> ServerAddressProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, string>("ServerAddress");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Sync.DeploymentKind DeploymentKind
		{
			get
			{
				return base.GetValue<Lanlavik.PV.Common.Sync.DeploymentKind>(DeploymentKindProperty);
			}
			set
			{
				base.SetValue<Lanlavik.PV.Common.Sync.DeploymentKind>(DeploymentKindProperty, value);
			}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, Lanlavik.PV.Common.Sync.DeploymentKind> DeploymentKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.Test.SynchroTest, SynchroTestView, Lanlavik.PV.Common.Sync.DeploymentKind>("DeploymentKind");
	}
}
#endregion
