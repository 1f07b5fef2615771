/*
 * Presents a Report entity as a view with typed properties. Each property reads and writes through
 * a static descriptor that names the entity member by string. The static constructor creates every
 * descriptor and hooks SetDefaultValues. As a result, each new entity created through
 * ReportViewInstance gets a fresh Guid and a PrintingDataKind chosen from the solution's customer
 * kind. IsCustomOverrideRightType combines PrintingDataKind with that customer kind to return
 * Granted or Forbidden. ReportDeleteManager uses that value to decide which reports may be
 * deleted.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Data;
using System.ServiceModel;
using System.Windows;

namespace Lanlavik.PV.Core.Printing.Report
{
    public class ReportView : EntityViewBase<Common.Printing.Report.Report>
    {
        #region Properties

        /// <summary>
        /// Instance descriptor for the entity. Its SetDefaultValues event is where new entities
        /// receive their initial Id and PrintingDataKind.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Windows.Data.PropertyDescription.EntityInstanceProperty<Common.Printing.Report.Report, ReportView> ReportViewInstance;

        /// <summary>
        /// Declares PrintingDataKind as the property this computed value depends on. It is the only
        /// view property the getter reads.
        /// </summary>
        [Lanlavik.Data.DependOn(nameof(PrintingDataKind))]
        public Rights.RightType IsCustomOverrideRightType
        {
            get
            {
                // Only CustomData reports can be forbidden. CustomData with a customer kind other
                // than NotRedistributed gives Forbidden. CustomData with NotRedistributed gives
                // Granted, and NativeData gives Granted for any customer kind.
                if (PrintingDataKind == PrintingDataKind.CustomData && FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.NotRedistributed)
                {
                    return RightType.Forbidden;
                }

                return RightType.Granted;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Each descriptor's string argument in the static constructor must match the entity member
        /// name, and its last type argument must match the property's type.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<Common.Printing.Report.Report, ReportView, string> FileNameProperty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<Common.Printing.Report.Report, ReportView, Guid> IdProperty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<Common.Printing.Report.Report, ReportView, string> NameProperty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<Common.Printing.Report.Report, ReportView, PrintingDataKind> PrintingDataKindProperty;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<Common.Printing.Report.Report, ReportView, string> VersionProperty;
        /// <summary>
        /// Order is nullable, so a report may carry no order value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<Common.Printing.Report.Report, ReportView, int?> OrderProperty;
        /// <summary>
        /// ComputedRightId is nullable like Order and, like every other value, is only stored and
        /// read back here.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<Common.Printing.Report.Report, ReportView, int?> ComputedRightIdProperty;

        #endregion
        #region Constructors
        #region CodeDomGenerated
        /// <summary>
        /// Declared apart from the other descriptors but created in the same static constructor,
        /// before the handler is attached.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, string> NameResourceIdProperty;
        
        /// <summary>
        /// Creates every descriptor before subscribing to SetDefaultValues, so all properties are
        /// ready by the time any default is applied.
        /// </summary>
        static ReportView()
        {
        ReportViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView>();
        FileNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, string>("FileName");
        IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, System.Guid>("Id");
        NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, string>("Name");
        PrintingDataKindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, Lanlavik.PV.Common.Printing.Report.PrintingDataKind>("PrintingDataKind");
        VersionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, string>("Version");
        OrderProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, System.Nullable<int>>("Order");
        ComputedRightIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, System.Nullable<int>>("ComputedRightId");
        NameResourceIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Printing.Report.Report, ReportView, string>("NameResourceId");
        // A static subscription, so it applies to every new entity created through
        // ReportViewInstance, not to one view.
        ReportViewInstance.SetDefaultValues += ReportViewInstance_SetDefaultValues;
        }
        #endregion
        
        #region CodeDomGenerated
        private static void ReportViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Printing.Report.Report, ReportView> e)
        {
            // Each new entity gets a fresh Guid as its Id, so ids never depend on user input.
            e.NewEntity.Id = Guid.NewGuid();

            // New reports are always Granted in IsCustomOverrideRightType. NotRedistributed
            // customers get CustomData, which that getter grants. Other customers get NativeData,
            // which is granted for any customer kind.
            if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.NotRedistributed)
            {
                e.NewEntity.PrintingDataKind = PrintingDataKind.CustomData;
            }
            else
            {
                e.NewEntity.PrintingDataKind = PrintingDataKind.NativeData;
            }
        }
        #endregion
        #endregion

        #region Methods
        #region CodeDomGenerated
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string FileName
        {
            get
            {
                // Reads the entity value through its descriptor, as every property on this view
                // does.
                return this.GetValue<string>(FileNameProperty);
            }
            set
            {
                this.SetValue<string>(FileNameProperty, value);
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id
        {
            get
            {
                return this.GetValue<System.Guid>(IdProperty);
            }
            set
            {
                this.SetValue<System.Guid>(IdProperty, value);
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return this.GetValue<string>(NameProperty);
            }
            set
            {
                this.SetValue<string>(NameProperty, value);
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.Printing.Report.PrintingDataKind PrintingDataKind
        {
            get
            {
                return this.GetValue<Lanlavik.PV.Common.Printing.Report.PrintingDataKind>(PrintingDataKindProperty);
            }
            set
            {
                // Writes go through the descriptor into the entity, which is what
                // IsCustomOverrideRightType later reads back.
                this.SetValue<Lanlavik.PV.Common.Printing.Report.PrintingDataKind>(PrintingDataKindProperty, value);
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Version
        {
            get
            {
                return this.GetValue<string>(VersionProperty);
            }
            set
            {
                this.SetValue<string>(VersionProperty, value);
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Order
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(OrderProperty);
            }
            set
            {
                this.SetValue<System.Nullable<int>>(OrderProperty, value);
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> ComputedRightId
        {
            get
            {
                return this.GetValue<System.Nullable<int>>(ComputedRightIdProperty);
            }
            set
            {
                this.SetValue<System.Nullable<int>>(ComputedRightIdProperty, value);
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NameResourceId
        {
            get
            {
                return this.GetValue<string>(NameResourceIdProperty);
            }
            set
            {
                this.SetValue<string>(NameResourceIdProperty, value);
            }
        }
        /// <summary>
        /// Does nothing of its own; all descriptor setup happens once in the static constructor.
        /// </summary>
        public ReportView()
        {
        }
        #endregion
        #endregion
    }
}
