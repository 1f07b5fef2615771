/*
 * Hosts the characteristic filter in a window. The constructor builds the XAML content, then binds
 * the supplied filter module as both the internal UI module and the concrete characteristic filter
 * module, and only then takes the window title from that module. Clearing the filter is passed on
 * to the module.
 */
using System.Windows;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Characteristic.Filter
{
    /// <summary>
    /// Description of CharacteristicFilterForm.
    /// </summary>
    public partial class CharacteristicFilterForm: BusinessFilterForm
    {
        private CharacteristicFilterModule _filterModule;

        /// <summary>
        /// CharacteristicFilterForm Constructor
        /// </summary>
        /// <param name="filterModule">Module Filtre</param>
        public CharacteristicFilterForm(IBusinessFilterModule filterModule) : base(filterModule)
        {
            InitializeComponent();
            // Must run before Title is read, because _filterModule stays null until this call
            // assigns it.
            InitializeModule(filterModule);
            Title = _filterModule.Title;
        }

        private void InitializeModule(IBusinessFilterModule businessFilterModule)
        {
            InternalModule = (IUIModule)businessFilterModule;
            // Both casts throw InvalidCastException if the supplied module is not a
            // CharacteristicFilterModule.
            _filterModule = (CharacteristicFilterModule)InternalModule;

        }

        /// <summary>
        /// Effacer le filtre.
        /// </summary>
        public override void ClearFilter()
        {
            _filterModule.ClearFilter();
        }
    }
}
