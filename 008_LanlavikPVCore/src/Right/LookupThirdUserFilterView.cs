/*
 * Exposes the fields of a LookupThirdUserFilter as view properties, each accessor reading and
 * writing through a static descriptor built from the matching property name. The data provider
 * compares CompanyIds, FarmGroupIds, UserRoleId and UserRoleKind when matching a cached query.
 * AttachedThirdIds is cleared in cached queries and only applied afterwards, to drop users whose
 * ThirdId it contains.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;

using System.Collections.Generic;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Filter View pour le lookup LookupThirdUser
    ///</summary>    
    public class LookupThirdUserFilterView : LookupFilterBaseView<LookupThirdUserFilter, Guid>
    {

        #region UserRoleIdProperty
        /// <summary>
        /// Get or set the UserRoleId
        /// </summary>
        public Guid UserRoleId
        {
            // Goes through UserRoleIdProperty, built from the name "UserRoleId", rather than
            // through a backing field.
            get { return GetValue(UserRoleIdProperty); }
            set { SetValue(UserRoleIdProperty, value); }
        }
        #endregion

        #region UserRoleKindProperty
        /// <summary>
        /// Get or set the UserRoleKind
        /// </summary>
        public UserRoleKinds UserRoleKind
        {
            // UserRoleKind is part of the cached-query comparison, so two filters differing here
            // do not match the same cached query.
            get { return GetValue(UserRoleKindProperty); }
            set { SetValue(UserRoleKindProperty, value); }
        }
        #endregion

        #region AttachedThirdIdsProperty
        /// <summary>
        /// Get or set the AttachedThirdIds
        /// </summary>
        public IList<Guid> AttachedThirdIds
        {
            // A null or empty list excludes nobody; otherwise the provider keeps only users whose
            // ThirdId is not in it.
            get { return GetValue(AttachedThirdIdsProperty); }
            // Changing this list does not change which cached query matches, because it is left
            // out of that comparison.
            set { SetValue(AttachedThirdIdsProperty, value); }
        }
        #endregion

        #region FarmGroupIdsProperty
        /// <summary>
        /// Get or set the FarmGroupIds
        /// </summary>
        public IList<Guid> FarmGroupIds
        {
            // FarmGroupIds is compared by value with the cached query's list, so an equal list
            // built anew still matches the cached query.
            get { return GetValue(FarmGroupIdsProperty); }
            set { SetValue(FarmGroupIdsProperty, value); }
        }
        #endregion

        #region CompanyIdsProperty
        /// <summary>
        /// Get or set the CompanyIds
        /// </summary>
        public IList<Guid> CompanyIds
        {
            // CompanyIds is likewise compared by value when looking for a cached query.
            get { return GetValue(CompanyIdsProperty); }
            set { SetValue(CompanyIdsProperty, value); }
        }
        #endregion

        #region ShowFilterProperty
        /// <summary>
        /// Get or set the ShowFilter
        /// </summary>
        public Boolean? ShowFilter
        {
            // Nullable, so null is kept apart from true and false; ShowFilter is not among the
            // fields compared when matching a cached query.
            get { return GetValue(ShowFilterProperty); }
            set { SetValue(ShowFilterProperty, value); }
        }
        #endregion

        #region UserRoleIdProperty
        /// <summary>
        /// Propriété UserRoleId
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Guid> UserRoleIdProperty = new EntityValueProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Guid>("UserRoleId");
        #endregion
        #region UserRoleKindProperty
        /// <summary>
        /// Propriété UserRoleKind
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdUserFilter, LookupThirdUserFilterView, UserRoleKinds> UserRoleKindProperty = new EntityValueProperty<LookupThirdUserFilter, LookupThirdUserFilterView, UserRoleKinds>("UserRoleKind");
        #endregion
        #region AttachedThirdIdsProperty
        /// <summary>
        /// Propriété AttachedThirdIds
        /// </summary>
        public static readonly EntityListPrimitiveProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Guid> AttachedThirdIdsProperty = new EntityListPrimitiveProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Guid>("AttachedThirdIds");
        #endregion
        #region FarmGroupIdsProperty
        /// <summary>
        /// Propriété FarmGroupIds
        /// </summary>
        public static readonly EntityListPrimitiveProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Guid> FarmGroupIdsProperty = new EntityListPrimitiveProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Guid>("FarmGroupIds");
        #endregion
        #region CompanyIdsProperty
        /// <summary>
        /// Propriété CompanyIds
        /// </summary>
        public static readonly EntityListPrimitiveProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Guid> CompanyIdsProperty = new EntityListPrimitiveProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Guid>("CompanyIds");
        #endregion
        #region ShowFilterProperty
        /// <summary>
        /// Propriété ShowFilter
        /// </summary>
        public static readonly EntityValueProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Boolean?> ShowFilterProperty = new EntityValueProperty<LookupThirdUserFilter, LookupThirdUserFilterView, Boolean?>("ShowFilter");
        #endregion

        /// <summary>
        /// Has an empty body; every property goes through the static descriptors, which are
        /// initialized with the type before this constructor runs.
        /// </summary>
        public LookupThirdUserFilterView()
        {
        }
    }
}
