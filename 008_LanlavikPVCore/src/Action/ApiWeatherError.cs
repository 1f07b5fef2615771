using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Réponse en erreur du service météo : un message et le détail des erreurs (code et message de chacune).
	/// </summary>
	public class ApiWeatherError
	{
		/// <summary>Message général de l'erreur.</summary>
		[JsonPropertyName("message")]
		public string Message { get; set; }

		/// <summary>Les erreurs détaillées.</summary>
		[JsonPropertyName("errors")]
		public List<ApiWeatherErrorItem> Errors { get; set; }
	}

	/// <summary>
	/// Une erreur détaillée du service météo.
	/// </summary>
	public class ApiWeatherErrorItem
	{
		/// <summary>Code de l'erreur (INVALID_DATETIME_FUTURE pour une date à venir).</summary>
		[JsonPropertyName("code")]
		public string Code { get; set; }

		/// <summary>Message de l'erreur.</summary>
		[JsonPropertyName("message")]
		public string Message { get; set; }
	}
}
