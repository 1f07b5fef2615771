/*
 * Supplies fixed field names for batch number lists and a SQL fragment that joins a plot's cover
 * kind codes into one comma-separated string. The fragment refers to PV.Plot.Id, so it only works
 * inside a query that has PV.Plot in scope. STUFF strips the leading comma, and the result is cut
 * to 40 characters.
 */
using System;

using System.Net.Http.Headers;
using System.Security.Principal;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {

        /// <summary>
        /// Each get returns the same literal, so the name cannot change at run time.
        /// </summary>
        static public string BatchNumberListField
        {
            get { return "PARC_APPRO_LISTE_NUMEROS_LOT"; }
        }
        /// <summary>
        /// Returns a different field name from BatchNumberListField, for item supply entries.
        /// </summary>
        static public string BatchNumberListItemSupplyEntryField
        {
            get { return "LISTE_NUMEROS_LOT"; }
        }

        /// <summary>
        /// sous-requete pour les le champ "Type de couvert"
        /// </summary>
        private const string _coverKindIdsSubQuery = " STUFF((\r\n" +
                                                     "            SELECT ',' + CAST(CK.Code AS varchar(10))\r\n" +
                                                     "            FROM PV.CuadernoPlot_CoverKind CP_CK\r\n" +
                                                     "\t\t    JOIN PV_System.CoverKind CK ON CK.Id = CP_CK.CoverKindId\r\n" +
                                                     "            WHERE CP_CK.PlotId = PV.Plot.Id\r\n" +
                                                     "            FOR XML PATH(''), TYPE).value('.', 'varchar(40)'), 1, 1, '') ";

    }
}
