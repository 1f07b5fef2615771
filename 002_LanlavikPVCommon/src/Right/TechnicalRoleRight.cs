/*
 * Holds the data for one right given to one role, as plain settable properties with no checks or
 * logic. Nullable properties let an absent value differ from zero. The three right kinds sit side
 * by side, so a caller reads whichever one it needs.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A technical right given to a role.</summary>
    public class TechnicalRoleRight
    {
        /// <summary>
        /// RightId and InstanceRightId are both nullable, and neither is required to be set.
        /// </summary>
        public int? RightId { get; set; }

        public int? ParentRightId { get; set; }

        public Guid? InstanceRightId { get; set; }

        public Guid RoleId { get; set; }

        public string RoleName { get; set; }

        public string RightName { get; set; }

        public TechnicalRightKinds Kind { get; set; }

        public Lanlavik.Rights.RightKind RightKind { get; set; }

        public RightLinkLevel RightLinkLevel { get; set; }

        /// <summary>
        /// Value and MaxValue are plain integers, and no range between them is enforced.
        /// </summary>
        public int Value { get; set; }

        public int MaxValue { get; set; }

        public int MaxTechnicalRightsKindId { get; set; }

        public UserRoleKinds UserRoleKindCode { get; set; }

        /// <summary>
        /// These markers are nullable shorts, so they pass through as given and are never turned
        /// into booleans.
        /// </summary>
        public short? IsSystem { get; set; }

        public int? OrderNumber { get; set; }

        public short? IsVisible { get; set; }

        public short? IsManageable { get; set; }

        /// <summary>
        /// The three linked-rights ids are optional and independent of one another.
        /// </summary>
        public int? FarmGroupLinkedRightsId { get; set; }

        public int? DomainLinkedRightsId { get; set; }

        public int? CompanyLinkedRightsId { get; set; }
    }
}
