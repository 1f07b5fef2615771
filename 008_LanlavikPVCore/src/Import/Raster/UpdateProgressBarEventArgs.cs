/*
 * Carries a single progress-bar position, as a double, to event handlers.
 */
using System;

namespace Lanlavik.PV.Core.Import.Raster {
    public class UpdateProgressBarEventArgs : EventArgs {
        public Double Position { get; set; }

    }
}
