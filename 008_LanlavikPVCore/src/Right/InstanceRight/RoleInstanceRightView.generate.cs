#region File auto-generated with tool 12.34.0.0

namespace Lanlavik.PV.Core.Right.InstanceRight
{
    using Lanlavik.Windows.Data.PropertyDescription;

    using System.CodeDom.Compiler;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Right.InstanceRight;

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public partial class RoleInstanceRightView
    {
        #region Properties public instances

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView> RoleInstanceRightViewInstance = new EntityInstanceProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView>();

        #endregion



        #region Properties public value

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::Lanlavik.PV.Common.Right.UserRoleKinds> UserRoleKindCodeProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::Lanlavik.PV.Common.Right.UserRoleKinds>("UserRoleKindCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::Lanlavik.PV.Common.Right.UserRoleKinds UserRoleKindCode
        {
            get
            {
                return GetValue(UserRoleKindCodeProperty);
            }
            set
            {
                SetValue(UserRoleKindCodeProperty, value);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::System.Guid> InstanceRightIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::System.Guid>("InstanceRightId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid InstanceRightId
        {
            get
            {
                return GetValue(InstanceRightIdProperty);
            }
            set
            {
                SetValue(InstanceRightIdProperty, value);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::System.Guid> RoleIdProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::System.Guid>("RoleId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid RoleId
        {
            get
            {
                return GetValue(RoleIdProperty);
            }
            set
            {
                SetValue(RoleIdProperty, value);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, string> RoleNameProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, string>("RoleName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string RoleName
        {
            get
            {
                return GetValue(RoleNameProperty);
            }
            set
            {
                SetValue(RoleNameProperty, value);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::System.Nullable<short>> InstanceRightValueProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::System.Nullable<short>>("InstanceRightValue");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<short> InstanceRightValue
        {
            get
            {
                return GetValue(InstanceRightValueProperty);
            }
            set
            {
                SetValue(InstanceRightValueProperty, value);
            }
        }


        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::System.Nullable<bool>> IsUserRoleSystemProperty = new EntityValueProperty<global::Lanlavik.PV.Common.Right.InstanceRight.RoleInstanceRight, global::Lanlavik.PV.Core.Right.InstanceRight.RoleInstanceRightView, global::System.Nullable<bool>>("IsUserRoleSystem");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<bool> IsUserRoleSystem
        {
            get
            {
                return GetValue(IsUserRoleSystemProperty);
            }
            set
            {
                SetValue(IsUserRoleSystemProperty, value);
            }
        }


        #endregion

    }
}

#endregion
