/*
 * A form that applies printer settings through PrinterSettingsInitializer while it is being built,
 * then closes itself once it has loaded. The close is queued on the dispatcher at Render priority,
 * so it runs after the Loaded event returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Printing
{
    public partial class PrinterSettingsForm : Lanlavik.Progiciel.Windows.UIForm
    {
        public PrinterSettingsForm()
        {
            this.InitializeComponent();
            Core.Printing.PrinterSettingsForm.ConfiguratePrinterSettings();
            this.Loaded += new RoutedEventHandler(PrinterSettingsForm_Loaded);

        }

        private void PrinterSettingsForm_Loaded(object sender, RoutedEventArgs e)
        {
            // The close is queued instead of being called from inside the Loaded handler itself.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    this.Close();
                }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private static void ConfiguratePrinterSettings()
        {
            // récupère une instance de la classe permettant de configurer le pc client avant l'impression
            Core.Printing.PrinterSettingsInitializer initializeur = new Core.Printing.PrinterSettingsInitializer();
            // surcharge des parametres d'impressions (paysage pour toutes les exploitations
            initializeur.ConfigurePrinterSettings();
        }
    }
}
