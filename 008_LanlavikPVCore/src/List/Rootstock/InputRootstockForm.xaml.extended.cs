using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.Rules;
using Lanlavik.Windows.Data;
using System.Collections.Generic;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.List.Rootstock
{
    public partial class InputRootstockForm
    {
        #region Constructors
        /// <summary>
        /// Initializes the form and its module.
        /// </summary>
        public InputRootstockForm()
        {
            InitializeComponent();
            InitializeModule();
        }

        private void InitializeModule()
        {
            // The module is created after InitializeComponent, so the named controls exist before
            // the module is attached.
            Module = new InputRootstockModule();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the module associated to the view.
        /// </summary>
        public InputRootstockModule Module
        {
            get { return (InputRootstockModule)this.InternalModule; }
            set
            {
                // Both base slots receive the same instance; the getter reads InternalModule, so
                // setting only one would make Module disagree with the base form.
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Start the loading of the data on the module.
        /// </summary>
        /// <returns>Always true.</returns>
        protected override bool LoadData()
        {
            // Loads with the context's default filter settings rather than any filter set on the
            // form.
            this.Module.LoadData(PVContextManager.DefaultFilterSettings);
            return true;
        }
        #endregion
    }
}
