using System.Windows;
using System.Windows.Controls.Primitives;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Interaction logique pour ThirdKindControl.xaml.
    /// </summary>
    public partial class ThirdKindControl : UIControl
    {
        #region LaboratoryRightType

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsLaboratoryRightType"/>.
        /// </summary>
        public static readonly DependencyProperty IsLaboratoryRightTypeProperty =
            DependencyProperty.Register(nameof(IsLaboratoryRightType), typeof(RightType), typeof(ThirdKindControl), new FrameworkPropertyMetadata(RightType.Edit));

        /// <summary>
        /// Obtient ou définit le RightType du control CheckBox 'IsLaboratory'.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : RightType.Edit.
        /// </remarks>
        public RightType IsLaboratoryRightType
        {
            get => (RightType)GetValue(IsLaboratoryRightTypeProperty);
            set => SetValue(IsLaboratoryRightTypeProperty, value);
        }

        #endregion LaboratoryRightType

        #region WorkProviderRightType

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsWorkProviderRightType"/>.
        /// </summary>
        public static readonly DependencyProperty IsWorkProviderRightTypeProperty =
            DependencyProperty.Register(nameof(IsWorkProviderRightType), typeof(RightType), typeof(ThirdKindControl), new FrameworkPropertyMetadata(RightType.Edit));

        /// <summary>
        /// Obtient ou définit le RightType du control CheckBox 'IsWorkProvider'.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : RightType.Edit.
        /// </remarks>
        public RightType IsWorkProviderRightType
        {
            get => (RightType)GetValue(IsWorkProviderRightTypeProperty);
            set => SetValue(IsWorkProviderRightTypeProperty, value);
        }

        #endregion WorkProviderRightType

        #region SupplierRightType

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsSupplierRightType"/>.
        /// </summary>
        public static readonly DependencyProperty IsSupplierRightTypeProperty =
            DependencyProperty.Register(nameof(IsSupplierRightType), typeof(RightType), typeof(ThirdKindControl), new FrameworkPropertyMetadata(RightType.Edit));

        /// <summary>
        /// Obtient ou définit le RightType du control CheckBox 'IsSupplier'.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : RightType.Edit.
        /// </remarks>
        public RightType IsSupplierRightType
        {
            get => (RightType)GetValue(IsSupplierRightTypeProperty);
            set => SetValue(IsSupplierRightTypeProperty, value);
        }

        #endregion SupplierRightType

        #region OwnerRightType

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsOwnerRightType"/>.
        /// </summary>
        public static readonly DependencyProperty IsOwnerRightTypeProperty =
            DependencyProperty.Register(nameof(IsOwnerRightType), typeof(RightType), typeof(ThirdKindControl), new FrameworkPropertyMetadata(RightType.Edit));

        /// <summary>
        /// Obtient ou définit le RightType du control CheckBox 'IsOwner'.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : RightType.Edit.
        /// </remarks>
        public RightType IsOwnerRightType
        {
            get => (RightType)GetValue(IsOwnerRightTypeProperty);
            set => SetValue(IsOwnerRightTypeProperty, value);
        }

        #endregion OwnerRightType

        #region ClientRightType

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsClientRightType"/>.
        /// </summary>
        public static readonly DependencyProperty IsClientRightTypeProperty =
            DependencyProperty.Register(nameof(IsClientRightType), typeof(RightType), typeof(ThirdKindControl), new FrameworkPropertyMetadata(RightType.Edit));

        /// <summary>
        /// Obtient ou définit le RightType du control CheckBox 'IsClient'.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : RightType.Edit.
        /// </remarks>
        public RightType IsClientRightType
        {
            get => (RightType)GetValue(IsClientRightTypeProperty);
            set => SetValue(IsClientRightTypeProperty, value);
        }

        #endregion ClientRightType

        #region EquipmentSupplierRightType

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsEquipmentSupplierRightType"/>.
        /// </summary>
        public static readonly DependencyProperty IsEquipmentSupplierRightTypeProperty =
            DependencyProperty.Register(nameof(IsEquipmentSupplierRightType), typeof(RightType), typeof(ThirdKindControl), new FrameworkPropertyMetadata(RightType.Edit));

        /// <summary>
        /// Obtient ou définit le RightType du control CheckBox 'IsEquipmentSupplier'.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : RightType.Edit.
        /// </remarks>
        public RightType IsEquipmentSupplierRightType
        {
            get => (RightType)GetValue(IsEquipmentSupplierRightTypeProperty);
            set => SetValue(IsEquipmentSupplierRightTypeProperty, value);
        }

        #endregion EquipmentSupplierRightType

        #region ServiceProviderRightType

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsServiceProviderRightType"/>.
        /// </summary>
        public static readonly DependencyProperty IsServiceProviderRightTypeProperty =
            DependencyProperty.Register(nameof(IsServiceProviderRightType), typeof(RightType), typeof(ThirdKindControl), new FrameworkPropertyMetadata(RightType.Edit));

        /// <summary>
        /// Obtient ou définit le RightType du control CheckBox 'IsServiceProvider'.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : RightType.Edit.
        /// </remarks>
        public RightType IsServiceProviderRightType
        {
            get => (RightType)GetValue(IsServiceProviderRightTypeProperty);
            set => SetValue(IsServiceProviderRightTypeProperty, value);
        }

        #endregion ServiceProviderRightType

        #region IsClient

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsClient"/>.
        /// </summary>
        public static readonly DependencyProperty IsClientProperty =
            DependencyProperty.Register(nameof(IsClient), typeof(bool), typeof(ThirdKindControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Obtient ou définit la 'Isclient' du control CheckBox.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : false.
        /// </remarks>
        public bool IsClient
        {
            get => (bool)GetValue(IsClientProperty);
            set => SetValue(IsClientProperty, value);
        }

        #endregion IsClient

        #region IsSupplier

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsSupplier"/>.
        /// </summary>
        public static readonly DependencyProperty IsSupplierProperty =
            DependencyProperty.Register(nameof(IsSupplier), typeof(bool), typeof(ThirdKindControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Obtient ou définit la 'IsSupplier' du control CheckBox.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : <see langword="false"/>.
        /// </remarks>
        public bool IsSupplier
        {
            get => (bool)GetValue(IsSupplierProperty);
            set => SetValue(IsSupplierProperty, value);
        }

        #endregion IsSupplier

        #region IsEquipmentSupplier

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsEquipmentSupplier"/>.
        /// </summary>
        public static readonly DependencyProperty IsEquipmentSupplierProperty =
            DependencyProperty.Register(nameof(IsEquipmentSupplier), typeof(bool), typeof(ThirdKindControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Obtient ou définit la 'IsEquipmentSupplier' du control CheckBox.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : false.
        /// </remarks>
        public bool IsEquipmentSupplier
        {
            get => (bool)GetValue(IsEquipmentSupplierProperty);
            set => SetValue(IsEquipmentSupplierProperty, value);
        }

        #endregion IsEquipmentSupplier

        #region IsWorkProvider

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsWorkProvider"/>.
        /// </summary>
        public static readonly DependencyProperty IsWorkProviderProperty =
            DependencyProperty.Register(nameof(IsWorkProvider), typeof(bool), typeof(ThirdKindControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Obtient ou définit la 'IsWorkProvider' du control CheckBox.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : false.
        /// </remarks>
        public bool IsWorkProvider
        {
            get => (bool)GetValue(IsWorkProviderProperty);
            set => SetValue(IsWorkProviderProperty, value);
        }

        #endregion IsWorkProvider

        #region IsServiceProvider

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsServiceProvider"/>.
        /// </summary>
        public static readonly DependencyProperty IsServiceProviderProperty =
            DependencyProperty.Register(nameof(IsServiceProvider), typeof(bool), typeof(ThirdKindControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Obtient ou définit la 'IsServiceProvider' du control CheckBox.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : false.
        /// </remarks>
        public bool IsServiceProvider
        {
            get => (bool)GetValue(IsServiceProviderProperty);
            set => SetValue(IsServiceProviderProperty, value);
        }

        #endregion IsServiceProvider

        #region IsLaboratory

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsLaboratory"/>.
        /// </summary>
        public static readonly DependencyProperty IsLaboratoryProperty =
            DependencyProperty.Register(nameof(IsLaboratory), typeof(bool), typeof(ThirdKindControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Obtient ou définit la 'IsLaboratory' du control CheckBox.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : false.
        /// </remarks>
        public bool IsLaboratory
        {
            get => (bool)GetValue(IsLaboratoryProperty);
            set => SetValue(IsLaboratoryProperty, value);
        }

        #endregion IsLaboratory

        #region IsOwner

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsOwner"/>.
        /// </summary>
        public static readonly DependencyProperty IsOwnerProperty =
            DependencyProperty.Register(nameof(IsOwner), typeof(bool), typeof(ThirdKindControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Obtient ou définit la 'IsOwner' du control CheckBox.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : <see langword="false"/>.
        /// </remarks>
        public bool IsOwner
        {
            get => (bool)GetValue(IsOwnerProperty);
            set => SetValue(IsOwnerProperty, value);
        }

        #endregion IsOwner

        #region IsEffluentProducerReceiver

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsEffluentProducerReceiver"/>.
        /// </summary>
        public static readonly DependencyProperty IsEffluentProducerReceiverProperty =
            DependencyProperty.Register(nameof(IsEffluentProducerReceiver), typeof(bool), typeof(ThirdKindControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Obtient ou définit la 'IsEffluentProducerReceiver' du control CheckBox.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : <see langword="false"/>.
        /// </remarks>
        public bool IsEffluentProducerReceiver
        {
            get => (bool)GetValue(IsEffluentProducerReceiverProperty);
            set => SetValue(IsEffluentProducerReceiverProperty, value);
        }

        #endregion IsEffluentProducerReceiver

        #region EffluentProducerReceiverRightType

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="IsEffluentProducerReceiverRightType"/>.
        /// </summary>
        public static readonly DependencyProperty IsEffluentProducerReceiverRightTypeProperty =
            DependencyProperty.Register(nameof(IsEffluentProducerReceiverRightType), typeof(RightType), typeof(ThirdKindControl), new FrameworkPropertyMetadata(RightType.Edit));

        /// <summary>
        /// Obtient ou définit le RightType du control CheckBox 'IsEffluentProducerReceiver'.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : RightType.Edit.
        /// </remarks>
        public RightType IsEffluentProducerReceiverRightType
        {
            get => (RightType)GetValue(IsEffluentProducerReceiverRightTypeProperty);
            set => SetValue(IsEffluentProducerReceiverRightTypeProperty, value);
        }

        #endregion EffluentProducerReceiverRightType

        #region ThirdAndCompanyThirdKindsVisibility

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="ThirdAndCompanyThirdKindsVisibility"/>.
        /// </summary>
        public static readonly DependencyProperty ThirdAndCompanyThirdKindsVisibilityProperty =
            DependencyProperty.Register("ThirdAndCompanyThirdKindsVisibility", typeof(Visibility), typeof(ThirdKindControl), new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Obtient ou définit << Visibility >> de ThirdAndCompany ThirdKind du control.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : <see cref="Visibility.Visible"/>.
        /// </remarks>
        public Visibility ThirdAndCompanyThirdKindsVisibility
        {
            get => (Visibility)GetValue(ThirdAndCompanyThirdKindsVisibilityProperty);
            set => SetValue(ThirdAndCompanyThirdKindsVisibilityProperty, value);
        }

        #endregion ThirdAndCompanyThirdKindsVisibility

        #region FarmThirdKindsVisibility

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="FarmThirdKindsVisibility"/>.
        /// </summary>
        public static readonly DependencyProperty FarmThirdKindsVisibilityProperty =
            DependencyProperty.Register("FarmThirdKindsVisibility", typeof(Visibility), typeof(ThirdKindControl), new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Obtient ou définit << Visibility >> de Farm Third Kind du control.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : <see cref="Visibility.Visible"/>.
        /// </remarks>
        public Visibility FarmThirdKindsVisibility
        {
            get { return (Visibility)GetValue(FarmThirdKindsVisibilityProperty); }
            set { SetValue(FarmThirdKindsVisibilityProperty, value); }
        }

        #endregion FarmThirdKindsVisibility

        #region TableRowsVisibility

        /// <summary>
        /// Identifie la propriété de dépendance <see cref="TableRowsVisibility"/>.
        /// </summary>
        public static readonly DependencyProperty TableRowsVisibilityProperty =
            DependencyProperty.Register("TableRowsVisibility", typeof(Visibility), typeof(ThirdKindControl), new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Obtient ou définit << Visibility >> des lignes du tableau du control.
        /// </summary>
        /// <remarks>
        /// Valeur par défaut : <see cref="Visibility.Visible"/>.
        /// </remarks>
        public Visibility TableRowsVisibility
        {
            get => (Visibility)GetValue(TableRowsVisibilityProperty);
            set => SetValue(TableRowsVisibilityProperty, value);
        }

        #endregion TableRowsVisibility

        #region Constructeur
        /// <summary>
        /// Initialisez une nouvelle instance de <see cref="ThirdKindControl"/>.
        /// </summary>
        public ThirdKindControl()
        {
            InitializeComponent();

            // Every CreateDataLink below names a property of this control by string, so the table
            // panel's DataContext must be this control before the links are made. Setting it on
            // the panel rather than on the control leaves the control's own DataContext free for
            // the hosting screen.
            xThirdKindsTablePanel.DataContext = this;

            // Each check box's IsChecked is linked to the matching boolean dependency property of
            // this control. Because those properties bind two-way by default, a parent binding
            // such as IsClient="{Binding ...}" receives the user's ticks without setting
            // Mode=TwoWay.
            CreateDataLink(xIsClient, ToggleButton.IsCheckedProperty, nameof(IsClient));
            CreateDataLink(xIsServiceProvider, ToggleButton.IsCheckedProperty, nameof(IsServiceProvider));
            CreateDataLink(xIsSupplier, ToggleButton.IsCheckedProperty, nameof(IsSupplier));
            CreateDataLink(xIsWorkProvider, ToggleButton.IsCheckedProperty, nameof(IsWorkProvider));
            // xFarmIsWorkProvider is linked to the same IsWorkProvider as xIsWorkProvider, so the
            // farm row and the third/company row always show and change one shared value. Ticking
            // either box ticks the other.
            CreateDataLink(xFarmIsWorkProvider, ToggleButton.IsCheckedProperty, nameof(IsWorkProvider));
            CreateDataLink(xIsEquipmentSupplier, ToggleButton.IsCheckedProperty, nameof(IsEquipmentSupplier));
            CreateDataLink(xIsOwner, ToggleButton.IsCheckedProperty, nameof(IsOwner));
            CreateDataLink(xIsLaboratory, ToggleButton.IsCheckedProperty, nameof(IsLaboratory));
            CreateDataLink(xIsEffluentProducerReceiver, ToggleButton.IsCheckedProperty, nameof(IsEffluentProducerReceiver));
            // As with the work provider, both effluent check boxes share
            // IsEffluentProducerReceiver. Which one the user sees is decided only by the two
            // visibility groups below.
            CreateDataLink(xFarmIsEffluentProducerReceiver, ToggleButton.IsCheckedProperty, nameof(IsEffluentProducerReceiver));

            // Each third/company check box gets its own access right through
            // FunctionManager.OverrideRightTypeProperty. All of them default to RightType.Edit, so
            // a kind stays editable unless the host lowers its right.
            CreateDataLink(xIsLaboratory, FunctionManager.OverrideRightTypeProperty, nameof(IsLaboratoryRightType));
            CreateDataLink(xIsWorkProvider, FunctionManager.OverrideRightTypeProperty, nameof(IsWorkProviderRightType));
            CreateDataLink(xIsSupplier, FunctionManager.OverrideRightTypeProperty, nameof(IsSupplierRightType));
            CreateDataLink(xIsOwner, FunctionManager.OverrideRightTypeProperty, nameof(IsOwnerRightType));
            CreateDataLink(xIsClient, FunctionManager.OverrideRightTypeProperty, nameof(IsClientRightType));
            // xFarmIsEffluentProducerReceiver gets no right link here and keeps whatever
            // FunctionManager gives it without this control's override. Lowering
            // IsEffluentProducerReceiverRightType therefore does not restrict the farm copy of the
            // same value.
            CreateDataLink(xIsEffluentProducerReceiver, FunctionManager.OverrideRightTypeProperty, nameof(IsEffluentProducerReceiverRightType));
            CreateDataLink(xIsEquipmentSupplier, FunctionManager.OverrideRightTypeProperty, nameof(IsEquipmentSupplierRightType));
            // xFarmIsWorkProvider likewise gets no right link, so IsWorkProviderRightType only
            // governs the third/company work provider box.
            CreateDataLink(xIsServiceProvider, FunctionManager.OverrideRightTypeProperty, nameof(IsServiceProviderRightType));

            // All eight third/company check boxes share one visibility,
            // ThirdAndCompanyThirdKindsVisibility, so they are hidden or shown as a group and
            // never one by one.
            CreateDataLink(xIsClient, FunctionManager.OverrideVisibilityProperty, nameof(ThirdAndCompanyThirdKindsVisibility));
            CreateDataLink(xIsServiceProvider, FunctionManager.OverrideVisibilityProperty, nameof(ThirdAndCompanyThirdKindsVisibility));
            CreateDataLink(xIsSupplier, FunctionManager.OverrideVisibilityProperty, nameof(ThirdAndCompanyThirdKindsVisibility));
            CreateDataLink(xIsWorkProvider, FunctionManager.OverrideVisibilityProperty, nameof(ThirdAndCompanyThirdKindsVisibility));
            CreateDataLink(xIsEquipmentSupplier, FunctionManager.OverrideVisibilityProperty, nameof(ThirdAndCompanyThirdKindsVisibility));
            CreateDataLink(xIsOwner, FunctionManager.OverrideVisibilityProperty, nameof(ThirdAndCompanyThirdKindsVisibility));
            CreateDataLink(xIsLaboratory, FunctionManager.OverrideVisibilityProperty, nameof(ThirdAndCompanyThirdKindsVisibility));
            CreateDataLink(xIsEffluentProducerReceiver, FunctionManager.OverrideVisibilityProperty, nameof(ThirdAndCompanyThirdKindsVisibility));

            // The two farm check boxes follow FarmThirdKindsVisibility instead. A host that wants
            // only one of the work provider or effluent variants sets one group to Collapsed and
            // leaves the other Visible. With both groups at their default Visible, both copies
            // appear at once.
            CreateDataLink(xFarmIsWorkProvider, FunctionManager.OverrideVisibilityProperty, nameof(FarmThirdKindsVisibility));
            CreateDataLink(xFarmIsEffluentProducerReceiver, FunctionManager.OverrideVisibilityProperty, nameof(FarmThirdKindsVisibility));

            // TableRowsVisibility drives rows 1 to 4 only. Rows 5 and 6, which hold the farm check
            // boxes, do not follow it, so collapsing the rows still leaves the farm boxes visible
            // if FarmThirdKindsVisibility allows it.
            CreateDataLink(x_iTableRow_1, FunctionManager.OverrideVisibilityProperty, nameof(TableRowsVisibility));
            CreateDataLink(x_iTableRow_2, FunctionManager.OverrideVisibilityProperty, nameof(TableRowsVisibility));
            CreateDataLink(x_iTableRow_3, FunctionManager.OverrideVisibilityProperty, nameof(TableRowsVisibility));
            CreateDataLink(x_iTableRow_4, FunctionManager.OverrideVisibilityProperty, nameof(TableRowsVisibility));
        }
        #endregion Constructeur
    }
}
