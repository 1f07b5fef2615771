/*
 * Validates and stores input motivations. Add and update first run the name-unicity rule, then
 * pass a one-item collection to the DAL service. Delete passes the ids straight through, and load
 * forces the input data kind on the caller's filter. Each method creates its own BusinessResult
 * and returns it through the out parameter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Motivation;

namespace Lanlavik.PV.Core.List.Motivation
{
	using Motivation = Lanlavik.PV.Common.List.Motivation.Motivation;
	public class InputMotivationService : Lanlavik.ServiceModel.ServiceBase, IInputMotivationService
	{
		#region IInputMotivationService Members

		/// <summary>
		/// A null motivation skips the unicity check but is still wrapped in the collection and
		/// sent to the DAL. A name clash stops the method before any write.
		/// </summary>
		public void AddMotivation(Motivation motivation, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			MotivationRuleService ruleService = new MotivationRuleService();

			if (motivation != null)
			{
				ruleService.CheckMotivationNameUnicity(motivation, businessResult);
			}

			if (!businessResult.HasViolations())
			{
				MotivationDalService motivationDALService = new MotivationDalService();
				MotivationFilter filter = new MotivationFilter();

				MotivationCollection motivationCol = new MotivationCollection();
				motivationCol.Add(motivation);

				// The filter is passed empty; unlike LoadMotivations, this method does not set
				// DataKind on it.
				motivationDALService.AddMotivations(filter, motivationCol, businessResult);
			}
		}

		public void DeleteMotivations(List<Guid> motivationIds, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			if (!businessResult.HasViolations())
			{
				MotivationDalService motivationDALService = new MotivationDalService();
				MotivationFilter filter = new MotivationFilter();

				motivationDALService.DeleteMotivations(filter, motivationIds, businessResult);
			}
		}

		/// <summary>
		/// Overwrites LoadingLevel and DataKind on the caller's filter object, so motivationFilter
		/// must not be null and the caller sees these values afterwards; ids is passed to the DAL
		/// unchanged.
		/// </summary>
		public MotivationCollection LoadMotivations(LoadingLevel loadingLevel, List<Guid> ids, MotivationFilter motivationFilter, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			MotivationDalService motivationDALService = new MotivationDalService();

			motivationFilter.LoadingLevel = loadingLevel;

			motivationFilter.DataKind = DataKinds.INPUT;

			return motivationDALService.LoadMotivations(motivationFilter, ids, businessResult);
		}

		public void UpdateMotivation(Motivation motivation, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			MotivationRuleService ruleService = new MotivationRuleService();
			if (motivation != null)
			{
				ruleService.CheckMotivationNameUnicity(motivation, businessResult);
			}

			MotivationDalService motivationDALService = new MotivationDalService();
			if (!businessResult.HasViolations())
			{
				MotivationCollection motivationCol = new MotivationCollection();
				MotivationFilter motivationFilter = new MotivationFilter();

				motivationCol.Add(motivation);

				motivationDALService.UpdateMotivations(motivationFilter, motivationCol, businessResult);
			}
			
		}

		#endregion
	}
}
