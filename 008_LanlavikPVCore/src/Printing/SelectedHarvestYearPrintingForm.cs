/*
 * Harvest-year printing form. Its constructor builds the visual tree and then attaches a new
 * SelectedHarvestYearPrintingModule. The Module property is a typed view over the base
 * InternalModule: setting it replaces the base module, and reading it casts back.
 */
using Lanlavik.PV.Common.List.HarvestYear;
using System.Windows.Controls;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Security.Principal;
using Lanlavik.Windows.Controls;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Printing
{
    public partial class SelectedHarvestYearPrintingForm : UIForm
    {
        #region Properties

        public SelectedHarvestYearPrintingModule Module
        {
            // Throws InvalidCastException if InternalModule holds another module type.
            get { return (SelectedHarvestYearPrintingModule)InternalModule; }
            set { InternalModule = value; }
        }

        #endregion Properties

        #region constructors

        public SelectedHarvestYearPrintingForm() : base()
        {
            InitializeComponent();
            InitializeModule();
        }

        #endregion constructors

        #region private methods

        private void InitializeModule()
        {
            Module = new SelectedHarvestYearPrintingModule();
        }
        
        #endregion private methods
    }
}
