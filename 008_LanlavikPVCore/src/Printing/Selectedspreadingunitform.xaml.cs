/*
 * WPF code-behind for a form that wraps a SelectedSpreadingUnitModule. All constructors chain to
 * the two-argument one, which creates the module before InitializeComponent. It then labels the
 * surface column with the module's surface unit symbol.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Interaction logic for SelectedSpreadingUnitForm.xaml
    /// </summary>
    public partial class SelectedSpreadingUnitForm : Lanlavik.Progiciel.Windows.UIForm
    {
        #region Properties : OVERWRITE

        public SelectedSpreadingUnitModule Module
        {
            get
            {
                // The module is kept in the base form's InternalModule, so this cast assumes
                // nothing else has replaced it.
                return (SelectedSpreadingUnitModule)this.InternalModule;
            }
            private set
            {
                this.InternalModule = value;
            }
        }

        #endregion

        public SelectedSpreadingUnitForm()
            : this(null, null)
        {
        }

        public SelectedSpreadingUnitForm(DefaultFilterSettings defaultFilterSettings)
            : this(null, defaultFilterSettings)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectedSpreadingUnitForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // The module must exist before the header line below reads it, and the column exists
            // only after InitializeComponent.
            this.Module = new SelectedSpreadingUnitModule(mainFormatState, defaultFilterSettings);
            InitializeComponent();

            // Reading SurfaceLookupUnit here triggers its first lookup, so a missing settings
            // entry fails while the form is being constructed.
            this.xColumnSpreadingUnitSurface.Header = Lanlavik.ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.SurfaceWithUnit", this.Module.SurfaceLookupUnit.Symbol);
        }
    }
}
