using System.Windows;

using Lanlavik.PV.Common.List.Burrying;
using System.ComponentModel;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Délai entre la date d’enfouissement de l’engrais de ferme et la date d’épandage
    /// </summary>
    public partial class InputBurryingDelayForm
    {
        /// <inheritdoc/>
        public InputBurryingDelayForm()
        {
            InitializeComponent();
            this.InitializeModule();
            // Fertilization data is recalculated on closing, after any edits to national links are
            // done.
            this.Closing += this.UIFormBase_Closing;
        }

        private void UIFormBase_Closing(object sender, CancelEventArgs e)
        {
            // A cancelled close leaves the form open, so no recalculation yet; it will run on the
            // real close.
            if (!e.Cancel)
            {
                Module.UpdateFertiData();
            }
        }

        #region Members

        /// <summary>
        /// Gets or sets the Module.
        /// </summary>
        public InputBurryingDelayModule Module
        {
            get { return (InputBurryingDelayModule)this.InternalModule; }
            set
            {
                // Both base references must point to the same module, since the getter reads
                // InternalModule.
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }

        #endregion

        /// <summary>
        /// Initializes this.Module.
        /// </summary>
        private void InitializeModule()
        {
            this.Module = new InputBurryingDelayModule();
        }

        /// <summary>
        /// Loads data
        /// </summary>
        protected override bool LoadData()
        {
            this.Module.LoadData();
            // Load failures are raised by the module, so this always reports success.
            return true;
        }
    }
}
