/*
 * Fills the ActionWeather of already loaded actions from the PV.ActionWeather table. Load sets the
 * action ids, columns and sort order on a query builder, builds the SQL and runs it in a data
 * access session tied to the caller's connection and BusinessResult. It then passes the rows to
 * Read. Read copies each row's climate values onto its action and converts the wind speed through
 * UnitConversions when that dictionary has been set. The session is completed only while Br is
 * still a success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// DAL pour charger les paramètres climatiques
    /// </summary>
    public class ActionWeatherDalLoader
    {
        private readonly ActionWeatherQueryBuilder _queryBuilder;

        /// <summary>
        /// Connexion
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// BusinessResult
        /// </summary>
        public BusinessResult Br { get; private set; }

        /// <summary>
        /// Unités de conversion des paramètres climatiques
        /// </summary>
        public Dictionary<Guid, decimal> UnitConversions { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connect">Connexion du manager d appelant</param>
        /// <param name="br">BusinessResult du manager d appelant</param>
        public ActionWeatherDalLoader(ConnectBase connect, BusinessResult br)
        {
            _queryBuilder = new ActionWeatherQueryBuilder();
            Connect = connect;
            Br = br;
        }

        /// <summary>
        /// Lit le résultat de la requete SQL
        /// </summary>
        /// <param name="actions">interventions remplies</param>
        /// <param name="reader">resultat de la requete SQL</param>
        private void Read(Dictionary<Guid, Common.Action.Action> actions, DataAccessReaderResult reader)
        {
            Common.Action.Action action = null;
            // A separate result used only for the unit system lookup below; it is not merged into
            // Br.
            var br = new BusinessResult();

            // Resolved once per call, before the loop, so every row uses the same wind speed unit.
            UnitSystemKind unitSystem = FunctionManagerServerHelper.GetSolutionUnitSystemKind(new FunctionManager(), br);
            // Chooses the wind speed unit id from the unit system: one id for Imperial and the
            // other for any other kind.
            Guid windSpeedUnitId = new(
                unitSystem == UnitSystemKind.Imperial
                ? "AA107A80-F69E-4A87-8F37-943224F31DB2"
                : "F442700B-0E12-40A7-84CB-BC2EA4D2E6CC"
                );

            //Chargement des 'Actions'
            while (reader.Read())
            {
                // Rows are matched to actions by ActionId; an id absent from actions makes the
                // indexer throw KeyNotFoundException.
                action = actions[reader.GetGuidValue("ActionId")];

                // An existing ActionWeather is overwritten rather than replaced, so if an action
                // has several rows, the last row's values remain.
                action.ActionWeather ??= new ActionWeather();
                // Nullable reads keep missing measurements as null instead of turning them into
                // zero.
                action.ActionWeather.Hygrometry = reader.GetNullableValue<decimal>("Hygrometry");
                action.ActionWeather.Id = reader.GetGuidValue("WeatherId");
                action.ActionWeather.Temperature = reader.GetNullableValue<decimal>("Temperature");
                action.ActionWeather.ThreeDaysPrecipitation = reader.GetNullableValue<decimal>("ThreeDaysPrecipitation");
                action.ActionWeather.WeatherKindId = reader.GetNullableValue<int>("WeatherKindId");
                action.ActionWeather.WindDirection = reader.GetNullableValue<decimal>("WindDirection");

                // The value read is passed to ConvertFromReferenceUnit with the chosen unit id
                // only when UnitConversions is set; otherwise it is stored as read.
                decimal? windSpeed = reader.GetNullableValue<decimal>("WindSpeed");
                if (UnitConversions != null)
                {
                    windSpeed = CommonUnitRuleDalService.ConvertFromReferenceUnit(windSpeedUnitId, windSpeed, UnitConversions);
                }
                action.ActionWeather.WindSpeed = windSpeed;
            }
        }

        /// <summary>
        /// Renseigne les différents champs de la requête
        /// </summary>
        private void SetQueriedFields()
        {
            string[] fields =
            [
                "PV.ActionWeather.ActionId",
                "PV.ActionWeather.Hygrometry",
                "PV.ActionWeather.WeatherId",
                "PV.ActionWeather.Temperature",
                "PV.ActionWeather.ThreeDaysPrecipitation",
                "PV.ActionWeather.WeatherKindId",
                "PV.ActionWeather.WindDirection",
                "PV.ActionWeather.WindSpeed"
            ];

            _queryBuilder.Fields.Add(fields);
        }

        /// <summary>
        /// Charge les paramètres climatiques des interventions
        /// </summary>
        public void Load(Dictionary<Guid, Common.Action.Action> actions)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, Br))
            {
                // The query is filtered to the dictionary's keys, matching the lookups done in
                // Read.
                _queryBuilder.ActionIds = [.. actions.Keys];
                SetQueriedFields();

                // Sorted by action, so the rows of one action are read together.
                _queryBuilder.SortingFields.Set("PV.ActionWeather.ActionId");
                _queryBuilder.Build();

                using (var command = session.CreateSqlCommand(_queryBuilder.Query.ToString()))
                {
                    foreach (SqlParameter parameter in _queryBuilder.Params)
                    {
                        command.Parameters.Add(parameter);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        Read(actions, reader);
                    }
                }

                // Complete runs only on success; otherwise the session is disposed without
                // completing.
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
