// Stand-in for the outside client library Synchyptography_client's SecurityKeyEncrypter: makes the signed key by which an
// outside advice site (the Avisio phyto tool) signs the user in, from the prescriber's national identification and the
// user's mail. A sign-in stand-in: it makes no key, and refuses.
using System;

namespace Synchyptography_client
{
    public class SecurityKeyEncrypter
    {
        /// <summary>The identification of the caller (the prescriber) the key is made for.</summary>
        public string CallerIdentifier { get; set; }

        /// <summary>The user signed in (the mail address).</summary>
        public string UserID { get; set; }

        /// <summary>The key signing the user in on the outside site: refused here, no key is made.</summary>
        public string GetSecurityKey()
        {
            throw new NotSupportedException("The sign-in key of the outside site cannot be made here.");
        }
    }
}
