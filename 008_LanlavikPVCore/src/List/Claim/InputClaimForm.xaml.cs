using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Claim
{
    /// <summary>
    /// Formulaire de saisie des hypothèses
    /// </summary>
    public partial class InputClaimForm : UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// Initialiser le module d'écran
        /// </summary>
        private void InitializeModule()
        {
            this.Module = new InputClaimModule();
        }

        /// <summary>
        /// Obtient ou définit le module associé
        /// </summary>
        public InputClaimModule Module
        {
            get
            {
                // The cast relies on the setter being the only place that assigns InternalModule
                // on this form.
                return (InputClaimModule)this.InternalModule;
            }
            set
            {
                // Both base fields must get the same instance; the PV layer and the generic form
                // layer each read their own field.
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }

		/// <summary>
		/// Initialise une nouvelle instance de la classe <see cref="InputClaimForm" />.
		/// </summary>
        public InputClaimForm()
		{
			this.InitializeComponent();
		    // The module is created after InitializeComponent, so the XAML bindings exist before
		    // any data source is attached.
		    this.InitializeModule();
		}

        /// <summary>
        /// Charger les données du module
        /// </summary>
        protected override bool LoadData()
        {
            // Loading is always reported as successful; failures are reported by the module
            // through its business result.
            Module.LoadData(PVContextManager.DefaultFilterSettings);
            return true;
        }
    }
}
