/*
 * Client-side upgrade manager that queries an upgrade service for parameters and database state
 * and decides whether the current user may upgrade. It runs backup, upgrade, Ferti upgrade and
 * restore as one-way service calls, then polls the service until each finishes. UpgradeParams is
 * loaded in the constructor and read by the right check and the step calls. CanUpgradeDatabase is
 * computed once and cached. Every wait uses Thread.Sleep, so each step blocks the calling thread
 * for at least tens of seconds.
 */
namespace Lanlavik.PV.Core.Upgrade
{
  using Lanlavik.Configuration;
  using Lanlavik.Data;
  using Lanlavik.PV.Common;
  using Lanlavik.PV.Common.Right;
  using Lanlavik.PV.Common.Upgrade;
  using Lanlavik.Progiciel.Windows;
  using Lanlavik.ServiceModel;
  using Lanlavik.ServiceModel.Configuration;
  using Lanlavik.Windows;
  using System;
  using System.Data.SqlClient;
  using System.IO;
  using System.Threading;
  using System.Xml.Serialization;
  using Application = Lanlavik.Progiciel.Windows.Application;

  /// <summary>
  /// Gestion de la mise a jour de la base de donnees
  /// </summary>
  public class UpgradeDatabaseManager : IUpgradeDatabaseManager
  {

    #region | Customized properties |

    public UpgradeParams UpgradeParams { get; set; }

    public OrganismMobilityMode CurrentOrganismMobilityMode { get; set; }

    /// <summary>
    /// Le client a il le droit de procéder aux MAJ
    /// </summary>
    public bool HasRightToUpgradeDatabase
    {
      get
      {
        // A local configuration needs an Upgrade.txt file in the application params directory. Any
        // other configuration type skips the file check.
        if ((ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.Local && File.Exists(Path.Combine(Lanlavik.Configuration.SetupParameters.Default.Client.ApplicationParamsDirectoryPath, "Upgrade.txt")))
          || ServiceProvider.Instance.CurrentConfigurationType != ConfigurationType.Local)
        {
          BusinessResult result;
          // When VerifyAuthorizedModule for ServerEngine returns true, only EndConsumerToESN mode
          // or an admin user may upgrade. When it returns false, any user may. The out result is
          // not read.
          bool isFree = ServiceProviderHelper<IComputeRightService>.Instance.VerifyAuthorizedModule(CommercialModuleKinds.ServerEngine, true, out result);
          if (isFree)
          {
            if (this.CurrentOrganismMobilityMode == OrganismMobilityMode.EndConsumerToESN)
            {
              return true;
            }
            else
            {
              return this.UpgradeParams.IsAdmin;
            }
          }
          else
          {
            return true;
          }
        }
        else
        {
          return false;
        }
      }
    }

    #endregion

    #region | Construction |

    public UpgradeDatabaseManager()
    {
      // Fetched once per instance and not refreshed afterwards.
      this.UpgradeParams = ServiceProviderHelper<IUpgradeDatabaseService>.Instance.GetUpgradeParams();
    }

    public string GetDatabaseState()
    {
      return ServiceProviderHelper<IUpgradeDatabaseService>.Instance.GetDatabaseState();
    }

    public int GetCanUpgradeDatabase()
    {

      int canUpgradeDatabase = ServiceProviderHelper<IUpgradeDatabaseService>.Instance.CanUpgradeDatabase(((Lanlavik.Windows.ApplicationBase)Application.Current).ApplicationVersion);
      // A service code of 1 becomes 2 when the user lacks the right; every other code is returned
      // as the service gave it.
      if (canUpgradeDatabase == 1 && !this.HasRightToUpgradeDatabase)
      {
        canUpgradeDatabase = 2;
      }
      return canUpgradeDatabase;
    }

    /// <summary>
    /// Stays null until the first read of CanUpgradeDatabase. After that, neither the service code
    /// nor the right check is recomputed for this instance.
    /// </summary>
    private int? _canUpgradeDatabase = null;
    public int CanUpgradeDatabase
    {
      get
      {
        if (!this._canUpgradeDatabase.HasValue)
        {
          this._canUpgradeDatabase = this.GetCanUpgradeDatabase();
        }
        return this._canUpgradeDatabase.Value;
      }
    }


    #endregion

    #region | Backup  |
    /// <summary>
    /// Starts a one-way restore, waits 10 s, then polls every 5 s with no attempt limit. Once
    /// finished, it waits 2 s and reads the state. Success means the state is null or "BU". Even an
    /// immediate finish takes at least 17 s (10 + 5 + 2).
    /// </summary>
    public bool RestoreDatabase()
    {
      string dataBaseState = "1";
      bool isFinished = false;
      ServiceProviderHelper<IUpgradeDatabaseOneWayService>.Instance.RestoreDatabase();
      Thread.Sleep(10000);
      while (!isFinished)
      {
        Thread.Sleep(5000);
        isFinished = ServiceProviderHelper<IUpgradeDatabaseService>.Instance.IsRestoreDatabaseFinished();
        if (isFinished)
        {
          Thread.Sleep(2000);
          dataBaseState = this.GetDatabaseState();
        }
      }
      return dataBaseState == null || dataBaseState == "BU";
    }

