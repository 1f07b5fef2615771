// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Authentication.UserDirectoryManager: the user directory the application runs with.
using System;

namespace Lanlavik.Progiciel.Data.Authentication
{
    public static class UserDirectoryManager
    {
        private static UserDirectoryBase _directoryService;

        /// <summary>The user directory in use; the application start sets it (the product gives its own directory service).</summary>
        public static UserDirectoryBase DirectoryService
        {
            get => _directoryService ?? throw new InvalidOperationException("No user directory is set.");
            set => _directoryService = value;
        }
    }
}
