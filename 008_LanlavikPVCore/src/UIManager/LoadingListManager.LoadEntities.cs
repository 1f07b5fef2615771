/*
 * Batches requests for many kinds of reference data into one call to a load service, then pushes
 * each part of the reply into the matching data-provider cache. Each GetEntities overload queues a
 * filter. With it goes a callback that has captured the filter's index in the queue. LoadEntities
 * sends every queued LookupFilter, in queue order, to the module's ILoadService, and on a
 * successful, non-empty reply runs each callback against the shared result list. Each callback
 * reads only the entry at its own index, so the reply must line up with the queue. Filters build
 * up across calls until Clear empties them; loading does not reset the queue.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.OAD;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Phyto;
using System.Collections.Generic;
using System.Linq;
using Country = Lanlavik.Progiciel.Data.PostalAddress.Country;
using RegionLevel2 = Lanlavik.Progiciel.Data.PostalAddress.RegionLevel2;

namespace Lanlavik.PV.Core.UIManager
{
	public partial class LoadingListManager
	{
		/// <summary>
		/// Module used by the parameterless LoadEntities and by the unit overload's filter lookup.
		/// It is null when the protected constructor is used, and being readonly it cannot be set
		/// later, so such instances must pass a module explicitly.
		/// </summary>
		private readonly IObjectProvider _module;
		/// <summary>
		/// Pending requests in the order they were queued. The order matters because each callback
		/// finds its data by the index it had here when it was added.
		/// </summary>
		private readonly List<LoadingListManager.Filter> _filters = new List<LoadingListManager.Filter>();

		/// <summary>
		/// Leaves _module null, so only the LoadEntities overloads that take a module can be used
		/// with an instance built this way.
		/// </summary>
		protected LoadingListManager()
		{
		}

		public LoadingListManager(IObjectProvider module)
			: this()
		{
			_module = module;
		}

		/// <summary>
		/// Drops every queued request and its callback. Without this, a later LoadEntities re-sends
		/// earlier filters and their callbacks add the same entities to the caches again.
		/// </summary>
		public void Clear()
		{
			_filters.Clear();
		}

		public BusinessResult LoadEntities()
		{
			// Guards against a manager built without a module before delegating to the overload
			// that takes one.
			ParameterHelper.CheckNullParameter(_module, "_module");
			return LoadEntities(_module);
		}

		/// <summary>
		/// Convenience wrapper that returns whatever result the out overload ends up holding.
		/// </summary>
		public BusinessResult LoadEntities(IObjectProvider module)
		{
			BusinessResult businessResult = null;
			LoadEntities(module, out businessResult);
			return businessResult;
		}

		public void LoadEntities(IObjectProvider module, out BusinessResult businessResult)
		{
			// A fresh result is assigned first so the early-return path still hands back an object
			// rather than leaving the out parameter unset.
			businessResult = new BusinessResult();
			// Nothing is sent when there is no module, no queued filter, or no ILoadService in the
			// module. For example, calling this on a freshly cleared manager makes no service call
			// and runs no callback.
			if (module == null || _filters?.Count == 0 || module.InstanceOf<ILoadService>() == null)
			{
				return;
			}
			// The filters are projected in queue order, so entry i of the reply is expected to
			// answer _filters[i]. The service's out parameter replaces the result created above.
			List<LookupLoadingEntity> list = module.InstanceOf<ILoadService>().LoadEntities(_filters.Select((LoadingListManager.Filter item) => item.LookupFilter).ToList(), out businessResult);
			// Caches are touched only when the service reports success and returns at least one
			// entry; on failure the callbacks are skipped and the failure stays in businessResult
			// for the caller.
			if (businessResult.IsSuccess && list?.Count > 0)
			{
				foreach (LoadingListManager.Filter filter in _filters)
				{
					// Each callback takes its own slot from the shared list. With a soil-analysis
					// filter queued first and an equipment filter second, their callbacks read
					// list[0] and list[1] respectively.
					filter.AddToCache(module, list);
				}
			}
		}

		public void GetEntities(LookupSoilAnalysisFilter filter)
		{
			// Read before the Add, so pos equals the index the new filter will occupy. With two
			// filters already queued, pos is 2 and the callback later reads lookupEntities[2].
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					// The helper turns the slot's Entities into a typed list; a null list leaves
					// the cache unchanged.
					List<SoilAnalysis> entities = LoadingListManagerHelper<SoilAnalysis>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						// Soil analyses go to the provider keyed by ApplicationDescription,
						// whereas most overloads below use ContextDescription, which selects a
						// different provider instance.
						module.InstanceFor<Lanlavik.PV.Core.Parcels.SoilAnalysisDataProvider>(Lanlavik.PV.Core.Parcels.SoilAnalysisDataProvider.ApplicationDescription).AddEntities(entities);
					}
				}
			});
		}

		/// <summary>
		/// OAD partners and contracts follow the same capture-index-then-cache pattern, each into
		/// its own provider under ContextDescription.
		/// </summary>
		public void GetEntities(LookupOADPartnerFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<OADPartner> entities = LoadingListManagerHelper<OADPartner>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<Lanlavik.PV.Core.OAD.OADPartnerDataProvider>(Lanlavik.PV.Core.OAD.OADPartnerDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupOADContractFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<OADContract> entities = LoadingListManagerHelper<OADContract>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<Lanlavik.PV.Core.OAD.OADContractDataProvider>(Lanlavik.PV.Core.OAD.OADContractDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		/// <summary>
		/// Equipment is named with its Common namespace prefix to pick the entity type from
		/// Lanlavik.PV.Common.Equipment.
		/// </summary>
		public void GetEntities(LookupEquipmentFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<Common.Equipment.Equipment> entities = LoadingListManagerHelper<Common.Equipment.Equipment>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<Lanlavik.PV.Core.Equipments.EquipmentDataProvider>(Lanlavik.PV.Core.Equipments.EquipmentDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupAnimalCategoryKindFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupAnimalCategoryKind> entities = LoadingListManagerHelper<LookupAnimalCategoryKind>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupAnimalCategoryKindDataProvider>(LookupAnimalCategoryKindDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupLivestockKindFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupLivestockKind> entities = LoadingListManagerHelper<LookupLivestockKind>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupLivestockKindDataProvider>(LookupLivestockKindDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupEDISpeciesQualifierFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupEDISpeciesQualifier> entities = LoadingListManagerHelper<LookupEDISpeciesQualifier>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupEDISpeciesQualifierDataProvider>(LookupEDISpeciesQualifierDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		/// <summary>
		/// Yields the same LookupHarvestYear items as the LookupHarvestYearFilter overload, but
		/// caches them in a separate provider under ContextDescription, with no loading-level
		/// branch.
		/// </summary>
		public void GetEntities(AvailableLookupHarvestYearFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupHarvestYear> entities = LoadingListManagerHelper<LookupHarvestYear>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupHarvestYearFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupHarvestYear> entities = LoadingListManagerHelper<LookupHarvestYear>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						// The loading level requested in the filter picks the cache method: only
						// LoadingLevel.Permissions uses AddAllEntities; every other level uses
						// AddEntities.
						if (filter.LoadingLevel != LoadingLevel.Permissions)
						{
							module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).AddEntities(entities);
						}
						else
						{
							module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).AddAllEntities(entities);
						}
					}
				}
			});
		}

		public void GetEntities(LookupTargetKindFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupTargetKind> entities = LoadingListManagerHelper<LookupTargetKind>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupTargetKindDataProvider>(LookupTargetKindDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		/// <summary>
		/// Unlike the other overloads, this one asks the unit provider on _module to build the
		/// filter to send. It therefore needs a manager constructed with a module, even if a
		/// different module is later passed to LoadEntities.
		/// </summary>
		public void GetEntities(LookupUnitFilter filter)
		{
			int pos = _filters.Count;
			LoadingListManager.Filter loadingFilter = new LoadingListManager.Filter();
			// The provider may return a different filter or null. Null means nothing is queued, so
			// no request or callback exists for this call and later indexes are unaffected.
			loadingFilter.LookupFilter = _module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetLoadingFilter(filter);
			if (loadingFilter.LookupFilter == null)
			{
				return;
			}
			// The callback casts the queued filter back to LookupUnitFilter and passes it along
			// with the entities. The provider thus receives the filter actually sent, which may
			// differ from the caller's.
			loadingFilter.AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
			{
				List<LookupUnit> entities = LoadingListManagerHelper<LookupUnit>.GetEntities(lookupEntities[pos].Entities);
				if (entities != null)
				{
					module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Add((LookupUnitFilter)loadingFilter.LookupFilter, entities);
				}
			};
			// Queued only after the callback is set, so the pos captured above still matches this
			// entry's index.
			_filters.Add(loadingFilter);
		}

		public void GetEntities(CityFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<Lanlavik.PV.Common.List.City.CityPV> entities = LoadingListManagerHelper<Lanlavik.PV.Common.List.City.CityPV>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						// City caches live in a provider nested under the location provider. All
						// returned cities go into the application-level city cache.
						IObjectProvider moduleServiceCtx = module.InstanceFor<Lanlavik.PV.Core.Location.LocationDataProvider>(Lanlavik.PV.Core.Location.LocationDataProvider.AppDescription);
						moduleServiceCtx.InstanceFor<CityDataProvider>(CityDataProvider.ApplicationDescription).AddEntities(entities);
						// When an InseeCode was requested, only the first returned city is also
						// stored in the context-level cache under that code, so a later lookup by
						// the same code can be answered from it.
						if (filter.InseeCode != null)
						{
							moduleServiceCtx.InstanceFor<CityDataProvider>(CityDataProvider.ContextDescription).AddEntityByQueryKey(filter.InseeCode, entities.First());
						}
					}
				}
			});
		}

		public void GetEntities(CountryFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<Country> entities = LoadingListManagerHelper<Country>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						// Same Permissions rule as harvest years: Permissions calls
						// AddAllEntities, other levels AddEntities, both on the context-level
						// country provider under the location provider.
						if (filter.LoadingLevel != LoadingLevel.Permissions)
						{
							module.InstanceFor<Lanlavik.PV.Core.Location.LocationDataProvider>(Lanlavik.PV.Core.Location.LocationDataProvider.AppDescription).InstanceFor<CountryDataProvider>(CountryDataProvider.ContextDescription).AddEntities(entities);
						}
						else
						{
							module.InstanceFor<Lanlavik.PV.Core.Location.LocationDataProvider>(Lanlavik.PV.Core.Location.LocationDataProvider.AppDescription).InstanceFor<CountryDataProvider>(CountryDataProvider.ContextDescription).AddAllEntities(entities);
						}
					}
				}
			});
		}

		public void GetEntities(RegionLevel2Filter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<RegionLevel2> entities = LoadingListManagerHelper<RegionLevel2>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						// Regions are not added as one batch. Each is keyed by its own
						// RegionLevel1Code, so regions that share a level-1 code are stored under
						// the same key.
						foreach (RegionLevel2 regionLevel2 in entities)
						{
							module.InstanceFor<Lanlavik.PV.Core.Location.LocationDataProvider>(Lanlavik.PV.Core.Location.LocationDataProvider.AppDescription).InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription).AddEntityByQueryKey(regionLevel2.RegionLevel1Code, regionLevel2);
						}
					}
				}
			});
		}

		public void GetEntities(LookupSheetCategoryFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupSheetCategory> entities = LoadingListManagerHelper<LookupSheetCategory>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						// Sheet categories use the provider's Description key, as islets and
						// cadastral plots do below.
						module.InstanceFor<LookupSheetCategoryDataProvider>(LookupSheetCategoryDataProvider.Description).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupVariableFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupVariable> entities = LoadingListManagerHelper<LookupVariable>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupVariableDataProvider>(LookupVariableDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupIsletFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupIslet> entities = LoadingListManagerHelper<LookupIslet>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						// Islets go through the provider's AddToCache method instead of
						// AddEntities.
						module.InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).AddToCache(entities);
					}
				}
			});
		}

		public void GetEntities(LookupCadastralPlotFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot> entities = LoadingListManagerHelper<Lanlavik.PV.Common.Parcels.CadastralPlot.CadastralPlot>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<Lanlavik.PV.Core.Parcels.CadastralPlotDataProvider>(Lanlavik.PV.Core.Parcels.CadastralPlotDataProvider.Description).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupThirdUserFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<ThirdUser> entities = LoadingListManagerHelper<ThirdUser>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<Lanlavik.PV.Core.Right.ThirdUserDataProvider>(Lanlavik.PV.Core.Right.ThirdUserDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		/// <summary>
		/// User roles are cached in RoleDataProvider rather than a provider named after the filter.
		/// </summary>
		public void GetEntities(UserRoleFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<Lanlavik.PV.Common.Right.UserRole> entities = LoadingListManagerHelper<Lanlavik.PV.Common.Right.UserRole>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<Lanlavik.PV.Core.Right.RoleDataProvider>(Lanlavik.PV.Core.Right.RoleDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupRiskPhraseFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupRiskPhrase> entities = LoadingListManagerHelper<LookupRiskPhrase>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupSafetyPhraseFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupSafetyPhrase> entities = LoadingListManagerHelper<LookupSafetyPhrase>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		/// <summary>
		/// Supply categories and treatment kinds, like risk and safety phrases, each feed their own
		/// provider under ContextDescription.
		/// </summary>
		public void GetEntities(LookupSupplyCategoryFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupSupplyCategory> entities = LoadingListManagerHelper<LookupSupplyCategory>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupSupplyCategoryDataProvider>(LookupSupplyCategoryDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupTreatmentKindFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupTreatmentKind> entities = LoadingListManagerHelper<LookupTreatmentKind>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						module.InstanceFor<LookupTreatmentKindDataProvider>(LookupTreatmentKindDataProvider.ContextDescription).AddEntities(entities);
					}
				}
			});
		}

		public void GetEntities(LookupCompanyFilter filter)
		{
			int pos = _filters.Count;
			_filters.Add(new LoadingListManager.Filter
			{
				LookupFilter = filter,
				AddToCache = delegate (IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
				{
					List<LookupCompany> entities = LoadingListManagerHelper<LookupCompany>.GetEntities(lookupEntities[pos].Entities);
					if (entities != null)
					{
						// Companies are cached under ApplicationDescription, like soil analyses,
						// not under ContextDescription.
						module.InstanceFor<Lanlavik.PV.Core.Third.Company.LookupCompanyDataProvider>(Lanlavik.PV.Core.Third.Company.LookupCompanyDataProvider.ApplicationDescription).AddEntities(entities);
					}
				}
			});
		}
	}
}
