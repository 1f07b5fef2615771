using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Engine;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Mobility.Test.SynchronizationTest {
    public class SynchronizationView : EntityViewBase<Synchronization> {
        
        #region 'EntityInstanceProperties' definition

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Synchronization, SynchronizationView> SynchronizationViewInstance = new EntityInstanceProperty<Synchronization, SynchronizationView>();

        #endregion

        #region 'EntityValueProperties' definition

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Guid> IdProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> NameProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> CodeProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("Code");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<short>> ExecuteAsConsoClientProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<short>>("ExecuteAsConsoClient");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> LoginProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("Login");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> AccessKeyProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("AccessKey");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Guid> UserIdProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Guid>("UserId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> ClientIdProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("ClientId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, TaskPVKind> KindProperty = new EntityValueProperty<Synchronization, SynchronizationView, TaskPVKind>("Kind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Guid> SyncServerIdProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Guid>("SyncServerId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Guid> ContextIdProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Guid>("ContextId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<int>> SyncDomainIdProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<int>>("SyncDomainId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<int>> ReferentialDomainIdProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<int>>("ReferentialDomainId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Guid> SyncTaskGroupIdProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Guid>("SyncTaskGroupId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<System.DateTime>> LastSyncDateProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<System.DateTime>>("LastSyncDate");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<short>> IsSyncCompleteProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<short>>("IsSyncComplete");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> ClientSyncManagerContractAssemblyProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("ClientSyncManagerContractAssembly");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> ServerSyncManagerContractAssemblyProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("ServerSyncManagerContractAssembly");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> ClientSyncManagerContractVersionProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("ClientSyncManagerContractVersion");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> ServerSyncManagerContractVersionProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("ServerSyncManagerContractVersion");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> ClientSyncManagerContractProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("ClientSyncManagerContract");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> ServerSyncManagerContractProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("ServerSyncManagerContract");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> DatasetLabelProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("DatasetLabel");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Guid> TaskPVInstanceIdProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Guid>("TaskPVInstanceId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<int>> AllBasketFarmGroupSyncCountProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<int>>("AllBasketFarmGroupSyncCount");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<int>> OldBasketFarmGroupSyncCountProperty = new EntityValueProperty<Synchronization, SynchronizationView, System.Nullable<int>>("OldBasketFarmGroupSyncCount");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, string> ServerAddressProperty = new EntityValueProperty<Synchronization, SynchronizationView, string>("ServerAddress");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Synchronization, SynchronizationView, DeploymentKind> DeploymentKindProperty = new EntityValueProperty<Synchronization, SynchronizationView, DeploymentKind>("DeploymentKind");
        #endregion

        #region 'EntityReferencesProperties' definition

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Synchronization, SynchronizationView, CurrentVersions, CurrentVersionsView> CurrentVersionsProperty = new EntityReferenceProperty<Synchronization, SynchronizationView, CurrentVersions, CurrentVersionsView>("CurrentVersions");
        #endregion

        #region 'EntityListProperties' definition

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Synchronization, SynchronizationView, SyncTask, SyncTaskView> TasksProperty = new EntityListProperty<Synchronization, SynchronizationView, SyncTask, SyncTaskView>("Tasks");
        #endregion

        #region 'EntityValueProperties'

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id {
            get { return this.GetValue<System.Guid>(IdProperty); }
            set { this.SetValue<System.Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name {
            get { return this.GetValue<string>(NameProperty); }
            set { this.SetValue<string>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code {
            get { return this.GetValue<string>(CodeProperty); }
            set { this.SetValue<string>(CodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> ExecuteAsConsoClient {
            get { return this.GetValue<System.Nullable<short>>(ExecuteAsConsoClientProperty); }
            set { this.SetValue<System.Nullable<short>>(ExecuteAsConsoClientProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Login {
            get { return this.GetValue<string>(LoginProperty); }
            set { this.SetValue<string>(LoginProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string AccessKey {
            get { return this.GetValue<string>(AccessKeyProperty); }
            set { this.SetValue<string>(AccessKeyProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid UserId {
            get { return this.GetValue<System.Guid>(UserIdProperty); }
            set { this.SetValue<System.Guid>(UserIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ClientId {
            get { return this.GetValue<string>(ClientIdProperty); }
            set { this.SetValue<string>(ClientIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public TaskPVKind Kind {
            get { return this.GetValue<TaskPVKind>(KindProperty); }
            set { this.SetValue<TaskPVKind>(KindProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SyncServerId {
            get { return this.GetValue<System.Guid>(SyncServerIdProperty); }
            set { this.SetValue<System.Guid>(SyncServerIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ContextId {
            get { return this.GetValue<System.Guid>(ContextIdProperty); }
            set { this.SetValue<System.Guid>(ContextIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> SyncDomainId {
            get { return this.GetValue<System.Nullable<int>>(SyncDomainIdProperty); }
            set { this.SetValue<System.Nullable<int>>(SyncDomainIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ReferentialDomainId {
            get { return this.GetValue<System.Nullable<int>>(ReferentialDomainIdProperty); }
            set { this.SetValue<System.Nullable<int>>(ReferentialDomainIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SyncTaskGroupId {
            get { return this.GetValue<System.Guid>(SyncTaskGroupIdProperty); }
            set { this.SetValue<System.Guid>(SyncTaskGroupIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> LastSyncDate {
            get { return this.GetValue<System.Nullable<System.DateTime>>(LastSyncDateProperty); }
            set { this.SetValue<System.Nullable<System.DateTime>>(LastSyncDateProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsSyncComplete {
            get { return this.GetValue<System.Nullable<short>>(IsSyncCompleteProperty); }
            set { this.SetValue<System.Nullable<short>>(IsSyncCompleteProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ClientSyncManagerContractAssembly {
            get { return this.GetValue<string>(ClientSyncManagerContractAssemblyProperty); }
            set { this.SetValue<string>(ClientSyncManagerContractAssemblyProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ServerSyncManagerContractAssembly {
            get { return this.GetValue<string>(ServerSyncManagerContractAssemblyProperty); }
            set { this.SetValue<string>(ServerSyncManagerContractAssemblyProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ClientSyncManagerContractVersion {
            get { return this.GetValue<string>(ClientSyncManagerContractVersionProperty); }
            set { this.SetValue<string>(ClientSyncManagerContractVersionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ServerSyncManagerContractVersion {
            get { return this.GetValue<string>(ServerSyncManagerContractVersionProperty); }
            set { this.SetValue<string>(ServerSyncManagerContractVersionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ClientSyncManagerContract {
            get { return this.GetValue<string>(ClientSyncManagerContractProperty); }
            set { this.SetValue<string>(ClientSyncManagerContractProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ServerSyncManagerContract {
            get { return this.GetValue<string>(ServerSyncManagerContractProperty); }
            set { this.SetValue<string>(ServerSyncManagerContractProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string DatasetLabel {
            get { return this.GetValue<string>(DatasetLabelProperty); }
            set { this.SetValue<string>(DatasetLabelProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid TaskPVInstanceId {
            get { return this.GetValue<System.Guid>(TaskPVInstanceIdProperty); }
            set { this.SetValue<System.Guid>(TaskPVInstanceIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> AllBasketFarmGroupSyncCount {
            get { return this.GetValue<System.Nullable<int>>(AllBasketFarmGroupSyncCountProperty); }
            set { this.SetValue<System.Nullable<int>>(AllBasketFarmGroupSyncCountProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> OldBasketFarmGroupSyncCount {
            get { return this.GetValue<System.Nullable<int>>(OldBasketFarmGroupSyncCountProperty); }
            set { this.SetValue<System.Nullable<int>>(OldBasketFarmGroupSyncCountProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ServerAddress {
            get { return this.GetValue<string>(ServerAddressProperty); }
            set { this.SetValue<string>(ServerAddressProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public DeploymentKind DeploymentKind {
            get { return this.GetValue<DeploymentKind>(DeploymentKindProperty); }
            set { this.SetValue<DeploymentKind>(DeploymentKindProperty, value); }
        }
        #endregion

        #region 'EntityReferencesProperty'

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CurrentVersionsView CurrentVersions {
            get { return this.GetValue<CurrentVersionsView>(CurrentVersionsProperty); }
        }
        #endregion

        #region 'EntityListProperty'

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<SyncTaskView> Tasks {
            get { return this.GetValue<ListView<SyncTaskView>>(TasksProperty); }
        }
        #endregion
    }
}
