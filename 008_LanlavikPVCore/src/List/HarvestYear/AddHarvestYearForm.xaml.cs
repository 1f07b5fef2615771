using System.Collections.Generic;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.List.HarvestYear
{
    /// <summary>
    /// Interaction logic for AddHarvestYearForm.xaml
    /// </summary>
    public partial class AddHarvestYearForm : UIForm
    {
        /// <summary>
        /// Creates the <see cref="Module"/> of the current form.
        /// </summary>
        private void InitializeModule()
        {
            // Must run before Module is read, since the getter casts InternalModule.
            Module = new AddHarvestYearModule();
        }

        #region Properties
        /// <summary>
        /// Gets the module of the current form.
        /// </summary>
        /// <value>The module of the current form.
        /// </value>
        public AddHarvestYearModule Module
        {
            get
            {
                // The cast throws if InternalModule holds another module type.
                return (AddHarvestYearModule)base.InternalModule;
            }
            set
            {
                base.InternalModule = value;
            }
        }
        #endregion

        #region Constructor & destructor
        /// <summary>
        /// Constructs a new instance of the class. 
        /// </summary>
        public AddHarvestYearForm()
        {
            // The order matters: components, then module, then data, so LoadData finds the module
            // already assigned.
            InitializeComponent();
            InitializeModule();
            Module.LoadData();
        }
        #endregion
    }
}
