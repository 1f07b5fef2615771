namespace Lanlavik.PV.Core.Mobility.Test.SynchronizationTest {
    public partial class CurrentVersionsView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Sync.CurrentVersions> {
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Sync.CurrentVersions, CurrentVersionsView> CurrentVersionsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Sync.CurrentVersions, CurrentVersionsView>();
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.CurrentVersions, CurrentVersionsView, System.Nullable<int>> SyncClientCurrentVersionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.CurrentVersions, CurrentVersionsView, System.Nullable<int>>("SyncClientCurrentVersion");
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> SyncClientCurrentVersion {
            get {
                return this.GetValue<System.Nullable<int>>(SyncClientCurrentVersionProperty);
            }
            set {
                this.SetValue(SyncClientCurrentVersionProperty, value);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.CurrentVersions, CurrentVersionsView, System.Nullable<int>> SyncServerCurrentVersionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Sync.CurrentVersions, CurrentVersionsView, System.Nullable<int>>("SyncServerCurrentVersion");
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> SyncServerCurrentVersion {
            get {
                return this.GetValue<System.Nullable<int>>(SyncServerCurrentVersionProperty);
            }
            set {
                this.SetValue(SyncServerCurrentVersionProperty, value);
            }
        }
    }
}
