namespace Lanlavik.PV.Core.Map.Spreading
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputSpreadingUnitForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputSpreadingUnitFormProxy : UIFormProxy<InputSpreadingUnitFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputSpreadingUnitForm();
        }
    }
}