    public bool BackupDatabase()
    {
      // Backs up the main database and, except in EndConsumerToESN mode, a second database whose
      // name has every "PV_" replaced by "PV_Geo_" (e.g. "PV_Client" becomes "PV_Geo_Client").
      // Only the Backup step is then polled.
      ServiceProviderHelper<IUpgradeDatabaseOneWayService>.Instance.BackupDatabase(this.UpgradeParams.DataSource, this.UpgradeParams.DatabaseName, this.UpgradeParams.DatabaseVersion);
      if (this.CurrentOrganismMobilityMode != OrganismMobilityMode.EndConsumerToESN)
      {
        ServiceProviderHelper<IUpgradeDatabaseLongService>.Instance.BackupDatabase(this.UpgradeParams.DataSource, this.UpgradeParams.DatabaseName.Replace("PV_", "PV_Geo_"), this.UpgradeParams.DatabaseVersion);
      }
      return WaitForTheOneWayCallToFinish(UpgradeOneWayStep.Backup, 30000, 0);
    }

    public bool UpgradeDatabase()
    {
      // The running application version is sent so the service knows the target version.
      ServiceProviderHelper<IUpgradeDatabaseOneWayService>.Instance.UpgradeDatabase(this.UpgradeParams.DataSource, this.UpgradeParams.DatabaseName, ((Lanlavik.Windows.ApplicationBase)Application.Current).ApplicationVersion,this.CurrentOrganismMobilityMode);
      return WaitForTheOneWayCallToFinish(UpgradeOneWayStep.Upgrade, 30000, 0);
    }

    public bool FertiUpgrade()
    {
      // A licence country other than "FR" (case-insensitive) skips this step and reports success.
      if (!((Lanlavik.Progiciel.Data.Licence.InstalledLicenceBase)Lanlavik.Progiciel.ServiceModel.ClientContext.Current.InstalledLicence).Country.Equals("FR", StringComparison.InvariantCultureIgnoreCase))
      {
        return true;
      }
      bool IsOk = true;
      // When the service reports no Ferti upgrade is needed, the method returns true without
      // calling it.
      if (ServiceProviderHelper<IUpgradeDatabaseService>.Instance.NeedFertiUpgrade(this.UpgradeParams.DataSource, this.UpgradeParams.DatabaseName))
      {
        ServiceProviderHelper<IFertiUpgradeOneWayService>.Instance.FertiUpgrade(this.UpgradeParams.DataSource, this.UpgradeParams.DatabaseName);
        IsOk = WaitForTheOneWayCallToFinish(UpgradeOneWayStep.FertiUpgrade, 30000, 0);
      }
      return IsOk;
    }

    /// <summary>
    /// Appel uniquement pour le cas des mises a jour 
    /// Utilise lors de l'environnement MULTICLIENT (appel de service OneWay)
    /// </summary>
    /// <param name="step">Etape</param>
    /// <param name="firstPause">Pause premier essai</param>
    /// <param name="actualRelaunchNumber">Tentative actuelle</param>
    public static bool WaitForTheOneWayCallToFinish(UpgradeOneWayStep step, int firstPause, int actualRelaunchNumber)
    {
      // Defaults: four attempts, a 30 s base retry delay and a 10 s poll interval.
      return WaitForTheOneWayCallToFinish(step, firstPause, actualRelaunchNumber,4,30000, ServiceProviderHelper<IUpgradeDatabaseService>.Instance, 10000);
    }

    /// <summary>
    /// Appel uniquement pour le cas des mises a jour 
    /// Utilise lors de l'environnement MULTICLIENT (appel de service OneWay)
    /// </summary>
    /// <param name="step">Etape</param>
    /// <param name="firstPause">Pause premier essai</param>
    /// <param name="actualRelaunchNumber">Tentative actuelle</param>
    public static bool WaitForTheOneWayCallToFinish(UpgradeOneWayStep step, int firstPause, int actualRelaunchNumber, int relaunchMaxNumber, int relaunchDelay, IUpgradeDatabaseService upgradeService, int eachInitialDelay = 10000)
    {
      // The attempt counter is incremented before the limit check. With a maximum of 4, entries 1
      // to 4 poll and a fifth entry skips polling.
      actualRelaunchNumber = actualRelaunchNumber + 1;
      bool isOneWayStepOk = false;
      bool TooMuchTry = actualRelaunchNumber > relaunchMaxNumber;      
      // firstPause is applied again on every retry, not just the first call.
      Thread.Sleep(firstPause);

      bool InProgress = true;
      while (InProgress && !TooMuchTry)
      {
        Thread.Sleep(eachInitialDelay);
        try
        {
          InProgress = upgradeService.IsOneWayStepRunning(step, out isOneWayStepOk);
        }
        catch
        {
          // An exception during polling waits relaunchDelay times the attempt number, then
          // recurses. With 30000 that is 30 s, 60 s, 90 s, then 120 s, after which the fifth entry
          // returns false without polling.
          Thread.Sleep(relaunchDelay * actualRelaunchNumber);
          return WaitForTheOneWayCallToFinish(step, firstPause, actualRelaunchNumber, relaunchMaxNumber, relaunchDelay, upgradeService, eachInitialDelay);
        }
      }
      // L'appel s'est bien déroulé
      if (isOneWayStepOk || step == UpgradeOneWayStep.Backup)
      {
        // The upgrade property is deleted through the singleton service, not upgradeService. This
        // happens when the step reports success, and after any Backup step even if it failed or
        // ran out of attempts.
        ServiceProviderHelper<IUpgradeDatabaseService>.Instance.DeleteIsUpgradeProperty();
      }
      // False when attempts are exhausted, because the recursive call's isOneWayStepOk never
      // leaves its initial false.
      return isOneWayStepOk;
    }

    #endregion
  }
}
