/*
 * Hosts seed entry as an entity form: the constructor builds the XAML, then creates an
 * InputSeedModule, then enables search on the seed-name column. Data loading and the business
 * filter form both go through that module, so it has to be set before either is used.
 */
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// Logique d'interaction pour InputSeedForm.xaml
    /// </summary>
    public partial class InputSeedForm : UIEntityForm.UIEntityForm
    {        
        private void InitializeModule()
        {
            this.Module = new InputSeedModule();
        }

        public new InputSeedModule Module
        {
            get
            {
                return (InputSeedModule)InternalModule;
            }
            set
            {
                // The same module goes to both InternalPVModule and InternalModule, and the getter
                // reads InternalModule back with a cast, which throws if a module of another type
                // was stored there.
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        public InputSeedForm()
        {
            InitializeComponent();
            InitializeModule();
            InitializeSearchControl();            
        }

        #region Methods

        protected override BusinessFilterForm GetBusinessFilterForm()
        {
            return new SeedBusinessFilterForm(this.Module.BusinessFilterModule); 
        }

        /// <summary>
        /// Loads the datas.
        /// </summary>
        /// <returns>Whether the load is successfull</returns>
        protected override bool LoadData()
        {
            return this.Module.LoadData();
        }

        #endregion
        private void InitializeSearchControl()
        {
            IsSearchControlEnabled = true;
            SearchColumnNames = new System.Collections.Generic.List<string>() { nameof(xColumnSeedName) };
        }
    }
}
