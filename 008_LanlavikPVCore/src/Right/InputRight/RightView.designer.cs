namespace Lanlavik.PV.Core.Right.InputRight
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("IW.Modeler.Build", "1.0.0.0")]
    public partial class RightView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Right.Right>
    {
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Right.Right, RightView> RightViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Right.Right, RightView>();

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, int> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, int>("Id");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, string>("Name");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, Lanlavik.PV.Common.Right.RightKinds> KindProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, Lanlavik.PV.Common.Right.RightKinds>("Kind");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, System.Nullable<int>> IsVisibleProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, System.Nullable<int>>("IsVisible");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, System.Nullable<int>> OrderNumberProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Right.Right, RightView, System.Nullable<int>>("OrderNumber");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Right.Right, RightView, Lanlavik.PV.Common.Right.RoleRight, RoleRightView> RoleRightsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Right.Right, RightView, Lanlavik.PV.Common.Right.RoleRight, RoleRightView>("RoleRights");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Right.Right, RightView, Lanlavik.PV.Common.Right.Right, RightView> ChildRightsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Right.Right, RightView, Lanlavik.PV.Common.Right.Right, RightView>("ChildRights");

        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Right.Right, RightView, Lanlavik.PV.Common.Right.Right, RightView> ChildRightVariablesProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<Lanlavik.PV.Common.Right.Right, RightView, Lanlavik.PV.Common.Right.Right, RightView>("ChildRightVariables");
        
        
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public int Id
        {
            get
            {
                return this.GetValue(RightView.IdProperty);
            }

            set
            {
                this.SetValue(RightView.IdProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public string Name
        {
            get
            {
                return this.GetValue(RightView.NameProperty);
            }

            set
            {
                this.SetValue(RightView.NameProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.PV.Common.Right.RightKinds Kind
        {
            get
            {
                return this.GetValue(RightView.KindProperty);
            }

            set
            {
                this.SetValue(RightView.KindProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public System.Nullable<int> IsVisible
        {
            get
            {
                return this.GetValue(RightView.IsVisibleProperty);
            }

            set
            {
                this.SetValue(RightView.IsVisibleProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public System.Nullable<int> OrderNumber
        {
            get
            {
                return this.GetValue(RightView.OrderNumberProperty);
            }

            set
            {
                this.SetValue(RightView.OrderNumberProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Windows.Data.ListView<RoleRightView> RoleRights
        {
            get
            {
                return this.GetValue(RightView.RoleRightsProperty);
            }

            set
            {
                this.SetValue(RightView.RoleRightsProperty, value);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Windows.Data.ListView<RightView> ChildRights
        {
            get
            {
                return this.GetValue(RightView.ChildRightsProperty);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Windows.Data.ListView<RightView> ChildRightVariables
        {
            get
            {
                return this.GetValue(RightView.ChildRightVariablesProperty);
            }
        }
        
        
        private Lanlavik.Rights.RightType _overrideRightTypeFunction = Lanlavik.Rights.RightType.WriteOrExecute;

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Rights.RightType OverrideRightTypeFunction
        {
            get
            {
                if (((int)this.Kind & (int)Lanlavik.PV.Common.Right.RightKinds.Function) == (int)Lanlavik.PV.Common.Right.RightKinds.Function)
                {
                    this._overrideRightTypeFunction = Lanlavik.Rights.RightType.WriteOrExecute;
                }
                else
                {
                    this._overrideRightTypeFunction = Lanlavik.Rights.RightType.None;
                }
                return this._overrideRightTypeFunction;
            }
        }

        private Lanlavik.Rights.RightType _overrideRightTypeConcept = Lanlavik.Rights.RightType.WriteOrExecute;

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Rights.RightType OverrideRightTypeConcept
        {
            get
            {
                if (((int)this.Kind & (int)Lanlavik.PV.Common.Right.RightKinds.Concept) == (int)Lanlavik.PV.Common.Right.RightKinds.Concept || ((int)this.Kind & (int)Lanlavik.PV.Common.Right.RightKinds.ConceptAccess) == (int)Lanlavik.PV.Common.Right.RightKinds.ConceptAccess || ((int)this.Kind & (int)Lanlavik.PV.Common.Right.RightKinds.ConceptDelete) == (int)Lanlavik.PV.Common.Right.RightKinds.ConceptDelete || ((int)this.Kind & (int)Lanlavik.PV.Common.Right.RightKinds.ConceptEdit) == (int)Lanlavik.PV.Common.Right.RightKinds.ConceptEdit)
                {
                    this._overrideRightTypeConcept = Lanlavik.Rights.RightType.WriteOrExecute;
                }
                else
                {
                    this._overrideRightTypeConcept = Lanlavik.Rights.RightType.None;
                }
                return this._overrideRightTypeConcept;
            }
        }

        private Lanlavik.Rights.RightType _overrideRightTypeVariable = Lanlavik.Rights.RightType.WriteOrExecute;

        [global::System.Diagnostics.DebuggerNonUserCode()]
        public Lanlavik.Rights.RightType OverrideRightTypeVariable
        {
            get
            {
                if (this.ChildRightVariables != null)
                {
                    this._overrideRightTypeVariable = Lanlavik.Rights.RightType.WriteOrExecute;
                }
                else
                {
                    this._overrideRightTypeVariable = Lanlavik.Rights.RightType.None;
                }
                return this._overrideRightTypeVariable;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public RightView()
        {
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        static RightView()
        {
        }
    }
}
