using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Dose of one element brought to a plot by one kind of fertilizer, for one kind of dose and action status.</summary>
    public class IntakeDose
    {
        public FertiElements FertiElements { get; set; }

        public FertilizerKinds FertilizerKind { get; set; }

        public IntakeDoseKinds IntakeDoseKind { get; set; }

        public ActionStatuses ActionStatus { get; set; }

        /// <summary>Dose per surface unit.</summary>
        public decimal IntakeDoseValue { get; set; }
    }
}
