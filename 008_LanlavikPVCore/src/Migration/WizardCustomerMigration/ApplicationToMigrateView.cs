/*
 * Exposes one application offered by the migration wizard. Its kind and name are read-only, and
 * only the selection state can be set.
 */
using Lanlavik.PV.Common.Migration;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Migration.WizardCustomerMigration
{
    /// <summary>View over an application offered in the migration wizard: its kind, its name, whether it is chosen.</summary>
    public class ApplicationToMigrateView : EntityViewBase<ApplicationToMigrate>
    {
        /// <summary>
        /// Descriptors are static and shared by all views; the getters and the setter just pass
        /// them to GetValue and SetValue.
        /// </summary>
        public static readonly EntityValueProperty<ApplicationToMigrate, ApplicationToMigrateView, ApplicationToMigrateKind> ApplicationToMigrateKindProperty = new EntityValueProperty<ApplicationToMigrate, ApplicationToMigrateView, ApplicationToMigrateKind>("ApplicationToMigrateKind");

        public ApplicationToMigrateKind ApplicationToMigrateKind
        {
            get { return GetValue(ApplicationToMigrateKindProperty); }
        }

        public static readonly EntityValueProperty<ApplicationToMigrate, ApplicationToMigrateView, string> NameProperty = new EntityValueProperty<ApplicationToMigrate, ApplicationToMigrateView, string>("Name");

        public string Name
        {
            get { return GetValue(NameProperty); }
        }

        /// <summary>
        /// Typed bool?, so the selection can be true, false or null, not only yes or no.
        /// </summary>
        public static readonly EntityValueProperty<ApplicationToMigrate, ApplicationToMigrateView, bool?> IsApplicationSelectedProperty = new EntityValueProperty<ApplicationToMigrate, ApplicationToMigrateView, bool?>("IsApplicationSelected");

        public bool? IsApplicationSelected
        {
            get { return GetValue(IsApplicationSelectedProperty); }
            // This is the only setter of this view, so a wizard screen can change the choice but
            // not the kind or name.
            set { SetValue(IsApplicationSelectedProperty, value); }
        }
    }
}
