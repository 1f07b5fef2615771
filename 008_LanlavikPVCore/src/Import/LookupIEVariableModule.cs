/*
 * Two lookup modules fill pickers with import variables and associable concepts, each getting
 * entities from a matching data provider that queries ILoadIEService and keeps results in an
 * application-scoped query cache. A module turns a key into an entity, or loads the list for the
 * lookup's current filter (Params.Entity), through its provider. The provider's equality handler
 * decides which cached query a filter matches, and GetDisplayableEntities then trims the loaded
 * list for display. The variable provider hides variables already in use and shows nothing while
 * no concept is set; the concept provider can narrow to a list of ids and sorts by name.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Import;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Import
{
	/// <remarks>
	/// Internal module to customize the lookup component from LookupIEVariable entities.
	/// </remarks>
	public class LookupIEVariableModule : UICustomLookupModule<LookupIEVariableModule, LookupIEVariable, EntityKey, LookupIEVariableFilter>
	{
		protected override LookupIEVariable KeyToEntity(EntityKey key)
		{
			return InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.Description).GetEntity(key);
		}

		protected override IEnumerable<LookupIEVariable> LoadEntities()
		{
			// The return value of CheckBusinessResult is not used here, so result.Value is
			// returned as loaded.
			BusinessResult<IEnumerable<LookupIEVariable>> result = InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.Description).GetEntities(Params.Entity);
			CheckBusinessResult(result);
			return result.Value;
		}

		protected override string ViewToText(EntityViewBase<LookupIEVariable> view)
		{
			return view.Entity.LookupText;
		}
	}

	/// <remarks>
	/// Data provider using services in order to get LookupIEVariable entities list.
	/// </remarks>
	public class LookupIEVariableDataProvider : QueryPVDataProviderBase<LookupIEVariableDataProvider, EntityKey, LookupIEVariable, LookupIEVariableFilter>
	{
		static LookupIEVariableDataProvider()
		{
			// Application scope lets every lookup using this provider share one cache, with
			// entries matched by the handler below.
			Description.QueryCacheDescription = new QueryCacheDescription<EntityKey, LookupIEVariable, LookupIEVariableFilter>(ObjectScope.Application);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		private static bool QueryCacheDescription_AreEqualsEvent(LookupIEVariableFilter publicQuery, LookupIEVariableFilter cachedQuery)
		{
			// The base comparison must pass first; ConceptId and IEId must then also match, so
			// filters that differ only in concept or IE get separate cache entries.
			bool areEquals = AreEqualsEvent(publicQuery, cachedQuery);
			if (areEquals)
			{
				areEquals = publicQuery.ConceptId == cachedQuery.ConceptId && publicQuery.IEId == cachedQuery.IEId;
			}
			return areEquals;
		}

		protected override IEnumerable<LookupIEVariable> LoadData(LookupIEVariableFilter query, out BusinessResult businessResult)
		{
			BusinessResult<List<LookupIEVariable>> result = ServiceProviderHelper<ILoadIEService>.Instance.LoadIEVariables(PVContextManager.DefaultFilterSettings, query, null);
			businessResult = result;
			return result.Value;
		}

		protected override IEnumerable<LookupIEVariable> GetDisplayableEntities(IEnumerable<LookupIEVariable> values, LookupIEVariableFilter parameters)
		{
			IEnumerable<LookupIEVariable> displayableEntities = new List<LookupIEVariable>();
			// The caller's filter is changed in place so that the Contains check below never runs
			// on a null list.
			if (parameters.UsedVariableIds == null)
			{
				parameters.UsedVariableIds = new List<EntityKey>();
			}
			if (parameters.ConceptId != 0)
			{
				List<LookupIEVariable> availableVariables = new List<LookupIEVariable>();
				foreach (LookupIEVariable variable in values)
				{
					// The key is built from a copy carrying only Id, ConceptId and
					// VariableConceptId, so only those fields take part in the match against
					// UsedVariableIds.
					EntityKey variableKey = EntityKey.Create(new LookupIEVariable
					{
						Id = variable.Id,
						ConceptId = variable.ConceptId,
						VariableConceptId = variable.VariableConceptId
					});
					if (!parameters.UsedVariableIds.Contains(variableKey))
					{
						availableVariables.Add(variable);
					}
				}
				// If every variable is already used, the empty list from the start is returned;
				// for example, values with ids 1 and 2 and a used key for 1 display only 2, while
				// used keys for both display nothing.
				if (availableVariables.Any())
				{
					displayableEntities = availableVariables;
				}
			}
			else
			{
				// A ConceptId of 0 means no concept is chosen, so the lookup offers no variables.
				displayableEntities = new List<LookupIEVariable>();
			}
			return displayableEntities;
		}
	}

	/// <remarks>
	/// This module is used to manage lookup to edit and load LookupAssociableConcept values.
	/// </remarks>
	public class LookupAssociableConceptModule : UICustomLookupModule<LookupAssociableConceptModule, LookupAssociableConcept, int, LookupAssociableConceptFilter>
	{
		private LookupAssociableConceptDataProvider LookupAssociableConceptProvider
		{
			get { return InstanceFor<LookupAssociableConceptDataProvider>(LookupAssociableConceptDataProvider.Description); }
		}

		protected override LookupAssociableConcept KeyToEntity(int key)
		{
			return LookupAssociableConceptProvider.GetEntity(key);
		}

		protected override IEnumerable<LookupAssociableConcept> LoadEntities()
		{
			BusinessResult<IEnumerable<LookupAssociableConcept>> result = LookupAssociableConceptProvider.GetEntities(Params.Entity);
			// A failed result gives an empty list, so the lookup shows no items instead of a
			// missing value.
			if (CheckBusinessResult(result))
			{
				return result.Value;
			}
			return new List<LookupAssociableConcept>();
		}

		protected override string ViewToText(EntityViewBase<LookupAssociableConcept> view)
		{
			return view.Entity.Name;
		}
	}

	/// <remarks>
	/// Data provider using services in order to get LookupAssociableConcept entities list.
	/// </remarks>
	public class LookupAssociableConceptDataProvider : QueryPVDataProviderBase<LookupAssociableConceptDataProvider, int, LookupAssociableConcept, LookupAssociableConceptFilter>
	{
		static LookupAssociableConceptDataProvider()
		{
			Description.QueryCacheDescription = new QueryCacheDescription<int, LookupAssociableConcept, LookupAssociableConceptFilter>(ObjectScope.Application);
			Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
		}

		private static bool QueryCacheDescription_AreEqualsEvent(LookupAssociableConceptFilter publicQuery, LookupAssociableConceptFilter cachedQuery)
		{
			// Only ImportId is compared, so one cached list serves filters with different
			// IdsToDisplay; that narrowing happens later, in GetDisplayableEntities.
			return publicQuery.ImportId == cachedQuery.ImportId;
		}

		protected override IEnumerable<LookupAssociableConcept> LoadData(LookupAssociableConceptFilter query, out BusinessResult businessResult)
		{
			// The service result is merged into a fresh BusinessResult, which is what the caller
			// receives through the out parameter.
			businessResult = new BusinessResult();
			BusinessResult<IEnumerable<LookupAssociableConcept>> result = ServiceProviderHelper<ILoadIEService>.Instance.LoadAssociation(query);
			businessResult.Merge(result);
			return result.Value;
		}

		protected override IEnumerable<LookupAssociableConcept> GetDisplayableEntities(IEnumerable<LookupAssociableConcept> values, LookupAssociableConceptFilter parameters)
		{
			// A null IdsToDisplay means no restriction and an empty one means show none; for
			// example, IdsToDisplay {3, 5} over ids 1 to 5 keeps 3 and 5, ordered by Name.
			if (parameters.IdsToDisplay != null)
			{
				if (EnumerableHelper.IsEmpty(parameters.IdsToDisplay))
				{
					return Enumerable.Empty<LookupAssociableConcept>();
				}
				return values.Where(item => parameters.IdsToDisplay.Contains(item.Id))
					.OrderBy(item => item.Name)
					.Select(item => item);
			}
			return values.OrderBy(item => item.Name)
				.Select(item => item);
		}
	}
}
