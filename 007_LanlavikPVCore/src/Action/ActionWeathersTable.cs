/*
 * Builds and fills the structured-parameter table of weather readings attached to actions. Create
 * defines nine columns, and Insert adds one row per ActionWeathersData, writing the identifiers
 * directly and turning each unset measurement into DBNull.Value.
 */
using System.Data;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Encapsule la table Weather
    /// Elle peut être affectée en tant que paramètre SQL
    /// avec un type SqlDbType.Structured.
    /// </summary>
    public static class ActionWeathersTable
    {
        ///<summary>
        /// Crée une Weather
        ///</summary>
        ///<returns>Une DataTable valide.</returns>
        public static DataTable Create()
        {
            // Disposed before rethrowing if a column cannot be added, so no partial table is
            // returned.
            var table = new DataTable();
            try
            {
                table.Locale = System.Globalization.CultureInfo.InvariantCulture;
                table.Columns.Add("DomainId", typeof(int));
                // Guid is namespace-qualified because this file imports only System.Data.
                table.Columns.Add("WeatherId", typeof(System.Guid));
                table.Columns.Add("WeatherKindId", typeof(int));
                table.Columns.Add("ActionId", typeof(System.Guid));
                table.Columns.Add("Temperature", typeof(decimal));
                table.Columns.Add("Hygrometry", typeof(decimal));
                table.Columns.Add("ThreeDaysPrecipitation", typeof(decimal));
                table.Columns.Add("WindSpeed", typeof(decimal));
                table.Columns.Add("WindDirection", typeof(decimal));
            }
            catch
            {
                table.Dispose();
                throw;
            }
            return table;
        }

        /// <summary>
        /// tbl must come from Create. Each nullable field is tested on its own, so a missing
        /// measurement empties only its own column: with Temperature 12.5 and WindSpeed null, the
        /// row holds 12.5 and DBNull.Value.
        /// </summary>
        public static void Insert(DataTable tbl, ActionWeathersData data)
        {
            var patRow = tbl.NewRow();
            patRow["DomainId"] = data.DomainId;
            patRow["ActionId"] = data.ActionId;
            // A present value is stored; an absent one is written as DBNull.Value so the column
            // reads as SQL NULL. The five measurements below follow the same pattern.
            if (data.Hygrometry.HasValue)
            {
                patRow["Hygrometry"] = data.Hygrometry;
            }
            else
            {
                patRow["Hygrometry"] = System.DBNull.Value;
            }
            patRow["WeatherId"] = data.WeatherId;
            if (data.Temperature.HasValue)
            {
                patRow["Temperature"] = data.Temperature;
            }
            else
            {
                patRow["Temperature"] = System.DBNull.Value;
            }
            if (data.ThreeDaysPrecipitation.HasValue)
            {
                patRow["ThreeDaysPrecipitation"] = data.ThreeDaysPrecipitation;
            }
            else
            {
                patRow["ThreeDaysPrecipitation"] = System.DBNull.Value;
            }
            if (data.WeatherKindId.HasValue)
            {
                patRow["WeatherKindId"] = data.WeatherKindId;
            }
            else
            {
                patRow["WeatherKindId"] = System.DBNull.Value;
            }
            if (data.WindDirection.HasValue)
            {
                patRow["WindDirection"] = data.WindDirection;
            }
            else
            {
                patRow["WindDirection"] = System.DBNull.Value;
            }
            if (data.WindSpeed.HasValue)
            {
                patRow["WindSpeed"] = data.WindSpeed;
            }
            else
            {
                patRow["WindSpeed"] = System.DBNull.Value;
            }

            // The row joins the table only here, after all nine columns are set.
            tbl.Rows.Add(patRow);
        }
    }
}
