/*
 * Shows a small progress window during a database upgrade and drives the upgrade through an
 * UpgradeDatabaseTaskWorker. The sequence is: check whether an upgrade is needed, check the user's
 * right, settle any state left by an earlier interrupted run, launch the upgrade, then show one
 * message per outcome. StartUpgradeDatabaseFromApplication wraps this sequence and disposes the
 * worker. On success it may open the organism mobility wizard, and it refreshes the stored user
 * dataset label. The window builds its content only in visual mode, and UpdateProgressWindow reads
 * that content back, so it depends on visual mode having been on when the form was constructed.
 */
using Lanlavik.Progiciel.Windows;
using System.Windows.Controls;
using Lanlavik.PV.UIContracts.Menus;

namespace Lanlavik.PV.Core.Upgrade
{
  using Lanlavik.PV.Common;
  using Lanlavik.PV.Common.Upgrade;
  using Lanlavik.PV.Sync;
  using Lanlavik.Rights;
  using Lanlavik.ServiceModel;
  using Lanlavik.ServiceModel.Configuration;
  using Lanlavik.Windows;
  using Lanlavik.Windows.Host;
  using Lanlavik.Windows.Rights;
  using System;
  using System.Windows;
  using Lanlavik.Progiciel;
  using Application = Lanlavik.Progiciel.Windows.Application;
  using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;
  using Lanlavik.Progiciel.ServiceModel;

  public class UpgradeDatabaseForm : UIForm
  {
    /// <summary>
    /// Outside visual mode no title, size or content is set, so the form stays empty.
    /// </summary>
    public UpgradeDatabaseForm()
    {
      // On n'affiche pas la fenêtre de mise à jour en tache de fond
      if (PVContextManager.IsVisualMode)
      {
        this.Title = ApplicationResources.Instance.GetString("Core.Upgrade.UpgradeDatabaseForm.UpgradeTitle");
        this.Height = 85;
        this.Width = 400;
        // The TextBlock is added before the progress bar because UpdateProgressWindow finds it by
        // position at Children[0]; swapping the two Add calls would break that cast.
        TextBlock txt = new TextBlock();
        ProgressBar progressBar = new ProgressBar
        {
          IsIndeterminate = true,
          Height = 35,
          Width = 375,
          Margin = new Thickness(0, 20, 0, 0)
        };
        StackPanel stackPanel = new StackPanel();
        stackPanel.Children.Add(txt);
        stackPanel.Children.Add(progressBar);
        this.Content = stackPanel;
      }
    }

    #region Aspecte All upgrade

    /// <summary>
    /// Success produces a message only when the user is admin and function "118" resolves to a
    /// Function whose RightType is Ignore; otherwise success is silent. Every non-success result
    /// gets the failure text, formatted with the full year version.
    /// </summary>
    private static void ShowAfterUpgradeMessage(UpgradeResult result, bool isAdmin)
    {
      string messageContent = string.Empty;
      switch (result)
      {
        case UpgradeResult.Succeded:
          if (isAdmin && (FunctionManager.Instance.GetFunction("118") is Function function && function.RightType == RightType.Ignore))
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.UpgradeDatabaseSucceded", InformationHelper.GetFullYearVersion()), MessageBoxButton.OK);
          break;
        default:
          DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.UpgradeDatabaseFailed", InformationHelper.GetFullYearVersion()), MessageBoxButton.OK);
          break;
      }
    }

