namespace Lanlavik.PV.Core.Action
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="FertilizerNCoeffInfoForm"/>: makes the form, keeps it while it is open.</summary>
    public class FertilizerNCoeffInfoFormProxy : UIFormProxy<FertilizerNCoeffInfoFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new FertilizerNCoeffInfoForm();
        }
    }
}
