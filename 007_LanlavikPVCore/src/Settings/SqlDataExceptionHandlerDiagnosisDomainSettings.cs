/*
 * Closes SqlDataExceptionHandler over DiagnosisDomainSettings, giving a non-generic type to
 * instantiate.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
    public class SqlDataExceptionHandlerDiagnosisDomainSettings : SqlDataExceptionHandler<DiagnosisDomainSettings>
    {
        /// <summary>
        /// The body is empty, so only the base constructor runs.
        /// </summary>
        public SqlDataExceptionHandlerDiagnosisDomainSettings()
        {
        }
    }
}
