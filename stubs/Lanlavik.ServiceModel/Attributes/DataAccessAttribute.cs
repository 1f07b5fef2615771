// Stand-in for Lanlavik.ServiceModel.DataAccessAttribute: names the data mode a service works in (its database).
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class DataAccessAttribute : Attribute
    {
        public DataAccessAttribute(DataAccessDataModeSelector dataMode)
        {
            DataMode = dataMode;
        }

        public DataAccessDataModeSelector DataMode { get; }
    }
}
