/*
 * Builds an in-memory DataTable shaped like an unsubscription element and fills it one row per
 * element. Create must be called first to get the seven-column schema, then Insert adds rows that
 * all share the domain and unsubscription date passed in. Column names used in Insert must match
 * those defined in Create exactly.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Core.Import
{
    [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
    [SuppressMessage("Microsoft.Security", "CA5122:P/Invoke"), SuppressMessage("Microsoft.Security", "CA5122:P/Invoke")]
    [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
    [SuppressMessage("Microsoft.Security", "CA5122:P/Invoke")]
    public static class IEUnsubscriptionElementDataTable
    {
        /// <summary>
        /// Create the Table structure
        /// </summary>
        /// <returns>Table of IEUnsubscriptionElement type</returns>
        public static DataTable Create()
        {
            DataTable table = new DataTable();
            // If adding a column throws, the half-built table is disposed before rethrowing; on
            // success the caller owns the table and must dispose it.
            try
            {
                // The invariant culture keeps the table's comparisons and formatting independent
                // of the server's culture.
                table.Locale = CultureInfo.InvariantCulture;
                table.Columns.Add("IdElement", typeof(Guid));
                table.Columns.Add("UnsubscriptionDate", typeof(DateTime));
                table.Columns.Add("SubscriptionCode", typeof(String));
                table.Columns.Add("DomainId", typeof(Int32));
                table.Columns.Add("HarvestYearId", typeof(Guid));
                table.Columns.Add("ConceptId", typeof(Int32));
                table.Columns.Add("FarmId", typeof(Guid));
            }catch
            {
                table.Dispose();
                throw;
            }
            
            return table;
        }     
        
        /// <summary>
        /// Insert IEUnsubscriptionElement in DataTable Structure
        /// </summary>
        /// <param name="table"> DataTable IEUnsubscriptionElement structure</param>
        /// <param name="domainId">DomainId</param> 
        /// <param name="element"> IEUnsubscriptionElement element</param>  
        /// <param name="unsubscriptionDate"> Unsubscritpion date</param>    
        public static void Insert(DataTable table, Int32 domainId, IEUnsubscriptionElement element, DateTime unsubscriptionDate)
        {
	        // NewRow gives a row with the table's schema that stays detached until Rows.Add.
	        DataRow row = table.NewRow();
            row["IdElement"] = element.ElementId;
            row["UnsubscriptionDate"] = unsubscriptionDate;
            row["SubscriptionCode"] = element.SubscriptionCode;
            row["DomainId"] = domainId;
            row["HarvestYearId"] = element.HarvestYearId;
            // The Concept enum is stored as its Int32 value to fit the ConceptId column type.
            row["ConceptId"] = (Int32)element.Concept;
            row["FarmId"] = element.FarmId;

            table.Rows.Add(row);
        }
    }   
}
