/*
 * Dialog that builds a fertilizing validation order from a filter and makes the user pick a labor
 * unless only one exists. The constructor creates the module, gives it the filter and loads data
 * before the Loaded and Closing handlers are attached. Both handlers then read a count and a
 * current item that the module has already set.
 */
using System.Windows;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing.OADValidating
{
    /// <summary>
    /// Logique d'interaction pour InputOADValidatingForm.xaml
    /// </summary>
    public partial class InputOADValidatingForm : UIForm
    {
        private void InitializeModule()
        {
            Module = new InputOADValidatingModule();
        }

        /// <summary>
        /// Récupération du module
        /// </summary>
        public InputOADValidatingModule Module
        {
            get { return (InputOADValidatingModule)InternalModule; }
            set { this.InternalModule = value; }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public InputOADValidatingForm(OADValidatingFilter oADValidatingFilter)
        {
            InitializeComponent();
            InitializeModule();

            // The filter must be set before LoadData, because GetCompanyLabors returns no labors
            // and a count of zero while it is null.
            this.Module.OADValidatingFilter = oADValidatingFilter;
            this.Module.LoadData();
            
            this.Loaded += InputOADValidatingForm_Loaded;
            Closing += InputOADValidatingForm_Closing;
        }

        /// <summary>
        /// Ouverture de la fenêtre
        /// </summary>
        private void InputOADValidatingForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Ordinary means the count is not exactly one, so the user must pick a labor; a single
            // labor is already prefilled and the lookup stays closed.
            if (xLookupCompanyLabor != null && Module.CompanyLaborOverrideRightType == RightType.Ordinary)
            {
                Lookup.ShowLookupCommand.Execute(xLookupCompanyLabor);
            }
        }

        /// <summary>
        /// Fermeture de la fenêtre 
        /// </summary>
        private void InputOADValidatingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var uiform = sender as InputOADValidatingForm;
            if (uiform == null || uiform.DialogResult == DialogResult.Cancel)
            {
                return;
            }

            // Any close other than a cancel is held back while ThirdId is empty.
            e.Cancel = !Module.ValidateOADValidation();
        }
    }
}
