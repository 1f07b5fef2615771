namespace Lanlavik.PV.Core.Parcels.Islet
{
    #region Using clauses

    using Lanlavik.PV.Core.Map.UIMapForm;
    using System.Windows;

    #endregion

    /// <summary>
    /// Interaction logic for CorrectIsletButton.xaml
    /// </summary>
    public partial class CorrectIsletButton
    {
        #region Fields

        /// <summary>
        /// Bouton visibilité
        /// </summary>
        public static readonly DependencyProperty IsletOverlapCorrectionVisibleProperty =
            DependencyProperty.Register("OverlapCorrectionVisible", typeof(bool), typeof(CorrectIsletButton), new PropertyMetadata(false));

        /// <summary>
        /// Bouton visibilité
        /// </summary>
        public static readonly DependencyProperty CopyAlrarixPacRefNumberVisibleProperty =
            DependencyProperty.Register("CopyAlrarixPacRefNumberVisible", typeof(bool), typeof(CorrectIsletButton), new PropertyMetadata(false));

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CorrectIsletButton"/> class.
        /// </summary>
        public CorrectIsletButton()
        {
            this.InitializeComponent();

            // IsEnabled is computed once when the control loads and not again, so a later change
            // to the visibility flags or the module's tool state leaves it as it was until the
            // control is loaded again.
            this.Loaded += this.MoveButton_Loaded;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether [overlap correction visible].
        /// </summary>
        public bool OverlapCorrectionVisible
        {
            // The dependency property is registered under the name "OverlapCorrectionVisible", not
            // the field's name, so XAML bindings and styles must use that registered name.
            get { return (bool)GetValue(IsletOverlapCorrectionVisibleProperty); }
            set { SetValue(IsletOverlapCorrectionVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [copy ALRARIX PAC ref number visible].
        /// </summary>
        public bool CopyAlrarixPacRefNumberVisible
        {
            get { return (bool)GetValue(CopyAlrarixPacRefNumberVisibleProperty); }
            set { SetValue(CopyAlrarixPacRefNumberVisibleProperty, value); }
        }

        #endregion Properties

        #region Private methods

        /// <summary>
        /// Moves the button_ loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void MoveButton_Loaded(object sender, RoutedEventArgs e)
        {
            IsEnabled = this.ComputeIsEnabled();
        }

        /// <summary>
        /// Computes the is enabled.
        /// </summary>
        /// <returns>True if enabled</returns>
        private bool ComputeIsEnabled()
        {
            // Without an IMapModule data context the button stays disabled; a data context
            // assigned after Loaded is not picked up.
            IMapModule module = DataContext as IMapModule;

            if (module == null)
            {
                return false;
            }

            // Tool availability is asked of the module's CurrentModule rather than the data
            // context itself, and a null current module also disables the button.
            IMapModule mapModule = module.CurrentModule;
            if (mapModule == null)
            {
                return false;
            }

            // Either tool is enough to enable the button, but a tool only counts when its
            // visibility flag is set; with both flags false (the default) the button is always
            // disabled.
            return (OverlapCorrectionVisible && mapModule.CanExecuteTool(Common.Map.MapToolKind.OverlapsCorrection))
                || (CopyAlrarixPacRefNumberVisible && mapModule.CanExecuteTool(Common.Map.MapToolKind.CopyAlrarixPacRefNumber));
        }

        #endregion Private methods
    }
}
