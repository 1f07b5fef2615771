/*
 * Builds the readable text of a synchronization message about an Action. GetSyncMessage looks up
 * the farm group and, if requested, the operation through cached lookup services on the given
 * connection. It formats a resource string chosen by MessageId with those names and the action's
 * starting date. When ActionParts flags are set, it appends " --> " and a comma-separated list of
 * resource texts, one per deleted part. SyncActionMessageParameters drives both choices: whether
 * the operation name is included and which parts are listed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Third;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Service de règle servant de service parent aux services de règles synchronisant les données concernant les actions.
	/// </summary>
	/// <remarks>
	/// creation : 23/05/2013
	/// </remarks>
	public class SyncActionRuleService : SyncRuleService<Common.Action.Action, SyncActionMessageParameters>
	{
		/// <summary>
		/// Retourne un message de synchronisation.
		/// </summary>
		/// <param name="entity">L'objet concerné par les modifications.</param>
		/// <param name="syncMessageParameters">Les paramètres pour constituer le message en question.</param>
		/// <param name="connect">La connection permetant d'accèder à la base de donnée.</param>
		/// <param name="businessResult">L'objet contenant les messages d'erreur</param>
		/// <returns>Le message à utiliser pour la synchronisation</returns>
		/// <remarks>
		/// creation : 23/05/2013
		/// </remarks>
		protected override string GetSyncMessage(Common.Action.Action entity, SyncActionMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
		{
			// The arguments are checked before any lookup or resource access, because entity and
			// both parameter members are dereferenced below.
			ParameterHelper.CheckNullParameter(entity, "entity");
			ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
			ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

			string operationName = null;
			string syncMessage = null;

			// The farm group is loaded in both branches because its name is the first format
			// argument. It may come back null, which is why the calls below use farmGroup?.Name,
			// and string.Format renders a null argument as empty text.
			LookupFarmGroup farmGroup = LoadThirdService.GetFarmGroup(entity.ActionDescription.FarmGroupId, this.GetLookupCache<LookupFarmGroup>(), connect, businessResult);
			
			// Récupération du message depuis les ressources
			string resource = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
			
			// Recupération du nom de l'opération si nécessaire
			if (syncMessageParameters.IsOperationShowing)
			{
				// The operation lookup is only done when the message needs the operation name,
				// which avoids a lookup otherwise.
				LookupOperation lookupOperation = LoadListService.GetOperation(entity.ActionDescription.OperationId, this.GetLookupCache<LookupOperation>(), connect, businessResult);

				// If the operation is not found, operationName stays null and appears as empty
				// text in the message.
				if (lookupOperation != null)
				{
					operationName = lookupOperation.Name;
				}

				// Here the arguments are {0} farm group name, {1} start date as a short date in
				// the current culture, and {2} operation name. StartingDate must have a value,
				// since reading Value on an empty nullable throws InvalidOperationException.
				syncMessage = string.Format(CultureInfo.CurrentCulture, resource, farmGroup?.Name, entity.ActionDescription.StartingDate.Value.ToShortDateString(), operationName);
			}
			else
			{
				// Only two arguments are passed, so the resource for this MessageId may reference
				// only {0} and {1}; a {2} would make string.Format throw FormatException.
				syncMessage = string.Format(CultureInfo.CurrentCulture, resource, farmGroup?.Name, entity.ActionDescription.StartingDate.Value.ToShortDateString());
			}

			// Ajout du ou des détail(s) (ActionPart)
			if (syncMessageParameters.ActionParts != ActionParts.None)
			{
				// The separator is appended before any flag is tested, so it remains even if none
				// of the tested flags turn out to be set.
				syncMessage += " --> ";

				List<string> subMessages = new List<string>();

				// Each flag is tested with a bit mask, so several parts can be listed together,
				// always in the fixed order of these checks. For example, Operation combined with
				// Supply yields "text --> deleted-operation text, deleted-supply text".
				if ((syncMessageParameters.ActionParts & ActionParts.Operation) == ActionParts.Operation)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedOperationSyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.Motivation) == ActionParts.Motivation)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedMotivationSyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.BurryingMode) == ActionParts.BurryingMode)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedBurryingModeSyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.BurryingDelay) == ActionParts.BurryingDelay)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedBurryingDelaySyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.Supply) == ActionParts.Supply)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedSupplySyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.Affectation) == ActionParts.Affectation)
				{
					// The Affectation flag maps to the deleted-third resource key.
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedThirdSyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.Equipments) == ActionParts.Equipments)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedEquipmentSyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.Cultivations) == ActionParts.Cultivations)
				{
					// The Cultivations flag maps to the deleted-harvest resource key.
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedHarvestSyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.HarvestYears) == ActionParts.HarvestYears)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedHarvestYearSyncMessage"));
				}
				
				if ((syncMessageParameters.ActionParts & ActionParts.DeliveryThirds) == ActionParts.DeliveryThirds)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedDeliveryThirdSyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.HarvestUnits) == ActionParts.HarvestUnits)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedHarvestUnitSyncMessage"));
				}

				if ((syncMessageParameters.ActionParts & ActionParts.Characteristics) == ActionParts.Characteristics)
				{
					subMessages.Add(ApplicationResources.Instance.GetString("Core.Action.Message.DeletedCharacteristicSyncMessage"));
				}

				// The join runs only when at least one part text was collected.
				if (subMessages.Any())
				{
					syncMessage += String.Join(", ", subMessages.ToArray());
				}
			}

			// This returns the formatted header, plus the separator and part list when ActionParts
			// was not None.
			return syncMessage;
		}
	}
}
