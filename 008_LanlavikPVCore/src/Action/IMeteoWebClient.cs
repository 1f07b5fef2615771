using System.Collections.Generic;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Client de récupération des données météo
	/// </summary>
	public interface IMeteoWebClient
	{
		/// <summary>
		/// Returns weather rows in a BusinessResult. Parameters are passed as untyped objects.
		/// </summary>
		Lanlavik.Data.BusinessResult<List<ActionWeather>> GetWeatherData(List<object> wSMeteoWeatherParameters);
	}
}
