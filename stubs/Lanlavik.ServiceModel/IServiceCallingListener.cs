// Stand-in for the maker's framework interface Lanlavik.ServiceModel.IServiceCallingListener: what is told of the services
// called through a ServiceProvider (ServiceProvider.RegisterCallingEvents).
using System;

namespace Lanlavik.ServiceModel
{
    public interface IServiceCallingListener
    {
        /// <summary>A service of that contract is called.</summary>
        void OnServiceCalling(Type contract);
    }
}
