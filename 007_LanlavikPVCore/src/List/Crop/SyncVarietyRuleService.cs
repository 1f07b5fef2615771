/*
 * Builds the display message for a synchronized variety by loading the variety's botanical
 * species, prefixing its name to the variety name when present, and formatting the resource string
 * chosen by the message id with that label.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using System;
using System.Globalization;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	/// Service de règle de synchronisation de varité.
	/// </summary>
	public class SyncVarietyRuleService : SyncRuleService<Variety, SyncVarietyMessageParameters>
	{
		/// <summary>
		/// Retourne le message de synchronisation d'un élément.
		/// </summary>
		/// <param name="entity">entité.</param>
		/// <param name="syncMessageParameters">Paramètres du message.</param>
		/// <param name="connect">Connexion.</param>
		/// <param name="businessResult">Résultat de l'opération.</param>
		/// <returns>Message.</returns>
		/// <exception cref="Exception">Message d'erreur.</exception>
		protected override string GetSyncMessage(Variety entity, SyncVarietyMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(entity, "variety");

			ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");

			// The message id is checked because it selects the resource string used at the end.
			ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

			// Stays empty when no species is found, so the label falls back to the variety name
			// alone.
			string varietyName = string.Empty;

			BotanicalSpecies botanicalSpecies = null;

			LoadListService loadListService = new LoadListService();

			// Only the species name is read here, so simple and basic properties are requested and
			// the out value is discarded.
			botanicalSpecies = loadListService.LoadBotanicalSpeciesFromBotanicalSpeciesId(new BotanicalSpeciesFilter
			{
				BotanicalSpeciesId = entity.BotanicalSpeciesId,
				FilterInfoLevels = FilterInfoLevels.Simple | FilterInfoLevels.BasicProperties
			}, connect, out _);
			if (botanicalSpecies != null)
			{
				varietyName = botanicalSpecies.Name;
			}

			object[] parameters;

			// With species "Malus" and variety "Gala" the label is "Malus - Gala"; a species with
			// an empty name gives just "Gala".
			if (!string.IsNullOrEmpty(varietyName))
			{
				parameters = new object[] { varietyName + " - " + entity.Name };
			}
			else
			{
				parameters = new object[] { entity.Name };
			}

			// The label is passed as the only format argument, formatted with the current culture.
			return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), parameters);
		}
	}
}
