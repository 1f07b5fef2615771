using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Interaction logic for InputWanakaOrderForm.xaml
    /// </summary>
    public partial class InputWanakaOrderForm : UIEntityForm.UIEntityForm
    {
        private void InitializeModule()
        {
            // OnInitialized must run after the module is created and before the form uses it.
            Module = new InputWanakaOrderModule();
            Module.OnInitialized();
        }

        /// <summary>
        /// Module des commandes Wanaka.
        /// </summary>
        public InputWanakaOrderModule Module
        {
            get => (InputWanakaOrderModule)this.InternalModule;
            set
            {
                // Both base references must point to the same instance, because the getter reads
                // InternalModule while PV-specific behaviour uses InternalPVModule.
                this.InternalModule = value;
                this.InternalPVModule = value;
            }
        }

        /// <summary>
        /// Constructeur par défaut du formulaire des commandes Wanaka.
        /// </summary>
        public InputWanakaOrderForm()
        {
            this.InitializeComponent();

            // The module is created after InitializeComponent, so the controls from the XAML
            // already exist when it initializes.
            this.InitializeModule();
            Title = ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.FormTitle");

        }

        /// <summary>
        /// Retourne le filtre métier.
        /// </summary>
        /// <returns>Retourne le filtre métier.</returns>
        protected override BusinessFilterForm GetBusinessFilterForm()
        {
            // The filter form shares the module's BusinessFilterModule, so the filter and the list
            // stay in sync.
            return new InputWanakaOrderBusinessFilterForm(this.Module.BusinessFilterModule);
        }

        /// <summary>
        /// Charge les données du module.
        /// </summary>
        /// <returns>should return true if data is succesfully loaded</returns>
        protected override bool LoadData()
        {
            // The result depends only on the module's LoadData.
            return this.Module.LoadData();
        }
    }
}
