using System.Collections.Generic;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A right as shown to its roles: its description, the value each role holds on it, and its child rights
    /// (headings and access kinds) and child right variables (context values).</summary>
    public class Right
    {
        public int Id { get; set; }

        public short? IsVisible { get; set; }

        public RightKind Kind { get; set; }

        public string Name { get; set; }

        public int? OrderNumber { get; set; }

        public RightLinkLevel RightLinkLevel { get; set; }

        public int? FarmGroupLinkedRightsId { get; set; }

        public int? DomainLinkedRightsId { get; set; }

        public int? CompanyLinkedRightsId { get; set; }

        public List<RoleRight> RoleRights { get; set; }

        public List<Right> ChildRights { get; set; }

        public List<Right> ChildRightVariables { get; set; }
    }
}
