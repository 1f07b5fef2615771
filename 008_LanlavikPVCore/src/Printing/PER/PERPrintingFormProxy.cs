namespace Lanlavik.PV.Core.Printing.PER
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="PERPrintingForm"/>: makes the form, keeps it while it is open.</summary>
    public class PERPrintingFormProxy : UIFormProxy<PERPrintingFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new PERPrintingForm();
        }
    }
}
