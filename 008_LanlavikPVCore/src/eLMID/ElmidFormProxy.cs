namespace Lanlavik.PV.Core.eLMID
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="ElmidForm"/>: makes the form, keeps it while it is open.</summary>
    public class ElmidFormProxy : UIFormProxy<ElmidFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new ElmidForm();
        }
    }
}
