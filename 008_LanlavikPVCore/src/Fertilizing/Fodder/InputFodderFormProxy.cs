namespace Lanlavik.PV.Core.Fertilizing.Fodder
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFodderForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFodderFormProxy : UIFormProxy<InputFodderFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFodderForm();
        }
    }
}
