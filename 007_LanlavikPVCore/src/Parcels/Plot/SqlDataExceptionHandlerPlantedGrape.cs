/*
 * Turns SQL foreign-key violations raised while writing a planted grape into localized business
 * errors. ForeignKeyAnalysis compares the violated constraint name with four PlantedGrape
 * constraints, for the plot, claim, naming and rootstock references. A match adds an FKViolation
 * error with the message key for that reference. When the entity is known, the error is bound to
 * the offending id property; otherwise it is added without a field. A constraint name that matches
 * none of the four adds nothing here.
 */
using System;
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Specialises the generic SQL exception handler for PlantedGrape, overriding only the
    /// foreign-key analysis.
    /// </summary>
    public class SqlDataExceptionHandlerPlantedGrape : SqlDataExceptionHandler<Common.Parcels.Plot.PlantedGrape>
    {
        public override void ForeignKeyAnalysis(
            SqlBusinessViolation err, 
            Common.Parcels.Plot.PlantedGrape entity, 
            BusinessResult businessResult)
        {
            // The four tests are independent ifs, but a single constraint name can equal only one
            // of these constants, so at most one error is added per call.
            if (string.Equals(err.ConstraintName, 
                DatabaseConstraint.PlantedGrape.FK_PlantedGrape_Plot_PlotId))
            {
                if (entity != null)
                {
                    // The lambda lets the error point at the PlotId field of this entity.
                    businessResult.AddError(() =>
                        entity.PlotId, 
                        BusinessErrorKindsPV.SQL.FKViolation, 
                        "Core.Parcels.Plot.Viti.Message.PlantedGrapeDalFKPlot");
                }
                else
                {
                    // With no entity to point at, the same message is added at result level.
                    businessResult.AddError(
                        BusinessErrorKindsPV.SQL.FKViolation, 
                        "Core.Parcels.Plot.Viti.Message.PlantedGrapeDalFKPlot");
                }
            }
            // Claim reference: this follows the same pattern, bound to ClaimId.
            if (string.Equals(err.ConstraintName, 
                DatabaseConstraint.PlantedGrape.FK_PlantedGrape_Claim_ClaimId))
            {
                if (entity != null)
                {
                    businessResult.AddError(() =>
                        entity.ClaimId,
                        BusinessErrorKindsPV.SQL.FKViolation,
                        "Core.Parcels.Plot.Viti.Message.PlantedGrapeDalFKClaim");
                }
                else
                {
                    businessResult.AddError(
                        BusinessErrorKindsPV.SQL.FKViolation, 
                        "Core.Parcels.Plot.Viti.Message.PlantedGrapeDalFKClaim");
                }
            }
            // Naming reference: bound to NamingId.
            if (string.Equals(err.ConstraintName, 
                DatabaseConstraint.PlantedGrape.FK_PlantedGrape_Naming_NamingId))
            {
                if (entity != null)
                {
                    businessResult.AddError(() =>
                        entity.NamingId,
                        BusinessErrorKindsPV.SQL.FKViolation,
                        "Core.Parcels.Plot.Viti.Message.PlantedGrapeDalFKNaming");
                }
                else
                {
                    businessResult.AddError(
                        BusinessErrorKindsPV.SQL.FKViolation, 
                        "Core.Parcels.Plot.Viti.Message.PlantedGrapeDalFKNaming");
                }
            }
            // Rootstock reference: bound to RootstockId.
            if (string.Equals(err.ConstraintName, 
                DatabaseConstraint.PlantedGrape.FK_PlantedGrape_Rootstock_RootstockId))
            {
                if (entity != null)
                {
                    businessResult.AddError(() =>
                        entity.RootstockId,
                        BusinessErrorKindsPV.SQL.FKViolation, 
                        "Core.Parcels.Plot.Viti.Message.PlantedGrapeDalFKRootstock");
                }
                else
                {
                    businessResult.AddError(
                        BusinessErrorKindsPV.SQL.FKViolation, 
                        "Core.Parcels.Plot.Viti.Message.PlantedGrapeDalFKRootstock");
                }
            }

            
        }
    }
}
