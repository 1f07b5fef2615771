// Stand-in for the maker's framework class Lanlavik.ServiceModel.ExtendedOperationContext: properties carried by the current service call.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lanlavik.ServiceModel
{
    public class ExtendedOperationContext
    {
        private static readonly AsyncLocal<ExtendedOperationContext> _current = new AsyncLocal<ExtendedOperationContext>();

        /// <summary>The context of the current call flow; null outside a service call.</summary>
        public static ExtendedOperationContext Current
        {
            get => _current.Value;
            set => _current.Value = value;
        }

        public IDictionary<string, object> IncomingMessageProperties { get; } = new Dictionary<string, object>();

        /// <summary>Raised once the service operation has ended (its response sent), by the host running the call.</summary>
        public event EventHandler OperationCompleted;
    }
}
