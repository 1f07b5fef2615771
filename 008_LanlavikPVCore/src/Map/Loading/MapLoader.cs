using System;

namespace Lanlavik.PV.Core.Map.Loading
{
    /// <summary>
    /// Fills a map engine with a map (its sheets, their objects and settings) and empties it again; the printing of the
    /// maps loads a map of each kind through one.
    /// </summary>
    public abstract class MapLoader : IDisposable
    {
        /// <summary>
        /// Loads the map into the engine.
        /// </summary>
        public abstract void Load(PVMapEngine printEngine);

        /// <summary>
        /// Lets go of what the last load holds.
        /// </summary>
        public abstract void Unload();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
