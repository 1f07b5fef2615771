using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Harvest;
using System;

namespace Lanlavik.PV.Core.Harvest
{

	/// <summary>
	/// Rules related to Harvest
	/// </summary>
	public class HarvestRule
	{


		/// <summary>
		/// Initialize default values for new Harvest
		/// </summary>
		/// <param name="newHarvest">new Harvest to initialize</param>
		/// <param name="unitId">related unit id</param>
		/// <param name="businessResult">business result</param>
		public void InitializeDefaultValues(Common.Harvest.Harvest newHarvest, Guid unitId, BusinessResult businessResult)
		{
			// Only the harvest itself is checked; HarvestDescription must already exist or the
			// next lines throw.
			ParameterHelper.CheckNullParameter(newHarvest, "newHarvest");

			// Every call issues a fresh id, so running this on a saved harvest would detach it
			// from its stored record.
			newHarvest.Id = Guid.NewGuid();
			newHarvest.HarvestDescription.HarvestKind = Common.Harvest.HarvestKinds.Rendement;
			// IsCustom and IsVisible are stored as 1 rather than as booleans.
			newHarvest.HarvestDescription.IsCustom = 1;
			newHarvest.HarvestDescription.IsVisible = 1;
			newHarvest.HarvestDescription.UnitId = unitId;
			newHarvest.HarvestDescription.HarvestOriginKind = HarvestOriginKind.Manual;

			// Any existing Cuaderno info is replaced, not merged.
			newHarvest.CuadernoInfo = new HarvestCuadernoInfo();
		}


		/// <summary>
		/// Check that all Modele fields required are correctly set (no empty, equals default...)
		/// </summary>
		/// <param name="harvest">Harvest to check required fields</param>
		/// <param name="businessResult">the business result</param>
		public void CheckRequiredFields(Common.Harvest.Harvest harvest, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(harvest, "harvest");
			ParameterHelper.CheckNullParameter(harvest.HarvestDescription, "harvest.HarvestDescription");

			// All three checks run so every missing field is reported at once, each against its
			// own property name; those names must match the entity's members.
			if (String.IsNullOrEmpty(harvest.HarvestDescription.Name))
			{
				businessResult.EntitiesRef[harvest.HarvestDescription].PropertiesRef["Name"]
					.Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ERROR, "Core.Harvest.Message.HarvestNameFieldRequired");
			}

			// An empty unit id counts as missing, so the unit passed to InitializeDefaultValues
			// must not be Guid.Empty.
			if (harvest.HarvestDescription.UnitId == Guid.Empty)
			{
				businessResult.EntitiesRef[harvest.HarvestDescription].PropertiesRef["UnitId"]
					.Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ERROR, "Core.Harvest.Message.HarvestUnitFieldRequired");
			}

			// Species id 0 is treated as not chosen.
			if (harvest.HarvestDescription.BotanicalSpeciesId == 0)
			{
				businessResult.EntitiesRef[harvest.HarvestDescription].PropertiesRef["BotanicalSpeciesId"]
					.Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.ERROR, "Core.Harvest.Message.HarvestBotanicalSpeciesFieldRequired");
			}
		}
	}
}
