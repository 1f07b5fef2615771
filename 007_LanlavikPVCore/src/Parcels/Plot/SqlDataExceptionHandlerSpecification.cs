/*
 * Handles SQL exceptions for Specification entities using the inherited base behaviour unchanged.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot.Specification;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class SqlDataExceptionHandlerSpecification : SqlDataExceptionHandler<Common.Parcels.Plot.Specification.Specification>
    {
    }
}
