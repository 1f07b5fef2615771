using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map.Loading
{
    /// <summary>The SQL of a map object load: the query of the objects, its parameters, and the FROM and WHERE parts the label and aspect queries reuse.</summary>
    public class LoadingRequestParams
    {
        public string LoadMapObjectsQuery { get; set; }

        public List<SqlParameter> SqlParams { get; set; } = new List<SqlParameter>();

        public string FromRequest { get; set; }

        /// <summary>FROM part of the label query (usually the same as FromRequest).</summary>
        public string FromRequestLabel { get; set; }

        public string WhereRequest { get; set; }
    }
}
