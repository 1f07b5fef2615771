namespace Lanlavik.PV.Core.Printing.Group.GrpPrinting {
    using System;
    using Lanlavik.PV.Common.Printing.Report;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;

    public class ReportView : EntityViewBase<Report> {
        
        static ReportView() {
            ReportViewInstance = new EntityInstanceProperty<Report, ReportView>();
            FileNameProperty = new EntityValueProperty<Report, ReportView, System.String>("FileName");
            IdProperty = new EntityValueProperty<Report, ReportView, System.Guid>("Id");
            NameProperty = new EntityValueProperty<Report, ReportView, System.String>("Name");
            PrintingDataKindProperty = new EntityValueProperty<Report, ReportView, PrintingDataKind>("PrintingDataKind");
            VersionProperty = new EntityValueProperty<Report, ReportView, System.String>("Version");
            OrderProperty = new EntityValueProperty<Report, ReportView, System.Nullable<System.Int32>>("Order");
            ComputedRightIdProperty = new EntityValueProperty<Report, ReportView, System.Nullable<System.Int32>>("ComputedRightId");
            NameResourceIdProperty = new EntityValueProperty<Report, ReportView, System.String>("NameResourceId");
        }
        
        #region Properties
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Report, ReportView> ReportViewInstance;
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Report, ReportView, System.String> FileNameProperty;
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Report, ReportView, System.Guid> IdProperty;
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Report, ReportView, System.String> NameProperty;
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Report, ReportView, PrintingDataKind> PrintingDataKindProperty;
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Report, ReportView, System.String> VersionProperty;

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Report, ReportView, System.Nullable<System.Int32>> OrderProperty;

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Report, ReportView, System.Nullable<System.Int32>> ComputedRightIdProperty;

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Report, ReportView, System.String> NameResourceIdProperty;
        #endregion
        
        #region Accessors
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String FileName {
            get {
                return this.GetValue(FileNameProperty);
            }
            set {
                this.SetValue(FileNameProperty, value);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id {
            get {
                return this.GetValue(IdProperty);
            }
            set {
                this.SetValue(IdProperty, value);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Name {
            get {
                return this.GetValue(NameProperty);
            }
            set {
                this.SetValue(NameProperty, value);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PrintingDataKind PrintingDataKind {
            get {
                return this.GetValue(PrintingDataKindProperty);
            }
            set {
                this.SetValue(PrintingDataKindProperty, value);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String Version {
            get {
                return this.GetValue(VersionProperty);
            }
            set {
                this.SetValue(VersionProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> Order {
            get {
                return this.GetValue(OrderProperty);
            }
            set {
                this.SetValue(OrderProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Int32> ComputedRightId {
            get {
                return this.GetValue(ComputedRightIdProperty);
            }
            set {
                this.SetValue(ComputedRightIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.String NameResourceId {
            get {
                return this.GetValue(NameResourceIdProperty);
            }
            set {
                this.SetValue(NameResourceIdProperty, value);
            }
        }
        #endregion
    }
}
