namespace Lanlavik.PV.Core.Action.Tracker
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputActionTrackerForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputActionTrackerFormProxy : UIFormProxy<InputActionTrackerFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputActionTrackerForm();
        }
    }
}
