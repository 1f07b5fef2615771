// Stand-in for the maker's framework class Lanlavik.BackupProviderTechnicHelper: the framework's technical backup
// provider (the databases beside the main one), under whose description id a provider adds a sub-description.
using System;

namespace Lanlavik
{
    public static class BackupProviderTechnicHelper
    {
        /// <summary>The technical provider's description id (a value chosen here: the framework's is not in the code).</summary>
        public static Guid IdProviderForDescription { get; } = new Guid("5B1C2E7A-3D4F-4A6B-9C8D-1E2F3A4B5C6D");
    }
}