    /// <summary>
    /// Method used to update the Label of the DataSet of the UserDomain (this separated method is
    /// necessary since we can run an "UpgradeAll" for a non-connected customer, and that customer may
    /// have a different UserDomain)
    /// </summary>
    private static void UpdateReferentialDatabaseUserDataSetLabel()
    {
      // With no domain id at startup, the stored label is left unchanged.
      int? currentUserLanlavikDomainId = AuthenticationParameters.Default.Startup.UserDomainId;
      if (currentUserLanlavikDomainId != null)
      {
        PVDomainHelper.GetCountryFromLanlavikDomainId(currentUserLanlavikDomainId.Value, out string country);
        string upgradedDatabaseDataSetLabel = AuthenticationParameters.Default.Startup.UserDomainDataSetLabel;
        // The pattern is not anchored, so it matches anywhere in the label: "IS-PV-" plus a
        // three-part version, "_" and the current domain id. For domain 74010,
        // "IS-PV-26.2.20_74010" matches. The match has a 100 ms timeout, after which the regex
        // call throws.
        if (!string.IsNullOrEmpty(country) && !string.IsNullOrEmpty(upgradedDatabaseDataSetLabel) &&
            System.Text.RegularExpressions.Regex.IsMatch(upgradedDatabaseDataSetLabel, @"IS-PV-[0-9]{1,3}[.][0-9]{1,2}[.][0-9]{1,3}_" +
                                                                                       $"{currentUserLanlavikDomainId}",
              System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(100))
           ) // Dataset de type "IS-PV-26.2.20_74010"
        {
          // The replacement label is computed by SyncHelper for PerformanceVous and this domain
          // id, then written back to the startup parameters.
          string newDatabaseDataSetLabel = SyncHelper.GetSyncDataSetLabel(RadicalApplication.PerformanceVous, currentUserLanlavikDomainId.Value);
          AuthenticationParameters.Default.Startup.UserDomainDataSetLabel = newDatabaseDataSetLabel;
        }
      }
    }

