/*
 * Checks a collection of free guidances for farm and harvest year references and gathers the
 * outcome in one BusinessResult. Each check is handed to a SyncFreeGuidanceRuleService, which is
 * created lazily and then reused.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ServiceModel;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Guidance;

namespace Lanlavik.PV.Core.Guidance
{
	public class FreeGuidanceRuleService : ServiceBase
	{
		private SyncFreeGuidanceRuleService _syncFreeGuidanceRuleService;

		/// <summary>
		/// SyncFreeGuidanceRuleService instance
		/// </summary>
		public SyncFreeGuidanceRuleService SyncFreeGuidanceRuleService
		{
			get
			{
				// The service is created on the first read of this property, and every later read
				// returns that same instance.
				if (_syncFreeGuidanceRuleService == null)
				{
					_syncFreeGuidanceRuleService = new SyncFreeGuidanceRuleService();
				}

				return _syncFreeGuidanceRuleService;
			}
		}

		/// <summary>
		/// Check linked data for a list of free guidances
		/// </summary>
		/// <param name="freeGuidances">List of free guidances to check</param>
		/// <returns>A data access object response with either a warning message or null</returns>
		public Lanlavik.Data.BusinessResult CheckLinkedData(FreeGuidanceCollection freeGuidances)
		{
			ParameterHelper.CheckNullParameter(freeGuidances, nameof(freeGuidances));

			var dataAccessResponse = new Lanlavik.Data.BusinessResult();
			// An empty collection skips both checks and returns a new, untouched result.
			if (freeGuidances.Any())
			{
				// Only guidances with a non-empty FarmId are passed on, to be checked against the
				// FarmId column of PV.Farm.
				var elementsToCheck = new FreeGuidanceCollection(
					freeGuidances.Where(item => !GuidHelper.IsNullOrEmpty(item.FarmId)));
				SyncFreeGuidanceRuleService.CheckExistingData(
					elementsToCheck,
					item => item.FarmId,
					new SyncFreeGuidanceMessageParameters
					{
						MessageId = "Core.Guidance.Message.DeletedFreeGuidanceFarmSyncMessage",
						ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted
					},
					"PV.Farm",
					"FarmId",
					dataAccessResponse
				);

				// This reuses the variable for harvest year references, checked against the Id
				// column of PV.HarvestYear. Both checks write into the same dataAccessResponse.
				elementsToCheck = new FreeGuidanceCollection(
					freeGuidances.Where(item => !GuidHelper.IsNullOrEmpty(item.HarvestYearId)));
				SyncFreeGuidanceRuleService.CheckExistingData(
					elementsToCheck,
					item => item.HarvestYearId,
					new SyncFreeGuidanceMessageParameters
					{
						MessageId = "Core.Guidance.Message.DeletedFreeGuidanceHarvestYearSyncMessage",
						ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.GuidanceRef.HarvestYearDeleted
					},
					"PV.HarvestYear",
					"Id",
					dataAccessResponse
				);
			}

			return dataAccessResponse;
		}
	}
}
