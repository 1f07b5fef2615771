using System;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Conteneur de vue pour l'entité <see cref="UserRole" />.
    /// Wraps entity of type <see cref="UserRole" />.
    /// </summary>
    /// <since>V26R1 - 25/03/2025 - Création</since>
    public class UserRoleView : EntityViewBase<UserRole>
    {
        /// <summary>
        /// EntityValueProperty pour wrapper un <see cref="UserRoleView" /> pour un <see cref="UserRole" />.
        /// EntityValueProperty to bind wrapped <see cref="UserRoleView" /> to a <see cref="UserRole" />.
        /// </summary>
        public static readonly EntityValueProperty<UserRole, UserRoleView, Guid> IdProperty = new EntityValueProperty<UserRole, UserRoleView, Guid>("Id");
        /// <summary>
        /// EntityInstanceProperty pour wrapper un <see cref="UserRoleView" /> pour un <see cref="UserRole" />.
        /// EntityInstanceProperty to bind wrapped  <see cref="UserRoleView" /> to a <see cref="UserRole" />.
        /// </summary>
        public static readonly EntityInstanceProperty<UserRole, UserRoleView> UserRoleViewInstance = new EntityInstanceProperty<UserRole, UserRoleView>();
        /// <summary>
        /// EntityValueProperty pour wrapper un <see cref="UserRoleView" /> pour un <see cref="UserRole" />.
        /// EntityValueProperty to bind wrapped <see cref="UserRoleView" /> to a <see cref="UserRole" />.
        /// </summary>
        public static readonly EntityValueProperty<UserRole, UserRoleView, Int16> IsAffectedProperty = new EntityValueProperty<UserRole, UserRoleView, Int16>("IsAffected");


        #region ATTRIBUTS
        /// <summary>
        /// Obtient le nom du rôle.
        /// </summary>
        /// <remarks>
        /// la valeur par defaut : <see cref="string.Empty" />.
        /// </remarks>
        [DependOn("Id")]
        public string Name
        {
            // Name depends on Id, as the DependOn attribute declares, so changing Id refreshes the
            // displayed name. The value is looked up through the module's role provider and cache
            // on each read rather than stored in the view.
            get
            {
                var item = default(Role);
                // With no module, nothing is looked up and the property returns string.Empty
                // instead of failing.
                if (null != Module)
                {
                    item = Module.InstanceFor<UserRoleDataProvider>(UserRoleDataProvider.Description).GetEntity(Id);
                }

                // An Id that the provider does not know, including a Guid that is not in the
                // loaded roles, also yields string.Empty.
                if (null != item)
                {
                    return item.Name;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Obtient le commentaire du rôle.
        /// </summary>
        /// <remarks>
        /// la valeur par defaut : <see cref="string.Empty" />.
        /// </remarks>
        [DependOn("Id")]
        public string Comment
        {
            // Comment uses the same module and provider lookup as Name, so it shares the cache and
            // the same empty-string fallbacks.
            get
            {
                var item = default(Role);
                if (null != Module)
                {
                    item = Module.InstanceFor<UserRoleDataProvider>(UserRoleDataProvider.Description).GetEntity(Id);
                }

                if (null != item)
                {
                    // The role's Comment is returned as the role holds it, so a role without a
                    // comment can give null here, unlike the unknown-role case, which gives
                    // string.Empty.
                    return item.Comment;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Obtient ou définit l'Identifiant du UserRole.
        /// </summary>
        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }
        /// <summary>
        ///  Obtient ou définit l'indicateur d'affectation du UserRole.
        /// </summary>
        public short IsAffected
        {
            get { return GetValue(IsAffectedProperty); }
            set { SetValue(IsAffectedProperty, value); }
        }
        #endregion
    }
}
