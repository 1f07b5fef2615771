using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// Analyzes SqlException for soil analysis Sql commands: the soil analysis adds no foreign key rules of its own,
    /// every violation goes to the base handler.
    /// </summary>
    public class SqlDataExceptionHandlerSoilAnalysis : SqlDataExceptionHandler<Common.Analysis.SoilAnalysis.SoilAnalysis>
    {
    }
}
