/*
 * Describes the new-account form as a view over NewAccount with Login, Password and
 * PasswordConfirmation values, each read and written through the base view with its own static
 * descriptor. The creation module subscribes to the Validating event of NewAccountViewInstance and
 * the Changed event of LoginProperty. These shared static descriptors, not individual views,
 * therefore carry the form's validation and login-change logic.
 */
namespace Lanlavik.PV.Core.Spotifarm.Creation.SpotifarmCreation
{
  using Lanlavik.Windows.Data;
  using Lanlavik.Windows.Data.PropertyDescription;
  using Lanlavik.PV.Common.Spotifarm.Creation;

  public class NewAccountView : EntityViewBase<NewAccount>
  {
    #region Properties

    #region Properties from NewAccountViewInstanceProperties

    public static readonly EntityInstanceProperty<NewAccount, NewAccountView> NewAccountViewInstance = new();

    public NewAccountView()
    {
    }

    #region Properties from LoginProperties

    public static readonly EntityValueProperty<NewAccount, NewAccountView, string> LoginProperty = new("Login");
    public string Login { get => this.GetValue(LoginProperty); set => this.SetValue(LoginProperty, value); }

    #endregion Properties from LoginProperties

    #region Properties from PasswordProperties

    public static readonly EntityValueProperty<NewAccount, NewAccountView, string> PasswordProperty = new("Password");
    public string Password { get => this.GetValue(PasswordProperty); set => this.SetValue(PasswordProperty, value); }

    #endregion Properties from PasswordProperties

    #region Properties from PasswordConfirmationProperties

    /// <summary>
    /// Compared for equality with Password during validation, and a mismatch is reported on this
    /// field.
    /// </summary>
    public static readonly EntityValueProperty<NewAccount, NewAccountView, string> PasswordConfirmationProperty = new("PasswordConfirmation");
    public string PasswordConfirmation { get => this.GetValue(PasswordConfirmationProperty); set => this.SetValue(PasswordConfirmationProperty, value); }

    #endregion Properties from PasswordConfirmationProperties

    #endregion Properties from NewAccountViewInstanceProperties

    #endregion Properties
  }
}
