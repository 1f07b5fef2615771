namespace Lanlavik.PV.Core.Right.InputRole
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("IW.Modeler.Build", "1.0.0.0")]
    public partial class RoleView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Right.Role>
    {
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Right.Role, RoleView> RoleViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Right.Role, RoleView>();

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, System.Guid>("Id");
        
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, string>("Name");
        
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, string> CommentProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, string>("Comment");
        
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, short> IsSystemProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, short>("IsSystem");
        
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, Lanlavik.PV.Common.Right.UserRoleKinds> UserRoleKindCodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Role, RoleView, Lanlavik.PV.Common.Right.UserRoleKinds>("UserRoleKindCode");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Right.Role, RoleView, Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView> ThirdUsersProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Right.Role, RoleView, Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView>("ThirdUsers");

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public System.Guid Id
        {
            get
            {
                return this.GetValue(RoleView.IdProperty);
            }

            set
            {
                this.SetValue(RoleView.IdProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public string Name
        {
            get
            {
                return this.GetValue(RoleView.NameProperty);
            }

            set
            {
                this.SetValue(RoleView.NameProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public string Comment
        {
            get
            {
                return this.GetValue(RoleView.CommentProperty);
            }

            set
            {
                this.SetValue(RoleView.CommentProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public short IsSystem
        {
            get
            {
                return this.GetValue(RoleView.IsSystemProperty);
            }

            set
            {
                this.SetValue(RoleView.IsSystemProperty, value);
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.PV.Common.Right.UserRoleKinds UserRoleKindCode
        {
            get
            {
                return this.GetValue(RoleView.UserRoleKindCodeProperty);
            }

            set
            {
                this.SetValue(RoleView.UserRoleKindCodeProperty, value);
            }
        }
        
        
        private Lanlavik.Rights.RightType _isSystemOverrideRightType = Lanlavik.Rights.RightType.WriteOrExecute;
        
        
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Windows.Data.ListView<ThirdUserView> ThirdUsers
        {
            get
            {
                return this.GetValue(RoleView.ThirdUsersProperty);
            }
        }
        
        [Lanlavik.Data.DependOn("IsSystem")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Rights.RightType IsSystemOverrideRightType
        {
            get
            {
                if (this.IsSystem == 1)
                {
                    this._isSystemOverrideRightType = Lanlavik.Rights.RightType.Read;
                }
                else
                {
                    this._isSystemOverrideRightType = Lanlavik.Rights.RightType.WriteOrExecute;
                }
                return this._isSystemOverrideRightType;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        static RoleView()
        {
            RoleView.RoleViewInstance.SetDefaultValues += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Right.Role, RoleView>>(RoleViewInstance_SetDefaultValues);
            ((Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<Lanlavik.PV.Common.Right.Role, RoleView, Lanlavik.PV.Common.Right.UserRoleKinds>)RoleView.UserRoleKindCodeProperty).Changing += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Right.Role,RoleView,Lanlavik.PV.Common.Right.UserRoleKinds>>(UserRoleKindCodeProperty_Changing);
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        private static void UserRoleKindCodeProperty_Changing(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Right.Role, RoleView, Lanlavik.PV.Common.Right.UserRoleKinds> e)
        {
            Lanlavik.Data.BusinessResult businessResultTemp = new Lanlavik.Data.BusinessResult();
            if (e.ProposedValue != e.CurrentValue)
            {
                new RoleRule().CheckRoleKindChange(e.EntityView.UpdatingEntity, businessResultTemp);
                
                if (!e.EntityView.IsAdding
                    && !businessResultTemp.HasViolations()
                    && Lanlavik.Windows.DialogBox.ShowMessage("Core.Right.Message.UserRoleKindCodeChange", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    e.CancelValue = true;
                }
                
                if (businessResultTemp.HasViolations())
                {
                    ((Lanlavik.Data.IBusinessResult)e.BusinessResult).Merge(businessResultTemp);
                }
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        private static void RoleViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Right.Role, RoleView> e)
        {
            new Lanlavik.PV.Core.Right.RoleRule().InitializeDefaultValues(e.NewEntity);
        }
    }
}
