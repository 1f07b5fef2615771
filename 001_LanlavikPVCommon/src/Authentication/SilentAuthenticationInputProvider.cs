/*
 * Supplies by-code authentication data for the silent startup path. GetAuthenticationInfo builds a
 * default ClientAuthenticationInfo with refresh-token use switched on, then raises
 * BeforeAuthenticate so a subscriber can edit or replace it, and returns whatever the event args
 * hold afterwards. Description registers the provider with StartupManager scope.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Startup;

namespace Lanlavik.PV.Common.Authentication
{
    /// <summary>
    /// Récupération des informations depuis le code
    /// </summary>
    /// <remarks>
    /// cf SilentAuthentication
    /// </remarks>
    public class SilentAuthenticationInputProvider : IByCodeAuthenticationInfoProvider
    {
        //////////////////////
        // Object Descriptor /
        //////////////////////
        public static ObjectDescription<SilentAuthenticationInputProvider> Description = new ObjectDescription<SilentAuthenticationInputProvider>(ObjectScope.StartupManager);

        ////////////
        // Events /
        //////////
        public event BeforeAuthenticateEventHandler BeforeAuthenticate;
        public delegate void BeforeAuthenticateEventHandler(object sender, BeforeAuthenticateEventArgs e);
        /// <summary>
        /// Raises the event only when at least one handler is attached; with none, the defaults
        /// built in GetAuthenticationInfo pass through unchanged.
        /// </summary>
        protected void OnBeforeAuthenticate(BeforeAuthenticateEventArgs e)
        {
            if (BeforeAuthenticate != null)
            {
                BeforeAuthenticate(this, e);
            }
        }

        ///////////////////////////////////////
        // IByCodeAuthenticationInfoProvider /
        ///////////////////////////////////////
        public ByCodeAuthenticationInfo GetAuthenticationInfo()
        {
            BeforeAuthenticateEventArgs e = new BeforeAuthenticateEventArgs();
            e.ByCodeAuthenticationInfo = new ByCodeAuthenticationInfo();
            e.ByCodeAuthenticationInfo.AuthenticationInfo = new ClientAuthenticationInfo();
            e.ByCodeAuthenticationInfo.AuthenticationInfo.UseRefreshToken = true; 

            OnBeforeAuthenticate(e);
            // Reads the info back from the args rather than from the default built above, so a
            // handler that assigns a new object (as SilentAuthenticationManager does) replaces the
            // default entirely.
            return e.ByCodeAuthenticationInfo;
        }
    }
}
