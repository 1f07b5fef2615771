/*
 * Hosts the burying-mode editing module in a form. The constructor builds the XAML components,
 * creates the module and then hooks the form's Closing event. LoadData hands loading to the
 * module. A close that is not cancelled asks the module to push fertilization updates for national
 * associations changed during the session.
 */
using System.Windows;
using Lanlavik.PV.Core.List.Burrying.InputBurrying;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.List.Burrying.InputBurrying;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Logique d'interaction pour InputBurryingModeForm.xaml
    /// </summary>
    public partial class InputBurryingModeForm : UIEntityForm.UIEntityForm
    {
        #region Méthodes

        #region Initialisation

        /// <summary>
        /// Initialise le module
        /// </summary>

        private void InitializeModule()
        {
            this.Module = new InputBurryingModeModule();
        }
        #endregion

        #endregion
        #region Propriétés

        /// <summary>
        /// The setter writes one instance into both base fields, InternalPVModule and
        /// InternalModule. The getter casts InternalModule back to the concrete module type.
        /// </summary>
        public new InputBurryingModeModule Module
        {
            get
            {
                return (InputBurryingModeModule)this.InternalModule;
            }
            set
            {
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }
        #endregion
        #region Constructeurs

        public InputBurryingModeForm()
        {
            this.InitializeComponent();

            // The module must exist before the Closing handler is attached, because that handler
            // calls into it.
            this.InitializeModule();

            this.Closing += new System.ComponentModel.CancelEventHandler(UIFormBase_Closing);
        }
        #endregion

        #region Methodes
        #region private Methodes
        private void UIFormBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If the close has already been cancelled by the time this handler runs, no
            // fertilization update is sent.
            if (!e.Cancel)
            {
                // Modifier les AT, LDB et MOY si associations nationales modifiées
                this.Module.UpdateFertiData();
            }
        }
        #endregion

        #region Override Methodes

        protected override bool LoadData()
        {
            // This always returns true. Load violations are raised by the module itself through
            // ThrowBusinessResult, not through this return value.
            this.Module.LoadData();
            return true;
        }
        #endregion
        #endregion
    }
}
