using System;

namespace Lanlavik.PV.Core.Action.InputAction.SupportUpdater
{
    /// <summary>
    /// transporteur des supports mis a jour pour provoquer les calculs dependant du ratio surface.
    /// </summary>
    public class SupportUpdate
    {
        public Guid OldSupportId { get; set; }

        public Guid NewSuppportId { get; set; }
        public decimal? OldSurface { get; set; }

        public decimal? NewSurface { get; set; }

        /// <summary>
        /// Scaling factor from the old surface to the new one; for example 3 ha becoming 4.5 ha
        /// gives 1.5. It returns 1, meaning no scaling, when either surface is unknown or the old
        /// surface is zero, which also avoids dividing by zero.
        /// </summary>
        public decimal Ratio
        {
            get
            {
                if (OldSurface == null || NewSurface == null || OldSurface.Value == 0)
                    return 1;
                return NewSurface.Value / OldSurface.Value;
            }
        }
    }
}
