using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// ClientContext helper
    /// </summary>
    public static class ClientContextHelper
    {

        #region ClientContext

        /// <summary>
        /// Gets the client context.
        /// </summary>
        /// <value>The client context.</value>
        public static ClientContext ClientContext
        {
            get
            {
                // ClientContext.Current is cached on first read, and later changes to it are not
                // seen unless null is assigned here first.
                if (_clientContext == null)
                {
                    _clientContext = ClientContext.Current;
                }
                return _clientContext;
            }
            set
            {
                _clientContext = value;
            }
        }

        /// <summary>
        /// Client context
        /// </summary>
        private static ClientContext _clientContext;

        #endregion ClientContext

    }
}
