/*
 * Exposes a nullable Boolean flag on a view over an ActionSummary entity. The flag has no backing
 * field: it is read and written through the base class GetValue and SetValue, keyed by one shared
 * static descriptor.
 */
namespace Lanlavik.PV.Core.Action.InputAction
{
    using System;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// The View class for the ActionSummary.
    /// </summary>
    public class ActionSummaryView : EntityViewBase<ActionSummary>
    {
        public static readonly EntityInstanceProperty<ActionSummary, ActionSummaryView> ActionSummaryViewInstance = new EntityInstanceProperty<ActionSummary, ActionSummaryView>();

        /// <summary>
        /// Description property for Loading property.
        /// </summary>
        public static readonly EntityValueProperty<ActionSummary, ActionSummaryView, Nullable<bool>> LoadingPropertyProperty = new EntityValueProperty<ActionSummary, ActionSummaryView, Nullable<bool>>("LoadingProperty");

        /// <summary>
        /// The descriptor behind this property was created with the name "LoadingProperty", which
        /// matches this property's name.
        /// </summary>
        public Nullable<bool> LoadingProperty
        {
            get
            {
                return this.GetValue(LoadingPropertyProperty);
            }

            set
            {
                // Passes the value, null included, with the same descriptor the getter reads.
                this.SetValue(LoadingPropertyProperty, value);
            }
        }
    }
}
