/*
 * Loads leaf analyses for a set of ids and flattens them into a wide table with one row per
 * analysis, returned as a data reader. The SQL query joins each analysis to its farm group, its
 * measured data rows, their unit and an optional content class, so it yields one row per measured
 * value. LoadLeafAnalysis folds those rows into LeafAnalysisRepresentation objects keyed by
 * analysis id. Each value is routed by its data id into the matching nutrient fields after being
 * scaled by its unit's conversion factor. The objects are then written by position into a
 * DataTable whose column order must match the Rows.Add argument order. SQL errors are recorded in
 * the BusinessResult and then rethrown.
 */
#region using
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
#endregion
namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Classe chargée de charger l'historique des analyses foliaires
    /// </summary>
    public class LeafAnalysisAccessDalService
    {
        /// <summary>
        /// Chargement des analyses foliaires
        /// </summary>
        /// <param name="analysisIds">List d' analyse ID</param>
        /// <param name="businessResult">retour des warnings</param>
        /// <param name="connect">connection à la base de donnée</param>
        public static IDataReader LoadLeafAnalysis(List<Guid> analysisIds, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // The id list is validated before a connection is taken or a query is built. Duplicate
            // ids do no harm, because the query filters with IN over the table parameter, so each
            // analysis comes back once per data row and never twice per id.
            ParameterHelper.CheckNullParameter(analysisIds, "analysisIds");

            // A missing BusinessResult is replaced locally so that the SQL error handler below
            // always gets a non-null target. Warnings written into this replacement are not seen
            // by the caller, because the caller still holds the null reference.
            if (businessResult == null)
                businessResult = new BusinessResult();

            // The connection comes from DalHelper.GetConnectLocal, based on the connect argument,
            // and is used only to create the SQL command below.
            Connect localConnect = DalHelper.GetConnectLocal(connect);

            // The result table is built in memory and handed out through CreateDataReader, so the
            // caller reads a snapshot and never holds an open SQL reader. Locale is set to the
            // current culture, which governs culture-sensitive string handling inside the
            // DataTable.
            using (DataTable dt = new DataTable { Locale = CultureInfo.CurrentCulture })
            {
                // The column order defined here is a contract with the positional dt.Rows.Add call
                // further down. Inserting, removing or reordering a column means changing that
                // argument list in exactly the same place, or values land in the wrong columns or
                // fail type conversion.
                dt.Columns.Add("NOM_GROUPE_EXPLOITATION", typeof(string));
                dt.Columns.Add("DATE", typeof(DateTime));
                dt.Columns.Add("DATE_COLLECTE", typeof(DateTime));
                dt.Columns.Add("NOM", typeof(string));
                dt.Columns.Add("NUMERO", typeof(string));
                dt.Columns.Add("COMMENTAIRE", typeof(string));
                // VISIBILITE is declared as short, while the value supplied for it later is the
                // bool Visibility property, so that column's value depends on the DataTable
                // converting bool to short.
                dt.Columns.Add("VISIBILITE", typeof(short));
                // Each nutrient gets the same block of six columns, always in the same order:
                // value, unit symbol, conversion coefficient, class code, class label and class
                // id. This order differs from the order of the SELECT aliases, so the two must not
                // be matched by position.
                dt.Columns.Add("TENEUR_N", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_N", typeof(string));
                // The COEFF_CONV column holds the raw conversion factor that was applied, while
                // the TENEUR column already holds the converted value. Dividing TENEUR by
                // COEFF_CONV therefore gives back the value as stored in the database.
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_N", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_N", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_N", typeof(string));
                // The class id column is an int, matching the non-nullable int properties. A
                // nutrient that never appears for an analysis therefore shows 0 here, while its
                // value, unit and coefficient stay null.
                dt.Columns.Add("ID_CLASS_FERTILITE_N", typeof(int));
                dt.Columns.Add("TENEUR_P2O5", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_P2O5", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_P2O5", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_P2O5", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_P2O5", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_P2O5", typeof(int));
                dt.Columns.Add("TENEUR_K2O", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_K2O", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_K2O", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_K2O", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_K2O", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_K2O", typeof(int));
                dt.Columns.Add("TENEUR_CAO", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_CAO", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_CAO", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_CAO", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_CAO", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_CAO", typeof(int));
                dt.Columns.Add("TENEUR_MGO", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_MGO", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_MGO", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_MGO", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_MGO", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_MGO", typeof(int));
                dt.Columns.Add("TENEUR_SOUFRE", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_SOUFRE", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_SOUFRE", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_SOUFRE", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_SOUFRE", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_SOUFRE", typeof(int));
                dt.Columns.Add("TENEUR_ZINC", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_ZINC", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_ZINC", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_ZINC", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_ZINC", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_ZINC", typeof(int));
                dt.Columns.Add("TENEUR_MANGANESE", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_MANGANESE", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_MANGANESE", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_MANGANESE", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_MANGANESE", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_MANGANESE", typeof(int));
                dt.Columns.Add("TENEUR_CUIVRE", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_CUIVRE", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_CUIVRE", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_CUIVRE", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_CUIVRE", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_CUIVRE", typeof(int));
                dt.Columns.Add("TENEUR_FER", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_FER", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_FER", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_FER", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_FER", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_FER", typeof(int));
                dt.Columns.Add("TENEUR_BORE", typeof(decimal));
                dt.Columns.Add("UNITE_TENEUR_BORE", typeof(string));
                dt.Columns.Add("COEFF_CONV_UNITE_TENEUR_BORE", typeof(decimal));
                dt.Columns.Add("CODE_CLASSE_FERTILITE_BORE", typeof(string));
                dt.Columns.Add("LIBELLE_CLASSE_FERTILITE_BORE", typeof(string));
                dt.Columns.Add("ID_CLASS_FERTILITE_BORE", typeof(int));

                // Holds one accumulator per analysis id. The joined query returns one row per
                // measured value, and all rows of an analysis must end up in a single object,
                // which becomes a single output row.
                Dictionary<Guid, LeafAnalysisRepresentation> hashTab = new Dictionary<Guid, LeafAnalysisRepresentation>();

                try
                {
                    // Inner joins drop any analysis that has no data rows, no matching farm group
                    // or a data row whose unit is missing. The left join keeps data rows that have
                    // no content class. Every join to an analysis-owned table also matches on
                    // DomainId, so data from other domains cannot mix in. The code and label
                    // column expressions come from SqlQueryService.GetResourceString and are
                    // spliced into the text rather than written inline.
                    string selectQuery = @"
                            SELECT
                                    Analysis.Id            AS IDT_ANALYSE_SOL,
                                    FG.Name                 AS NOM_GROUPE_EXPLOITATION,
                                    Analysis.AnalysisDate  AS DATE,
                                    Analysis.CollectDate  AS DATE_COLLECTE,
                                    Analysis.Number        AS NUMERO,
                                    Analysis.Name          AS NOM,
                                    Analysis.Comment       AS COMMENTAIRE,
                                    Analysis.IsVisible     AS VISIBILITE,
                                    Analysis_Data.AnalysisDataId   AS DONNEE_ANALYSE,
                                    Analysis_Data.Value    AS VALEUR_ANALYSE,
                                    u.Conversion      AS CONVERSION,
                                    u.Symbol          AS SYMBOLE,
                                    ecc.Id          AS ID_ELEMENTCONTENTCLASS,
                                    " + SqlQueryService.GetResourceString("ecc.Code") + @" AS CODE_ELEMENTCONTENTCLASS, 
                                    " + SqlQueryService.GetResourceString("ecc.Name") + @" AS LIBELLE_ELEMENTCONTENTCLASS 
                            FROM
                                PV.LeafAnalysis AS Analysis
                                INNER JOIN PV.FarmGroup AS FG ON Analysis.DomainId = FG.DomainId AND Analysis.FarmGroupId = FG.Id
                                INNER JOIN PV.LeafAnalysis_AnalysisData AS Analysis_Data ON Analysis_Data.DomainId = Analysis.DomainId AND Analysis_Data.LeafAnalysisId = Analysis.Id
                                INNER JOIN PV.Unit u ON Analysis_Data.UnitId = u.Id
                                LEFT OUTER JOIN PV_System.ElementContentClass ecc on ecc.Id = Analysis_Data.ElementContentClassId

                            WHERE
                                Analysis.Id IN (SELECT Id FROM @AnalysisIds)
                                AND
                                Analysis.DomainId = @DomainId 
                                  ";

                    // orderBy is appended verbatim after the WHERE clause, so callers must pass a
                    // complete clause including its keyword. A null or empty string, or a lone
                    // ";", means no ordering. Ordering only affects the sequence of joined rows
                    // read below. Output rows follow the dictionary's enumeration of its values.
                    if (!StringHelper.IsNullOrEmpty(orderBy) && orderBy != ";")
                        selectQuery +=  orderBy;

                    // The command is disposed when this block ends, and the reader inside it is
                    // disposed before the command. Both are finished before the DataTable is
                    // filled from the dictionary.
                    using (SqlCommand cmd = localConnect.CreateSqlCommand(selectQuery))
                    {
                        // The domain parameter is created without arguments, so the domain filter
                        // uses whatever value SqlQueryService supplies for @DomainId. The query
                        // depends on that parameter name matching the text above.
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The id list is passed as a table-valued parameter named @AnalysisIds,
                        // which the query reads through SELECT Id FROM @AnalysisIds. The parameter
                        // name and the column name Id must stay in step with the SQL text.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AnalysisIds", analysisIds));

                        // ExecuteReader runs inside the try block, so SQL errors raised while
                        // executing or reading are caught by the SqlException handler below.
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Each iteration handles one measured value of one analysis. For
                            // example, an analysis with three data rows produces three iterations
                            // that all update the same accumulator.
                            while (reader.Read())
                            {
                                // The analysis id is read under the alias IDT_ANALYSE_SOL and
                                // serves as the dictionary key. It is not copied into any output
                                // column.
                                Guid analysisId = SqlQueryService.GetGuidFromDataReader(reader, "IDT_ANALYSE_SOL");

                                LeafAnalysisRepresentation analysisRepresentation = null;
                                // Only the first row seen for an analysis creates its accumulator
                                // and fills the header fields. Later rows for the same id reuse
                                // that object and skip re-reading the header columns, which the
                                // join repeats identically on every row.
                                if (!hashTab.TryGetValue(analysisId, out analysisRepresentation))
                                {
                                    analysisRepresentation = new LeafAnalysisRepresentation();
                                    analysisRepresentation.FarmName = SqlQueryService.GetStringFromDataReader(reader, "NOM_GROUPE_EXPLOITATION");
                                    // Both dates are read as nullable values with
                                    // DateTimeKind.Unspecified, so no time zone conversion is
                                    // applied when they are copied into the DATE and DATE_COLLECTE
                                    // columns.
                                    analysisRepresentation.AnalysisDate = SqlQueryService.GetNullableDateFromDataReader(reader, "DATE", DateTimeKind.Unspecified);
                                    analysisRepresentation.CollectDate = SqlQueryService.GetNullableDateFromDataReader(reader, "DATE_COLLECTE", DateTimeKind.Unspecified);
                                    analysisRepresentation.Number = SqlQueryService.GetStringFromDataReader(reader, "NUMERO");
                                    analysisRepresentation.Comment = SqlQueryService.GetStringFromDataReader(reader, "COMMENTAIRE");
                                    analysisRepresentation.Name = SqlQueryService.GetStringFromDataReader(reader, "NOM");
                                    // The database value is read as a bool. It is later written
                                    // into the short VISIBILITE column.
                                    analysisRepresentation.Visibility = SqlQueryService.GetBoolFromDataReader(reader, "VISIBILITE");
                                    // The accumulator is registered immediately, so the next row
                                    // with the same analysis id finds it through TryGetValue.
                                    hashTab.Add(analysisId, analysisRepresentation);
                                }

                                // DONNEE_ANALYSE is the data id that the switch below uses to pick
                                // the target nutrient fields.
                                int analysisDataId = SqlQueryService.GetIntFromDataReader(reader, "DONNEE_ANALYSE");
                                // VALEUR_ANALYSE is the stored value, still in the unit's base
                                // form until it is multiplied by the conversion factor on the line
                                // after next.
                                decimal analysisData = SqlQueryService.GetDecimalFromDataReader(reader, "VALEUR_ANALYSE");
                                decimal conversion = SqlQueryService.GetDecimalFromDataReader(reader, "CONVERSION");
                                // Scales the stored value by the unit's conversion factor before
                                // it is stored. For example, a stored value of 2.5 with a
                                // conversion of 10 gives 25 in the nutrient field, while the
                                // coefficient field keeps 10.
                                analysisData *= conversion;
                                string symbol = SqlQueryService.GetStringFromDataReader(reader, "SYMBOLE");
                                // The content class comes from a left join, so these three reads
                                // also run for rows with no class, relying on the SqlQueryService
                                // getters to handle NULL columns.
                                int elementContentClassId = SqlQueryService.GetIntFromDataReader(reader, "ID_ELEMENTCONTENTCLASS");
                                string codeAxm = SqlQueryService.GetStringFromDataReader(reader, "CODE_ELEMENTCONTENTCLASS");
                                string name = SqlQueryService.GetStringFromDataReader(reader, "LIBELLE_ELEMENTCONTENTCLASS");

                                // Routes the current value into the nutrient fields chosen by its
                                // data id. A data id that matches no case is read but silently
                                // discarded, so no output column changes. If the same data id
                                // occurs twice for one analysis, the later row overwrites the
                                // earlier one's value, unit, coefficient and class.
                                switch (analysisDataId)
                                {
                                    // Data id 24 fills the six N properties, which are written
                                    // into the TENEUR_N column block.
                                    case 24:
                                        analysisRepresentation.N = analysisData;
                                        analysisRepresentation.UnitN = symbol;
                                        analysisRepresentation.CoeffN = conversion;
                                        analysisRepresentation.IdElementContentClassN = elementContentClassId;
                                        analysisRepresentation.CodeElementContentClassN = codeAxm;
                                        analysisRepresentation.LabelElementContentClassN = name;
                                        break;
                                    // Data ids 8, 9, 10, 11 and 13 fill the P2O5, K2O, CaO, MgO
                                    // and Sulfur blocks in turn. From case 9 onward the class id
                                    // is assigned after the code and label, and this order has no
                                    // effect because the assignments are independent.
                                    case 8:
                                        analysisRepresentation.P2O5 = analysisData;
                                        analysisRepresentation.UnitP2O5 = symbol;
                                        analysisRepresentation.CoeffP2O5 = conversion;
                                        analysisRepresentation.IdElementContentClassP2O5 = elementContentClassId;
                                        analysisRepresentation.CodeElementContentClassP2O5 = codeAxm;
                                        analysisRepresentation.LabelElementContentClassP2O5 = name;
                                        break;
                                    case 9:
                                        analysisRepresentation.K2O = analysisData;
                                        analysisRepresentation.UnitK2O = symbol;
                                        analysisRepresentation.CoeffK2O = conversion;
                                        analysisRepresentation.CodeElementContentClassK2O = codeAxm;
                                        analysisRepresentation.LabelElementContentClassK2O = name;
                                        analysisRepresentation.IdElementContentClassK2O = elementContentClassId;
                                        break;
                                    case 10:
                                        analysisRepresentation.CaO = analysisData;
                                        analysisRepresentation.UnitCaO = symbol;
                                        analysisRepresentation.CoeffCaO = conversion;
                                        analysisRepresentation.CodeElementContentClassCaO = codeAxm;
                                        analysisRepresentation.LabelElementContentClassCaO = name;
                                        analysisRepresentation.IdElementContentClassCaO = elementContentClassId;
                                        break;
                                    case 11:
                                        analysisRepresentation.MgO = analysisData;
                                        analysisRepresentation.UnitMgO = symbol;
                                        analysisRepresentation.CoeffMgO = conversion;
                                        analysisRepresentation.CodeElementContentClassMgo = codeAxm;
                                        analysisRepresentation.LabelElementContentClassMgo = name;
                                        analysisRepresentation.IdElementContentClassMgo = elementContentClassId;
                                        break;
                                    case 13:
                                        analysisRepresentation.Sulfur = analysisData;
                                        analysisRepresentation.UnitSulfur = symbol;
                                        analysisRepresentation.CoeffSulfur = conversion;
                                        analysisRepresentation.CodeElementContentClassSulfur = codeAxm;
                                        analysisRepresentation.LabelElementContentClassSulfur = name;
                                        analysisRepresentation.IdElementContentClassSulfur = elementContentClassId;
                                        break;
                                    // Data ids 27 to 31 fill the Zinc, Manganese, Copper, Iron and
                                    // Boron blocks. Each case sets the same six properties, so a
                                    // new nutrient needs a matching case here, six properties in
                                    // the class and six columns in both the table definition and
                                    // the Rows.Add call.
                                    case 27:
                                        analysisRepresentation.Zinc = analysisData;
                                        analysisRepresentation.UnitZinc = symbol;
                                        analysisRepresentation.CoeffZinc = conversion;
                                        analysisRepresentation.CodeElementContentClassZinc = codeAxm;
                                        analysisRepresentation.LabelElementContentClassZinc = name;
                                        analysisRepresentation.IdElementContentClassZinc = elementContentClassId;
                                        break;
                                    case 28:
                                        analysisRepresentation.Manganese = analysisData;
                                        analysisRepresentation.UnitManganese = symbol;
                                        analysisRepresentation.CoeffManganese = conversion;
                                        analysisRepresentation.CodeElementContentClassManganese = codeAxm;
                                        analysisRepresentation.LabelElementContentClassManganese = name;
                                        analysisRepresentation.IdElementContentClassManganese = elementContentClassId;
                                        break;
                                    case 29:
                                        analysisRepresentation.Copper = analysisData;
                                        analysisRepresentation.UnitCopper = symbol;
                                        analysisRepresentation.CoeffCopper = conversion;
                                        analysisRepresentation.CodeElementContentClassCopper = codeAxm;
                                        analysisRepresentation.LabelElementContentClassCopper = name;
                                        analysisRepresentation.IdElementContentClassCopper = elementContentClassId;
                                        break;
                                    case 30:
                                        analysisRepresentation.Iron = analysisData;
                                        analysisRepresentation.UnitIron = symbol;
                                        analysisRepresentation.CoeffIron = conversion;
                                        analysisRepresentation.CodeElementContentClassIron = codeAxm;
                                        analysisRepresentation.LabelElementContentClassIron = name;
                                        analysisRepresentation.IdElementContentClassIron = elementContentClassId;
                                        break;
                                    case 31:
                                        analysisRepresentation.Boron = analysisData;
                                        analysisRepresentation.UnitBoron = symbol;
                                        analysisRepresentation.CoeffBoron = conversion;
                                        analysisRepresentation.CodeElementContentClassBoron = codeAxm;
                                        analysisRepresentation.LabelElementContentClassBoron = name;
                                        analysisRepresentation.IdElementContentClassBoron = elementContentClassId;
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    // The SQL error is first analyzed into businessResult, which may be the local
                    // replacement created above, so the caller's result gets any resulting
                    // warnings only when the caller passed one in.
                    new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                    // The bare throw rethrows the original SqlException with its stack trace, so
                    // the caller still sees the failure and no partial table is returned.
                    throw;
                }

                // Each analysis collected above becomes exactly one row. If the query matched
                // nothing, the loop does not run and the returned reader exposes the columns with
                // no rows.
                foreach (LeafAnalysisRepresentation analysisRepresentation in hashTab.Values)
                {
                    // The arguments are positional and must follow the column order declared
                    // above: seven header values, then for each nutrient its value, unit,
                    // coefficient, class code, class label and class id. The class code and label
                    // argument names say ElementContentClass, while the column names say
                    // CLASSE_FERTILITE, so they are matched by position only.
                    dt.Rows.Add(
                        analysisRepresentation.FarmName,
                        analysisRepresentation.AnalysisDate,
                        analysisRepresentation.CollectDate,
                        analysisRepresentation.Name,
                        analysisRepresentation.Number,
                        analysisRepresentation.Comment,
                        analysisRepresentation.Visibility,
                        analysisRepresentation.N,
                        analysisRepresentation.UnitN,
                        analysisRepresentation.CoeffN,
                        analysisRepresentation.CodeElementContentClassN,
                        analysisRepresentation.LabelElementContentClassN,
                        analysisRepresentation.IdElementContentClassN,
                        analysisRepresentation.P2O5,
                        analysisRepresentation.UnitP2O5,
                        analysisRepresentation.CoeffP2O5,
                        analysisRepresentation.CodeElementContentClassP2O5,
                        analysisRepresentation.LabelElementContentClassP2O5,
                        analysisRepresentation.IdElementContentClassP2O5,
                        analysisRepresentation.K2O,
                        analysisRepresentation.UnitK2O,
                        analysisRepresentation.CoeffK2O,
                        analysisRepresentation.CodeElementContentClassK2O,
                        analysisRepresentation.LabelElementContentClassK2O,
                        analysisRepresentation.IdElementContentClassK2O,
                        analysisRepresentation.CaO,
                        analysisRepresentation.UnitCaO,
                        analysisRepresentation.CoeffCaO,
                        analysisRepresentation.CodeElementContentClassCaO,
                        analysisRepresentation.LabelElementContentClassCaO,
                        analysisRepresentation.IdElementContentClassCaO,
                        analysisRepresentation.MgO,
                        analysisRepresentation.UnitMgO,
                        analysisRepresentation.CoeffMgO,
                        analysisRepresentation.CodeElementContentClassMgo,
                        analysisRepresentation.LabelElementContentClassMgo,
                        analysisRepresentation.IdElementContentClassMgo,
                        analysisRepresentation.Sulfur,
                        analysisRepresentation.UnitSulfur,
                        analysisRepresentation.CoeffSulfur,
                        analysisRepresentation.CodeElementContentClassSulfur,
                        analysisRepresentation.LabelElementContentClassSulfur,
                        analysisRepresentation.IdElementContentClassSulfur,
                        analysisRepresentation.Zinc,
                        analysisRepresentation.UnitZinc,
                        analysisRepresentation.CoeffZinc,
                        analysisRepresentation.CodeElementContentClassZinc,
                        analysisRepresentation.LabelElementContentClassZinc,
                        analysisRepresentation.IdElementContentClassZinc,
                        analysisRepresentation.Manganese,
                        analysisRepresentation.UnitManganese,
                        analysisRepresentation.CoeffManganese,
                        analysisRepresentation.CodeElementContentClassManganese,
                        analysisRepresentation.LabelElementContentClassManganese,
                        analysisRepresentation.IdElementContentClassManganese,
                        analysisRepresentation.Copper,
                        analysisRepresentation.UnitCopper,
                        analysisRepresentation.CoeffCopper,
                        analysisRepresentation.CodeElementContentClassCopper,
                        analysisRepresentation.LabelElementContentClassCopper,
                        analysisRepresentation.IdElementContentClassCopper,
                        analysisRepresentation.Iron,
                        analysisRepresentation.UnitIron,
                        analysisRepresentation.CoeffIron,
                        analysisRepresentation.CodeElementContentClassIron,
                        analysisRepresentation.LabelElementContentClassIron,
                        analysisRepresentation.IdElementContentClassIron,
                        analysisRepresentation.Boron,
                        analysisRepresentation.UnitBoron,
                        analysisRepresentation.CoeffBoron,
                        analysisRepresentation.CodeElementContentClassBoron,
                        analysisRepresentation.LabelElementContentClassBoron,
                        analysisRepresentation.IdElementContentClassBoron
                        );
                }
                // The reader is created while the table is still in scope, so it is built over the
                // fully populated table before the using block ends.
                return dt.CreateDataReader();
            }
        }

        /// <summary>
        /// Représente une analyse foliaire
        /// </summary>
        private class LeafAnalysisRepresentation
        {
            /// <summary>
            /// Header fields are copied from the first joined row of the analysis, and every later
            /// row for that analysis leaves them unchanged.
            /// </summary>
            public string FarmName { get; set; }
            public DateTime? AnalysisDate { get; set; }
            public DateTime? CollectDate { get; set; }
            public string Name { get; set; }
            public string Number { get; set; }
            public string Comment { get; set; }
            /// <summary>
            /// Filled by GetBoolFromDataReader and written into the short VISIBILITE column.
            /// </summary>
            public bool Visibility { get; set; }
            /// <summary>
            /// The nutrient value after multiplication by its unit's conversion factor. It is null
            /// when the analysis has no data row for this nutrient or when the data row's id
            /// matches no case.
            /// </summary>
            public decimal? N { get; set; }
            public string UnitN { get; set; }
            /// <summary>
            /// The conversion factor that was applied to N, kept so that the raw stored value can
            /// be recovered by division.
            /// </summary>
            public decimal? CoeffN { get; set; }
            public string CodeElementContentClassN { get; set; }
            public string LabelElementContentClassN { get; set; }
            /// <summary>
            /// A plain int, so it reads 0 whenever no N data row was seen, unlike the nullable
            /// value and coefficient properties.
            /// </summary>
            public int IdElementContentClassN { get; set; }
            public decimal? P2O5 { get; set; }
            public string UnitP2O5 { get; set; }
            public decimal? CoeffP2O5 { get; set; }
            public string CodeElementContentClassP2O5 { get; set; }
            public string LabelElementContentClassP2O5 { get; set; }
            public int IdElementContentClassP2O5 { get; set; }

            /// <summary>
            /// The K2O, CaO, MgO and Sulfur blocks repeat the N layout of a converted value, unit,
            /// coefficient, class code, class label and int class id. The MgO class members are
            /// spelled Mgo, and the switch and Rows.Add both use that exact spelling.
            /// </summary>
            public decimal? K2O { get; set; }
            public string UnitK2O { get; set; }
            public decimal? CoeffK2O { get; set; }
            public string CodeElementContentClassK2O { get; set; }
            public string LabelElementContentClassK2O { get; set; }
            public int IdElementContentClassK2O { get; set; }

            public decimal? CaO { get; set; }
            public string UnitCaO { get; set; }
            public decimal? CoeffCaO { get; set; }
            public string CodeElementContentClassCaO { get; set; }
            public string LabelElementContentClassCaO { get; set; }
            public int IdElementContentClassCaO { get; set; }

            public decimal? MgO { get; set; }
            public string UnitMgO { get; set; }
            public decimal? CoeffMgO { get; set; }
            public string CodeElementContentClassMgo { get; set; }
            public string LabelElementContentClassMgo { get; set; }
            public int IdElementContentClassMgo { get; set; }

            public decimal? Sulfur { get; set; }
            public string UnitSulfur { get; set; }
            public decimal? CoeffSulfur{ get; set; }
            public string CodeElementContentClassSulfur { get; set; }
            public string LabelElementContentClassSulfur { get; set; }
            public int IdElementContentClassSulfur { get; set; }


            /// <summary>
            /// The Zinc, Manganese, Copper, Iron and Boron blocks follow the same six-member
            /// layout. Each block is filled only by its own case in the switch and read only by its
            /// own six arguments in Rows.Add.
            /// </summary>
            public decimal? Zinc { get; set; }
            public string UnitZinc { get; set; }
            public decimal? CoeffZinc { get; set; }
            public string CodeElementContentClassZinc { get; set; }
            public string LabelElementContentClassZinc { get; set; }
            public int IdElementContentClassZinc { get; set; }

            public decimal? Manganese { get; set; }
            public string UnitManganese { get; set; }
            public decimal? CoeffManganese { get; set; }
            public string CodeElementContentClassManganese { get; set; }
            public string LabelElementContentClassManganese { get; set; }
            public int IdElementContentClassManganese { get; set; }

            public decimal? Copper { get; set; }
            public string UnitCopper { get; set; }
            public decimal? CoeffCopper { get; set; }
            public string CodeElementContentClassCopper { get; set; }
            public string LabelElementContentClassCopper { get; set; }
            public int IdElementContentClassCopper { get; set; }

            public decimal? Iron { get; set; }
            public string UnitIron { get; set; }
            public decimal? CoeffIron { get; set; }
            public string CodeElementContentClassIron { get; set; }
            public string LabelElementContentClassIron { get; set; }
            public int IdElementContentClassIron { get; set; }

            /// <summary>
            /// The last block, and its six properties are the last six arguments of Rows.Add. Any
            /// nutrient added after it must also be appended to the end of the column list so that
            /// the positions stay aligned.
            /// </summary>
            public decimal? Boron { get; set; }
            public string UnitBoron { get; set; }
            public decimal? CoeffBoron { get; set; }
            public string CodeElementContentClassBoron { get; set; }
            public string LabelElementContentClassBoron { get; set; }
            public int IdElementContentClassBoron { get; set; }
        }
    }
}
