/*
 * SQL error handler for FertiCeiling entities; its foreign-key analysis only delegates to the
 * generic base handler and adds no constraint-specific messages.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;

namespace Lanlavik.PV.Engine.Fertilizing;

/// <summary>
/// Classe de traitement des erreurs SQL de FertiCeiling
/// </summary>
public class SqlDataExceptionHandlerFertiCeiling : SqlDataExceptionHandler<FertiCeiling>
{
    public override void ForeignKeyAnalysis(SqlBusinessViolation err, FertiCeiling entity, BusinessResult businessResult)
    {
        base.ForeignKeyAnalysis(err, entity, businessResult);
    }
}
