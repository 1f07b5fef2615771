using System;

namespace Lanlavik.PV.Common.DataProvider
{
    /// <summary>
    /// Tells the application-wide data providers, through a UINotifier, that their kept entities are to be dropped (the
    /// next ask loads them again).
    /// </summary>
    public class ClearCacheNotifierEventArgs : EventArgs
    {
    }
}
