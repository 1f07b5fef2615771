using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lanlavik.Windows;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.UIContracts.Menus
{
    /// <summary>
    /// The commands of the application's tool bar, which the screens and helpers bind on the main window (the map
    /// printing, the mobility wizard and synchronisation, the last synchronisation reports, the partner licence update,
    /// the Spotifarm link), and what the tool bar's entries share: closing the open forms before an entry that needs
    /// them closed, and the file an eLMID download leaves for the import.
    /// </summary>
    public static class ToolBarAction
    {
        /// <summary>Prints the map of the screen shown.</summary>
        public static readonly RoutedUICommand MapPrintingCommand = new RoutedUICommand("MapPrinting", "MapPrinting", typeof(ToolBarAction));

        /// <summary>Opens the wizard of the organism's mobility.</summary>
        public static readonly RoutedUICommand OrganismMobilityWizardCommand = new RoutedUICommand("OrganismMobilityWizard", "OrganismMobilityWizard", typeof(ToolBarAction));

        /// <summary>Synchronises the organism's mobility.</summary>
        public static readonly RoutedUICommand OrganismMobilitySynchroCommand = new RoutedUICommand("OrganismMobilitySynchro", "OrganismMobilitySynchro", typeof(ToolBarAction));

        /// <summary>Shows the report of the last referential update.</summary>
        public static readonly RoutedUICommand DisplayLastReferentialUpdateReportCommand = new RoutedUICommand("DisplayLastReferentialUpdateReport", "DisplayLastReferentialUpdateReport", typeof(ToolBarAction));

        /// <summary>Shows the report of the last referential publication.</summary>
        public static readonly RoutedUICommand DisplayLastReferentialPublicationReportCommand = new RoutedUICommand("DisplayLastReferentialPublicationReport", "DisplayLastReferentialPublicationReport", typeof(ToolBarAction));

        /// <summary>Shows the report of the last mobility synchronisation.</summary>
        public static readonly RoutedUICommand DisplayLastMobilityReportCommand = new RoutedUICommand("DisplayLastMobilityReport", "DisplayLastMobilityReport", typeof(ToolBarAction));

        /// <summary>Updates the partner's licence.</summary>
        public static readonly RoutedUICommand UpdatePartnerLicenceCommand = new RoutedUICommand("UpdatePartnerLicence", "UpdatePartnerLicence", typeof(ToolBarAction));

        /// <summary>Links the domain to Spotifarm.</summary>
        public static readonly RoutedUICommand SpotifarmCommand = new RoutedUICommand("Spotifarm", "Spotifarm", typeof(ToolBarAction));

        /// <summary>Removes the domain's link to Spotifarm.</summary>
        public static readonly RoutedUICommand RemoveSpotifarmCommand = new RoutedUICommand("RemoveSpotifarm", "RemoveSpotifarm", typeof(ToolBarAction));

        /// <summary>The file an eLMID download left for the import (empty when none).</summary>
        public static string ImportFilePath { get; set; }

        /// <summary>
        /// Closes every form open beside the main window, once the user agreed to the message given (a resource key);
        /// true when none is left open (none was, or all of them closed), false when the user refused or a form refused
        /// to close.
        /// </summary>
        public static bool TryCloseAllForms(string messageResource)
        {
            DialogHost[] forms = System.Windows.Application.Current.Windows.OfType<DialogHost>().ToArray();
            if (forms.Length == 0)
            {
                return true;
            }

            if (DialogBox.Confirm(messageResource) != MessageBoxResult.OK)
            {
                return false;
            }

            foreach (DialogHost form in forms)
            {
                form.Close();
            }

            return !System.Windows.Application.Current.Windows.OfType<DialogHost>().Any();
        }
    }
}
