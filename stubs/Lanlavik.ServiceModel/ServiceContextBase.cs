// Stand-in for the maker's framework class Lanlavik.ServiceModel.ServiceContextBase: the context of the call a service
// runs in (who calls), per call flow; the product's ServiceContext derives from it.
using System.Threading;

namespace Lanlavik.ServiceModel
{
    public abstract class ServiceContextBase
    {
        private static readonly AsyncLocal<ServiceContextBase> _current = new AsyncLocal<ServiceContextBase>();

        /// <summary>The context of the current call flow, null outside a call.</summary>
        public static ServiceContextBase Current
        {
            get => _current.Value;
            protected set => _current.Value = value;
        }

        /// <summary>The user calling.</summary>
        public string UserId { get; set; }
    }
}
