/*
 * Presents an ExcludedAreaFilter to the UI, wrapping each SpeKindFilter as a SpeKindFilterView
 * whose checks the business filter module toggles and Helper reads.
 */
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    public class ExcludedAreaFilterView : EntityViewBase<ExcludedAreaFilter>
    {
        #region Properties
        public static readonly EntityInstanceProperty<ExcludedAreaFilter, ExcludedAreaFilterView> ExcludedAreaFilterViewInstance = new EntityInstanceProperty<ExcludedAreaFilter, ExcludedAreaFilterView>();

        /// <summary>
        /// The string names the entity list this view wraps, so it must stay in step with that
        /// member.
        /// </summary>
        public static readonly EntityListProperty<ExcludedAreaFilter, ExcludedAreaFilterView, SpeKindFilter, SpeKindFilterView> SpeKindsProperty = new EntityListProperty<ExcludedAreaFilter, ExcludedAreaFilterView, SpeKindFilter, SpeKindFilterView>("SpeKinds");
        public ListView<SpeKindFilterView> SpeKinds
        {
            get { return GetValue(SpeKindsProperty); }
        }
        #endregion Properties    
    }    
}
