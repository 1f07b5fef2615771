using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common.Mileos;

namespace Lanlavik.PV.Engine.Mileos
{
    /// <summary>
    /// The rows of the table type PV.MileosTechnicianTableType: the Mileos technicians as the Mileos DAL merges them
    /// into PV.MileosTechnician (keyed by InternalId in the domain given).
    /// </summary>
    public static class MileosTechnicianDataTable
    {
        /// <summary>An empty table with the columns of the table type, in its order.</summary>
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("Id", typeof(Guid));
                tbl.Columns.Add("InternalId", typeof(int));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("Lastname", typeof(string));
                tbl.Columns.Add("Firstname", typeof(string));
                tbl.Columns.Add("Society", typeof(string));
                tbl.Columns.Add("Kind", typeof(string));
                tbl.Columns.Add("IsVisible", typeof(bool));
                tbl.Columns.Add("UpdatedUTCDate", typeof(DateTime));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>Adds a row per technician; one with no id yet gets a new one (the id a new row is inserted with).</summary>
        public static void Insert(DataTable tbl, int domainId, List<MileosTechnician> technicians)
        {
            if (technicians == null)
                return;

            foreach (MileosTechnician technician in technicians)
            {
                DataRow dr = tbl.NewRow();
                dr["Id"] = technician.Id == Guid.Empty ? Guid.NewGuid() : technician.Id;
                dr["InternalId"] = technician.InternalId;
                dr["DomainId"] = domainId;
                dr["Lastname"] = (object)technician.Lastname ?? DBNull.Value;
                dr["Firstname"] = (object)technician.Firstname ?? DBNull.Value;
                dr["Society"] = (object)technician.Society ?? DBNull.Value;
                dr["Kind"] = (object)technician.Kind ?? DBNull.Value;
                dr["IsVisible"] = technician.IsVisible;
                dr["UpdatedUTCDate"] = technician.UpdatedUTCDate;
                tbl.Rows.Add(dr);
            }
        }
    }
}
