/*
 * Hosts the company input form: the constructor builds the view and creates its module, the first
 * Loaded event moves the module's current items to the first entry, and LoadData sets the module's
 * filter from the form before loading company data at the association level.
 */
using System.Windows;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Third.Company.InputCompany;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Logique d'interaction pour InputCompanyForm.xaml
    /// </summary>
    public partial class InputCompanyForm : UIEntityForm.UIEntityForm
    {
        #region Methods (private)
        private void InitializeModule()
        {
            Module = new InputCompanyModule();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Retourne le modul en cours d'execution
        /// </summary>
        public InputCompanyModule Module
        {
            get { return (InputCompanyModule)this.InternalModule; }
            // The same instance goes into both InternalPVModule and InternalModule, so base code
            // reading either one sees this module.
            set { InternalPVModule = value; this.InternalModule = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputCompanyForm"/>.
        /// </summary>
        public InputCompanyForm()
        {
            InitializeComponent();
            InitializeModule();
            this.Loaded += new RoutedEventHandler(InputCompanyForm_Loaded);
        }

        void InputCompanyForm_Loaded(object sender, RoutedEventArgs e)
        {
            this.Module.CurrentItems.MoveCurrentToFirst();
            // Removing the handler makes the move to the first item happen once, even if Loaded
            // fires again later.
            this.Loaded -= new RoutedEventHandler(InputCompanyForm_Loaded);
        }
        
        #endregion

        #region Methods (override form)

        protected override bool LoadData()
        {
            // The filter is assigned before the load call.
            Module.Filter = GetCurrentFilter();

            return Module.LoadDataExecutedDefault(CompanyInfoLevels.Association);
        }
                
        #endregion
        
    }
}
