/*
 * Hosts the supply-batch deletion module in a form. The constructor builds the visual tree first
 * and then creates the module through the factory. Module returns that module typed as
 * DeleteSupplyBatchNumberModule.
 */
namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows.Data;

    /// <summary>
    /// Formulaire de suppression des lots d'approvisionnement
    /// </summary>
    public partial class DeleteSupplyBatchNumberForm : UIForm
    {
        private void InitializeModule()
        {
            this.InternalModule = UIModuleFactory.CreateModule<DeleteSupplyBatchNumberModule>();
        }

        /// <summary>
        /// Module du formulaire
        /// </summary>
        public DeleteSupplyBatchNumberModule Module
        {
            get { return (DeleteSupplyBatchNumberModule)this.InternalModule; }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public DeleteSupplyBatchNumberForm()
        {
            this.InitializeComponent();
            // Module gives null until this runs, because InternalModule is assigned only here.
            this.InitializeModule();
        }
    }
}
