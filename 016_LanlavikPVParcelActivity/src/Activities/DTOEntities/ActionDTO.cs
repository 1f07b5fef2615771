using Lanlavik.PV.ParcelActivity.Activities.Enums;

using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities
{
	/// <summary>
	/// Equality compares every property by value, but the two collections compare by reference. Two
	/// actions with identical supplies held in distinct collections are therefore not equal.
	/// </summary>
	public sealed record ActionDTO
	{
		/// <summary>
		/// Identifiant technique
		/// </summary>
		public Guid Id { get; init; }
		/// <summary>
		/// id efficacité saisi
		/// </summary>
		public int? EfficiencyId { get; init; }
		/// <summary>
		/// GUID de la ressource groupe parcelle discriminant : null dans notre cas
		/// </summary>
		public Guid? FarmGroupId { get; init; }
		/// <summary>
		/// <inheritdoc cref="ActionStatuses"/>
		/// </summary>
		public ActionStatuses ActionStatusId { get; init; }
		/// <summary>
		/// Identifiant technique du motif de l'exécution
		/// </summary>
		public Guid? MotivationId { get; init; }
		/// <summary>
		/// Identifiant technique du domaine auquel l'action appartient
		/// </summary>
		public int DomainId { get; init; }
		/// <summary>
		/// GUID de l'année de campagne dans WebShell
		/// </summary>
		public Guid HarvestYearId { get; init; }
		/// <summary>
		/// Lien vers une opération de l'action
		/// </summary>
		public Guid OperationId { get; init; }
		/// <summary>
		/// Position de l'action dans une activité
		/// </summary>
		public int ActionOrder { get; init; }
		/// <summary>
		/// Numéro de jour de l'action toujours exprimé par rapport à la date de début de la campagne année campagne
		/// </summary>
		public DateTime? StartingDate { get; init; }
		/// <summary>
		/// Date de fin toujours exprimée par rapport à la date de début de la campagne de l'année campagne
		/// </summary>
		public DateTime? EndingDate { get; init; }
		/// <summary>
		/// Durée de l'action
		/// </summary>
		public int? Duration { get; init; }
		/// <summary>
		/// Commentaires
		/// </summary>
		public string? Comment { get; init; }
		/// <summary>
		/// Texte libre associé au motif de l'exécution
		/// </summary>
		public string? MotivationComment { get; init; }
		/// <summary>
		/// Enrobage de l'insectide
		/// </summary>
		public decimal? DrenchVolume { get; init; }
		/// <summary>
		///  Mode d'enfouissement
		/// </summary>
		public Guid? BurryingModeId { get; init; }
		/// <summary>
		/// Délai d'enfouissement
		/// </summary>
		public Guid? BurryingDelayId { get; init; }
		/// <summary>
		/// Visibilité terminal
		/// </summary>
		public short? IsVisible { get; init; }
		/// <summary>
		/// Référencement de la recommandation à l'origine de l'activité 
		/// </summary>
		public Guid? AdviceId { get; init; }
		/// <summary>
		/// heure début d'intervention en minutes
		/// </summary>
		public int? StartTime { get; init; }
		/// <summary>
		/// heure fin d'intervention en minutes
		/// </summary>
		public int? FinishTime { get; init; }
		/// <summary>
		/// Indique si l'action est due aux transferts de temps de de Isaprecoc
		/// </summary>
		public bool IsBellatroPreco { get; init; }
		/// <summary>
		/// Date UTC de dernière modification
		/// </summary>
		public DateTime? LastModificationUTCDate { get; init; }
		/// <summary>
		/// Conseiller lié au dégradé
		/// </summary>
		public Guid? AgronomistThirdId { get; init; }
		/// <summary>
		/// Justification de l'utilisation du dégradé agronomique
		/// </summary>
		public string? AgronomicJustification { get; init; }
		/// <summary>
		/// Date Utc de dernière modification par un utilisateur
		/// </summary>
		public DateTime? LastUserModificationUTCDate { get; init; }
		/// <summary>
		/// Identifiant de l'utilisateur qui a effectué la derniere modification
		/// </summary>
		public Guid? LastUserModificationUserId { get; init; }
		/// <summary>
		/// Identifiant de l'action qui est à l'origine de l'action courante (calcul automatique) 
		/// </summary>
		public int? ActionOriginId { get; init; }
		/// <summary>
		/// Liste des intrants décomposant une action 
		/// </summary>
		public IReadOnlyCollection<ActionSupplyDTO> ActionSupplies { get; init; }
		/// <summary>
		/// Liste des prestations de service décomposant une action
		/// </summary>
		public IReadOnlyCollection<ActionSupportDTO> ActionSupports { get; init; }
		/// <summary>
		/// Météo spécifique de l'action
		/// </summary>
		public ActionWeatherDTO? ActionWeather { get; init; }

		/// <summary>
		/// `with` expressions call this constructor in place of a generated one. Every property
		/// added to the record must also be assigned here, or copies made with `with` silently get
		/// its default value. It may be private only because the record is sealed.
		/// </summary>
		private ActionDTO(ActionDTO original)
		{
			Id = original.Id;
			EfficiencyId = original.EfficiencyId;
			FarmGroupId = original.FarmGroupId;
			ActionStatusId = original.ActionStatusId;
			MotivationId = original.MotivationId;
			DomainId = original.DomainId;
			HarvestYearId = original.HarvestYearId;
			OperationId = original.OperationId;
			ActionOrder = original.ActionOrder;
			StartingDate = original.StartingDate;
			EndingDate = original.EndingDate;
			Duration = original.Duration;
			Comment = original.Comment;
			MotivationComment = original.MotivationComment;
			DrenchVolume = original.DrenchVolume;
			BurryingModeId = original.BurryingModeId;
			BurryingDelayId = original.BurryingDelayId;
			IsVisible = original.IsVisible;
			AdviceId = original.AdviceId;
			StartTime = original.StartTime;
			FinishTime = original.FinishTime;
			IsBellatroPreco = original.IsBellatroPreco;
			LastModificationUTCDate = original.LastModificationUTCDate;
			AgronomistThirdId = original.AgronomistThirdId;
			AgronomicJustification = original.AgronomicJustification;
			LastUserModificationUTCDate = original.LastUserModificationUTCDate;
			LastUserModificationUserId = original.LastUserModificationUserId;
			ActionOriginId = original.ActionOriginId;
			// Copies share the same supply and support collection instances rather than getting
			// new ones, so both records see any change made through the underlying collection.
			ActionSupplies = original.ActionSupplies;
			ActionSupports = original.ActionSupports;
			ActionWeather = original.ActionWeather;

		}

		/// <summary>
		/// Starts both collections empty rather than null so callers can enumerate them without a
		/// null check. An object initializer can still replace them.
		/// </summary>
		public ActionDTO()
		{
			// Array.Empty returns one shared cached instance per element type. Sharing it is
			// harmless because an empty array cannot change.
			ActionSupplies = Array.Empty<ActionSupplyDTO>();
			ActionSupports = Array.Empty<ActionSupportDTO>();
		}
	}
}
