/*
 * Closes SqlDataExceptionHandler over DebugParamsSettings, giving a non-generic type to
 * instantiate.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
    public class SqlDataExceptionHandlerDebugParamsSettings : SqlDataExceptionHandler<DebugParamsSettings>
    {
        /// <summary>
        /// Adds no setup beyond the base constructor.
        /// </summary>
        public SqlDataExceptionHandlerDebugParamsSettings()
        {
        }
    }
}
