/*
 * Drives creation of a Spotifarm account: Load fills a fresh NewAccount with the signed-in user's
 * email and blank passwords, and the Validating handler checks the fields and then asks the client
 * to create the account. Client must be set before validation runs. When the service answers that
 * the account exists or needs confirmation, the login is kept in ExistingAccount and an error is
 * reported; editing the login clears it again.
 */
namespace Lanlavik.PV.Core.Spotifarm.Creation
{
  using System;
  using System.Linq;
  using Lanlavik.Data;
  using Lanlavik.PV.Common;
  using Lanlavik.PV.Common.Spotifarm.Creation;
  using Lanlavik.Windows;
  using Lanlavik.Windows.Data;
  using Lanlavik.Windows.Data.PropertyDescription;
  using Lanlavik.PV.Core.Spotifarm.Creation.SpotifarmCreation;

  public class SpotifarmCreationModule : UIItemModule<NewAccount, NewAccountView>
  {
    #region Properties

    /// <summary>
    /// Last module to attach handlers to the static descriptors, kept so the next instance can
    /// detach them.
    /// </summary>
    private static SpotifarmCreationModule attachedModule;

    public SpotifarmClient Client { get; set; }
    public string ExistingAccount { get; private set; }

    #endregion Properties

    #region Constructors

    public SpotifarmCreationModule()
    {
      // Handlers are attached to static properties, so the previous module's handlers are detached
      // before this instance adds its own there.
      if (attachedModule != null)
      {
        NewAccountView.NewAccountViewInstance.Validating -= attachedModule.NewAccountViewInstance_Validating;
        NewAccountView.LoginProperty.Changed -= attachedModule.LoginProperty_Changed;
      }
      attachedModule = this;
      NewAccountView.NewAccountViewInstance.Validating += this.NewAccountViewInstance_Validating;
      NewAccountView.LoginProperty.Changed += this.LoginProperty_Changed;
    }

    #endregion Constructors

    #region Methods

    public void Load()
    {
      // A new entity on each call, so reloading discards earlier input.
      this.CurrentEntity = new NewAccount();

      this.CurrentItem.BeginEdit();
      this.CurrentItem.Login = PVContextManager.AuthenticatedUser.Email;
      this.CurrentItem.Password = string.Empty;
      this.CurrentItem.PasswordConfirmation = string.Empty;
    }

    #region Events

    private void NewAccountViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<NewAccount, NewAccountView> e)
    {
      var password = e.EntityView.Password ?? string.Empty;
      var confirmationPassword = e.EntityView.PasswordConfirmation ?? string.Empty;
      if (StringHelper.IsNullOrEmpty(e.EntityView.Login))
        e.BusinessResult.AddError(() => e.EntityView.Login, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Creation.SpotifarmCreationForm.EmptyMail");
      else if (!SpotifarmRule.IsEmailValid(e.EntityView.Login))
        e.BusinessResult.AddError(() => e.EntityView.Login, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Creation.SpotifarmCreationForm.InvalidMail");

      if (!SpotifarmRule.IsPasswordValid(password))
        e.BusinessResult.AddError(() => e.EntityView.Password, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Creation.SpotifarmCreationForm.PasswordExplanation");
      else if (password != confirmationPassword)
        e.BusinessResult.AddError(() => e.EntityView.PasswordConfirmation, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Creation.SpotifarmCreationForm.DifferentPassword");

      // The service is called only when all field checks passed.
      if (!e.BusinessResult.IsSuccess)
        return;

      SpotifarmClient.CreateAccountResult result;
      try
      {
        var farmer = new Detail.Farmer
        {
          DomainId = PVContextManager.AuthenticatedUser.Domain.Id,
          FarmGroupId = SpotifarmManager.GetFarmGroupId(),
          Name = PVContextManager.AuthenticatedUser.LastName,
          Password = SecureStringHelper.ToSecure(password),
          Email = e.EntityView.Login,
        };
        if (string.IsNullOrEmpty(farmer.Name))
        {
          var index = farmer.Email.IndexOf('@');
          if (index <= 0)
            index = Math.Min(10, farmer.Email.Length);
          farmer.Name = farmer.Email.Substring(0, index);
        }
        // Blocks until the client call completes; a failure raised as AggregateException is
        // reported as a network error on the whole entity.
        result = TaskAsyncHelper.RunAsync(() => this.Client.CreateAccount(farmer));
      }
      catch (AggregateException)
      {
        e.BusinessResult.AddError(() => e.EntityView, BusinessErrorKindsPV.EntityRef.LoadingError, "Core.Spotifarm.Authentification.AuthentForm.NetworkError");
        return;
      }

      switch (result)
      {
        // Both outcomes record the login for AuthentForm, which reads ExistingAccount when the
        // dialog does not close with OK. Other results add no error.
        case SpotifarmClient.CreateAccountResult.ExistingAccount:
          this.ExistingAccount = e.EntityView.Login;
          e.BusinessResult.AddError(() => e.EntityView.Login, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Creation.SpotifarmCreationForm.ExistingAccount");
          break;
        case SpotifarmClient.CreateAccountResult.ConfirmationRequired:
          this.ExistingAccount = e.EntityView.Login;
          e.BusinessResult.AddError(() => e.EntityView.Login, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Creation.SpotifarmCreationForm.UnknownAccount");
          break;
      }
    }

    private void LoginProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<NewAccount, NewAccountView, string> e)
    {
      // The recorded login no longer matches the input, so it is dropped.
      this.ExistingAccount = null;
    }

    #endregion Events

    #endregion Methods
  }
}
