/*
 * Plain data holder for a crop entry: a label, a code and a grouping field as text, three integer
 * fields and a decimal surface, with no behaviour.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.DataAccess
{
    public class OFAGCrop
    {
        public string Libelle { get; set; }
        public string Code { get; set; }
        public string PosteRgpt { get; set; }
        public int Categorie { get; set; }
        public int Speciale { get; set; }
        public int Etoile { get; set; }
        public decimal Surface { get; set; }
    }
}
