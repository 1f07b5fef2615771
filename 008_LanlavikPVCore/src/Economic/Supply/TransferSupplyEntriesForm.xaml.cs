/*
 * Dialog form that hosts a TransferSupplyEntriesModule. The constructor creates the module, gives
 * it the entries to move and the owning input module, then has the module load the harvest years
 * and the default target year.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.Data;
using Lanlavik.Progiciel.Windows;
using System.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Représente un formulaire de transfert d'entrées d'approvisionnement vers un autre exercice
    /// </summary>
    public partial class TransferSupplyEntriesForm : UIForm
    {
        #region Init

        private void InitializeModule()
        {
            this.Module = new TransferSupplyEntriesModule();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Module du formulaire
        /// </summary>
        public TransferSupplyEntriesModule Module
        {
            get
            {
                // The module is stored in the base InternalModule and cast back on each read.
                return (TransferSupplyEntriesModule)this.InternalModule;
            }
            set
            {
                this.InternalModule = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initialise le Form TransferSupplyEntriesForm
        /// </summary>
        public TransferSupplyEntriesForm(SupplyEntryCollection supplyEntries, InputSupplyEntryModule ownerModule)
        {
            InitializeComponent();

            InitializeModule();
            // Order matters: the module must exist before its properties are set, and
            // SupplyEntries must be assigned before LoadData, which reads the first entry's
            // harvest year.
            this.Module.SupplyEntries = supplyEntries;
            this.Module.OwnerModule = ownerModule;
            this.Height = 80;

            LoadData();
        }

        private void LoadData()
        {
            this.Module.LoadData();
        }
        #endregion
    }
}
