namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Relevé météo d'une parcelle tel que le renvoie le service météo (Meteus, Sencrop) : l'identifiant de la demande et
	/// les mesures, chacune en texte au séparateur décimal point.
	/// </summary>
	public class WSMeteusWeatherJson
	{
		/// <summary>Identifiant de la demande (l'action) auquel le relevé répond.</summary>
		public string Id { get; set; }

		/// <summary>Hygrométrie.</summary>
		public WSMeteusWeatherValueJson U { get; set; }

		/// <summary>Température.</summary>
		public WSMeteusWeatherValueJson T { get; set; }

		/// <summary>Précipitations (cumul sur trois jours dans <see cref="WSMeteusWeatherRainJson.Sum"/>).</summary>
		public WSMeteusWeatherRainJson R { get; set; }

		/// <summary>Direction du vent.</summary>
		public WSMeteusWeatherValueJson GIX { get; set; }

		/// <summary>Vitesse du vent.</summary>
		public WSMeteusWeatherValueJson VT { get; set; }
	}

	/// <summary>
	/// Une mesure d'un relevé météo.
	/// </summary>
	public class WSMeteusWeatherValueJson
	{
		/// <summary>Valeur de la mesure, en texte.</summary>
		public string Value { get; set; }
	}

	/// <summary>
	/// Les précipitations d'un relevé météo.
	/// </summary>
	public class WSMeteusWeatherRainJson : WSMeteusWeatherValueJson
	{
		/// <summary>Cumul des précipitations sur trois jours.</summary>
		public WSMeteusWeatherValueJson Sum { get; set; }
	}
}
