/*
 * Translates SQL foreign-key violations raised while saving crops, growth stages and varieties
 * into business violations that carry a message key. Each of the three handlers overrides
 * ForeignKeyAnalysis and compares the failing constraint name with known constraints of its entity
 * type. On a match it adds an Error-level FKViolation to the offending property of the entity, or
 * to the result as a whole when the entity is null. A constraint name that matches none of the
 * checks adds nothing in these overrides.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;


namespace Lanlavik.PV.Core.List.Crop
{
  /// <summary>
  /// Crop Object SQL Data Exception Handler
  /// </summary>
  public class SqlDataExceptionHandlerCrop : SqlDataExceptionHandler<Lanlavik.PV.Common.List.Crop.Crop>
  {
    /// <summary>
    /// Crop FK analysis
    /// </summary>
    /// <param name="err">Sql FK error</param>
    /// <param name="entity">Crop</param>
    /// <param name="businessResult">Business result to complete</param>
    public override void ForeignKeyAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, Lanlavik.PV.Common.List.Crop.Crop entity, Lanlavik.Data.BusinessResult businessResult)
    {
      // The national crop reference sits on the crop's description, so the violation is routed
      // through CropDescription down to its NationalId property.
      if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Crop.FK_Crop_Crop_NationalCropId)
      {
        // Without an entity there is no property path to target, so the same message key falls
        // back to the result-level violations list.
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["CropDescription"].EntityChildRef[entity.CropDescription].PropertiesRef["NationalId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.CropDalFKNationalCrop");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.CropDalFKNationalCrop");
      }
      // A separate if rather than else-if, so each constraint is tested on its own; a bad yield
      // unit is reported against CropDescription.YieldUnitId.
      if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Crop.FK_Crop_Unit_UnitId)
      {
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["CropDescription"].EntityChildRef[entity.CropDescription].PropertiesRef["YieldUnitId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.CropDalFKUnit");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.CropDalFKUnit");
      }
    }
  }

  /// <summary>
  /// GrowthStage Object SQL Data Exception Handler
  /// </summary>
  public class SqlDataExceptionHandlerGrowthStage : SqlDataExceptionHandler<GrowthStage>
  {
    /// <summary>
    /// GrowthStage FK analysis
    /// </summary>
    /// <param name="err">Sql FK error</param>
    /// <param name="entity">GrowthStage</param>
    /// <param name="businessResult">Business result to complete</param>
    public override void ForeignKeyAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, GrowthStage entity, Lanlavik.Data.BusinessResult businessResult)
    {
      // Growth stages carry NationalId directly, so unlike the crop case no description child is
      // walked.
      if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.GrowthStage.FK_GrowthStage_GrowthStage_NationalId)
      {
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["NationalId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageDalFKNationalGrowthStage");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageDalFKNationalGrowthStage");
      }
    }
  }

  /// <summary>
  /// Variety Object SQL Data Exception Handler
  /// </summary>
  public class SqlDataExceptionHandlerVariety : SqlDataExceptionHandler<Variety>
  {
    /// <summary>
    /// Variety FK analysis
    /// </summary>
    /// <param name="err">Sql FK error</param>
    /// <param name="entity">Variety</param>
    /// <param name="businessResult">Business result to complete</param>
    public override void ForeignKeyAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, Variety entity, Lanlavik.Data.BusinessResult businessResult)
    {
      // The constraint is named for NationalVarietyId, but the violation is recorded under the
      // property name NationalId.
      if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Variety.FK_Variety_Variety_NationalVarietyId)
      {
        // With a null entity the message key is attached to the result itself.
        if (entity != null)
          businessResult.EntitiesRef[entity].PropertiesRef["NationalId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.VarietyDalFKVariety");
        else
          businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, Lanlavik.Data.BusinessViolationLevel.Error, "Core.List.Crop.Message.VarietyDalFKVariety");
      }
    }
  }
}
