using Lanlavik.PV.Common.List.Target;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.List.Target.InputTarget
{
    public class TargetView : EntityViewBase<global::Lanlavik.PV.Common.List.Target.Target>
    {
        ///<summary>
        /// Property on <see cref="TargetView"/> view for <see cref="TargetView.Entity"/> member accessor with Target type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView> TargetViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView>();

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="global::System.Guid"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, global::System.Guid> IdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, global::System.Guid>("Id");

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="string"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, string> EDICodeProperty = new EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, string>("EDICode");

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="short?"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, short?> IsVisibleProperty = new EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, short?>("IsVisible");

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="string"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, string> NameProperty = new EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, string>("Name");

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="System.Guid?"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, global::System.Nullable<global::System.Guid>> NationalIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, global::System.Nullable<global::System.Guid>>("NationalId");

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="int?"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, global::System.Nullable<int>> TargetKindIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, global::System.Nullable<int>>("TargetKindId");

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor with TargetCuadernoInfo type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, global::Lanlavik.PV.Common.List.Target.TargetCuadernoInfo, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView> CuadernoInfoProperty = new EntityReferenceProperty<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView, global::Lanlavik.PV.Common.List.Target.TargetCuadernoInfo, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView>("CuadernoInfo");

        static TargetView()
        {
            TargetViewInstance.Validating += TargetViewInstance_Validating;
        }

        private static void TargetViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<global::Lanlavik.PV.Common.List.Target.Target, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView> e)
        {
            Data.BusinessResult br = new Data.BusinessResult();
            global::Lanlavik.PV.Common.List.Target.Target target = e.EntityView.UpdatingEntity;
            new TargetRule().CheckRequiredTargetFields(target, Windows.Rights.FunctionManager.Instance.GetFunction("13"), br);
            if (br.HasViolations())
            {
                e.BusinessResult.Merge(br);
            }
        }

        /// <summary>
        /// Référentiel ou Local
        /// </summary>
        [Data.DependOn("NationalId")]
        public string ReferentialForeground
        {
            get
            {
                global::Lanlavik.PV.Common.List.Target.LookupTarget target = null;
                if (NationalId != null)
                {
                    target =
                        Module.InstanceFor(PV.Core.List.Target.LookupTargetDataProvider.Description).GetEntity(NationalId.Value);
                }

                return target != null ? PVLookupHelper.GetForeground(target.IsReferential, target.IsVisible) : "Black";
            }
        }

        ///<summary>
        /// Gets the value of the <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view's <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="global::System.Guid"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid Id
        {
            get
            {
                return this.GetValue(IdProperty);
            }
            set
            {
                this.SetValue(IdProperty, value);
            }
        }

        ///<summary>
        /// Gets the value of the <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view's <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="string"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string EDICode
        {
            get
            {
                return this.GetValue(EDICodeProperty);
            }
            set
            {
                this.SetValue(EDICodeProperty, value);
            }
        }

        ///<summary>
        /// Gets the value of the <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view's <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="short?"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsVisible
        {
            get
            {
                return this.GetValue(IsVisibleProperty);
            }
            set
            {
                this.SetValue(IsVisibleProperty, value);
            }
        }

        ///<summary>
        /// Gets the value of the <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view's <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="string"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                return this.GetValue(NameProperty);
            }
            set
            {
                this.SetValue(NameProperty, value);
            }
        }

        ///<summary>
        /// Gets the value of the <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view's <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="System.Guid?"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Guid> NationalId
        {
            get
            {
                return this.GetValue(NationalIdProperty);
            }
            set
            {
                this.SetValue(NationalIdProperty, value);
            }
        }

        ///<summary>
        /// Gets the value of the <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view's <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor on <see cref="int?"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<int> TargetKindId
        {
            get
            {
                return this.GetValue(TargetKindIdProperty);
            }
            set
            {
                this.SetValue(TargetKindIdProperty, value);
            }
        }

        ///<summary>
        /// Gets the value of the <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView"/> view's <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetView.Entity"/> member accessor with global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView CuadernoInfo
        {
            get
            {
                return this.GetValue(CuadernoInfoProperty);
            }
        }
    }
    
    public class TargetCuadernoInfoView : EntityViewBase<global::Lanlavik.PV.Common.List.Target.TargetCuadernoInfo>
    {
        public TargetCuadernoInfoView()
        {
        }

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView.Entity"/> member accessor on <see cref="string"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.List.Target.TargetCuadernoInfo, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView, string> SiexCodeProperty = new EntityValueProperty<global::Lanlavik.PV.Common.List.Target.TargetCuadernoInfo, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView, string>("SiexCode");

        ///<summary>
        /// Property on <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView"/> view for <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView.Entity"/> member accessor with TargetCuadernoInfo type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.List.Target.TargetCuadernoInfo, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView> TargetCuadernoInfoViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.List.Target.TargetCuadernoInfo, global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView>();

        ///<summary>
        /// Gets the value of the <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView"/> view's <see cref="global::Lanlavik.PV.Core.List.Target.InputTarget.TargetCuadernoInfoView.Entity"/> member accessor on <see cref="string"/> type.
        ///</summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SiexCode
        {
            get
            {
                return this.GetValue(SiexCodeProperty);
            }
            set
            {
                this.SetValue(SiexCodeProperty, value);
            }
        }
    }

    public class LookupTargetKindView : EntityViewBase<LookupTargetKind>
    {
        /// <summary>
        /// Instance property.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupTargetKind, LookupTargetKindView> LookupTargetKindViewInstance = new EntityInstanceProperty<LookupTargetKind, LookupTargetKindView>();

        /// <summary>
        /// Id property on <see cref="LookupTargetKindView"/> for <see cref="Entity.Id"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupTargetKind, LookupTargetKindView, int> IdProperty
            = new EntityValueProperty<LookupTargetKind, LookupTargetKindView, int>("Id");

        /// <summary>
        /// Gets or sets the value of the <see cref="Entity.Id"/> property on <see cref="LookupTargetKindView"/>.
        /// </summary>
        public int Id
        {
            get { return this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Name property on <see cref="LookupTargetKindView"/> for <see cref="Entity.Name"/>.
        /// </summary>
        public static readonly EntityValueProperty<LookupTargetKind, LookupTargetKindView, string> NameProperty
            = new EntityValueProperty<LookupTargetKind, LookupTargetKindView, string>("Name");

        /// <summary>
        /// Gets or sets the value of the <see cref="Entity.Name"/> property on <see cref="LookupTargetKindView"/>.
        /// </summary>
        public string Name
        {
            get { return this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }
    }
}
