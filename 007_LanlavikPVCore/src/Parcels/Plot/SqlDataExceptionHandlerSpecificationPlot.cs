/*
 * Turns SQL foreign-key violations on PV.Specification_Plot rows into business errors. Only the
 * constraint linking a row to its specification is recognized. A match adds an FKViolation error
 * with the PlotSpecificationFKSpecification message, bound to the SpecificationId field when the
 * entity is known. Other constraint names add nothing in this handler.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using System.Collections.Generic;
using System.Linq.Expressions;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// SqlDataExceptionHandler for PV.Specification_Plot table.
    /// </summary>
    public sealed class SqlDataExceptionHandlerSpecificationPlot :
        SqlDataExceptionHandler<Common.Parcels.Plot.PlotSpecification>
    {
        /// <summary>
        /// Analyse business behavior for FK exception 
        /// </summary>
        /// <param name="err">SQL exception error.</param>
        /// <param name="entity">Concerned entity</param>
        /// <param name="businessResult">Business result</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Parcels.Plot.PlotSpecification entity,
            BusinessResult businessResult)
        {
            // This is a plain string equality test on the constraint name reported by SQL Server.
            if (err.ConstraintName == DatabaseConstraint.Specification_Plot.FK_Specification_Plot_Specification_SpecificationId)
            {
                if (entity != null)
                {
                    // The entity is wrapped in a new Plot's PlotSpecifications list, so the error
                    // is bound through the path PlotSpecifications[0].SpecificationId of a Plot
                    // rather than directly on the link entity.
                    var specificationPlot = new Common.Parcels.Plot.Plot() { PlotSpecifications = new List<PlotSpecification> { entity } };
                    businessResult.AddError(() =>
                        specificationPlot.PlotSpecifications[0].SpecificationId, 
                        BusinessErrorKindsPV.SQL.FKViolation,
                        "Core.Parcels.Plot.Message.PlotSpecificationFKSpecification");
                }
                else
                {
                    // With no entity, the error is added without a field binding.
                    businessResult.AddError(
                        BusinessErrorKindsPV.SQL.FKViolation,
                        "Core.Parcels.Plot.Message.PlotSpecificationFKSpecification");
                }
            }
        }

    }
}
