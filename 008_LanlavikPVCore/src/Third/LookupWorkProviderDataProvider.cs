using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// Classe fournisseur de données de la liste des Tiers qui sont des prestataires de services.
	/// </summary>
	public class LookupWorkProviderDataProvider : QueryPVDataProviderBase<LookupWorkProviderDataProvider, Guid, LookupWorkProvider, LookupWorkProviderFilter>
	{
		#region Constructeurs
		/// <summary>
		/// The query cache is application-scoped, so every instance shares its results; the
		/// equality handler decides when a cached query may be reused.
		/// </summary>
		static LookupWorkProviderDataProvider()
		{
			Description.QueryCacheDescription =
				new QueryCacheDescription<Guid, LookupWorkProvider, LookupWorkProviderFilter>(ObjectScope.Application);
			Description.QueryCacheDescription.AreEqualsEvent +=  new QueryEqualsDelegate<LookupWorkProviderFilter> (QueryCacheDescription_AreEqualsEvent);
		}
		
    	/// <summary>
    	/// Constructeur par défaut.
    	/// </summary>
    	public LookupWorkProviderDataProvider()
		{
			//Souscription au notifieur de modification des données pour prendre en compte
			//les modifications de donnée issues d'un autre poste et les forcer à se rafraichir
			InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.ExternalThirdDataNotifierChangedDescription).Notified += new EventHandler<DataChangedNotifierEventArgs>(LookupWorkProviderDataProvider_Notified);
		}

		#endregion
		
		#region Méthodes
		/// <summary>
		/// Teste si 2 filtres sont identiques afin de déterminer si on a besoin de rafraîchir le fournisseur de données.
		/// </summary>
		/// <param name="publicQuery">Filtre utilisé lors de l'appel de GetEntities.</param>
		/// <param name="cachedQuery">Filtre en cache.</param>
		/// <returns>Vrai si les propriétés testées sont identiques, faux sinon.</returns>
		static bool QueryCacheDescription_AreEqualsEvent(LookupWorkProviderFilter publicQuery, LookupWorkProviderFilter cachedQuery)
		{
			// The base comparison runs first; the company, farm group and third-kind checks only
			// narrow it, so two filters differing in any of these never share a cached result.
			bool areEquals = AreEqualsEvent(publicQuery, cachedQuery);
			
			if (areEquals)
			{
				areEquals = (publicQuery.CompanyId == cachedQuery.CompanyId) &&
				            (publicQuery.FarmGroupId == cachedQuery.FarmGroupId)
				            && (publicQuery.ThirdKinds == cachedQuery.ThirdKinds);
			}
			
			return areEquals;
		}
		
		private void LookupWorkProviderDataProvider_Notified(object sender, DataChangedNotifierEventArgs e)
		{
			// DontSaveObject notifications change nothing on the server, so no reload is triggered
			// for them.
			if (e != null && e.Action != StateContextInfoLevel.DontSaveObject)
			{
				BusinessResult tempBusinessResult;
				
				//on créé un filtre avec la liste des LookupWorkProvider actuellement dans le fournisseur afin de pouvoir les recharger.
				//Le résultat que nous souhaitons obtenir est de forcer le rechargement de tous les they utilisés
				List<LookupWorkProvider> currentEntities = GetEntities().ToList();
				LookupWorkProviderFilter oldFilter = new LookupWorkProviderFilter();
				oldFilter.LoadingLevel = LoadingLevel.Detail;
				
				if (currentEntities != null)
				{
					// IdsToLoad stays null when there is nothing loaded and no notified id; the
					// reload then runs with an unrestricted filter.
					if ((currentEntities.Count > 0) || (e.Ids != null && e.Ids.Count > 0))
					{
						oldFilter.IdsToLoad = new HashSet<Guid>();
						
						foreach (LookupWorkProvider entity in currentEntities)
						{
							oldFilter.IdsToLoad.Add(entity.Id);
						}
						
						//Dans le cas d'une suppression on ajoute pas les id en plus ( ils n'existe plus côté serveur )
						if (e.Action != StateContextInfoLevel.DeleteObject && e.Ids != null )
						{
							// For a deletion the notified ids are not added, since they no longer
							// exist on the server and would be requested for nothing.
							foreach (Guid ExternalThirdCeated in e.Ids)
							{
								if (!oldFilter.IdsToLoad.Contains(ExternalThirdCeated))
								{
									oldFilter.IdsToLoad.Add(ExternalThirdCeated);
								}
							}
						}
					}
				}
				
				//on invalide le cache mais on ne le vide pas ainsi les derniers résultats en date pourront servir lors de l'ouverture de la boite de dialogue
				//Ce qui permet de faire comme si on avait rafraichi le fournisseur de donnée
				Clear();
				
				// Reloads exactly the entities already shown plus the newly notified ones, at
				// detail level, so other stations' changes appear without a full reload.
				GetEntities(oldFilter, out tempBusinessResult);
			}
		}
		/// <summary>
		/// Charge les entités de type LookupWorkProvider depuis la sous-couche données.
		/// </summary>
		/// <param name="query">Paramètres du fournisseur de données.</param>
		/// <param name="businessResult">Violations de la couche métier.</param>
		/// <returns>Données chargées depuis la sous-couche données.</returns>
		protected override IEnumerable<LookupWorkProvider> LoadData(LookupWorkProviderFilter query, out BusinessResult businessResult)
		{
			return ServiceProviderHelper<ILoadThirdService>.Instance.LoadWorkProviders(query, out businessResult);
		}
		
		/// <summary>
		/// Retourne la liste des tiers externes à afficher dans la liste de choix de tiers externes (filtres optionnels).
		/// </summary>
		/// <param name="values">Liste des tiers externes chargées par le gestionnaire de requêtes.</param>
		/// <param name="parameters">Filtre des entités.</param>
		/// <returns></returns>
		protected override IEnumerable<LookupWorkProvider> GetDisplayableEntities(IEnumerable<LookupWorkProvider> values, LookupWorkProviderFilter parameters)
		{
			List<LookupWorkProvider> filteredList = new List<LookupWorkProvider>();
			
			if (values != null)
			{
				foreach (LookupWorkProvider value in values)
				{
					// Hidden entries are kept only when they are among the selected keys, so a
					// hidden value already chosen still displays.
					if ((value.IsVisible == 1) || ((parameters.SelectedKeys != null) && (parameters.SelectedKeys.Contains(value.Id))))
					{
						// A kind passes when all its flag bits are within the requested kinds;
						// Unspecified accepts every kind.
						if (((parameters.ThirdKinds & value.ThirdKind) == value.ThirdKind) || (parameters.ThirdKinds == ThirdKinds.Unspecified))
						{
							// Entries listed in AffectedIds are excluded; a null or empty list
							// excludes nothing.
							if (((parameters.AffectedIds == null) || (!parameters.AffectedIds.Any()) || (!parameters.AffectedIds.Contains(value.Id))))
							{
								// An entry from another farm group and another company survives
								// only if its farm group is in FarmGroupIds; a null list or an
								// entry without a farm group drops it.
								if (!GuidHelper.IsEqual(value.FarmGroupId, parameters.FarmGroupId) && !GuidHelper.IsEqual(value.CompanyId, parameters.CompanyId))
								{
									if (parameters.FarmGroupIds == null)
									{
										continue;
									}
									
									if (!value.FarmGroupId.HasValue)
									{
										continue;
									}
									
									if (!parameters.FarmGroupIds.Contains(value.FarmGroupId.Value))
									{
										continue;
									}
								}
								
								filteredList.Add(value);
							}
						}
					}
				}
			}
			
			// Results are always sorted by Name, whatever order the service returned.
			return filteredList.OrderBy(item => item.Name);
		}
		

		#endregion
	}
}
