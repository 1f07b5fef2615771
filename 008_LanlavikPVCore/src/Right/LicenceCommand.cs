/*
 * Binds the main window's partner-licence toolbar command to a handler that refreshes partner
 * licences for the installed client, application name and current domain, then reports the outcome
 * in a dialog. RegisterCommands needs the main window to exist, since it adds the binding to that
 * window's CommandBindings.
 */
using System.Windows;
using System.Windows.Input;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.PV.UIContracts.Menus;

namespace Lanlavik.PV.Core.Right
{
    public static class LicenceCommand
    {
        #region private 

        private static void UpdatePartnerLicenceCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The wait cursor is cleared in the finally block even if Update throws; in that case
            // no message is shown and the exception propagates.
            Lanlavik.PV.Common.Hourglass.StartWait();
            Lanlavik.Data.BusinessResult businessResult;
            try
            {                
                PartnersLicencesHelper.Update(ClientContext.Current.InstalledLicence.ClientId, ClientContext.Current.InstalledLicence.ApplicationName, ClientContext.Current.DomainId, out businessResult);
            }
            finally
            {
                Lanlavik.PV.Common.Hourglass.StopWait();
            }
            // Only the first violation's message goes into the failure text; any further
            // violations are not displayed.
            if (businessResult.HasViolations())
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Right.Message.UpdatePartnersLicenceFailure", businessResult.Violations[0].Message), MessageBoxButton.OK);
            }
            else
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Right.Message.UpdatePartnersLicenceSuccess"), MessageBoxButton.OK);
            }
        }

        #endregion

        #region Registration

        public static void RegisterCommands()
        {
            Lanlavik.Progiciel.Windows.Application.Current.MainWindow.CommandBindings.Add((new CommandBinding(
                ToolBarAction.UpdatePartnerLicenceCommand, UpdatePartnerLicenceCommandExecuted)));
        }

        #endregion
    }
}
