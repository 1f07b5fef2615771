namespace Lanlavik.PV.Core.Right.InputRight
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("IW.Modeler.Build", "1.0.0.0")]
    public partial class RoleRightView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Right.RoleRight>
    {
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView> RoleRightViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView>();

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, int> RightIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, int>("RightId");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, System.Guid> RoleIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, System.Guid>("RoleId");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, string> RoleNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, string>("RoleName");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, Lanlavik.Rights.RightKind> RightValueProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, Lanlavik.Rights.RightKind>("RightValue");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, Lanlavik.Rights.RightKind> MaxValueProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.RoleRight, RoleRightView, Lanlavik.Rights.RightKind>("MaxValue");

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public int RightId
        {
            get
            {
                return this.GetValue(RoleRightView.RightIdProperty);
            }

            set
            {
                this.SetValue(RoleRightView.RightIdProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public System.Guid RoleId
        {
            get
            {
                return this.GetValue(RoleRightView.RoleIdProperty);
            }

            set
            {
                this.SetValue(RoleRightView.RoleIdProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public string RoleName
        {
            get
            {
                return this.GetValue(RoleRightView.RoleNameProperty);
            }

            set
            {
                this.SetValue(RoleRightView.RoleNameProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Rights.RightKind RightValue
        {
            get
            {
                return this.GetValue(RoleRightView.RightValueProperty);
            }

            set
            {
                this.SetValue(RoleRightView.RightValueProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Rights.RightKind MaxValue
        {
            get
            {
                return this.GetValue(RoleRightView.MaxValueProperty);
            }

            set
            {
                this.SetValue(RoleRightView.MaxValueProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        static RoleRightView()
        {
            Lanlavik.PV.Core.Right.InputRight.RoleRightView.RoleRightViewInstance.Initialized += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Right.RoleRight, Lanlavik.PV.Core.Right.InputRight.RoleRightView>>(RoleRightViewInstance_Initialized);
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        private static void RoleRightViewInstance_Initialized(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Right.RoleRight, RoleRightView> e)
        {
            if (e.Trigger == Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedTrigger.Relationship)
            {
                return;
            }
            e.EntityView.IsReadOnly = (e.EntityView.Entity.IsReadOnly == 1);
        }
    }
}
