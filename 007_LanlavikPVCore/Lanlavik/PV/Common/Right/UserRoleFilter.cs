/*
 * Lookup filter on the non-generic base that adds a DirectoryKind value.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class UserRoleFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public DirectoryKind Directory { get; set; }
    }
}
