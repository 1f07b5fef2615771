using System;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A row of PV.TechnicalRights: the value a role holds on a right (or on an instance right), and its maximum.</summary>
    public class TechnicalRight
    {
        public Guid Id { get; set; }

        public Guid? InstanceRightId { get; set; }

        public int TechnicalRightsKindId { get; set; }

        public Guid UserRoleId { get; set; }

        public int RightsId { get; set; }

        public short Value { get; set; }

        public short MaxValue { get; set; }
    }
}
