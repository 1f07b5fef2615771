namespace Lanlavik.PV.Core.Farmtrack
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFarmtrackUserForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFarmtrackUserFormProxy : UIFormProxy<InputFarmtrackUserFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFarmtrackUserForm();
        }
    }
}
