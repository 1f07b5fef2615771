using System;
using System.CodeDom.Compiler;
using System.Text;
using System.Windows;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;


namespace Lanlavik.PV.Core.Map.Config.Sheet.InputSheet
{
    using SheetBusinessKind = Lanlavik.PV.Common.Map.Config.Sheet.SheetBusinessKind;
    /// <summary>
    /// Type de planche vue.
    /// </summary>
    public class SheetBusinessKindView : EntityViewBase<SheetBusinessKind>
    {
        /// <summary>
        /// Obtient si la planche est standard
        /// </summary>
        public Boolean IsSystem
        {
            get
            {
                return (this.DomainId == PVContextManager.GetLanlavikDomain());
            }
        }
        /// <summary>
        /// Obtient le type de droit d'une planche
        /// </summary>
        public Rights.RightType SheetBusinessKindRightType
        {
            get
            {
                return IsSystem ? Rights.RightType.Read : Rights.RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Obtient le libellé du Type de planche
        /// </summary>
        [DependOn("SheetBusinessKindType")]
        public String SheetBusinessKindTypeName
        {
            get 
            {
                return ApplicationResources.Instance.GetString(SheetBusinessKindType.ResourceValueOf());
            }
            
        } 
        /// <summary>
        /// Obtient l'état autorisé.
        /// </summary>
        public  Visibility SheetBusinessKindTypeVisibility
        {
            get
            {
                Boolean hasDefaultFarmGroupRight = !FunctionManager.Instance.IsRightTypeNone("286");
                Boolean hasFarmGroupRight = !FunctionManager.Instance.IsRightTypeNone("279");
                return hasDefaultFarmGroupRight && hasFarmGroupRight
                           ? Visibility.Visible
                           : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Obtient le type de droit du détail
        /// </summary>
        [DependOn("SheetBusinessKindType")]
        public Rights.RightType DetailRightType
        {
            get
            {
                return this.SheetBusinessKindType != SheetBusinessKindType.WorkingTable ? Rights.RightType.Read : Rights.RightType.ReadWrite;
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return base.GetValue<Guid>(IdProperty); }
            set { base.SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String Name
        {
            get { return base.GetValue<String>(NameProperty); }
            set { base.SetValue<String>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsMultiple
        {
            get { return base.GetValue<Nullable<short>>(IsMultipleProperty); }
            set { base.SetValue<Nullable<short>>(IsMultipleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> MinScale
        {
            get { return base.GetValue<Nullable<int>>(MinScaleProperty); }
            set { base.SetValue<Nullable<int>>(MinScaleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> MaxScale
        {
            get { return base.GetValue<Nullable<int>>(MaxScaleProperty); }
            set { base.SetValue<Nullable<int>>(MaxScaleProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SheetBusinessKindKind SheetBusinessKindKind
        {
            get { return base.GetValue<SheetBusinessKindKind>(SheetBusinessKindKindProperty); }
            set { base.SetValue<SheetBusinessKindKind>(SheetBusinessKindKindProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsZoomable
        {
            get { return base.GetValue<Nullable<short>>(IsZoomableProperty); }
            set { base.SetValue<Nullable<short>>(IsZoomableProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsNameable
        {
            get { return base.GetValue<Nullable<short>>(IsNameableProperty); }
            set { base.SetValue<Nullable<short>>(IsNameableProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsSecondaryObject
        {
            get { return base.GetValue<Nullable<short>>(IsSecondaryObjectProperty); }
            set { base.SetValue<Nullable<short>>(IsSecondaryObjectProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SideBarTabs AvailableSideBarTabs
        {
            get { return base.GetValue<SideBarTabs>(AvailableSideBarTabsProperty); }
            set { base.SetValue<SideBarTabs>(AvailableSideBarTabsProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public String Icon
        {
            get { return base.GetValue<String>(IconProperty); }
            set { base.SetValue<String>(IconProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ObjectBusinessKindView> ObjectBusinessKinds
        {
            get { return base.GetValue<ListView<ObjectBusinessKindView>>(ObjectBusinessKindsProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsVirtualSheet
        {
            get { return base.GetValue<Nullable<short>>(IsVirtualSheetProperty); }
            set { base.SetValue<Nullable<short>>(IsVirtualSheetProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> CanAddObjectBusinessKind
        {
            get { return base.GetValue<Nullable<short>>(CanAddObjectBusinessKindProperty); }
            set { base.SetValue<Nullable<short>>(CanAddObjectBusinessKindProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> DomainId
        {
            get { return base.GetValue<Nullable<int>>(DomainIdProperty); }
            set { base.SetValue<Nullable<int>>(DomainIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SheetBusinessKindType SheetBusinessKindType
        {
            get { return base.GetValue<SheetBusinessKindType>(SheetBusinessKindTypeProperty); }
            set { base.SetValue<SheetBusinessKindType>(SheetBusinessKindTypeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsUser
        {
            get { return base.GetValue<Nullable<short>>(IsUserProperty); }
            set { base.SetValue<Nullable<short>>(IsUserProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> FunctionnalRightId
        {
            get { return base.GetValue<Nullable<int>>(FunctionnalRightIdProperty); }
            set { base.SetValue<Nullable<int>>(FunctionnalRightIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> DomainRightId
        {
            get { return base.GetValue<Nullable<int>>(DomainRightIdProperty); }
            set { base.SetValue<Nullable<int>>(DomainRightIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> FarmGroupRightId
        {
            get { return base.GetValue<Nullable<int>>(FarmGroupRightIdProperty); }
            set { base.SetValue<Nullable<int>>(FarmGroupRightIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> FarmRightId
        {
            get { return base.GetValue<Nullable<int>>(FarmRightIdProperty); }
            set { base.SetValue<Nullable<int>>(FarmRightIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SheetBusinessKind, SheetBusinessKindView> SheetBusinessKindViewInstance = new EntityInstanceProperty<SheetBusinessKind, SheetBusinessKindView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Guid> IdProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, String> NameProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, String>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>> IsMultipleProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>>("IsMultiple");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>> MinScaleProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>>("MinScale");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>> MaxScaleProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>>("MaxScale");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, SheetBusinessKindKind> SheetBusinessKindKindProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, SheetBusinessKindKind>("SheetBusinessKindKind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>> IsZoomableProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>>("IsZoomable");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>> IsNameableProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>>("IsNameable");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>> IsSecondaryObjectProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>>("IsSecondaryObject");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, SideBarTabs> AvailableSideBarTabsProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, SideBarTabs>("AvailableSideBarTabs");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, String> IconProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, String>("Icon");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<SheetBusinessKind, SheetBusinessKindView, ObjectBusinessKind, ObjectBusinessKindView> ObjectBusinessKindsProperty = new EntityListProperty<SheetBusinessKind, SheetBusinessKindView, ObjectBusinessKind, ObjectBusinessKindView>("ObjectBusinessKinds");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>> IsVirtualSheetProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>>("IsVirtualSheet");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>> CanAddObjectBusinessKindProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>>("CanAddObjectBusinessKind");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>> DomainIdProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>>("DomainId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, SheetBusinessKindType> SheetBusinessKindTypeProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, SheetBusinessKindType>("SheetBusinessKindType");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>> IsUserProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<short>>("IsUser");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>> FunctionnalRightIdProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>>("FunctionnalRightId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>> DomainRightIdProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>>("DomainRightId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>> FarmGroupRightIdProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>>("FarmGroupRightId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>> FarmRightIdProperty = new EntityValueProperty<SheetBusinessKind, SheetBusinessKindView, Nullable<int>>("FarmRightId");
    }
}
