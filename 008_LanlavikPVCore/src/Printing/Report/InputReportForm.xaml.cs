/*
 * Hosts an InputReportModule in a WPF entity form. The constructor builds the XAML visual tree and
 * then creates the module, and the LoadData override hands loading to that module and reports
 * success whenever the call returns.
 */
using System.Windows;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Printing.Report
{
    /// <summary>
    /// Logique d'interaction pour InputReportForm.xaml
    /// </summary>
    public partial class InputReportForm : UIEntityForm.UIEntityForm
    {
        private void InitializeModule()
        {
            Module = new InputReportModule();
        }

        public new InputReportModule Module
        {
            //Définir ou obtenir le module de la fenêtre.
            get
            {
                return (InputReportModule) InternalModule;
            }
            set
            {
                // The same instance goes into both base slots, so the getter's cast back from
                // InternalModule returns exactly what was set here.
                InternalPVModule = value;
                InternalModule = value;
            }
        }


        public InputReportForm()
        {
            InitializeComponent();
            InitializeModule();
        }

        protected override bool LoadData()
        {
            Module.LoadData();
            return true;
        }
    }
}
