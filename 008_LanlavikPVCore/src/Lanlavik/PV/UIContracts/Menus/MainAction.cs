namespace Lanlavik.PV.UIContracts.Menus
{
    /// <summary>
    /// The main actions of the application's menus: the type owning the commands every screen offers (the refresh of a
    /// screen's data, F5).
    /// </summary>
    public static class MainAction
    {
    }
}
