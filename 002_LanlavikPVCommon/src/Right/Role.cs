using System;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A user role, by id and name.</summary>
    public class Role
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
