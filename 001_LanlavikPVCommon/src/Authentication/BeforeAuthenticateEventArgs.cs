using System;
using Lanlavik.Progiciel.Startup;

namespace Lanlavik.PV.Common.Authentication
{
    /// <summary>
    /// Object mémorisant les informations necessaire à l'authentification
    /// </summary>
    public class BeforeAuthenticateEventArgs : EventArgs
    {
        /// <summary>
        /// Handlers may swap this object. The provider returns the value held here after the event,
        /// so a handler setting null makes the provider return null.
        /// </summary>
        private ByCodeAuthenticationInfo _byCodeAuthenticationInfo;
        /// <summary>
        /// Object contenant les informations nécessaire à l’authentification
        /// </summary>
        public ByCodeAuthenticationInfo ByCodeAuthenticationInfo
        {
            get { return _byCodeAuthenticationInfo; }
            set { _byCodeAuthenticationInfo = value; }
        }
    }
}
