namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="MergeFarmGroupForm"/>: makes the form, keeps it while it is open.</summary>
    public class MergeFarmGroupFormProxy : UIFormProxy<MergeFarmGroupFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new MergeFarmGroupForm();
        }
    }
}
