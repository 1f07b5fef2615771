/*
 * Maps foreign-key violations raised by SQL on FertiPlot to business errors. ForeignKeyAnalysis
 * tries each known FertiPlot foreign key in turn through one helper. The helper acts only when the
 * failed constraint name equals its key. It then records a violation on a named property of the
 * plot's FertiPlotDescription child, on the FertiPlotDescription property itself, or, with no
 * entity, on the result as a whole. Several keys share a message; for example, all crop references
 * use the crop message.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using FertiPlot = Lanlavik.PV.Common.Fertilizing.FertiPlot;
using FertiPlotConstraint = Lanlavik.PV.Common.DatabaseConstraint.FertiPlot;

namespace Lanlavik.PV.Engine.Fertilizing;

/// <summary>
/// Classe de traitement des erreurs SQL de la Table FertiPlot
/// </summary>
public class SqlDataExceptionHandlerFertiPlot : SqlDataExceptionHandler<FertiPlot>
{
    /// <summary>
    /// Unlike the other handlers, this override does not call the base analysis, so only the keys
    /// listed below produce errors.
    /// </summary>
    public override void ForeignKeyAnalysis(SqlBusinessViolation err, FertiPlot entity, BusinessResult businessResult)
    {
        // Each call passes the constraint, the FertiPlotDescription property to blame and the
        // resource key; the shorter overload reuses that key for both the entity and the general
        // message.
        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_City_CityId, "CityId",
            "Core.Fertilizing.Message.FertiDalFKCityId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Crop_CropId, "CropId",
            "Core.Fertilizing.Message.FertiDalFKCropId");

        // The farm key passes no property, so its error lands on FertiPlotDescription itself
        // rather than on one of its properties.
        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Farm_FarmId, null,
            "Core.Fertilizing.Message.FertiDalFKFarmId");

        // Resource keys containing %Activity% are passed unchanged; nothing here replaces that
        // marker.
        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_HarvestYear_HarvestYearId, "HarvestYearId",
            "Core.Fertilizing.%Activity%.Message.FertiDalFKHarvestYearId");

        // Only this key uses two resources: the unit message when an entity is given, the
        // penultimate-yield message when it is not.
        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Unit_PenultimateYieldUnitId, "PenultimateYieldUnitId",
            "Core.Fertilizing.Message.FertiDalFKUnitId", "Core.Fertilizing.Message.FertiDalFKPenultimateYieldUnitId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Plot_PlotId, "PlotId",
            "Core.Fertilizing.Message.FertiDalFKPlotId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Crop_PenultimateCropId, "PenultimateCropId",
            "Core.Fertilizing.Message.FertiDalFKCropId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Crop_PreviousCropId, "PreviousCropId",
            "Core.Fertilizing.Message.FertiDalFKCropId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Unit_PreviousYieldUnitId, "PreviousYieldUnitId",
            "Core.Fertilizing.Message.FertiDalFKUnitId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_SoilAnalysis_SoilAnalysisId, "SoilAnalysisId",
            "Core.Fertilizing.Message.FertiDalFKSoilAnalysisId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_SoilKind_SoilKindId, "SoilKindId",
            "Core.Fertilizing.Message.FertiDalFKSoilKindId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Crop_UndersownCropId, "UndersownCropId",
            "Core.Fertilizing.Message.FertiDalFKCropId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Variety_VarietyId, "VarietyId",
            "Core.Fertilizing.%Activity%.Message.FertiDalFKVarietyId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Unit_YieldUnitId, "YieldUnitId",
            "Core.Fertilizing.Message.FertiDalFKUnitId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Crop_NextCropId, "NextCropId",
            "Core.Fertilizing.Message.FertiDalFKCropId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Crop_NextUndersownCropId, "NextUndersownCropId",
            "Core.Fertilizing.Message.FertiDalFKCropId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Crop_PostNextCropId, "PostNextCropId",
            "Core.Fertilizing.Message.FertiDalFKCropId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Crop_PreviousUndersownCropId, "PreviousUndersownCropId",
            "Core.Fertilizing.Message.FertiDalFKCropId");

        FertiPlotForeignKeyAnalysis(err, entity, businessResult, FertiPlotConstraint.FK_FertiPlot_Unit_ResidueYieldUnitId, "ResidueYieldUnitId",
            "Core.Fertilizing.Message.FertiDalFKUnitId");
    }

    /// <summary>
    /// Overload for the common case where the entity-level and general messages are the same.
    /// </summary>
    private static void FertiPlotForeignKeyAnalysis(SqlBusinessViolation err, FertiPlot entity, BusinessResult businessResult,
        string constraintName, string fertiPlotDescriptionProperty, string resourceId)
    {
        FertiPlotForeignKeyAnalysis(err, entity, businessResult, constraintName, fertiPlotDescriptionProperty, resourceId, resourceId);
    }

    /// <summary>
    /// Full form: entityResourceId is used when the error can be attached to the entity,
    /// mainResourceId otherwise.
    /// </summary>
    private static void FertiPlotForeignKeyAnalysis(SqlBusinessViolation err, FertiPlot entity, BusinessResult businessResult,
        string constraintName, string fertiPlotDescriptionProperty, string entityResourceId, string mainResourceId)
    {
        // Exact, case-sensitive comparison; a call whose key does not match the failed constraint
        // has no effect on businessResult.
        if (err.ConstraintName == constraintName)
        {
            if (entity != null)
            {
                // A null or empty property name selects the shorter path that stops at
                // FertiPlotDescription.
                if (!string.IsNullOrEmpty(fertiPlotDescriptionProperty))
                {
                    // Walks from the entity to its FertiPlotDescription property, then to the
                    // description object as a child, then to the named property, so the violation
                    // is attached to that exact field of the description.
                    businessResult
                        .EntitiesRef[entity]
                        .PropertiesRef[nameof(FertiPlot.FertiPlotDescription)]
                        .EntityChildRef[entity.FertiPlotDescription]
                        .PropertiesRef[fertiPlotDescriptionProperty]
                        .Violations
                        .Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, entityResourceId);
                }
                else
                {
                    businessResult
                        .EntitiesRef[entity]
                        .PropertiesRef[nameof(FertiPlot.FertiPlotDescription)]
                        .Violations
                        .Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, entityResourceId);

                }
            }
            else
            {
                // With no entity, the violation goes on the result's own list using
                // mainResourceId.
                businessResult
                    .Violations
                    .Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, mainResourceId);
            }
        }
    }
}
