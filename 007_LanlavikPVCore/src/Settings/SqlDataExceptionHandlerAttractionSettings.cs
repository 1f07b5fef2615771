/*
 * Ties the generic SQL exception handler to AttractionSettings and adds no overrides.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Settings
{
    public class SqlDataExceptionHandlerAttractionSettings : SqlDataExceptionHandler<AttractionSettings>
    {
    }
}
