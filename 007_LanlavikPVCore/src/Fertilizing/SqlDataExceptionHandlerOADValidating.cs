/*
 * Binds the generic SQL exception handler to the OADValidating entity type.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class SqlDataExceptionHandlerOADValidating:SqlDataExceptionHandler<Common.Fertilizing.OADValidating>
    {
    }
}
