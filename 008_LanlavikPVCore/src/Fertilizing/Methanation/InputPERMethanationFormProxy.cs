namespace Lanlavik.PV.Core.Fertilizing.Methanation
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputPERMethanationForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputPERMethanationFormProxy : UIFormProxy<InputPERMethanationFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputPERMethanationForm();
        }
    }
}
