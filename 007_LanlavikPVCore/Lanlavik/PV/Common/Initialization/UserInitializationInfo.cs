using Lanlavik.Progiciel.Data.Domain;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// The user a new domain is initialised for.
    /// </summary>
    public class UserInitializationInfo
    {
        public User User { get; set; }
    }
}
