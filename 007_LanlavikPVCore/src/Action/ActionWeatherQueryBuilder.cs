namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Constructeur de requête pour les climats
    /// </summary>
    public class ActionWeatherQueryBuilder : ActionDependencyQueryBuilder
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ActionWeatherQueryBuilder()
        {
            // Names the table that the shared dependency query reads weather rows from.
            TableName = "PV.ActionWeather";
        }
    }
}
