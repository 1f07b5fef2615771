/*
 * Builds the association grid and gives its juridical status column a localized header that has
 * the application name substituted in.
 */
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Interaction logic for JuridicalStatusAssoControl.xaml
    /// </summary>
    public partial class JuridicalStatusAssoControl : Lanlavik.Windows.UIControl
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public JuridicalStatusAssoControl()
        {
            InitializeComponent();
            // The header is set in code rather than XAML so that the resource string can be
            // formatted with the application name.
            xLookupJuridicalStatusColumn.Header = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.AssoJuridicalStatusBellatroPVLabel", InformationHelper.GetApplicationName());
        }
    }
}
