namespace Lanlavik.PV.Core.Third.ExternalThird {
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.Windows.Rights;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System;
    using System.Windows;

    public partial class InputExternalThirdForm {
        #region Variables privées

        private InputExternalThirdDetailControl _detailControl;

        #endregion

        #region BO-properties
        /// <summary>
        /// Gets or sets the view detail of the form. 
        /// </summary>
        /// <value>View detail.</value>
        public InputExternalThirdDetailControl DetailControl {
            get { return _detailControl; }
            set { _detailControl = value; }
        }

        #endregion

        #region BO-constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputExternalThirdForm"/> class.
        /// </summary>
        public InputExternalThirdForm() {
            InitializeComponent();
            InitializeModule();
            // Subscribing after InitializeModule matters because Module is null until it runs.
            Module.ModifyCurrentNameChoosed += new InputThirdModule<ExternalThird, InputExternalThird.ExternalThirdView, ExternalThirdDeleteManager, Guid>.EventHandler(Module_ModifyCurrentNameChoosed);
        }

        #endregion

        #region Initializer

        /// <summary>
        /// Initializes the module of the window.
        /// </summary>
        private void InitializeModule() {
            this.Module = new InputExternalThirdModule();
            Module.OnInitialized();
        }
        #endregion

        #region BO-properties

        /// <summary>
        /// Gets or sets the input ExternalThird module associated to the form. 
        /// </summary>
        /// <value>The input ExternalThird module.</value>
        public InputExternalThirdModule Module {
            get {
                // Module is stored in the base InternalModule and read back with a cast, so the
                // setter must assign both base fields.
                return (InputExternalThirdModule)InternalModule;
            }
            set {
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Evènement appelé quand le nom du tiers courant doit être modifié.
        /// </summary>
        private void Module_ModifyCurrentNameChoosed(object sender, EventArgs e) {
            // The embedded detail always takes focus first; if a modal copy exists, focus then
            // moves to that copy, which is the one on screen.
            xExternalThirdDetail.xExternalThirdName.Focus();
            xExternalThirdDetail.xExternalThirdName.SelectAll();

            if (DetailControl != null) {
                DetailControl.xExternalThirdName.Focus();
                DetailControl.xExternalThirdName.SelectAll();
            }
        }
        #endregion

        #region BO-operations

        /// <summary>
        /// Retourne la vue détail des tiers externes pour la modale.
        /// </summary>
        /// <returns>Vue détail des tiers externes.</returns>
        protected override FrameworkElement GetDetailImageModale() {
            // The control is a fresh instance of the embedded detail's runtime type rather than
            // the embedded one, so the modal does not steal it from this form's layout. The
            // module's mode is copied so the copy behaves the same way.
            DetailControl = Activator.CreateInstance(xExternalThirdDetail.GetType()) as InputExternalThirdDetailControl;
            DetailControl.Mode = Module.Mode;
            return DetailControl;
        }

        #endregion

        #region BO-events

        /// <summary>
        /// Loads the content of the manager.
        /// </summary>
        /// <returns>true if the content has been loaded.</returns>
        protected override bool LoadData() {
            Module.Filter = this.GetCurrentFilter();
            // Only the Minimum info level is loaded for the list.
            return Module.LoadDataExecutedDefault(Lanlavik.PV.Common.Third.ExternalThird.ExternalThirdInfoLevels.Minimum);
        }

        #endregion
    }
}
