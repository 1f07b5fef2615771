/*
 * Turns a foreign-key violation reported by the database into business errors for a Plot.
 * ForeignKeyAnalysis hands the same violation to six helpers in turn. Each helper compares
 * ConstraintName with constants from the Plot, Plot_CadastralPlot and PlotPAC constraint classes
 * and, on a match, records an FKViolation with a message key. When an entity is given, the error
 * is attached to the matching property, reached through PlotDescription, PlotCrop or
 * PlotCadastralPlots; when entity is null, it goes to the result's top-level Violations. A
 * constraint name no helper recognises adds nothing.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Specialises the generic SqlDataExceptionHandler for Plot and overrides only the foreign-key
	/// analysis.
	/// </summary>
	public class SqlDataExceptionHandlerPlot : SqlDataExceptionHandler<Lanlavik.PV.Common.Parcels.Plot.Plot>
	{
		/// <summary>
		/// Every helper runs instead of stopping at the first match, so the call order only decides
		/// the order in which errors are added.
		/// </summary>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Parcels.Plot.Plot entity, BusinessResult businessResult)
		{
			DescriptionForeignKeyAnalysis(err, entity, businessResult);
			SoilForeignKeyAnalysis(err, entity, businessResult);
			CropForeignKeyAnalysis(err, entity, businessResult);
			HistoryForeignKeyAnalysis(err, entity, businessResult);
			CadastralPlotForeignKeyAnalysis(err, entity, businessResult);
			// PACForeignKeyAnalysis receives no entity, so its error always lands in the top-level
			// list.
			PACForeignKeyAnalysis(err, businessResult);
		}

		private static void DescriptionForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Parcels.Plot.Plot entity, BusinessResult businessResult)
		{
			// With an entity, the violation is placed under PlotDescription's FarmId, keyed first
			// by the entity and then by its PlotDescription object. Without an entity, the same
			// message key goes to the top-level list.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Farm_FarmId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotDescription"].EntityChildRef[entity.PlotDescription].PropertiesRef["FarmId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKFarm");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKFarm");
			}
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Islet_IsletId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotDescription"].EntityChildRef[entity.PlotDescription].PropertiesRef["IsletId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKIslet");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKIslet");
			}
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_City_CityId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotDescription"].EntityChildRef[entity.PlotDescription].PropertiesRef["CityId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKCity");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKCity");
			}
			// The surface unit error uses AddError, which names the target property as a lambda
			// over PlotSurfaces.SurfaceUnitId instead of a chain of string keys.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Unit_SurfaceUnitId)
			{
				if (entity != null)
				{
					businessResult.AddError(() => entity.PlotSurfaces.SurfaceUnitId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Parcels.Plot.Message.PlotDalFKUnit");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKUnit");
				}
			}
			// MainPlotId belongs to PlotCrop but is checked in this description helper, and its
			// message key is FieldDalFKField.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Plot_MainPlotId)
			{
				if (entity != null)
				{
					businessResult.AddError(() => entity.PlotCrop.MainPlotId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Parcels.Plot.Message.FieldDalFKField");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.FieldDalFKField");
				}
			}
		}

		private static void SoilForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Parcels.Plot.Plot entity, BusinessResult businessResult)
		{
			// Soil analysis and soil kind errors are both attached under PlotDescription.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_SoilAnalysis_SoilAnalysisId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotDescription"].EntityChildRef[entity.PlotDescription].PropertiesRef["SoilAnalysisId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKSoilAnalysis");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKSoilAnalysis");
			}
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_SoilKind_SoilKindId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotDescription"].EntityChildRef[entity.PlotDescription].PropertiesRef["SoilKindId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKSoilKind");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKSoilKind");
			}
		}

		private static void CropForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Parcels.Plot.Plot entity, BusinessResult businessResult)
		{
			// The crop and variety message keys carry an %Activity% token, which this code passes
			// on unchanged.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Crop_CropId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotCrop"].EntityChildRef[entity.PlotCrop].PropertiesRef["CropId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.%Activity%.Message.PlotDalFKCrop");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.%Activity%.Message.PlotDalFKCrop");
			}
			// The yield unit reuses the PlotDalFKUnit key, the same one used for the surface unit,
			// but attaches under PlotCrop.YieldUnitId.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Unit_YieldUnitId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotCrop"].EntityChildRef[entity.PlotCrop].PropertiesRef["YieldUnitId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKUnit");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKUnit");
			}
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Variety_VarietyId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotCrop"].EntityChildRef[entity.PlotCrop].PropertiesRef["VarietyId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.%Activity%.Message.PlotDalFKVariety");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.%Activity%.Message.PlotDalFKVariety");
			}
			// Although it is checked in the crop helper, the image error is placed under
			// PlotDescription.ImageId.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Image_ImageId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotDescription"].EntityChildRef[entity.PlotDescription].PropertiesRef["ImageId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKImage");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKImage");
			}
			// NextCropId shares the PlotDalFKCrop message with CropId, so only the target property
			// tells the two errors apart.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Crop_NextCropId)
			{
				if (entity != null)
				{
					businessResult.AddError(() => entity.PlotCrop.NextCropId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Parcels.Plot.%Activity%.Message.PlotDalFKCrop");
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.%Activity%.Message.PlotDalFKCrop");
				}
			}
		}

		private static void HistoryForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Parcels.Plot.Plot entity, BusinessResult businessResult)
		{
			// PreviousPlotId is a Plot-to-Plot key and is reported under PlotDescription.
			if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.Plot.FK_Plot_Plot_PreviousPlotId)
			{
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotDescription"].EntityChildRef[entity.PlotDescription].PropertiesRef["PreviousPlotId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKPreviousPlot");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKPreviousPlot");
			}
		}

		private static void CadastralPlotForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Parcels.Plot.Plot entity, BusinessResult businessResult)
		{
			// This constraint constant comes from Plot_CadastralPlot rather than from Plot.
			if (err.ConstraintName == Plot_CadastralPlot.FK_Plot_CadastralPlot_CadastralPlot_CadastralPlotId)
			{
				// The child key here is the plot entity itself, and the error is placed on that
				// child's CadastralPlot property.
				if (entity != null)
					businessResult.EntitiesRef[entity].PropertiesRef["PlotCadastralPlots"].EntityChildRef[entity].PropertiesRef["CadastralPlot"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKCadastralPlot");
				else
					businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKCadastralPlot");
			}
		}

		/// <summary>
		/// Handles the PlotPAC associated-specification key. Having no entity parameter, it always
		/// adds its error to the top-level Violations.
		/// </summary>
		private static void PACForeignKeyAnalysis(SqlBusinessViolation err, BusinessResult businessResult)
		{
			if (err.ConstraintName == PlotPAC.FK_PlotPAC_Plot_AssociatedSpecificationPlotPACId)
			{
				businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.error, "Core.Parcels.Plot.Message.PlotDalFKPlotPACAsso");
			}
		}
	}
}
