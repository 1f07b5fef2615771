// Stand-in for Lanlavik.ServiceModel.AdoConnectionAttribute: names the environment whose connection a method opens.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class AdoConnectionAttribute : Attribute
    {
        public AdoConnectionAttribute(AdoEnvironment environment)
        {
            Environment = environment;
        }

        public AdoEnvironment Environment { get; }
    }
}
