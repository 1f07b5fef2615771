/*
 * A handler for ComputedTree errors, used by BOFertiDalService when SQL calls fail.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Parser;

namespace Lanlavik.PV.Engine.Fertilizing.BackOffice
{
    internal class SqlDataExceptionHandlerComputedTree : SqlDataExceptionHandler<ComputedTree>
    {
    }
}
