using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A farmer of a farm.</summary>
    public class Farmer
    {
        public Guid Id { get; set; }
    }
}
