namespace Lanlavik.PV.Core.Import.WizardImport
{
    #region IntraPlotParametersView
    public class IntraPlotParametersView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Import.IntraPlotParameters>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView> IntraPlotParametersViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView>();
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, Lanlavik.PV.Common.Lookup.IntraPlotDataKinds> DataIntraPlotDataKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, Lanlavik.PV.Common.Lookup.IntraPlotDataKinds>("DataIntraPlotDataKind");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, System.Nullable<decimal>> NContentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, System.Nullable<decimal>>("NContent");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, System.Nullable<decimal>> PContentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, System.Nullable<decimal>>("PContent");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, System.Nullable<decimal>> KContentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, System.Nullable<decimal>>("KContent");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string> AdviseDoseColumnNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string>("AdviseDoseColumnName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string> NColumnNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string>("NColumnName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string> PColumnNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string>("PColumnName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string> KColumnNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string>("KColumnName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string> CaColumnNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string>("CaColumnName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string> MgColumnNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string>("MgColumnName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string> PHColumnNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotParameters, IntraPlotParametersView, string>("PHColumnName");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Lookup.IntraPlotDataKinds DataIntraPlotDataKind
        {
            get => this.GetValue<Lanlavik.PV.Common.Lookup.IntraPlotDataKinds>(DataIntraPlotDataKindProperty);
            set => this.SetValue<Lanlavik.PV.Common.Lookup.IntraPlotDataKinds>(DataIntraPlotDataKindProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NContent
        {
            get => this.GetValue<decimal?>(NContentProperty);
            set => this.SetValue<decimal?>(NContentProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? PContent
        {
            get => this.GetValue<decimal?>(PContentProperty);
            set => this.SetValue<decimal?>(PContentProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? KContent
        {
            get => this.GetValue<decimal?>(KContentProperty);
            set => this.SetValue<decimal?>(KContentProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string AdviseDoseColumnName
        {
            get => this.GetValue<string>(AdviseDoseColumnNameProperty);
            set => this.SetValue<string>(AdviseDoseColumnNameProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NColumnName
        {
            get => this.GetValue<string>(NColumnNameProperty);
            set => this.SetValue<string>(NColumnNameProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PColumnName
        {
            get => this.GetValue<string>(PColumnNameProperty);
            set => this.SetValue<string>(PColumnNameProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string KColumnName
        {
            get => this.GetValue<string>(KColumnNameProperty);
            set => this.SetValue<string>(KColumnNameProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CaColumnName
        {
            get => this.GetValue<string>(CaColumnNameProperty);
            set => this.SetValue<string>(CaColumnNameProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string MgColumnName
        {
            get => this.GetValue<string>(MgColumnNameProperty);
            set => this.SetValue<string>(MgColumnNameProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string PHColumnName
        {
            get => this.GetValue<string>(PHColumnNameProperty);
            set => this.SetValue<string>(PHColumnNameProperty, value);
        }
    }
    #endregion
    #region IntraPlotSettingsView
    public class IntraPlotSettingsView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Import.IntraPlotSettings>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.IntraPlotSettings, IntraPlotSettingsView> IntraPlotSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.IntraPlotSettings, IntraPlotSettingsView>();
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotSettings, IntraPlotSettingsView, Lanlavik.PV.Common.Lookup.IntraPlotDataKinds> IntraPlotOptionKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotSettings, IntraPlotSettingsView, Lanlavik.PV.Common.Lookup.IntraPlotDataKinds>("IntraPlotOptionKind");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotSettings, IntraPlotSettingsView, System.Guid> FertilizerSupplyIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.IntraPlotSettings, IntraPlotSettingsView, System.Guid>("FertilizerSupplyId");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Lookup.IntraPlotDataKinds IntraPlotOptionKind
        {
            get => this.GetValue<Lanlavik.PV.Common.Lookup.IntraPlotDataKinds>(IntraPlotOptionKindProperty);
            set => this.SetValue<Lanlavik.PV.Common.Lookup.IntraPlotDataKinds>(IntraPlotOptionKindProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid FertilizerSupplyId
        {
            get => this.GetValue<System.Guid>(FertilizerSupplyIdProperty);
            set => this.SetValue<System.Guid>(FertilizerSupplyIdProperty, value);
        }
    }
    #endregion
    #region BellatroComptaParametersView
    public class BellatroComptaParametersView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Import.BellatroComptaParameters>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.BellatroComptaParameters, BellatroComptaParametersView> BellatroComptaParametersViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.BellatroComptaParameters, BellatroComptaParametersView>();
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Import.BellatroComptaParameters, BellatroComptaParametersView, Lanlavik.PV.Common.Import.Account, AccountView> AccountsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Import.BellatroComptaParameters, BellatroComptaParametersView, Lanlavik.PV.Common.Import.Account, AccountView>("Accounts");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.BellatroComptaParameters, BellatroComptaParametersView, System.Nullable<System.DateTime>> FinancialPeriodBeginDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.BellatroComptaParameters, BellatroComptaParametersView, System.Nullable<System.DateTime>>("FinancialPeriodBeginDate");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.BellatroComptaParameters, BellatroComptaParametersView, System.Nullable<System.DateTime>> FinancialPeriodEndDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.BellatroComptaParameters, BellatroComptaParametersView, System.Nullable<System.DateTime>>("FinancialPeriodEndDate");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<AccountView> Accounts
        {
            get => this.GetValue<Lanlavik.Windows.Data.ListView<AccountView>>(AccountsProperty);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> FinancialPeriodBeginDate
        {
            get => this.GetValue<System.Nullable<System.DateTime>>(FinancialPeriodBeginDateProperty);
            set => this.SetValue<System.Nullable<System.DateTime>>(FinancialPeriodBeginDateProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.DateTime> FinancialPeriodEndDate
        {
            get => this.GetValue<System.Nullable<System.DateTime>>(FinancialPeriodEndDateProperty);
            set => this.SetValue<System.Nullable<System.DateTime>>(FinancialPeriodEndDateProperty, value);
        }
    }
    #endregion
    #region SFTPTransportParametersView
    public class SFTPTransportParametersView : TransportParametersBaseView<Lanlavik.PV.Common.Import.SFTPTransportParameters>
    {
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView> SFTPTransportParametersViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView>();
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string> HostProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string>("Host");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, System.Nullable<int>> PortProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, System.Nullable<int>>("Port");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string> LoginProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string>("Login");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string> PasswordProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string>("Password");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string> RemotePathProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string>("RemotePath");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string> LocalPathProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, string>("LocalPath");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, System.Nullable<bool>> IsArchiveDisabledProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, System.Nullable<bool>>("IsArchiveDisabled");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, Lanlavik.PV.Common.Import.FileTransportParameters, FileTransportParametersView> FileTransportParametersProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Import.SFTPTransportParameters, SFTPTransportParametersView, Lanlavik.PV.Common.Import.FileTransportParameters, FileTransportParametersView>("FileTransportParameters");
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Host
        {
            get => this.GetValue<string>(HostProperty);
            set => this.SetValue<string>(HostProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Port
        {
            get => this.GetValue<System.Nullable<int>>(PortProperty);
            set => this.SetValue<System.Nullable<int>>(PortProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Login
        {
            get => this.GetValue<string>(LoginProperty);
            set => this.SetValue<string>(LoginProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Password
        {
            get => this.GetValue<string>(PasswordProperty);
            set => this.SetValue<string>(PasswordProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string RemotePath
        {
            get => this.GetValue<string>(RemotePathProperty);
            set => this.SetValue<string>(RemotePathProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string LocalPath
        {
            get => this.GetValue<string>(LocalPathProperty);
            set => this.SetValue<string>(LocalPathProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsArchiveDisabled
        {
            get => this.GetValue<System.Nullable<bool>>(IsArchiveDisabledProperty);
            set => this.SetValue<System.Nullable<bool>>(IsArchiveDisabledProperty, value);
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public FileTransportParametersView FileTransportParameters
        {
            get => this.GetValue<FileTransportParametersView>(FileTransportParametersProperty);
        }
    }
    #endregion
}
