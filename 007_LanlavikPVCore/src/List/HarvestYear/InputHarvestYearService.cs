/*
 * Exposes the harvest-year operations: loading, adding, updating, deleting, delete checks and
 * id/year lookups. Most calls create a fresh BusinessResult and hand the work to the harvest-year
 * DAL or rule service. Adding runs in stages: a uniqueness check for every year, insertion only if
 * all pass, then creation of equipment repartitions for the new years. Each stage stops early once
 * the result no longer reports success.
 */
using System.Linq;

namespace Lanlavik.PV.Core.List.HarvestYear
{
	public class InputHarvestYearService : Lanlavik.ServiceModel.ServiceBase, Lanlavik.PV.Core.Contracts.List.HarvestYear.IInputHarvestYearService
	{
		#region implementing interface members
		public Lanlavik.PV.Common.List.HarvestYear.HarvestYearCollection LoadHarvestYears(Lanlavik.PV.Common.Settings.DefaultFilterSettings defaultFilterSettings, out Lanlavik.Data.BusinessResult businessResult)
		{
			// initialisation de l'objet de returnMessaging
			businessResult = new Lanlavik.Data.BusinessResult();

			var harvestYearDal = new HarvestYearDalService();
			// The filter carries the caller's default settings and the HarvestYearByFilter loading
			// level; the first argument is passed as null.
			var harvestYears = harvestYearDal.LoadHarvestYears(null, new Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter() { DefaultFilterSettings = defaultFilterSettings, LoadingLevel = Lanlavik.PV.Common.LoadingLevel.HarvestYearByFilter }, businessResult);

			return harvestYears;
		}

		public Lanlavik.Data.BusinessResult<System.Nullable<System.Guid>> AddHarvestYear(Lanlavik.PV.Common.List.HarvestYear.HarvestYear harvestYear)
		{
			var businessResult = new Lanlavik.Data.BusinessResult<System.Nullable<System.Guid>>();
			var addHarvestYearsResult = InputHarvestYearService.AddHarvestYears(new System.Collections.Generic.List<Lanlavik.PV.Common.List.HarvestYear.HarvestYear>() { harvestYear });
			businessResult.Merge(addHarvestYearsResult);

			// AddHarvestYears puts exactly one entry in the dictionary for the single input, so
			// First returns either the conflicting existing Id or, after success, the new year's
			// own Id.
			businessResult.Value = addHarvestYearsResult.Value.Values.First();

			return businessResult;
		}

		/// <summary>
		/// harvestYears is enumerated several times, so it must yield the same items on each pass.
		/// Items with equal Ids make Dictionary.Add throw ArgumentException.
		/// </summary>
		public static Lanlavik.Data.BusinessResult<System.Collections.Generic.Dictionary<System.Guid, System.Nullable<System.Guid>>> AddHarvestYears(System.Collections.Generic.IEnumerable<Lanlavik.PV.Common.List.HarvestYear.HarvestYear> harvestYears)
		{
			var businessResult = new Lanlavik.Data.BusinessResult<System.Collections.Generic.Dictionary<System.Guid, System.Nullable<System.Guid>>>() { Value = new System.Collections.Generic.Dictionary<System.Guid, System.Nullable<System.Guid>>() };

			// validation des annees dupliquées
			foreach (var harvestYear in harvestYears)
			{
				// Each entry first holds the Id of a conflicting stored year, or null; for example
				// a second input whose YearId already exists as row X gives {id1: null, id2: X}.
				businessResult.Value.Add(harvestYear.Id, new HarvestYearRuleService().CheckUnicity(harvestYear, businessResult));
			}

			// All uniqueness checks run before this test, so every conflict is reported, not just
			// the first.
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}

			foreach (var harvestYear in harvestYears)
			{
				// Once the checks pass, each entry is overwritten with the input's own Id to
				// report the ids being inserted.
				businessResult.Value[harvestYear.Id] = harvestYear.Id;
			}

			// insertion des campagnes
			new HarvestYearDalService().AddHarvestYears(harvestYears, new Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter(), businessResult);

			// si une erreur est survenue à l'insertion en base, on ne continue pas
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}

			// Equipment repartitions are created only after a successful insert, and their
			// messages are merged into the same result.
			businessResult.Merge(Lanlavik.PV.Core.Equipment.EquipmentRepartitionService.CreateFromHarvestYears(harvestYears));

			return businessResult;
		}

		public void UpdateHarvestYear(Lanlavik.PV.Common.List.HarvestYear.HarvestYear harvestYear, out Lanlavik.Data.BusinessResult businessResult)
		{
			// The single year is wrapped in a collection because the DAL updates collections.
			var harvestYearCollection = new Lanlavik.PV.Common.List.HarvestYear.HarvestYearCollection() { harvestYear };

			// initialisation de l'objet de résultat
			businessResult = new Lanlavik.Data.BusinessResult();

			var harvestYearDal = new HarvestYearDalService();
			harvestYearDal.UpdateHarvestYears(harvestYearCollection, new Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter(), businessResult);
		}

		public void DeleteHarvestYears(System.Collections.Generic.List<System.Guid> harvestYearIds, out Lanlavik.Data.BusinessResult businessResult)
		{
			// initialisation de l'objet de résultat
			businessResult = new Lanlavik.Data.BusinessResult();

			var harvestYearDal = new HarvestYearDalService();
			harvestYearDal.DeleteHarvestYears(harvestYearIds, new Lanlavik.PV.Common.List.HarvestYear.HarvestYearFilter(), businessResult);
		}

		public void CheckDeletingHarvestYears(System.Collections.Generic.List<System.Guid> harvestYearIds, out Lanlavik.Data.BusinessResult businessResult)
		{
			// initialisation de l'objet de résultat
			businessResult = new Lanlavik.Data.BusinessResult();

			var harvestYearRuleService = new HarvestYearRuleService();
			// Passing a non-null result lets the rule's violations reach the caller instead of a
			// local instance.
			harvestYearRuleService.CheckDeletingHarvestYears(harvestYearIds, businessResult);
		}

		public Lanlavik.Data.BusinessResult<System.Nullable<System.Guid>> GetNextHarvestYearId(System.Guid harvestYearId)
		{
			var businessResult = HarvestYearDalService.GetNextHarvestYearId(harvestYearId);

			return businessResult;
		}

		public Lanlavik.Data.BusinessResult<System.Guid> GetHarvestYearIdFromYear(int year)
		{
			var result = new Lanlavik.Data.BusinessResult<System.Guid>();
			var temp = HarvestYearDalService.GetHarvestYear(year);
			result.Merge(temp);
			// Maps a year number to its harvest-year Id; messages from the DAL lookup are merged
			// first, then the Id is copied out.
			result.Value = temp.Value.Id;

			return result;
		}

		public Lanlavik.Data.BusinessResult<int> GetHarvestYear(System.Guid harvestYearId)
		{
			var result = new Lanlavik.Data.BusinessResult<int>();
			var temp = HarvestYearDalService.GetHarvestYear(harvestYearId);
			result.Merge(temp);
			// The reverse lookup copies out the YearId of the harvest year found by Id.
			result.Value = temp.Value.YearId;

			return result;
		}
		#endregion
	}
}
