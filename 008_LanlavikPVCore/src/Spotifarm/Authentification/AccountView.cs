/*
 * Exposes an Account entity to the UI as a view with editable Login and Password values. Each
 * property reads and writes through the base view's GetValue and SetValue, using the static
 * descriptor declared next to it. Code that edits or validates the account therefore refers to
 * those shared descriptors rather than to fields.
 */
namespace Lanlavik.PV.Core.Spotifarm.Authentification
{
  using Lanlavik.Windows.Data;
  using Lanlavik.Windows.Data.PropertyDescription;
  using Lanlavik.PV.Common.Spotifarm;

  public class AccountView : EntityViewBase<Account>
  {
    #region Properties

    #region Properties from AccountInstanceProperties

    public static readonly EntityInstanceProperty<Account, AccountView> AccountViewInstance = new();

    #region Properties from LoginProperties

    public static readonly EntityValueProperty<Account, AccountView, string> LoginProperty = new("Login");
    public string Login { get => this.GetValue(LoginProperty); set => this.SetValue(LoginProperty, value); }

    #endregion Properties from LoginProperties

    #region Properties from PasswordProperties

    public static readonly EntityValueProperty<Account, AccountView, string> PasswordProperty = new("Password");
    public string Password { get => this.GetValue(PasswordProperty); set => this.SetValue(PasswordProperty, value); }

    #endregion Properties from PasswordProperties

    #endregion Properties from AccountInstanceProperties

    #endregion Properties
  }
}
