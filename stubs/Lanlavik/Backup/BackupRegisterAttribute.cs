// Stand-in for the maker's framework attribute Lanlavik.BackupRegisterAttribute: registers a backup provider under the
// id of its description, as the main one or not.
using System;

namespace Lanlavik
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class BackupRegisterAttribute : Attribute
    {
        public BackupRegisterAttribute(string providerId, bool isMainProvider)
        {
            ProviderId = new Guid(providerId);
            IsMainProvider = isMainProvider;
        }

        public Guid ProviderId { get; }

        public bool IsMainProvider { get; }
    }
}
