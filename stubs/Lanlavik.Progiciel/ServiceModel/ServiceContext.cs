// Stand-in for the maker's framework class Lanlavik.Progiciel.ServiceModel.ServiceContext: the context of the service call in progress.
using System.Threading;

namespace Lanlavik.Progiciel.ServiceModel
{
    public class ServiceContext
    {
        private static readonly AsyncLocal<ServiceContext> CurrentContext = new AsyncLocal<ServiceContext>();

        /// <summary>The context of the call running on this flow; null outside a call.</summary>
        public static ServiceContext Current
        {
            get => CurrentContext.Value;
            set => CurrentContext.Value = value;
        }
    }
}
