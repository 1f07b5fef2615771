using Lanlavik.PV.Common.Farmtrack;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Farmtrack.InputFarmtrackUser
{
    /// <summary>Manages a <see cref='Lanlavik.PV.Common.Farmtrack.FarmtrackUser'/> as a View.</summary>
    public class FarmtrackUserView : EntityViewBase<FarmtrackUser>  {

	#region Properties

        /// <summary>Gets or sets the value of <see cref='LoginProperty'/>.</summary>
        public string Login {
            // Reads through the shared property descriptor, so the value stays tied to the wrapped
            // FarmtrackUser entity rather than to a field on this view.
            get { return GetValue<string>(LoginProperty); }
            set { SetValue<string>(LoginProperty, value); }
        }

        /// <summary>Gets or sets the value of <see cref='PasswordProperty'/>.</summary>
        public string Password {
            // Stored as plain text in the view like any other string property, with no masking or
            // hashing applied at this level.
            get { return GetValue<string>(PasswordProperty); }
            set { SetValue<string>(PasswordProperty, value); }
        }

        #region PropertyDescriptions

        #region InstanceProperty

        /// <summary>Identifies the <see cref='FarmtrackUserViewInstance'/> property.</summary>
        public static readonly EntityInstanceProperty<FarmtrackUser, FarmtrackUserView> FarmtrackUserViewInstance = new EntityInstanceProperty<FarmtrackUser, FarmtrackUserView>();

        #endregion

        /// <summary>Identifies the <see cref='LoginProperty'/> property.</summary>
        public static readonly EntityValueProperty<FarmtrackUser, FarmtrackUserView, string> LoginProperty = new EntityValueProperty<FarmtrackUser, FarmtrackUserView, string>(nameof(Login));

        /// <summary>Identifies the <see cref='PasswordProperty'/> property.</summary>
        public static readonly EntityValueProperty<FarmtrackUser, FarmtrackUserView, string> PasswordProperty = new EntityValueProperty<FarmtrackUser, FarmtrackUserView, string>(nameof(Password));

        #endregion
        #endregion
    }
}
