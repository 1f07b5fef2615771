using System;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Startup;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Authentication;

namespace Lanlavik.PV.Core.UITestUtils
{
    /// <summary>
    /// The client's steps a load test runs as a simulated user: its sign-in.
    /// </summary>
    public static class UILoadTestHelperPV
    {
        private static StartupManager _loadTestStartupManager;

        /// <summary>
        /// The start manager the load test's silent sign-ins go through: one of its own, built once, so that they leave
        /// the client's start manager untouched.
        /// </summary>
        public static StartupManager GetLoadTestStartupManager()
        {
            if (_loadTestStartupManager == null)
            {
                _loadTestStartupManager = Application.Current.BuildStartupManager(StartupMode.Application);
            }
            return _loadTestStartupManager;
        }

        /// <summary>
        /// Signs the user in silently (by code, as the client started with a client id, a domain and a data set): the
        /// domain must be one of the user's, the licence is checked; the password is kept on the client context for the
        /// calls that pass it on. A refused sign-in throws with its messages.
        /// </summary>
        public static void Authenticate(string login, string password, int domainId, string dataSetLabel)
        {
            var authenticationInfo = new ByCodeAuthenticationInfo
            {
                AuthenticationInfo = new ClientAuthenticationInfo { ClientId = login, DomainId = domainId },
                DomainDataSetLabel = dataSetLabel
            };
            ClientContext.Current.Password = password;
            BusinessResult<bool> result = SilentAuthenticationManager.Authenticate(null, authenticationInfo, false, null);
            if (!result.IsSuccess || !result.Value)
            {
                throw new InvalidOperationException(BusinessResultManager.GetBusinessResultMessages(result));
            }
        }
    }
}
