using System.Windows;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    /// <summary>
    /// Code behind InputFertiCeilingSummaryForm.xaml
    /// </summary>
    public partial class InputFertiCeilingSummaryForm : UIForm
    {
        /// <summary>
        /// Parameter
        /// </summary>
        private FertiCeilingParameters _fertiCeilingParameters;

        /// <summary>
        /// Gets the module.
        /// </summary>
        public new InputFertiCeilingSummaryModule Module
        {
            get { return (InputFertiCeilingSummaryModule)InternalModule; }
        }

        /// <summary>
        /// Initializes a new instance of InputFertiCeilingSummaryForm.
        /// </summary>
        public InputFertiCeilingSummaryForm()
        {
            // Must run before InitializeModule so the named grid columns exist when the module is
            // created and bound to this form.
            InitializeComponent();

            InitializeModule();

            // Parameters arrive before the form is loaded; they are held here and handed to the
            // module only in Loaded.
            PrepareParamChanged += InputFertiCeilingSummaryForm_PrepareParamChanged;
            Loaded += InputFertiCeilingSummaryForm_Loaded;
        }

        /// <summary>
        /// Initializes the module.
        /// </summary>
        private void InitializeModule()
        {
            InternalModule = UIModuleFactory.CreateModule<InputFertiCeilingSummaryModule>();
        }

        /// <summary>
        /// Occurs when prepare param changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.ParamChangeEventArgs"/> instance containing the event data.</param>
        private void InputFertiCeilingSummaryForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Any other kind of parameter is ignored and the handler stays attached, so a later
            // FertiCeilingParameters can still be taken.
            if (e.Param != null && e.Param is FertiCeilingParameters)
            {
                // Detaching after the first match means only the first FertiCeilingParameters
                // received is kept; later ones are ignored.
                PrepareParamChanged -= InputFertiCeilingSummaryForm_PrepareParamChanged;

                _fertiCeilingParameters = e.Param as FertiCeilingParameters;
            }
        }

        /// <summary>
        /// Occurs when input fertiCeiling summary form loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void InputFertiCeilingSummaryForm_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can fire again if the form is re-added to the visual tree; detaching keeps
            // the data from being fetched twice.
            Loaded -= InputFertiCeilingSummaryForm_Loaded;
            
            // Initialize Parameter
            Module.FertiCeilingParameters = _fertiCeilingParameters;

            // Load Data
            Module.LoadData();
        }
    }
}
