/*
 * Builds the Wanaka offer input form. The constructor loads the XAML components, creates and
 * initializes an InputWanakaOfferModule, hooks the master grid's previous-value copying event and
 * sets the localized title. The Module property stores the module in both base slots, and LoadData
 * hands loading to it.
 */
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;

using System;


namespace Lanlavik.PV.Core.Wanaka
{
    public partial class InputWanakaOfferForm : UIEntityForm.UIEntityForm
    {
        #region Méthodes privées

        /// <summary>
        /// Initialisation du module.
        /// </summary>
        private void InitializeModule()
        {
            // Assigning through the Module property fills both InternalModule and InternalPVModule
            // before OnInitialized is called.
            this.Module = new InputWanakaOfferModule();
            Module.OnInitialized();

            xWanakaOfferMaster.PreviousDataValueCopying += XWanakaOfferMaster_PreviousDataValueCopying;
        }

        #endregion

        private void XWanakaOfferMaster_PreviousDataValueCopying(object sender, Windows.Controls.PreviousDataValueCopyingEventArgs e)
        {
            // Only the column bound to NationalOfferId is marked handled; every other column
            // leaves the event unhandled.
            if (e.CurrentColumn.GetBindingPath().Equals("NationalOfferId"))
            {
                e.Handled = true;
            }
        }

        #region Constructeurs

        /// <summary>
        /// Constructeurs.
        /// </summary>
        public InputWanakaOfferForm()
            : base()
        {
            InitializeComponent();
            // InitializeModule runs after InitializeComponent because it subscribes to
            // xWanakaOfferMaster, which the XAML creates.
            InitializeModule();
            Title = ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOfferForm.FormTitle");
        }

        #endregion

      

        #region Propriétés

        /// <summary>
        /// Module concernant l'écran de saisie des offres Wanaka.
        /// </summary>
        public InputWanakaOfferModule Module
        {
            get { return (InputWanakaOfferModule)InternalModule; }
            set
            {
                InternalModule = value;
                InternalPVModule = value;
            }
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Charge les données.
        /// </summary>
        /// <returns>'true' si le chargement s'est bien passé, 'false' sinon.</returns>
        protected override bool LoadData()
        {
            return this.Module.LoadData();
        }

        #endregion
    }
}
