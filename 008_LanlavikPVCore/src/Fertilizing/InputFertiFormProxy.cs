namespace Lanlavik.PV.Core.Fertilizing
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFertiForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFertiFormProxy : UIFormProxy<InputFertiFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFertiForm();
        }
    }
}
