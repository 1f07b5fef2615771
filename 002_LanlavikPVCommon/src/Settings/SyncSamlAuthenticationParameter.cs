using System;
using Lanlavik.Progiciel.Data.Startup;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The SAML sign-in parameters of the domain as they are synchronised (one entity).</summary>
    public class SyncSamlAuthenticationParameter
    {
        public Guid Id { get; set; }

        public SamlAuthenticationParameter Parameter { get; set; }
    }
}
