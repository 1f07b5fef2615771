/*
 * Returns true exactly when the environment helper reports a production environment.
 */
using Lanlavik.PV.Common.PVEnvironment.Helper;

namespace Lanlavik.PV.Common
{
    public static class ToolConfigHelper
    {
        public static bool UseMailDemoWebService()
        {
            return (EnvironmentHelper.IsProdEnvironment == true) ? true : false;
        }
    }
}
