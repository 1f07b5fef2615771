/*
 * Carries SQL request pieces (query text, FROM text and label, WHERE text and parameters) as plain
 * settable properties, with no logic.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map
{
    internal class LoadingRequestParams
    {
        public String LoadMapObjectsQuery { get; set; }
        public String FromRequest { get; set; }
        public String FromRequestLabel { get; set; }
        public String WhereRequest { get; set; }
        /// <summary>
        /// Starts null, so a list must be assigned before parameters are added.
        /// </summary>
        public List<SqlParameter> SqlParams { get; set; }

    }
}
