namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputAverageLivestockForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputAverageLivestockFormProxy : UIFormProxy<InputAverageLivestockFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputAverageLivestockForm();
        }
    }
}
