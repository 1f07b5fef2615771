using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Supply.Phyto
{
	using Phyto = Lanlavik.PV.Common.Supply.Phyto.Phyto;

	/// <summary>
	/// Service pour la gestion des produits phytos
	/// </summary>
	public class InputPhytoService : ServiceBase, IInputPhytoService, ILoader<Phyto, PhytoFilter>
	{
		/// <summary>
		/// Ajoute un produit phyto
		/// </summary>
		/// <param name="phyto">Produit phyto</param>
		/// <returns>Résultat métier</returns>
		public BusinessResult AddPhyto(Phyto phyto)
		{
			ParameterHelper.CheckNullParameter(phyto, "phyto");
			BusinessResult retour = new BusinessResult();
			BusinessResult resulElement;
			var phytoRuleService = new Supply.Phyto.PhytoRuleService();

			resulElement = phytoRuleService.CheckPhyto(phyto);
			retour.Merge(resulElement);

			// The unit-kind check applies only to a product linked to a referential supply.
			if (phyto.SupplyDescription.ReferentialSupplyId != null)
			{
				resulElement = phytoRuleService.CheckCanUnitKindBeChanged(phyto);
				retour.Merge(resulElement);
			}

			// Uses are checked for uniqueness only when there are some. Null is passed as the
			// second argument when adding.
			if ((phyto.PhytoUses != null)
				 && (phyto.PhytoUses.Any()))
			{
				resulElement = PhytoRuleService.CheckPhytoUsesUnicity(phyto, null);
				retour.Merge(resulElement);
			}

			// Every rule result is merged first, so the caller receives all violations together,
			// and nothing is saved if any is present.
			if (!retour.HasViolations())
			{
				PhytoCollection phytos = new PhytoCollection();

				phytos.Add(phyto);
				retour = new PhytoDalService().AddPhytos(phytos, new PhytoFilter());
			}

			return retour;
		} // método AddPhyto

		/// <summary>
		/// Supprime un produit phyto
		/// </summary>
		/// <param name="phytoIds">Liste des identifiants des produits phytos</param>
		/// <returns>Résultat métier</returns>
		public BusinessResult DeletePhytos(List<Guid> phytoIds)
		{
			ParameterHelper.CheckNullParameter(phytoIds, "phytoIds");
			return new PhytoDalService().DeletePhytos(phytoIds, new PhytoFilter());
		} // método DeletePhytos

		/// <summary>
		/// Cette méthode permet de charger des produits phytos.
		/// </summary>
		/// <param name="phytoFilter">Filtre à utiliser pour charger.</param>
		/// <returns>La collection des produits phytos.</returns>
		public BusinessResult<PhytoCollection> LoadPhytos(PhytoFilter phytoFilter)
		{
			ParameterHelper.CheckNullParameter(phytoFilter, "phytoFilter");
			return new PhytoDalService().LoadNoSync(phytoFilter);
		} // método LoadPhytos

		/// <summary>
		/// Cette méthode permet de charger les informations d'un produit phyto à l'aide d'un référentiel phyto
		/// </summary>
		/// <param name="phytoId">Identifiant du produit phyto</param>
		/// <param name="phytoInfoLevel">Niveau d'informations par produit phyto</param>
		/// <returns>Informations de produit phyto</returns>
		public BusinessResult<Phyto> LoadPhytoFromNationalPhyto(Guid phytoId, PhytoInfoLevels phytoInfoLevel)
		{
			return PhytoDalService.LoadPhytoFromNationalPhyto(phytoId, null, phytoInfoLevel);
		}

		/// <summary>
		/// Cette méthode permet de mettre à jour un produit phyto.
		/// </summary>
		/// <param name="phyto">Le produit phyto.</param>
		/// <param name="addedPhytoUses">Les usages de phyto à ajouter.</param>
		/// <param name="updatedPhytoUses">Les usages de phyto à mettre à jour.</param>
		/// <param name="deletedPhytoUses">Les usages de phyto à supprimer.</param>
		/// <param name="phytoInfoLevel">Niveau d'informations par produit phyto</param>
		public BusinessResult UpdatePhyto(Phyto phyto, PhytoUseCollection addedPhytoUses, PhytoUseCollection updatedPhytoUses, PhytoUseCollection deletedPhytoUses, PhytoInfoLevels phytoInfoLevel)
		{
			ParameterHelper.CheckNullParameter(phyto, "phyto");
			BusinessResult retour = new BusinessResult();
			BusinessResult resulElement;

			Supply.Phyto.PhytoRuleService phytoRuleService = new Supply.Phyto.PhytoRuleService();
			PhytoDalService phytoDalService = new PhytoDalService();

			resulElement = phytoRuleService.CheckPhyto(phyto);
			retour.Merge(resulElement);

			if (phyto.SupplyDescription.ReferentialSupplyId != null)
			{
				resulElement = phytoRuleService.CheckCanUnitKindBeChanged(phyto);
				retour.Merge(resulElement);
			}

			// The lock-status check is skipped when the full information level is saved or when
			// OldLockStatus is not 0.
			if ((phyto.OldLockStatus == 0)
				 && (phytoInfoLevel != PhytoInfoLevels.All))
			{
				resulElement = phytoRuleService.CheckSupplyLockStatus(phyto);
				retour.Merge(resulElement);
			}

			if (!retour.HasViolations())
			{
				PhytoCollection phytos = new PhytoCollection();

				phytos.Add(phyto);
				var filter = new PhytoFilter { PhytoInfoLevels = phytoInfoLevel };
				// Uses are saved before the product itself. Both results are merged, and the
				// second step still runs if the first one reports violations.
				resulElement = phytoDalService.SavePhytoUses(phyto, addedPhytoUses, updatedPhytoUses, deletedPhytoUses, filter.FilterInfoLevels);
				retour.Merge(resulElement);
				resulElement = phytoDalService.UpdatePhytos(phytos, filter);
				retour.Merge(resulElement);
			}

			return retour;
		}

		/// <summary>
		/// Cette méthode permety de dupliquer les types de traitements de produit phytos dans le référentiel national dans la base du domaine
		/// </summary>
		/// <returns>Résultat métier</returns>
		public BusinessResult DuplicateTreatmentKind()
		{
			return new PhytoDalService().DuplicateTreatmentKind((Lanlavik.Progiciel.Data.Connect)null);
		}

		/// <summary>
		/// Cette méthode permet d'ajoute les compositions à partir des produits phytos de référence nationaux spécifiés
		/// </summary>
		/// <param name="referentialPhytoIds">La collection d'identifiants de produits phytos de référence nationaux</param>
		/// <returns>Résultat métier</returns>
		public BusinessResult AddPhytoCompositionsFromNationalPhytos(IEnumerable<Guid> referentialPhytoIds)
		{
			return InputPhytoService.AddPhytoCompositionsFromNationalPhytos(referentialPhytoIds, (ConnectBase)null);
		}

		/// <summary>
		/// Cette méthode permet d'ajoute les compositions à partir des produits phytos de référence nationaux spécifiés
		/// </summary>
		/// <param name="referentialPhytoIds">La collection d'identifiants de produits phytos de référence nationaux</param>
		/// <param name="connect">Connexion</param>
		/// <returns>Résultat métier</returns>
		public static BusinessResult AddPhytoCompositionsFromNationalPhytos(IEnumerable<Guid> referentialPhytoIds, ConnectBase connect)
		{
			BusinessResult retour = new BusinessResult();
			BusinessResult<Lanlavik.PV.Common.Supply.ActiveSubstance.ActiveSubstance> result;
			ActiveSubstanceCollection activeSubstances = new ActiveSubstanceCollection();
			// Loading stops at the first failing result and returns the merged result at once. In
			// that case nothing is added, even for substances that were loaded earlier.
			foreach (Guid element in referentialPhytoIds)
			{
				result = ActiveSubstanceDalService.LoadActiveSubstanceFromReferentialActiveSubstance(element, connect);
				retour.Merge(result);
				if (retour.IsSuccess)
				{
					// A successful load with a null value is skipped rather than treated as an
					// error.
					if (result.Value != null)
					{
						activeSubstances.Add(result.Value);
					}
				}
				else
				{
					return retour;
				}
			}
			if (retour.IsSuccess && activeSubstances.Any())
			{
				// The result of this add is merged into retour, so its outcome reaches the caller.
				retour.Merge(ActiveSubstanceDalService.AddActiveSubstancesWithUnicityCheck(activeSubstances, connect));
			}
			return retour;
		}

		/// <summary>
		/// Método para actualizar el uso de fitoterapéuticos del dominio escogido
		/// </summary>
		/// <param name="nationalIds">Collección de identificadores de uso de fitoterapêutico del catálogo nacional</param>
		/// <param name="filter">Filtro de usos de fitoterapéuticos</param>
		/// <returns>Resultado de la transacción</returns>
		public BusinessResult UpdateDomainPhytoUses(List<Guid> nationalIds, PhytoUseFilter filter)
		{
			return new PhytoDalService().UpdateDomainPhytoUses(nationalIds, filter);
		}

		/// <summary>
		/// Método que devuelve si un ID de uso tiene precaución o no
		/// </summary>
		/// <param name="phytoTargetCropIds">Collección de tuplas que contiene los identificadores de producto, objetivo, supoerte/cultivo y uso fitosanitario</param>
		/// <returns>Collección de tuplas que contiene los identificadores de producto, objetivo and supoerte/cultivo como Key 
		/// y si tiene precaución o no como Value</returns>
		public BusinessResult<Dictionary<Tuple<Guid, Guid, Guid, Guid>, bool>> HasUsage(IEnumerable<Tuple<Guid, Guid, Guid, Guid>> phytoTargetCropIds)
		{
			return PhytoDalService.HasCaution(phytoTargetCropIds);
		}

		/// <summary>
		/// Permet de Charger les données d'après un filtre.
		/// </summary>
		/// <param name="filter">Filtre utilisé pour le chargement</param>
		public BusinessResult<List<Phyto>> LoadData(PhytoFilter filter)
		{
			BusinessResult<List<Phyto>> businessResult = new BusinessResult<List<Phyto>>();
			BusinessResult<PhytoCollection> loadResult = LoadPhytos(filter);
			businessResult.Merge(loadResult);
			// A null collection from the load gives a null list rather than an empty one.
			businessResult.Value = loadResult.Value != null ? loadResult.Value.ToList() : null;
			return businessResult;
		}
	}
}
