using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class UserRoleFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public DirectoryKind Directory { get; set; }
    }
}
