/*
 * Runs the Spotifarm authentication dialog: the constructor builds the XAML content, then attaches
 * an AuthentModule that the typed Module property casts back. The account-creation handler opens a
 * creation dialog that shares this module's client and copies its outcome into the current item.
 * The other two handlers open web pages.
 */
namespace Lanlavik.PV.Core.Spotifarm.Authentification
{
  using System;
  using System.Windows;
  using Lanlavik.PV.Common;
  using Lanlavik.PV.Core.Spotifarm.Creation;
  using Lanlavik.Windows;
  using global::Lanlavik.Progiciel.Windows;

  /// <summary>
  /// Interaction logic for AuthentForm.xaml
  /// </summary>
  public partial class AuthentForm : UIForm
  {
    #region Constructor

    public AuthentForm()
    {
      this.InitializeComponent();
      this.InitializeModule();
    }

    private void InitializeModule()
    {
      this.InternalModule = global::Lanlavik.Windows.Data.UIModuleFactory.CreateModule<AuthentModule>();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets AuthentModule.
    /// </summary>
    /// <value>The AuthentModule.</value>
    public new AuthentModule Module { get { return (AuthentModule)this.InternalModule; } }

    #endregion

    #region Click events

    private void AccountCreation_Click(object sender, RoutedEventArgs e)
    {
      using var creationAccountDialog = new SpotifarmCreationForm();
      // The creation module calls CreateAccount on this client during validation, so it must be
      // set before the dialog is shown.
      creationAccountDialog.Module.Client = this.Module.Client;
      creationAccountDialog.Module.Load();
      if (creationAccountDialog.ShowDialog() == DialogResult.OK)
      {
        // BeginEdit is called before the credentials are assigned; SaveExecutedDefault then saves
        // the edited item and this form closes with OK.
        this.Module.CurrentItem.BeginEdit();
        this.Module.CurrentItem.Login = creationAccountDialog.Module.CurrentItem.Login;
        this.Module.CurrentItem.Password = creationAccountDialog.Module.CurrentItem.Password;
        this.Module.Manager.SaveExecutedDefault(this);
        this.DialogResult = DialogResult.OK;
      }
      else if (creationAccountDialog.Module.ExistingAccount != null)
      {
        // Creation failed because the account already exists or awaits confirmation, so only the
        // login is prefilled for the user to sign in.
        this.Module.CurrentItem.BeginEdit();
        this.Module.CurrentItem.Login = creationAccountDialog.Module.ExistingAccount;
      }
    }

    private void KnowMoreAboutSpotifarm_Click(object sender, RoutedEventArgs e)
    {
      PVDomainHelper.GetLanguageFromLanlavikDomainId(PVContextManager.GetLanlavikDomain(null), out var language);
      // A null language becomes empty, so any language other than ES, unknown included, falls back
      // to the second page.
      language = (language ?? string.Empty).ToUpperInvariant();
      string url;
      if (language == "ES")
        url = "https://www.spotifarm.es/es-es/enlace-geofolia-spotifarm";
      else
        url = "https://www.spotifarm.fr/connexion-geofolia-spotifarm";
      System.Diagnostics.Process.Start(url);
    }

    private void SupportContactLink_Click(object sender, RoutedEventArgs e)
    {
      System.Diagnostics.Process.Start(ApplicationResources.Instance.GetString("Core.Spotifarm.Authentification.AuthentForm.SpotifarmSupportContactLink"));
    }

    #endregion Click events
  }
}
