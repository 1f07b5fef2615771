namespace Lanlavik.PV.Core.Fertilizing
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="OADOrganicInputFrequencyNResultInfoForm"/>: makes the form, keeps it while it is open.</summary>
    public class OADOrganicInputFrequencyNResultInfoFormProxy : UIFormProxy<OADOrganicInputFrequencyNResultInfoFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new OADOrganicInputFrequencyNResultInfoForm();
        }
    }
}
