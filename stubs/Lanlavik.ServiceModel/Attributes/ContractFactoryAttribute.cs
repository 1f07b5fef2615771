// Stand-in for Lanlavik.ServiceModel.ContractFactoryAttribute: names the class the service host creates for a
// service's contract.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ContractFactoryAttribute : Attribute
    {
        public ContractFactoryAttribute(Type implementationType)
        {
            ImplementationType = implementationType;
        }

        public Type ImplementationType { get; }
    }
}
