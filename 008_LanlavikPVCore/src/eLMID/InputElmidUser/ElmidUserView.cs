/*
 * Gives an input view over an ElmidUser entity, where each public property reads and writes its
 * value through a shared static descriptor using GetValue and SetValue. The static constructor
 * links Login and Password, so a change to either one calls ClearViolations on the other for the
 * same view.
 */
using System;

using Lanlavik.PV.Common.eLMID;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.eLMID.InputElmidUser
{
    /// <summary>
    /// Vue de saisie pour utilisateur Elmid
    /// </summary>
    public class ElmidUserView : EntityViewBase<ElmidUser>
    {
        #region InputPropertyDescription
        public static readonly EntityInstanceProperty<ElmidUser, ElmidUserView> ElmidUserViewInstance = new EntityInstanceProperty<ElmidUser, ElmidUserView>();

        /// <summary>
        /// The descriptors are static, so one instance serves every view; each names its value by
        /// the string passed in and fixes its type, here Guid.
        /// </summary>
        public static readonly EntityValueProperty<ElmidUser, ElmidUserView, Guid> ThirdIdProperty = new EntityValueProperty<ElmidUser, ElmidUserView, Guid>("ThirdId");

        public static readonly EntityValueProperty<ElmidUser, ElmidUserView, String> LoginProperty = new EntityValueProperty<ElmidUser, ElmidUserView, String>("Login");

        public static readonly EntityValueProperty<ElmidUser, ElmidUserView, String> PasswordProperty = new EntityValueProperty<ElmidUser, ElmidUserView, String>("Password");

        public static readonly EntityValueProperty<ElmidUser, ElmidUserView, Guid> UserIdProperty = new EntityValueProperty<ElmidUser, ElmidUserView, Guid>("UserId");

        public static readonly EntityValueProperty<ElmidUser, ElmidUserView, String> ApplicationVersionProperty = new EntityValueProperty<ElmidUser, ElmidUserView, String>("ApplicationVersion");
        #endregion

        #region Constructors
        /// <summary>
        /// The handlers are attached once to the static descriptors; the handlers act only on
        /// e.EntityView, so one subscription serves every view.
        /// </summary>
        static ElmidUserView()
        {
            LoginProperty.Changed += LoginProperty_Changed;
            PasswordProperty.Changed += PasswordProperty_Changed;
        }

        #endregion

        #region Properties

        public Guid ThirdId
        {
            get { return GetValue<Guid>(ThirdIdProperty); }
            set { SetValue<Guid>(ThirdIdProperty, value); }
        }

        /// <summary>
        /// Setting Login goes through LoginProperty, whose Changed handler, attached in the static
        /// constructor, clears the violations on Password for this view.
        /// </summary>
        public String Login
        {
            get { return GetValue<String>(LoginProperty); }
            set { SetValue<String>(LoginProperty, value); }
        }

        public String Password
        {
            get { return GetValue<String>(PasswordProperty); }
            set { SetValue<String>(PasswordProperty, value); }
        }

        public Guid UserId
        {
            get { return GetValue<Guid>(UserIdProperty); }
            set { SetValue<Guid>(UserIdProperty, value); }
        }

        public String ApplicationVersion
        {
            get { return GetValue<String>(ApplicationVersionProperty); }
            set { SetValue<String>(ApplicationVersionProperty, value); }
        }
        #endregion
        #region PropertyChanged
        /// <summary>
        /// Acts only on e.EntityView and only on Login's violations; the violations recorded on
        /// Password itself are not cleared here.
        /// </summary>
        private static void PasswordProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ElmidUser, ElmidUserView, String> e)
        {
            LoginProperty.ClearViolations(e.EntityView);
        }

        /// <summary>
        /// Mirrors the Password handler: Password's violations on the changed view are cleared,
        /// while Login's own violations are left as they were.
        /// </summary>
        private static void LoginProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ElmidUser, ElmidUserView, String> e)
        {
            PasswordProperty.ClearViolations(e.EntityView);
        }
        #endregion
    }
}
