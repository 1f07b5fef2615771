using System.IO;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// The licence a new domain is initialised with, as the stream of the licence file.
    /// </summary>
    public class LicenceInitializationInfo
    {
        public Stream LicenceStream { get; set; }
    }
}
