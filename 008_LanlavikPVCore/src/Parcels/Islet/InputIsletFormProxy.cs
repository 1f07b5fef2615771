namespace Lanlavik.PV.Core.Parcels.Islet
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputIsletForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputIsletFormProxy : UIFormProxy<InputIsletFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputIsletForm();
        }
    }
}
