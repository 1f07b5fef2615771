using System;
using System.Security;

namespace Lanlavik.PV.Common.Credential
{
    /// <summary>
    /// Objet qui stocke les identifiants d'une application tierce.
    /// </summary>
    public sealed class ThirdPartyAppCredential : IDisposable
    {
        /// <summary>
        /// Indicateurs : True si IDispose a déjà été appelé.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Code de l'application tierce.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Identifiants de connexion à l'application tierce.
        /// </summary>
        public SecureString SecureLogin { get; set; }

        /// <summary>
        /// Clé d'accès de l'application tierce.
        /// </summary>
        public SecureString SecureAccessKey { get; set; }

        /// <summary>
        /// Libère les ressources.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            // The strings are already wiped, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Libère les ressources.
        /// </summary>
        /// <param name="disposing">true si le contexte appelant est Dispose.</param>
        public void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            // Only an explicit Dispose wipes the strings; from the finalizer they are left alone,
            // since they may already have been finalized themselves.
            if (disposing)
            {
                DisposeImpl();
            }

            // Set on both paths, so any later call returns at once.
            _isDisposed = true;
        }

        private void DisposeImpl()
        {
            if (SecureLogin != null)
            {
                SecureLogin.Dispose();
                // Later reads get null rather than a disposed string.
                SecureLogin = null;
            }

            if (SecureAccessKey != null)
            {
                SecureAccessKey.Dispose();
                SecureAccessKey = null;
            }
        }

        ~ThirdPartyAppCredential()
        {
            Dispose(disposing: false);
        }
    }
}
