/*
 * Turns SQL foreign-key violations on a WanakaOrderPlot link into business errors. A plot
 * violation is tied to PlotId when the entity is known; an order violation never names a property;
 * other constraint names add nothing.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Wanaka;
namespace Lanlavik.PV.Core.Wanaka
{
    public class SqlDataExceptionHandlerWanakaOrderPlot : SqlDataExceptionHandler<WanakaOrderPlot>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, WanakaOrderPlot entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == WanakaOrder_Plot.FK_WanakaOrder_Plot_Plot_PlotId)
            {
                if (entity != null)
                    businessResult.AddError<Guid>(() => entity.PlotId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                else
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
            }
            // Checked as a separate if rather than else-if; since one violation carries one
            // constraint name, at most one of the two branches adds an error.
            if (err.ConstraintName == WanakaOrder_Plot.FK_WanakaOrder_Plot_WanakaOrder_WanakaOrderId)
            {
                // Pas trouver l'enttité WanakaOrder dans le Plot donc je n'arrive pas à remplir la erreure de la proprety car
                businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
            }
        }
    }
}
