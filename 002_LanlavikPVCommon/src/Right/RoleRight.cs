/*
 * Holds one role's value on one right as plain properties with no logic, with its read-only and
 * manageable markers and a maximum, both values typed as RightKind.
 */
using System;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>The value of a right held by a role.</summary>
    public class RoleRight
    {
        public int RightId { get; set; }

        public Guid RoleId { get; set; }

        public string RoleName { get; set; }

        public short IsReadOnly { get; set; }

        public short? IsManageable { get; set; }

        public RightKind RightValue { get; set; }

        public RightKind MaxValue { get; set; }
    }
}
