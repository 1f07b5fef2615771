namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// The information on the OAD method's nitrogen result for the frequency of organic inputs, opened from the
    /// fertilizing screen.
    /// </summary>
    public partial class OADOrganicInputFrequencyNResultInfoForm : Lanlavik.Progiciel.Windows.UIForm
    {
        public OADOrganicInputFrequencyNResultInfoForm()
        {
            InitializeComponent();

            // The form binds to itself because it has no module.
            DataContext = this;
        }
    }
}
