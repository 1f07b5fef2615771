using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Printing
{
    using System.Windows;
    using Lanlavik.Windows.Data;
    using System.Windows.Controls;
    using Progiciel=Lanlavik.Progiciel;
    using Lanlavik.Data.FormatState;
    using Windows.Data.Internal;
    using PV.Engine.Printing;
    using PV.Common.Printing;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.Progiciel.Windows;

    /// <summary>
    /// Classe SelectedFertilizerDeliveryNoteForm.
    /// </summary>
    /// <remarks>Où est utilisé ce type : module de la fenêtre</remarks>
    public partial class SelectedFertilizerDeliveryNoteForm : UIForm
    {
        #region constructor
        /// <summary>
        /// Initialise la classe SelectedFertilizerDeliveryNoteForm.
        /// </summary>
        public SelectedFertilizerDeliveryNoteForm() : this(null, null)
        {
        }
        /// <summary>
        /// Initialise la classe SelectedFertilizerDeliveryNoteForm.
        /// </summary>
        /// <param name="mainFormatState">Format state</param>
        /// <param name="defaultFilterSettings">Default filter settings.</param>
        public SelectedFertilizerDeliveryNoteForm(Lanlavik.Data.FormatState.MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // The view is built first, then the module with the format state and default filter
            // settings; the parameterless constructor passes null for both.
            this.InitializeComponent();
            InitializeModule(mainFormatState, defaultFilterSettings);
        }
        #endregion

        #region properties
        /// <summary>
        /// Get or set the Module component.
        /// </summary>
        public SelectedFertilizerDeliveryNoteModule Module
        {
            get
            {
                // Direct cast: throws InvalidCastException if InternalModule holds another module
                // type.
                return (SelectedFertilizerDeliveryNoteModule)this.InternalModule;
            }
            set
            {
                this.InternalModule = value;
            }
        }
        #endregion

        #region methodes
        /// <summary>
        /// Initialize module.
        /// </summary>
        /// <param name="mainFormatState">Format state</param>
        /// <param name="defaultFilterSettings">Default filter settings.</param>
        private void InitializeModule(Lanlavik.Data.FormatState.MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // Creates one module per form and hands it both the print sort format and the default
            // filters.
            this.Module = new SelectedFertilizerDeliveryNoteModule(mainFormatState, defaultFilterSettings);
        }
        #endregion
    }
}
