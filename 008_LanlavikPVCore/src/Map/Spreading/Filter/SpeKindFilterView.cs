/*
 * Presents one row of the kind filter: a kind id, a checked flag and a display name derived from
 * the id.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    public class SpeKindFilterView : EntityViewBase<SpeKindFilter>
    {
        #region Properties
        public static readonly EntityValueProperty<SpeKindFilter, SpeKindFilterView, System.Guid> SpeKindIdProperty = new EntityValueProperty<SpeKindFilter, SpeKindFilterView, System.Guid>("SpeKindId");
        public System.Guid SpeKindId
        {
            get { return GetValue(SpeKindIdProperty); }
            set { SetValue(SpeKindIdProperty, value); }
        }

        public static readonly EntityValueProperty<SpeKindFilter, SpeKindFilterView, bool> IsCheckedProperty = new EntityValueProperty<SpeKindFilter, SpeKindFilterView, bool>("IsChecked");
        public bool IsChecked
        {
            get { return GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Declares that Label depends on SpeKindId. The name is read from the kind provider
        /// reached through Module, and an id absent from that content makes the dictionary indexer
        /// throw.
        /// </summary>
        [DependOn("SpeKindId")]
        public string Label { get { return Module.InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content[SpeKindId].Name; } }
        #endregion Properties
    }
}
