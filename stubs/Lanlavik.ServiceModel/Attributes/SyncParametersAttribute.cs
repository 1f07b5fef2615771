// Stand-in for Lanlavik.ServiceModel.SyncParametersAttribute: named values a synchronisation service is registered
// with, given as name, value pairs.
using System;
using System.Collections.Generic;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class SyncParametersAttribute : Attribute
    {
        /// <param name="namesThenValues">The names, then as many values in the same order.</param>
        public SyncParametersAttribute(params string[] namesThenValues)
        {
            int half = namesThenValues.Length / 2;
            for (int i = 0; i < half; i++)
            {
                Parameters[namesThenValues[i]] = namesThenValues[half + i];
            }
        }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }
}
