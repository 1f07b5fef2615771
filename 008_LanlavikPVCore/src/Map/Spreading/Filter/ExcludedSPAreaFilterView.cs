/*
 * View over an ExcludedSPAreaFilter that exposes the entity's SpeKinds member as a list of
 * SpeKindFilterView rows through a static property descriptor; the module's ClearFilter walks this
 * list to re-check each kind.
 */
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    public class ExcludedSPAreaFilterView : EntityViewBase<ExcludedSPAreaFilter>
    {


        #region Activation

        public ExcludedSPAreaFilterView()
        {
        }

        #endregion

        #region Data

        public static readonly EntityInstanceProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView> ExcludedSPAreaFilterViewInstance = new EntityInstanceProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView>();

        /// <summary>
        /// The descriptor maps the entity member named "SpeKinds" to SpeKindFilterView rows, read
        /// back by the SpeKinds getter through GetValue.
        /// </summary>
        public static readonly EntityListProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView, SpeKindFilter, SpeKindFilterView> SpeKindsProperty = new EntityListProperty<ExcludedSPAreaFilter, ExcludedSPAreaFilterView, SpeKindFilter, SpeKindFilterView>("SpeKinds");

        public ListView<SpeKindFilterView> SpeKinds
        {
            get
            {
                return GetValue(SpeKindsProperty);
            }
        }

        #endregion
    }
}
