using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery.InputFertilizerDeliveryNote;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    /// <summary>
    /// The module of the screen 10418 (<see cref="InputFertilizerDeliveryNoteForm"/>): the fertilizer delivery notes of
    /// the form's filter, with their spreadings.
    /// </summary>
    public class InputFertilizerDeliveryNoteModule : PVModule<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNote, FertilizerDeliveryNoteView>
    {
        /// <summary>
        /// Loads the delivery notes of the module's filter; false when the service reported an error.
        /// </summary>
        public bool LoadData()
        {
            var filter = new FertilizerDeliveryNoteFilter
            {
                DefaultFilterSettings = DefaultFilter,
                FertilizerDeliveryNoteInfoLevels = FertilizerDeliveryNoteInfoLevels.IncludeSpreadings
            };
            BusinessResult<FertilizerDeliveryNoteCollection> result = InstanceOf<IInputFertilizerDeliveryNoteService>().LoadFertilizerDeliveryNotes(filter);
            if (!CheckBusinessResult(result))
            {
                return false;
            }

            SetEntities(result.Value);
            return true;
        }

        /// <summary>
        /// The ids of the delivery notes to print: those selected, all of the list when none is.
        /// </summary>
        public System.Collections.Generic.List<System.Guid> PrintingSelectedIds()
        {
            return (CurrentItems.SelectedItems.IsNullOrEmpty() ? CurrentItems.AsEnumerable() : CurrentItems.SelectedItems).Select(item => item.Id).ToList();
        }
    }
}
