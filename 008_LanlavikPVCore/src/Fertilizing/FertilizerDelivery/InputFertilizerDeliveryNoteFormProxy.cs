namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Windows;

    /// <summary>The entry point of the screen <see cref="InputFertilizerDeliveryNoteForm"/>: makes the form, keeps it while it is open.</summary>
    public class InputFertilizerDeliveryNoteFormProxy : UIFormProxy<InputFertilizerDeliveryNoteFormProxy>
    {
        protected override UIForm CreateInstance()
        {
            return new InputFertilizerDeliveryNoteForm();
        }
    }
}
