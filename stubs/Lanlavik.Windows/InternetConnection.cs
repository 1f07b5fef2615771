// Stand-in for the maker's framework class Lanlavik.Windows.InternetConnection: whether the machine reaches the internet
// (a network is up and a public name resolves), telling the user when it does not if asked to.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lanlavik.Windows
{
    public static class InternetConnection
    {
        /// <summary>The name resolved to tell whether the internet is reached.</summary>
        private const string ProbeHostName = "www.microsoft.com";

        /// <summary>True when the internet is reached; otherwise, with <paramref name="showMessage"/>, the user is told
        /// (the framework's text of the key "Lanlavik.Windows.Message.NoInternetConnection").</summary>
        public static bool CheckInternetConnection(bool showMessage = false)
        {
            bool isConnected = false;
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                try
                {
                    isConnected = Dns.GetHostAddresses(ProbeHostName).Length > 0;
                }
                catch (SocketException)
                {
                    isConnected = false;
                }
            }
            if (!isConnected && showMessage)
            {
                DialogBox.Error(ApplicationResources.Instance.GetString("Lanlavik.Windows.Message.NoInternetConnection"));
            }
            return isConnected;
        }
    }
}
