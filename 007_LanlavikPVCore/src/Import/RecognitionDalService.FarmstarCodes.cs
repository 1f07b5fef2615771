/*
 * Matches imported rows to existing database records one item at a time. Each lookup method builds
 * one SELECT whose WHERE clause grows with the recognition keys passed in, runs it once per item
 * with that item's values bound, and writes BusinessId, State and sometimes AssociationId back
 * onto the item. Equipment and farm labor items instead go through SearchValuesInAssociation with
 * a single label-plus-farm-group key. Every method opens a DataAccessSession tied to its
 * BusinessResult and calls Complete only when that result still reports success. The returned list
 * holds the same item objects that were passed in.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        #region FarmstarCode
        /// <summary>
        /// Matches each imported code against codes of the current domain or the Lanlavik domain and
        /// sets its state in place on the same objects, which are also returned. An empty list
        /// skips query building, so the session is opened with an empty command text that no loop
        /// ever runs.
        /// </summary>
        public static BusinessResult<List<FarmstarCodeRecognition>> FarmstarCodeRecognitionOrtho(List<FarmstarCodeRecognition> farmstarCodeRecos, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(farmstarCodeRecos, "farmstarCodeReco");
            ParameterHelper.CheckNullParameter(keys, "keys");
            BusinessResult<List<FarmstarCodeRecognition>> result = new BusinessResult<List<FarmstarCodeRecognition>>();
            int farmstarCodesCount = 0;
            // Scratch holder reused for every item. The read loop writes each row into it, and its
            // values are copied to the item only when exactly one row came back, so leftovers from
            // an earlier item are always overwritten before they are copied.
            FarmstarCodeRecognition farmstarCodeReco = new FarmstarCodeRecognition();
            StringBuilder sb = new StringBuilder();

            if (farmstarCodeRecos.Count > 0)
            {
                // Query construction
                sb = new StringBuilder(@"SELECT FarmstarCode.Id AS FarmstarCodeId
                          FROM PV.FarmstarCode FarmstarCode
                          WHERE (FarmstarCode.DomainId = @DomainId OR FarmstarCode.DomainId = @LanlavikDomainId) ");

                // filters
                foreach (string k in keys)
                {
                    // Keys are compared exactly and case-sensitively. Any other key adds no
                    // filter, and a repeated key appends the same condition again.
                    if (k == "VAR_FARMSTARCODE_CODE")
                        sb.Append(" AND FarmstarCode.Code = @Code " + SqlQueryService.GetCollate());
                }
                sb.Append(";");
            }

            // The session is built from the result alone, with no explicit connection, unlike the
            // two association methods below.
            using (DataAccessSession<SqlDataExceptionHandler<FarmstarCodeRecognition>> session = new DataAccessSession<SqlDataExceptionHandler<FarmstarCodeRecognition>>(result))
            {
                using (var command = session.CreateSqlCommand(sb.ToString()))
                {
                    foreach (FarmstarCodeRecognition farmstarCodeRecoBis in farmstarCodeRecos)
                    {
                        // Parameters are cleared and rebound for each item so the one command text
                        // can be reused. @Code is bound even when no code key added its condition.
                        command.ClearParams();
                        command.SetParam("@Code", farmstarCodeRecoBis.Code);
                        // Both domain ids are bound per item, so a row owned by either the current
                        // domain or the Lanlavik domain can match.
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                        // Reset per item so that each item's row count starts from zero.
                        farmstarCodesCount = 0;
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                farmstarCodesCount++;
                                // Example: three matching rows give count 1, which stores the
                                // first row's id, then count 2, which triggers the break. The
                                // third row is never read, and the item is marked
                                // AssociatedMultiple below.
                                if (farmstarCodesCount > 1) break; // if there is more than one valid farmstar code then stop looping through results
                                farmstarCodeReco.BusinessId = reader.GetGuidValue("FarmstarCodeId");
                                // A new association id is generated for each unique match; it is
                                // not read from the database.
                                farmstarCodeReco.AssociationId = Guid.NewGuid();
                                farmstarCodeReco.State = RecognitionState.AssociatedOne;
                            }
                            // Only a single row counts as recognized. Zero rows means NotFound and
                            // two or more means AssociatedMultiple, and in both of those cases the
                            // item's BusinessId and AssociationId are left untouched.
                            if (farmstarCodesCount == 1)
                            {
                                farmstarCodeRecoBis.BusinessId = farmstarCodeReco.BusinessId;
                                farmstarCodeRecoBis.State = RecognitionState.AssociatedOne;
                                farmstarCodeRecoBis.AssociationId = farmstarCodeReco.AssociationId;
                            }
                            else if (farmstarCodesCount == 0)
                            {
                                farmstarCodeRecoBis.State = RecognitionState.NotFound;
                            }
                            else
                            {
                                farmstarCodeRecoBis.State = RecognitionState.AssociatedMultiple;
                            }
                        }
                    }
                }

                // Complete is called only while result still reports success; otherwise the
                // session is disposed without it.
                if (result.IsSuccess)
                    session.Complete();
            }

            // return result
            result.Value = farmstarCodeRecos;
            // Value is set after the session is disposed, so even a failed result carries the
            // input list with whatever states were written before the failure.
            return result;
        }

        /// <summary>
        /// Supprime les accents d'une chaîne
        /// </summary>
        /// <param name="s">chaine à traiter</param>
        /// <return>renvoi une chaine sans accent</return>
        private static string RemoveDiacritics(string s)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            // Form D decomposition splits an accented letter into a base letter plus combining
            // marks, e.g. 'é' becomes 'e' followed by a combining acute accent.
            string normalized = s.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < normalized.Length; i++)
            {
                char c = normalized[i];
                // Drops combining marks and also characters in the OtherPunctuation category, such
                // as ',' and '.', so "Café, noir." becomes "Cafe noir".
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark
                    && CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.OtherPunctuation)
                {
                    stringBuilder.Append(c);
                }
            }

            return stringBuilder.ToString();
        }

        #endregion

        #region Associations (Besoin de rapproprier cold)
        /// <summary>
        /// Recognition des Equipements. 
        /// </summary>
        /// <param name="equipments">les matériel à recognition d'assocations</param>
        /// <returns> la liste des assocations matériels</returns> 
        public BusinessResult<List<EquipmentRecognition>> EquipmentsRecognitionAsso(List<EquipmentRecognition> equipments, Guid importId)
        {
            ParameterHelper.CheckNullParameter(equipments, "equipments");
           
            // A local connection is fetched here and handed to the session, unlike the static
            // lookups, which build the session from the result only.
            var connect = DalHelper.GetConnectLocal(null);

            // result contain association id.
            BusinessResult<List<EquipmentRecognition>> result = new BusinessResult<List<EquipmentRecognition>>();            
            // Reused for every equipment item and cleared before each one, so the association
            // search always receives exactly one key.
            Dictionary<string, string> keyColumnValue = new Dictionary<string, string>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {

                //Query construction                                  
                foreach (EquipmentRecognition eq in equipments)
                {
                    keyColumnValue.Clear();
                    // The lookup value is the association label followed directly by the farm
                    // group id in its default Guid text form, with no separator. For example, the
                    // label "Tractor" gives "Tractor" plus 36 Guid characters.
                    keyColumnValue.Add(
                        Variable.Equipment.Name,
                        eq.AssociationLabel + eq.FarmGroupId.ToString()); 

                    //search in db corresponding association
                    FindedAssociation assocation = SearchValuesInAssociation(keyColumnValue, Concept.Equipment, importId, session.Connection as Lanlavik.Progiciel.Data.Connect, result);

                    // A found association supplies both ids and also the state the item takes, so
                    // that state comes from the search result rather than being fixed here.
                    if (assocation != null)
                    {
                        eq.AssociationId = assocation.AssociationId;
                        // BusinessId arrives as text; the Guid string constructor throws
                        // FormatException if it is not valid Guid text.
                        eq.BusinessId = new Guid(assocation.BusinessId);
                        eq.State = assocation.State; 
                    }
                    else
                    {
                        // Unmatched equipment still gets a fresh association id, so every item
                        // leaves this loop with one.
                        eq.AssociationId = Guid.NewGuid();
                        eq.State = RecognitionState.NotFound;
                    }

                }

                if (result.IsSuccess)
                    session.Complete();
            }

            // return result
            result.Value = equipments;
            return result;
        }
        /// <summary>
        /// Recognition des MO. 
        /// </summary>
        /// <param name="farmLabors">les mo à recognition d'assocations</param>
        /// <returns> la liste des assocations mo</returns> 
        public BusinessResult<List<FarmLaborRecognition>> FarmLaborsRecognitionAsso(List<FarmLaborRecognition> farmLabors, Guid importId)
        {
            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");

            var connect = DalHelper.GetConnectLocal(null);

            // result contain association id.
            BusinessResult<List<FarmLaborRecognition>> result = new BusinessResult<List<FarmLaborRecognition>>();
            Dictionary<string, string> keyColumnValue = new Dictionary<string, string>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                //Query construction                                  
                foreach (FarmLaborRecognition mo in farmLabors)
                {
                    keyColumnValue.Clear();
                    // Same label-plus-farm-group key as for equipment, but under a literal column
                    // name instead of a Variable constant.
                    keyColumnValue.Add("VAR_FARMLABOR_NAME",
                        mo.AssociationLabel + mo.FarmGroupId.ToString());

                    //search in db corresponding association
                    FindedAssociation assocation = SearchValuesInAssociation(keyColumnValue, Concept.FarmLabor, importId, session.Connection as Lanlavik.Progiciel.Data.Connect, result);

                    if (assocation != null)
                    {
                        mo.AssociationId = assocation.AssociationId;
                        mo.BusinessId = new Guid(assocation.BusinessId);
                        mo.State = assocation.State;
                    }
                    else
                    {
                        mo.AssociationId = Guid.NewGuid();
                        mo.State = RecognitionState.NotFound;
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            // return result
            result.Value = farmLabors;
            return result;
        }
        #endregion


        #region Nomenclature Entrée Accessoire
        /// <summary>
        /// Looks up supply entries by id within the current domain. The keys only decide whether
        /// the Id condition is added, and results go into a new list rather than the input list.
        /// </summary>
        public static BusinessResult<List<ItemSupplyEntryRecognition>> RecognizeItemSupplyEntry(List<ItemSupplyEntryRecognition> datas, List<string> keys)
        {
            BusinessResult<List<ItemSupplyEntryRecognition>> result = new BusinessResult<List<ItemSupplyEntryRecognition>>();

            result.Value = new List<ItemSupplyEntryRecognition>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                //Query construction
                string sqlSelect = @"   SELECT Id   
                                    FROM PV.ItemSupplyEntry
                                    WHERE DomainId = @DomainId ";

                StringBuilder filter = new StringBuilder();

                foreach (string key in keys)
                {
                    // Without VAR_ITEMSUPPLYENTRY_ID among the keys, the query matches any entry
                    // of the domain, and the first row returned is taken.
                    if (key.Equals("VAR_ITEMSUPPLYENTRY_ID"))
                    {
                        filter.Append(" AND Id = @Id ");
                    }
                }

                sqlSelect = sqlSelect + filter + ";";

                using (var command = session.CreateSqlCommand(sqlSelect))
                {
                    foreach (ItemSupplyEntryRecognition data in datas)
                    {
                        command.Parameters.Clear();

                        // Both parameters are rebuilt for each item. @Id is bound even when its
                        // filter was not added.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", data.Id));

                        using (var reader = command.ExecuteReader())
                        {
                            // Only the first row is read, so several matching rows still give
                            // AssociatedOne with the first row's id; this method never sets
                            // AssociatedMultiple.
                            if (reader.Read())
                            {
                                // on stocke l'id de la ligne
                                data.BusinessId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                data.State = RecognitionState.AssociatedOne;
                            }
                            else
                            {
                                data.State = RecognitionState.NotFound;
                            }
                            // Each item is added whatever its state, so the output list has the
                            // same count and order as the input.
                            result.Value.Add(data);
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;


        }
        #endregion

        #region Reconnaissance numéros de lot
        /// <summary>
        /// Reconnait les numéros de lot des accessoires 
        /// </summary>
        /// <param name="datas">liste des datas à enregistrer </param>
        /// <param name="keys">liste des clefs de reconnaissance</param>
        /// <returns> résultat des reconnaissances </returns>
        public static BusinessResult<List<SupplyBatchNumberRecognition>> RecognizeSupplyBatchNumber(List<SupplyBatchNumberRecognition> datas, List<string> keys)
        {
            BusinessResult<List<SupplyBatchNumberRecognition>> result = new BusinessResult<List<SupplyBatchNumberRecognition>>();

            result.Value = new List<SupplyBatchNumberRecognition>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Construction de la requête
                string sqlSelect = @"   SELECT Id   
                                    FROM PV.SupplyBatchNumber
                                    WHERE DomainId = @DomainId ";

                StringBuilder filter = new StringBuilder();

                foreach (string key in keys)
                {
                    // The keys are tested with else-if, so each key adds at most one condition and
                    // unknown keys add none.
                    if (key.Equals("VAR_SUPPLYBATCHNUMBER_BATCHNUMBER"))
                    {
                        filter.Append(" AND Code = @Code ");
                    }
                    else if (key.Equals("VAR_FARMGROUP_SIRET"))
                    {
                        // The farm group key filters on the item's FarmGroupId column value, not
                        // on a SIRET value.
                        filter.Append(" AND FarmGroupId = @FarmGroupId ");
                    }
					else if (key.Equals("VAR_SUPPLY_NAME"))
                    {
                        filter.Append(" AND SupplyId = @SupplyId ");
                    }
                }

                sqlSelect = sqlSelect + filter + ";";

                using (var command = session.CreateSqlCommand(sqlSelect))
                {
                    foreach (SupplyBatchNumberRecognition data in datas)
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // All three values are bound for every item, whichever conditions the keys
                        // actually added.
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", data.Code));

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", data.FarmGroupId));

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", data.SupplyId));

                        using (var reader = command.ExecuteReader())
                        {
                            // As with supply entries, only the first matching row is used and
                            // several matches still give AssociatedOne.
                            if (reader.Read())
                            {
                                // on stocke l'id de la ligne
                                data.BusinessId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                data.State = RecognitionState.AssociatedOne;
                            }
                            else
                            {
                                data.State = RecognitionState.NotFound;
                            }
                            result.Value.Add(data);
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }
        #endregion

        #region Reconnaissance périodes de labours
        /// <summary>
        /// Reconnait les périodes de labour 
        /// </summary>
        /// <param name="datas">liste des datas à enregistrer </param>
        /// <param name="keys">liste des clefs de reconnaissance</param>
        /// <returns> résultat des reconnaissances </returns>
        public static BusinessResult<List<PloughingPeriodRecognition>> RecognizePloughingPeriods(List<PloughingPeriodRecognition> datas, List<string> keys)
        {
            BusinessResult<List<PloughingPeriodRecognition>> result = new BusinessResult<List<PloughingPeriodRecognition>>();

            result.Value = new List<PloughingPeriodRecognition>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                //Query construction
                string sqlSelect = @"   SELECT Id   
                                    FROM PV_System.PloughingPeriod
                                    WHERE DomainId = @DomainId ";

                StringBuilder filter = new StringBuilder();

                foreach (string key in keys)
                {
                    if (key.Equals("VAR_PLOUGHINGPERIOD_CODE"))
                    {
                        filter.Append(" AND Code = @Code ");
                    }

                    if (key.Equals("VAR_PLOUGHINGPERIOD_YEAR"))
                    {
                        // Matches periods that started in or before the harvest year and either
                        // end in or after it or have no end. For example, a period starting in
                        // year N with a NULL EndingYear matches N and every later harvest year.
                        filter.Append(@" AND StartingYear <=@HarvestYear 
                                            AND (EndingYear >= @HarvestYear OR EndingYear IS NULL)");
                    }
                }

                sqlSelect = sqlSelect + filter + ";";

                using (var command = session.CreateSqlCommand(sqlSelect))
                {
                    foreach (PloughingPeriodRecognition data in datas)
                    {
                        command.Parameters.Clear();

                        // @DomainId is bound to the Lanlavik domain id here, unlike the other
                        // lookups, which bind the current domain.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", data.Code));

                        // YearId is bound as @HarvestYear, the value the year condition compares
                        // against.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestYear", data.YearId));

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // on stocke l'id de la ligne
                                data.BusinessId = SqlQueryService.GetSmallIntFromDataReader(reader, "Id");
                                data.State = RecognitionState.AssociatedOne;
                            }
                            else
                            {
                                data.State = RecognitionState.NotFound;
                            }
                            result.Value.Add(data);
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }
        #endregion                
    }
}
