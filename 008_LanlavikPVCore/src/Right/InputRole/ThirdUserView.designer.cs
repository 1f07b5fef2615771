namespace Lanlavik.PV.Core.Right.InputRole
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("IW.Modeler.Build", "1.0.0.0")]
    public partial class ThirdUserView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Right.ThirdUser>
    {
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView> ThirdUserViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView>();

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView, System.Guid> ThirdIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView, System.Guid>("ThirdId");
        
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView, string> FirstNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView, string>("FirstName");
        
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView, string> LastNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView, string>("LastName");
        
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView, string> LoginProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView, string>("Login");


        [global::System.Diagnostics.DebuggerNonUserCode()]
        static ThirdUserView()
        {
            ThirdUserView.ThirdUserViewInstance.Validating += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView>>(ThirdUserViewInstance_Validating);
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        private static void ThirdUserViewInstance_Validating(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Right.ThirdUser, ThirdUserView> e)
        {
            Lanlavik.Data.BusinessResult businessResultTemp = new Lanlavik.Data.BusinessResult();
            if (e.EntityView.UpdatingEntity != null
                && string.IsNullOrEmpty(e.EntityView.UpdatingEntity.Login))
            {
                businessResultTemp.EntitiesRef[e.EntityView.UpdatingEntity].PropertiesRef["ThirdId"].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Required, Lanlavik.Data.BusinessViolationLevel.Error, "Core.Right.Message.UserRoleNameRequiredError");
            }
            if (businessResultTemp.HasViolations())
            {
                ((Lanlavik.Data.IBusinessResult)e.BusinessResult).Merge(businessResultTemp);
            }         
        }

        
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public System.Guid ThirdId
        {
            get
            {
                return this.GetValue(ThirdUserView.ThirdIdProperty);
            }

            set
            {
                this.SetValue(ThirdUserView.ThirdIdProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public string FirstName
        {
            get
            {
                return this.GetValue(ThirdUserView.FirstNameProperty);
            }

            set
            {
                this.SetValue(ThirdUserView.FirstNameProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public string LastName
        {
            get
            {
                return this.GetValue(ThirdUserView.LastNameProperty);
            }

            set
            {
                this.SetValue(ThirdUserView.LastNameProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public string Login
        {
            get
            {
                return this.GetValue(ThirdUserView.LoginProperty);
            }

            set
            {
                this.SetValue(ThirdUserView.LoginProperty, value);
            }
        }
    }
}
