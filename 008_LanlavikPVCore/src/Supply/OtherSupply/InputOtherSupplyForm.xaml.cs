using System.Collections.Generic;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    /// <summary>
    /// Représente une fenêtre de gestion des jeux de données.
    /// </summary>
    public partial class InputOtherSupplyForm : UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// Initialisation du module
        /// </summary>
        private void InitializeModule()
        {
            Module = new InputOtherSupplyModule();
        }

        /// <summary>
        /// Accès au module
        /// </summary>
        public InputOtherSupplyModule Module
        {
            get => (InputOtherSupplyModule)InternalModule;
            set
            {
               // Both base properties must point to the same module, because the getter reads
               // InternalModule.
               InternalPVModule = value;
                InternalModule = value;
            }
        }
        /// <summary>
        /// Initialisation du composant
        /// </summary>
        public InputOtherSupplyForm()
        {
            InitializeComponent();
            // The module must exist before search setup and before any load, since both use it.
            InitializeModule();

            InitializeSearchControl();
        }

        private void InitializeSearchControl()
        {
            IsSearchControlEnabled = true;

            // Search matches only the name column; the entries must be control names declared in
            // the XAML.
            SearchColumnNames = new List<string>() { nameof(xInputOtherSupplyName) };
        }

        protected override BusinessFilterForm GetBusinessFilterForm()
        {
            return new OtherSupplyBusinessFilterForm(Module.BusinessFilterModule);
        }

        /// <summary>
        /// Lance le chargement des données
        /// </summary>
        protected override bool LoadData()
        {
            // The list loads only identity and kind; the toxicity and risk parts are loaded later
            // by the summary when they are needed.
            return Module.LoadData(OtherSupplyInfoLevels.Identity | OtherSupplyInfoLevels.OtherSupplyKind);
        }
    }
}
