/*
 * Translates a foreign key violation reported by SQL Server on PV.CadastralPlot into a business
 * error on the result. Each known constraint is tied to one property of the plot: when the plot is
 * known, the error is attached to that property; otherwise it is added as a general error. A
 * constraint name that matches none of the five adds nothing.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Parcels.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Méthode d'analyse de l'exception provenant de SQL Server pour la table PV.CadastralPlot
    /// </summary>
    public class SqlDataExceptionHandlerCadastralPlot : SqlDataExceptionHandler<PV.Common.Parcels.CadastralPlot.CadastralPlot>
    {
        /// <summary>
        /// err carries the constraint name reported by SQL Server; entity may be null, so each
        /// branch has a fallback that records the error without a property.
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.Parcels.CadastralPlot.CadastralPlot entity, BusinessResult businessResult)
        {
            // Each test compares against one constant name and is independent of the others; the
            // branches differ only in the property the error points to.
            if (err.ConstraintName == PV.Common.DatabaseConstraint.CadastralPlot.FK_CadastralPlot_HarvestYear_EndingHarvestYearId)
            {
                if (entity != null)
                {
                    // The lambda names the property the error is attached to; the error kind and
                    // message are the same in every branch.
                    businessResult.AddError(() => entity.EndingHarvestYearId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    // Without an entity there is no property to point to, so only the kind and
                    // message are recorded.
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }

            if (err.ConstraintName == PV.Common.DatabaseConstraint.CadastralPlot.FK_CadastralPlot_HarvestYear_StartingHarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.StartingHarvestYearId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }

            if (err.ConstraintName == PV.Common.DatabaseConstraint.CadastralPlot.FK_CadastralPlot_City_CityId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.CityId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }

            if (err.ConstraintName == PV.Common.DatabaseConstraint.CadastralPlot.FK_CadastralPlot_Farm_FarmId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.FarmId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }

            if (err.ConstraintName == PV.Common.DatabaseConstraint.CadastralPlot.FK_CadastralPlot_Third_OwnerId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.OwnerId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }
        }
    }
}
