using System;
using Lanlavik.Progiciel.Authentication;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The sign-in modes of the domain as they are synchronised (one entity, of empty id).</summary>
    public class SyncAuthenticationModeParameter
    {
        public Guid Id { get; set; }

        public AuthenticationModes Parameter { get; set; }
    }
}
