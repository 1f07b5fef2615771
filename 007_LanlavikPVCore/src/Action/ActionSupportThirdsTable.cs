using System;
using System.Data;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Encapsule la table SupportThird
    /// Elle peut être affectée en tant que paramètre SQL
    /// avec un type SqlDbType.Structured.
    /// </summary>
    public static class ActionSupportThirdsTable
    {
        ///<summary>
        /// Crée une SupportThird
        ///</summary>
        ///<returns>Une DataTable valide.</returns>
        public static DataTable Create()
        {
            var table = new DataTable();
            // The table is disposed if any column fails to be added.
            try
            {
                table.Locale = System.Globalization.CultureInfo.InvariantCulture;
                // The column order must follow the SQL table type, because structured parameters
                // are matched by position.
                table.Columns.Add("ActionId", typeof(Guid));
                table.Columns.Add("SupportId", typeof(Guid));
                table.Columns.Add("ThirdId", typeof(Guid));
                table.Columns.Add("DomainId", typeof(int));
                table.Columns.Add("Duration", typeof(decimal));
                table.Columns.Add("SupportOrder", typeof(int));
                table.Columns.Add("PieceWorkQuantity", typeof(decimal));
            }
            catch
            {
                table.Dispose();
                throw;
            }
            return table;
        }

        /// <summary>
        /// Ajoute une nouvelle <c>SupportThird</c> dans la <c>DataTable</c> pour paramétrer la SP.
        /// </summary>
        /// <param name="tbl">Un <c>DataTable</c> contenant le schéma souhaité (voir <c>Create()</c>).</param>
        /// <param name="data">Les données d'intervention d'un tiers sur une action comme du matériel</param>
        public static void Insert(DataTable tbl, ActionSupportThirdsData data)
        {
            // All values here are non-nullable, so no column of this row is ever stored as a
            // database null.
            var patRow = tbl.NewRow();
            patRow["DomainId"] = data.DomainId;
            patRow["ActionId"] = data.ActionId;
            patRow["SupportId"] = data.SupportId;
            patRow["ThirdId"] = data.ThirdId;
            patRow["Duration"] = data.Duration;
            patRow["PieceWorkQuantity"] = data.PieceWorkQuantity;
            patRow["SupportOrder"] = data.SupportOrder;

            tbl.Rows.Add(patRow);
        }
    }
}
