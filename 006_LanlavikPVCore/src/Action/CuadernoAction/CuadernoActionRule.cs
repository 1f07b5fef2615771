using Lanlavik.Common.Standard.Utilities;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List.Operation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Action.CuadernoAction
{
	/// <summary>
	/// Classe métier permettant de vérifier la cohérence des données concernant l'Action cuaderno.
	/// </summary>
	public static class CuadernoActionRule
	{
		/// <summary>
		/// Id national de l'opération de semis.
		/// </summary>
		private const string SowingNationalOperationId = "1DAB3263-B6D0-4B3C-BDBD-3377E9AFFA97";

		/// <summary>
		/// Contrôle la cohérence entre la catégorie et le type de la pratique agricole.
		/// une pratique agricole Mauvaise pratique est toujours associée à une catégorie non conforme.
		/// </summary>
		/// <param name="cuadernoAction">action cuaderno.</param>
		/// <param name="operation">operation.</param>
		/// <param name="operationNational">operation national.</param>
		/// <param name="goodPractices">goodPractices.</param>
		/// <returns>une BusinessResult.</returns>
		public static BusinessResult CheckGoodPracticesValues(Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction cuadernoAction, LookupOperation operation, LookupOperation operationNational, List<LookupGoodPractice> goodPractices)
		{
			var br = new BusinessResult();
			if (cuadernoAction != null)
			{
				// On récupère le type de pratique agricole en fonction du type de l'operation et de l operation national.
				var goodPracticeKind = GetGoodPracticeKind(operation.OperationKindId, operationNational);
				foreach (var goodPractice in cuadernoAction.GoodPracticeIds)
				{
					// Rejects only a Good and Wrong mix in either direction; a kind of None
					// accepts any practice. First throws when a selected id is missing from
					// goodPractices.
					if ((goodPracticeKind == GoodPracticeKind.Good && goodPractices.First(i => i.Id == goodPractice).GoodPracticeKind == GoodPracticeKind.Wrong) || (goodPracticeKind == GoodPracticeKind.Wrong && goodPractices.First(i => i.Id == goodPractice).GoodPracticeKind == GoodPracticeKind.Good))
					{
						br.AddError(() => cuadernoAction.GoodPracticeIds, BusinessErrorKindsPV.FieldRef.Required, "Core.Action.Message.CuadernoActionGoodPracticeNotGood");
						// One error is enough for the whole list, so the loop stops.
						break;
					}
				}
			}

			return br;
		}

		/// <summary>
		/// Méthode permettant de trouver le type de pratique agricole en fonction des entrées.
		/// </summary>
		/// <param name="operationKindId">id du type d opération.</param>
		/// <param name="nationalOperation">operation national.</param>
		/// <returns>type de pratique agricole.</returns>
		public static GoodPracticeKind GetGoodPracticeKind(int operationKindId, LookupOperation nationalOperation)
		{
			var goodPracticeKind = GoodPracticeKind.None;
			// National code T0001 means no practice kind, and is tested before the fertilizer and
			// irrigation rule.
			if (nationalOperation != null && nationalOperation.Code != null && nationalOperation.Code.Equals("T0001"))
			{
				goodPracticeKind = GoodPracticeKind.None;
			}
			else if (operationKindId.Equals(int.Parse(EnumHelper.GetDataValue(OperationKinds.Fertilizer))) || OperationRule.IsIrrigationOperation(nationalOperation))
			{
				goodPracticeKind = GoodPracticeKind.Wrong;
			}
			else if (operationKindId.Equals(int.Parse(EnumHelper.GetDataValue(OperationKinds.Phyto))))
			{
				goodPracticeKind = GoodPracticeKind.Good;
			}
			return goodPracticeKind;
		}

		/// <summary>
		/// Vérifie si la méthode d'application des fertilisants est indiquée.
		/// </summary>
		/// <param name="supplyId">L'id de l'intrant.</param>
		/// <param name="lookupSupply">L'intrant trouvé.</param>
		/// <param name="isFertilizerQuantityVisible">Booléen permettant d'indiquer la visibilité de l'onget dans l'ihm.</param>
		/// <returns>Retourne true, si les critères de valeurs sont remplis.</returns>
		public static bool IsFertilizerApplicationMethodInputing(Guid? supplyId, LookupSupply lookupSupply, short isFertilizerQuantityVisible)
		{
			// True only for a fertilizer-category supply with a non-empty id while the fertilizer
			// quantity tab is shown.
			if (!GuidHelper.IsNullOrEmpty(supplyId) && lookupSupply != null && lookupSupply.SupplyCategory == SupplyCategories.Fertilizer && isFertilizerQuantityVisible == 1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Verifie que l'intrant de saisie est de type déchet R10 ou est de type boue d'épuration.
		/// </summary>
		/// <param name="supplyKindIds">La collection des type d' intrants de saisie.</param>
		/// <param name="isFertilizerQuantityVisible">Booléen permettant d'indiquer la visibilité de l'onget dans l'ihm.</param>
		/// <returns>Retourne true, si les critères de valeurs sont remplis.</returns>
		public static bool IsR10WasteOrIsSludgeApplicationInputing(HashSet<int> supplyKindIds, short isFertilizerQuantityVisible)
		{
			// A null set or a hidden fertilizer tab always gives false.
			if (supplyKindIds != null && isFertilizerQuantityVisible == 1)
			{
				foreach (var supplyKindId in supplyKindIds)
				{
					// Manure, sludge and compost count as organic kinds here; the list is rebuilt
					// on every iteration.
					if (GetOrganicSupplyKinds().Contains(supplyKindId))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Retourne Collection des Id des différents types d'intrants Organiques.
		/// </summary>
		/// <returns> List d'id de Supply</returns>
		public static List<int> GetOrganicSupplyKinds()
		{
			return new List<int>()
			{
				int.Parse(EnumHelper.GetDataValue(SupplyKinds.SpreadableManure)),
				int.Parse(EnumHelper.GetDataValue(SupplyKinds.EpurationSludge)),
				int.Parse(EnumHelper.GetDataValue(SupplyKinds.Compost))
			};
		}

		/// <summary>
		/// Méthode permettant de déterminer si l'opération est de type semis.
		/// </summary>
		/// <param name="operationKindId">L'id du type d'opération.</param>
		/// <param name="nationalId">Id national de l'opération.</param>
		/// <returns>Booléen de type de semis.</returns>
		public static bool IsSowingOperation(int operationKindId, Guid? nationalId)
		{
			bool itIsSowingOperation = false;

			// && binds tighter than ||, so either the sowing national id or the sowing operation
			// kind is enough.
			if (nationalId.HasValue && GuidHelper.IsEqual(nationalId, new Guid(SowingNationalOperationId)) ||
				operationKindId == Convert.ToInt32(OperationKinds.Sowing.StringValueOf()))
			{
				return true;
			}

			return itIsSowingOperation;
		}

		/// <summary>
		/// Méthode permettant de déterminer si la talble des botaniques contient du riz via son code.
		/// </summary>
		/// <param name="botanicalSpeciesIds"> collection.</param>
		/// <returns>Booléen de type riz.</returns>
		public static bool ContainsRiceBotanicalSpecies(IEnumerable<int> botanicalSpeciesIds)
		{
			bool contains = false;
			if (botanicalSpeciesIds.Contains(149) || botanicalSpeciesIds.Contains(253))
			{
				return true;
			}

			return contains;
		}

		/// <summary>
		/// Méthode permettant de déterminer si l'opération est de type Traitement.
		/// </summary>
		/// <param name="operationKindId">L'id du type d'opération.</param>
		/// <returns>Booléen de type Traitement.</returns>
		public static bool IsTreatmentOperation(int operationKindId)
		{
			if (operationKindId == Convert.ToInt32(OperationKinds.Treatment.StringValueOf()))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Méthode permettant de déterminer si on affiche la date de remplissage et la durée du temps de séchage
		/// </summary>
		/// <param name="operationKindId">L'id du type d'opération.</param>
		/// <param name="nationalId">L'id du national.</param>
		/// <returns>Booléen d'affichage de la date de séchage.</returns>
		public static bool NeedsDryingDate(int operationKindId, Guid? nationalId)
		{
			if (IsTreatmentOperation(operationKindId))
			{
				// A treatment without a national id needs the drying date; only the listed
				// national operations skip it.
				if (!nationalId.HasValue || !GetNoDryingDateTreatmentNationalOperationIds().Contains(nationalId.Value))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Liste des operations nationals au format Guid ne devant pas avoir la date de séchage.
		/// </summary>
		/// <returns>Liste d'id.</returns>
		private static List<Guid> GetNoDryingDateTreatmentNationalOperationIds()
		{
			return new List<Guid>()
			{
				new Guid("DDFDB830-0B7A-4105-B6F1-BFFCD5157707"),
				new Guid("C8D73C4C-0194-4D60-B929-10535FF77FF0"),
				new Guid(SowingNationalOperationId)
			};
		}

		/// <summary>
		/// Méthode permettant de déterminer si les controles pour la saisie de l'info traitement est nécessaire.
		/// </summary>
		/// <param name="operationNationalId">L'id du national.</param>
		/// <returns>Booléen de nécessité de l'info traitement.</returns>
		public static bool NeedsTreatmentInfo(Guid? operationNationalId)
		{
			if (operationNationalId.HasValue && GuidHelper.IsEqual(operationNationalId, new Guid(SowingNationalOperationId)))
			{
				return true;
			}

			return false;
		}

		public static bool IsSiexIdPossible(Lanlavik.PV.Common.Action.Action action)
		{
			// Only a realized action with a non-empty Id gets a SIEX identifier.
			if (!GuidHelper.IsNullOrEmpty(action?.Id) 
				&& action != null && action.ActionDescription?.ActionStatusId == ActionStatuses.Realized.ConvertToShort())
			{
				return true;
			}

			return false;
		}

		public static void ApplySiexIdTest(ActionCollection actions, LookupSupplyCollection lookupSupplies)
		{
			if(actions?.Count > 0)
			{
				foreach (var action in actions)
				{
					if (IsSiexIdPossible(action))
					{
						var siexId = new StringBuilder();

						// The first line is the identifier converted from the action Id; then one
						// line per supply as "name : id", where a supply without a lookup leaves
						// the name blank.
						siexId.AppendLine(IdGenerator.Convert(action.Id).ToString());

						if(action.ActionSupplies !=null)
						{

							//Les actions supply
							foreach (var actionSupply in (action.ActionSupplies))
							{

								//Les lookups supplies
								var lookupSupply = lookupSupplies?.FirstOrDefault(item => GuidHelper.IsEqual(item.Id, actionSupply.ProdFactId));

								siexId.AppendLine( $"{lookupSupply?.Name} : {IdGenerator.Convert(action.Id, actionSupply.ProdFactId)}");

							}
						}

						if (action.ActionDescription != null)
						{
							// The generated text replaces the comment of a qualifying action, and
							// the comment of any other action is cleared.
							action.ActionDescription.Comment = siexId.ToString();
						}
					}
					else if (action.ActionDescription != null)
					{ 
						action.ActionDescription.Comment = null;
					}
				}
			}

		}
	}
}