    /// <summary>
    /// Maps the state string left by a previous run to a result. Null gives Succeded. "-1" or "1"
    /// triggers a restore. "0" on a local configuration in visual mode asks the user. "BU" on a
    /// local configuration gives Admin. Any other "BU", "0" or "2" shows the running message.
    /// Anything else gives CanNotUpgradeDatabase. The caller proceeds to the upgrade only on
    /// Succeded or Admin.
    /// </summary>
    private static UpgradeResult HandleIssuedDatabaseStates(UpgradeDatabaseTaskWorker taskWorker)
    {
      string dataBaseState = taskWorker.GetDatabaseState();
      if (dataBaseState == null)
      {
        return UpgradeResult.Succeded;
      }
      else
      {
        // Default for every branch that does not assign a result, including unrecognised state
        // strings.
        UpgradeResult executionResult = UpgradeResult.CanNotUpgradeDatabase;
        if ((dataBaseState == "-1") || (dataBaseState == "1"))
        {
          // The restore outcome is returned unchanged, so a restore not yielding Succeded or Admin
          // stops the upgrade.
          executionResult = taskWorker.RestoreDatabase();
        }
        else if ((dataBaseState == "0" && taskWorker.CurrentConfigurationType == ConfigurationType.Local) && PVContextManager.IsVisualMode)
        {
          // Answering No keeps CanNotUpgradeDatabase. A local "0" outside visual mode does not
          // reach this dialog and falls through to the running-message branch below.
          if (DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.AskToStopUpgradeDatabase"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
          {
            executionResult = taskWorker.RestoreDatabase();
          }
        }
        else if ((dataBaseState == "BU") && (taskWorker.CurrentConfigurationType == ConfigurationType.Local))
        {
          // Admin lets StartUpgradeDatabase go on to launch the upgrade despite the "BU" state.
          return UpgradeResult.Admin;
        }
        else if ((dataBaseState == "BU" || dataBaseState == "0" || dataBaseState == "2"))
        {
          DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.UpgradeDatabaseRunning"), MessageBoxButton.OK);
          return executionResult;
        }

        return executionResult;
      }
    }

    /// <summary>
    /// Demarrer le processus de la mise a jour de la base de donnees en partant de l'application
    /// </summary>
    /// <param name="currentOrganismMobilityMode"></param>
    /// <returns></returns>
    public UpgradeResult StartUpgradeDatabaseFromApplication(OrganismMobilityMode currentOrganismMobilityMode)
    {
      UpgradeResult result;
      // The using block disposes the worker before the wizard and label update run.
      using (UpgradeDatabaseTaskWorker taskWorker = new UpgradeDatabaseTaskWorker(this, currentOrganismMobilityMode))
      {
        result = StartUpgradeDatabase(taskWorker);
      }
      if (result == UpgradeResult.Succeded)
      {
        if (currentOrganismMobilityMode == OrganismMobilityMode.EndConsumerToESN)
        {
          ToolBarAction.OrganismMobilityWizardCommand.Execute(null, this);
        }
        // Runs after the wizard, and only on success, so a failed upgrade keeps the old label.
        UpdateReferentialDatabaseUserDataSetLabel();
      }

      return result;
    }

    /// <summary>
    /// Demarrer le processus de la mise a jour de la base de donnees avec un taskworker.
    /// </summary>
    /// <param name="taskWorker"></param>
    /// <returns></returns>
    public static UpgradeResult StartUpgradeDatabase(UpgradeDatabaseTaskWorker taskWorker)
    {
      // When no upgrade is needed this value is returned with no message at all.
      UpgradeResult executionResult = UpgradeResult.Succeded;

      // 1 - On teste si une MEP est à faire
      if (!taskWorker.MustDatabaseBeUpgraded())
      {
        return executionResult;
      }

      // 2 - Si l'utilisateur peut faire la mise a jour
      if (taskWorker.DoUserHaveRightToUpgradeDatabase())
      {
        // On regarde si des mises a jour n ont pas ete arretees par l'utilisateur
        // On ne sort pas tant que l'utilisateur n'a pas traite la mise a jour precedente
        executionResult = HandleIssuedDatabaseStates(taskWorker);

        // Any other result skips the upgrade launch and goes straight to the message switch.
        if (executionResult == UpgradeResult.Succeded || executionResult == UpgradeResult.Admin)
        {
          // 3 - On lance la mise a jour de la base de donnee
          executionResult = taskWorker.StartUpgradeDatabase();
        }
      }
      else
      {
        // A user without the right gets the UserCanNotUpgrade message below.
        executionResult = UpgradeResult.CannotContinue;
      }

      // Gestion du message de fin
      switch (executionResult)
      {
        // Results with no case here, such as Admin, show no message.
        case UpgradeResult.Succeded:
          ShowAfterUpgradeMessage(executionResult, taskWorker.UpgradeParams.IsAdmin); // Le user peut etre admin
          break;
        case UpgradeResult.BackupFailed:
          DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.BackupDatabaseFailed"), MessageBoxButton.OK);
          break;
        case UpgradeResult.UpgradeFailed:
          DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.UpgradeDatabaseFailed", InformationHelper.GetFullYearVersion()), MessageBoxButton.OK);
          break;
        case UpgradeResult.CanNotUpgradeDatabase:
          DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.CanNotUpgradeDatabase"), MessageBoxButton.OK);
          break;
        case UpgradeResult.FertiUpgradeFailed:
          DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.FertiUpgradeFailed"), MessageBoxButton.OK);
          break;
        case UpgradeResult.RestoreFailed:
          DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.RestoreDatabaseFailed"), MessageBoxButton.OK);
          break;
        case UpgradeResult.CannotContinue:
          DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Common.Upgrade.Message.UserCanNotUpgrade", InformationHelper.GetFullYearVersion()), MessageBoxButton.OK);
          break;
      }
      return executionResult;
    }

    /// <summary>
    /// Fills the TextBlock with the resource text, formatted with the new millesime, then shows the
    /// form as a dialog with a Cancel button. A form built outside visual mode has no StackPanel
    /// here, so the chained casts fail.
    /// </summary>
    public void UpdateProgressWindow(string formTextRessource)
    {
      (((this.Content as StackPanel).Children[0] as TextBlock).Text) = ApplicationResources.Instance.GetString(formTextRessource, UpgradeDatabaseRule.NewMillesime());
      this.ShowDialog(DialogHostButton.Cancel);
    }
    #endregion

    /// <summary>
    /// Returns true only when the confirmation returns OK. The text receives the domain name, the
    /// commercial version derived from the old database version, and the new millesime.
    /// </summary>
    internal static bool ConfirmUpgradeDatabase(string oldDatabaseVersion, string domainName)
    {
      string commercialVersion = UpgradeDatabaseRule.GetCommercialVersionFromDatabaseVersion(oldDatabaseVersion);
      if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Common.Upgrade.Message.ConfirmUpgradeNow", domainName, commercialVersion, UpgradeDatabaseRule.NewMillesime())) == MessageBoxResult.OK)
      {
        return true;
      }

      return false;
    }

  }
}
