/*
 * Loads two lookup lists, weather kinds and wind directions, for the current domain. Each method
 * runs a SELECT that joins a PV_System table to its image link table and PV.Image, reads the rows
 * into a lookup collection, and returns it inside a BusinessResult. Both work inside a
 * DataAccessSession built on the same businessResult with SqlDataExceptionHandler<object>. The
 * session is completed and Value assigned only if the result is still successful after the reader
 * is exhausted. The filters are only checked for null.
 */
using System;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.BusinessFilter;
using Base = Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using System.Data;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;


namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Serves lookup data through ILoadWeatherService; each call opens its own session, and no
    /// state is kept between calls.
    /// </summary>
    public class LoadWeatherService : ServiceBase, ILoadWeatherService
    {
        #region " load methods "

        /// <summary>
        /// Returns every weather kind of the domain with its localized name and image resource id;
        /// the inner joins drop kinds that have no image link, and a kind linked to two images
        /// appears twice.
        /// </summary>
        public BusinessResult<LookupWeatherKindCollection> LoadLookupWeatherKinds(LookupWeatherKindFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            // The Name column is built by GetResourceString from the kind's ResourceId; the WHERE
            // clause expects a parameter named @DomainId, so the parameter added below must carry
            // that name.
            string sql = @"
SELECT
    PV_System.WeatherKind.Id,
    " + SqlQueryService.GetResourceString("PV_System.WeatherKind.ResourceId", "Name") + @",
    PV.Image.ResourceId as ImageResourceId
FROM PV_System.WeatherKind
INNER JOIN PV.WeatherKind_Image ON (PV.WeatherKind_Image.WeatherKindId = PV_System.WeatherKind.Id
                                    AND PV.WeatherKind_Image.DomainId = PV_System.WeatherKind.DomainId)
INNER JOIN PV.Image ON (PV.WeatherKind_Image.ImageId = PV.Image.Id)
WHERE PV_System.WeatherKind.DomainId = @DomainId;";

            var businessResult = new BusinessResult<LookupWeatherKindCollection>();

            // The session receives businessResult, and the loop and final check read its
            // IsSuccess.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    var weatherKinds = new LookupWeatherKindCollection();

                    using (var reader = cmd.ExecuteReader())
                    {
                        // IsSuccess is checked before each Read, so row reading stops as soon as
                        // the result carries an error.
                        while (businessResult.IsSuccess && reader.Read())
                        {
                            LookupWeatherKind weatherKind = new LookupWeatherKind
                            {
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name"),
                                ResourceId = reader.GetStringValue("ImageResourceId")
                            };

                            weatherKinds.Add(weatherKind);
                        }
                    }

                    // Value is assigned only here, so a failed load never exposes a partly filled
                    // collection.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                        businessResult.Value = weatherKinds;
                    }

                }
            }
            return businessResult;
        }

        /// <summary>
        /// Same pattern as LoadLookupWeatherKinds, adding each direction's MinValue and MaxValue
        /// read as decimals; there is no ORDER BY, so row order is whatever the server returns.
        /// </summary>
        public BusinessResult<LookupWindDirectionCollection> LoadLookupWindDirections(LookupWindDirectionFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            string sql = @"
SELECT
    PV_System.WindDirection.Id,
    PV_System.WindDirection.MaxValue,
    PV_System.WindDirection.MinValue,
    " + SqlQueryService.GetResourceString("PV_System.WindDirection.ResourceId", "Name") + @",
    PV.Image.ResourceId as ImageResourceId
FROM PV_System.WindDirection
INNER JOIN PV.WindDirection_Image ON (PV.WindDirection_Image.WindDirectionId = PV_System.WindDirection.Id
                                        AND PV.WindDirection_Image.DomainId = PV_System.WindDirection.DomainId)
INNER JOIN PV.Image ON (PV.WindDirection_Image.ImageId = PV.Image.Id)
WHERE PV_System.WindDirection.DomainId = @DomainId;";

            var businessResult = new BusinessResult<LookupWindDirectionCollection>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    var windDirections = new LookupWindDirectionCollection();

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Same guard as for weather kinds: reading stops once the result holds an
                        // error.
                        while (businessResult.IsSuccess && reader.Read())
                        {
                            LookupWindDirection windDirection = new LookupWindDirection
                            {
                                Id = reader.GetValue<int>("Id"),
                                MaxValue = reader.GetValue<decimal>("MaxValue"),
                                MinValue = reader.GetValue<decimal>("MinValue"),
                                Name = reader.GetStringValue("Name"),
                                ResourceId = reader.GetStringValue("ImageResourceId")
                            };

                            windDirections.Add(windDirection);
                        }
                    }

                    // Completes the session before publishing the collection; on failure Value is
                    // left untouched.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                        businessResult.Value = windDirections;
                    }

                }
            }
            return businessResult;
        }

        #endregion

    }
}
