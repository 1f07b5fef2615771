using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>A third party (company, farm labor, external party...).</summary>
    public class Third
    {
        public Guid Id { get; set; }

        public ThirdDescription ThirdDescription { get; set; } = new ThirdDescription();
    }
}
