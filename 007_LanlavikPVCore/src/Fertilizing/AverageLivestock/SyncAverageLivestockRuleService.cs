/*
 * Builds the message text for a synchronised average livestock record whose linked data is
 * reported as deleted or modified. GetSyncMessage loads the record's farm through a lookup cache
 * and its animal category by id. It reads the message template named by MessageId from the
 * application resources. It then formats the template with the farm name as {0} and the category
 * name as {1}.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
	public class SyncAverageLivestockRuleService : SyncRuleService<Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock, SyncAverageLivestockMessageParameters>
	{
		protected override string GetSyncMessage(Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock entity, SyncAverageLivestockMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(entity, "entity");
			ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMesageParameter");
			ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

			string syncMessageTemplate = string.Empty;
            LookupFarm farm = null;
            string animalName = string.Empty;
			string farmName = string.Empty;

			LookupAnimalCategoryCollection animalCategory;
			LookupAnimalCategoryFilter animalCategoryFilter = new LookupAnimalCategoryFilter();
			// Restricts the load to this record's single animal category id.
			animalCategoryFilter.IdsToLoad = new System.Collections.Generic.HashSet<Guid>() { entity.AnimalCategoryId };
			animalCategoryFilter.DataKinds = DataKinds.Standard;
			animalCategoryFilter.LoadingLevel = LoadingLevel.Internal;
            farm = LoadThirdService.GetFarm(entity.FarmId, GetLookupCache<LookupFarm>(), connect, businessResult);
			animalCategory = LoadListService.LoadAnimalCategories(animalCategoryFilter, connect, out businessResult);

			syncMessageTemplate = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

			if (farm != null)
			{
				farmName = farm.Name;
			}

			// A missing farm or category leaves its name empty instead of failing, so the message
			// is still built; only the first loaded category is used.
			if (animalCategory != null && animalCategory.Any())
			{
				animalName = animalCategory[0].Name;
			}

			// Formats with the current culture, so culture-sensitive values follow the user's
			// settings.
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, syncMessageTemplate, farmName, animalName);
		}
	}
}
