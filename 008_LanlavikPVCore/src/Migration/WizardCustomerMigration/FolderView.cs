using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Migration.WizardCustomerMigration
{
    public partial class FolderView
    {
        #region Constructors

        public FolderView()
        {
            FolderViewInstance.Initialized += FolderViewInstance_Initialized;
        }

        #endregion

        #region Events

        /// <summary>Valide le dossier.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<Common.Migration.Folder,FolderView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.DebugSnapshot)
                return;
            var applicationToMigrate = GetApplicationToMigrateSelected();
            IsAvailableToMigrate = (Module as WizardCustomerMigrationModule).MatchFolder(applicationToMigrate, this);

            if (!IsAvailableToMigrate)
            {
                IsOnlyRead = RightType.ReadOnly;
            }
        }

        private Common.Migration.ApplicationToMigrate GetApplicationToMigrateSelected()
        {
            if ((ParentView as CustomerMigrationParametersView).ApplicationToMigrates.Count == 1)
            {
                return (ParentView as CustomerMigrationParametersView).ApplicationToMigrates[0].Entity;
            }

            for (int i = 0; i < (ParentView as CustomerMigrationParametersView).ApplicationToMigrates.Count; i++)
            {
                if ((ParentView as CustomerMigrationParametersView).ApplicationToMigrates[i].IsApplicationSelected.Value)
                {
                    return (ParentView as CustomerMigrationParametersView).ApplicationToMigrates[i].Entity;
                }
            }
            return null;
        }

        #endregion

        #region Propriétés

        public string ErrorMessage
        {
            get { return GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public String Foreground
        {
            get { return GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public bool IsAvailableToMigrate
        {
            get { return GetValue(IsAvailableToMigrateProperty); }
            set { SetValue(IsAvailableToMigrateProperty, value); }
        }

        public Lanlavik.Rights.RightType IsOnlyRead
        {
            get { return GetValue(IsOnlyReadProperty); }
            set { SetValue(IsOnlyReadProperty, value); }
        }

        #endregion

        #region Declarations

        public static readonly ViewValueProperty<Common.Migration.Folder, FolderView, String> ErrorMessageProperty = new ViewValueProperty<Common.Migration.Folder, FolderView, String>("ErrorMessage");
        public static readonly ViewValueProperty<Common.Migration.Folder, FolderView, String> ForegroundProperty = new ViewValueProperty<Common.Migration.Folder, FolderView, String>("Foreground", System.Drawing.Color.Black.Name);
        public static readonly ViewValueProperty<Common.Migration.Folder, FolderView, bool> IsAvailableToMigrateProperty = new ViewValueProperty<Common.Migration.Folder, FolderView, bool>("IsAvailableToMigrate");
        public static readonly ViewValueProperty<Common.Migration.Folder, FolderView, RightType> IsOnlyReadProperty = new ViewValueProperty<Common.Migration.Folder, FolderView, RightType>("IsOnlyRead", RightType.ReadWrite);

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Common.Migration.Folder, FolderView> FolderViewInstance = new EntityInstanceProperty<Common.Migration.Folder, FolderView>();

        #endregion
    }
    public partial class FolderView : global::Lanlavik.Windows.Data.EntityViewBase<global::Lanlavik.PV.Common.Migration.Folder>
    {
        #region Properties
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Country
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.CountryProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.CountryProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Name
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.NameProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.NameProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Version
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.VersionProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.VersionProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String VersionLabel
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.VersionLabelProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.VersionLabelProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String FarmName
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.FarmNameProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.FarmNameProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> HarvestYearMin
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Int32>>)(FolderView.HarvestYearMinProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Int32>>)(FolderView.HarvestYearMinProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> HarvestYearMax
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Int32>>)(FolderView.HarvestYearMaxProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Int32>>)(FolderView.HarvestYearMaxProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsMigrationPrepared
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Boolean>>)(FolderView.IsMigrationPreparedProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Boolean>>)(FolderView.IsMigrationPreparedProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsMultiFarming
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Boolean>>)(FolderView.IsMultiFarmingProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Boolean>>)(FolderView.IsMultiFarmingProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> StartingDate
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.DateTime>>)(FolderView.StartingDateProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.DateTime>>)(FolderView.StartingDateProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsSelectedToMigrate
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Boolean>>)(FolderView.IsSelectedToMigrateProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Boolean>>)(FolderView.IsSelectedToMigrateProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Path
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.PathProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.PathProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String ApplicationName
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.ApplicationNameProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.String>)(FolderView.ApplicationNameProperty), value);
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::Lanlavik.Windows.Data.ListView<ExploitationView> Exploitations
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<global::Lanlavik.Windows.Data.ListView<ExploitationView>>)(FolderView.ExploitationsProperty));
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::Lanlavik.Windows.Data.ListView<ExploitationView> KeptExploitations
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<global::Lanlavik.Windows.Data.ListView<ExploitationView>>)(FolderView.KeptExploitationsProperty));
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Boolean> IsFarmInDomain
        {
            get
            {
                return this.GetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Boolean>>)(FolderView.IsFarmInDomainProperty));
            }
            set
            {
                this.SetValue((global::Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<System.Boolean>>)(FolderView.IsFarmInDomainProperty), value);
            }
        }
        #endregion
        #region Declarations
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String> CountryProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String>("Country");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String> NameProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String>("Name");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String> VersionProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String>("Version");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String> VersionLabelProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String>("VersionLabel");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String> FarmNameProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String>("FarmName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Int32>> HarvestYearMinProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Int32>>("HarvestYearMin");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Int32>> HarvestYearMaxProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Int32>>("HarvestYearMax");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Boolean>> IsMigrationPreparedProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Boolean>>("IsMigrationPrepared");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Boolean>> IsMultiFarmingProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Boolean>>("IsMultiFarming");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.DateTime>> StartingDateProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.DateTime>>("StartingDate");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Boolean>> IsSelectedToMigrateProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Boolean>>("IsSelectedToMigrate");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String> PathProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String>("Path");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String> ApplicationNameProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.String>("ApplicationName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, global::Lanlavik.PV.Common.Migration.Exploitation, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.ExploitationView> ExploitationsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, global::Lanlavik.PV.Common.Migration.Exploitation, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.ExploitationView>("Exploitations");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, global::Lanlavik.PV.Common.Migration.Exploitation, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.ExploitationView> KeptExploitationsProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, global::Lanlavik.PV.Common.Migration.Exploitation, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.ExploitationView>("KeptExploitations");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Boolean>> IsFarmInDomainProperty = new global::Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<global::Lanlavik.PV.Common.Migration.Folder, global::Lanlavik.PV.Core.Migration.WizardCustomerMigration.FolderView, System.Nullable<System.Boolean>>("IsFarmInDomain");
        #endregion
    }
}
