/*
 * Loads data from the database into in-memory DataTables and returns them as IDataReader objects.
 * The equipment helpers come in pairs: one builds a table's columns and the other adds one row per
 * reader record, so both must be used with the same column set. The Mileos and characteristic
 * loaders open a session, copy each row into a detached table, call Complete only when their own
 * BusinessResult reports success, and merge that result into the caller's. GetSubQueryLabels
 * supplies the table and key names that are formatted into the characteristic query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Web;

using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Engine.DataAccess.PAC;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        #region Méthodes internes

        /// <summary>
        /// Static, so a single value is shared by every caller of this partial class.
        /// </summary>
        private  static string _isletCityReferenceSpreadingUnit = string.Empty;
        #region Materiel

        /// <summary>
        /// Column names here are the keys FillEquipmentMaintenanceDescriptionDataTable writes to,
        /// so renaming one here without changing the filler makes the DataRow indexer throw.
        /// </summary>
        private static DataTable GetEquipmentMaintenanceDescriptionDataTable()
        {
            var dtEquimpentMaintenanceDescription = new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                    {
                        {"IDT_GROUPE_EXPLOITATION", typeof (Guid)},
                        {"NOM_GROUPE_EXPLOITATION", typeof (string)},
                        {"ENTRETIEN_CAMPAGNE", typeof (int)},
                        {"ENTRETIEN_IDT", typeof (Guid)},
                        {"MATERIEL_NOM", typeof (string)},
                        {"ENTRETIEN_DATE_DEBUT", typeof (DateTime)}
                    }
            };

            // Duration, purchase date and control date are the columns the filler sets to
            // DBNull.Value when the reader returns null, so they must accept nulls.
            var column = new DataColumn("ENTRETIEN_DUREE", typeof (int)) {AllowDBNull = true};
            dtEquimpentMaintenanceDescription.Columns.Add(column);
            dtEquimpentMaintenanceDescription.Columns.Add("ENTRETIEN_NOM_OPERATION", typeof (string));
            dtEquimpentMaintenanceDescription.Columns.Add("ENTRETIEN_NOM_OPERATION_REF", typeof (string));
            dtEquimpentMaintenanceDescription.Columns.Add("ENTRETIEN_STATUT", typeof (string));
            dtEquimpentMaintenanceDescription.Columns.Add("ENTRETIEN_COMMENT", typeof (string));
            dtEquimpentMaintenanceDescription.Columns.Add("MATERIEL_IMMATRICULATION", typeof (string));
            dtEquimpentMaintenanceDescription.Columns.Add("MATERIEL_TYPE", typeof (string));

            var dtColumn = new DataColumn("MATERIEL_DATE_ACHAT", typeof (DateTime)) {AllowDBNull = true};
            dtEquimpentMaintenanceDescription.Columns.Add(dtColumn);

            var nullableColumn1 = new DataColumn("MATERIEL_DATE_CTRL", typeof (DateTime)) {AllowDBNull = true};
            dtEquimpentMaintenanceDescription.Columns.Add(nullableColumn1);
            dtEquimpentMaintenanceDescription.Columns.Add("MATERIEL_REF_CTRL", typeof (string));
            dtEquimpentMaintenanceDescription.Columns.Add("MATERIEL_COMMENT", typeof (string));
            // The currency column is filled from the caller's currency symbol rather than from the
            // reader, and the amortisation count is stored as text.
            dtEquimpentMaintenanceDescription.Columns.Add("ENTRETIEN_PRODFACT_MONNAIE", typeof (string));
            dtEquimpentMaintenanceDescription.Columns.Add("ENTRETIEN_NOMBRE_CAMPAGNE_AMORTISSEMENT", typeof (string));
            return dtEquimpentMaintenanceDescription;
        }

        /// <summary>
        /// Adds exactly one row, taken from the reader's current record; the caller advances the
        /// reader, and the table must come from GetEquipmentMaintenanceDescriptionDataTable.
        /// </summary>
        private static void FillEquipmentMaintenanceDescriptionDataTable(DataTable equipmentMaintenanceDescriptionDataTable, DataAccessReaderResult reader, string currencySymbol)
        {
            DataRow row = equipmentMaintenanceDescriptionDataTable.NewRow();
            row["IDT_GROUPE_EXPLOITATION"] = reader.GetGuidValue("IDT_GROUPE_EXPLOITATION");
            row["NOM_GROUPE_EXPLOITATION"] = reader.GetStringValue("NOM_GROUPE_EXPLOITATION");
            row["ENTRETIEN_CAMPAGNE"] = reader.GetValue<int>("ENTRETIEN_CAMPAGNE");
            row["ENTRETIEN_IDT"] = reader.GetGuidValue("ENTRETIEN_IDT");
            row["MATERIEL_NOM"] = reader.GetStringValue("MATERIEL_NOM");
            row["ENTRETIEN_DATE_DEBUT"] = reader.GetValue<DateTime>("ENTRETIEN_DATE_DEBUT");
            // A null duration becomes DBNull.Value, because the table cell cannot hold a C# null.
            row["ENTRETIEN_DUREE"] = reader.GetNullableValue<int>("ENTRETIEN_DUREE") == null ? DBNull.Value : (object)(reader.GetNullableValue<int>("ENTRETIEN_DUREE"));
            row["ENTRETIEN_NOM_OPERATION"] = reader.GetStringValue("ENTRETIEN_NOM_OPERATION");
            row["ENTRETIEN_NOM_OPERATION_REF"] = reader.GetStringValue("ENTRETIEN_NOM_OPERATION_REF");
            row["ENTRETIEN_STATUT"] = reader.GetStringValue("ENTRETIEN_STATUT");
            row["ENTRETIEN_COMMENT"] = reader.GetStringValue("ENTRETIEN_COMMENT");
            row["MATERIEL_IMMATRICULATION"] = reader.GetStringValue("MATERIEL_IMMATRICULATION");
            row["MATERIEL_TYPE"] = reader.GetStringValue("MATERIEL_TYPE");
            // The nullable read is only a null test; a present value is then read again with
            // GetValue.
            row["MATERIEL_DATE_ACHAT"] = reader.GetNullableValue<DateTime>("MATERIEL_DATE_ACHAT") == null ? DBNull.Value : (object)(reader.GetValue<DateTime>("MATERIEL_DATE_ACHAT"));
            row["MATERIEL_DATE_CTRL"] = reader.GetNullableValue<DateTime>("MATERIEL_DATE_CTRL") == null ? DBNull.Value : (object)(reader.GetValue<DateTime>("MATERIEL_DATE_CTRL"));
            row["MATERIEL_REF_CTRL"] = reader.GetStringValue("MATERIEL_REF_CTRL");
            row["MATERIEL_COMMENT"] = reader.GetStringValue("MATERIEL_COMMENT");
            row["ENTRETIEN_PRODFACT_MONNAIE"] = currencySymbol;
            // A missing amortisation count is shown as "0" rather than left empty; a count of 3
            // becomes the string "3".
            if (reader.GetNullableValue<int>("ENTRETIEN_NOMBRE_CAMPAGNE_AMORTISSEMENT") == null)
            {
                row["ENTRETIEN_NOMBRE_CAMPAGNE_AMORTISSEMENT"] = "0";
            }
            else
            {
                row["ENTRETIEN_NOMBRE_CAMPAGNE_AMORTISSEMENT"] = reader.GetNullableValue<int>("ENTRETIEN_NOMBRE_CAMPAGNE_AMORTISSEMENT").ToString();
            }

            equipmentMaintenanceDescriptionDataTable.Rows.Add(row);
        }

        /// <summary>
        /// The flags decide the columns: both false gives the type, name and cost columns only;
        /// needsQuantity adds quantity, unit and batch number, and needsComment adds a comment
        /// column.
        /// </summary>
        private static DataTable GetEquipmentMaintenanceProdFactDataTable(bool needsQuantity, bool needsComment)
        {
            var equipmentMaintenanceSupplyDataTable = new DataTable { Locale = CultureInfo.CurrentCulture };

            equipmentMaintenanceSupplyDataTable.Columns.Add("ENTRETIEN_PRODFACT_NOM_TYPE", typeof(string));
            equipmentMaintenanceSupplyDataTable.Columns.Add("ENTRETIEN_PRODFACT_NOM", typeof(string));
            var column = new DataColumn("ENTRETIEN_PRODFACT_COUT", typeof(decimal)) { AllowDBNull = true };
            equipmentMaintenanceSupplyDataTable.Columns.Add(column);

            if (needsQuantity)
            {
                var column1 = new DataColumn("ENTRETIEN_PRODFACT_QTE", typeof(decimal)) { AllowDBNull = true };
                equipmentMaintenanceSupplyDataTable.Columns.Add(column1);
                equipmentMaintenanceSupplyDataTable.Columns.Add("ENTRETIEN_PRODFACT_UNITE", typeof(string));
                equipmentMaintenanceSupplyDataTable.Columns.Add("ENTRETIEN_PRODFACT_BATCHNUM", typeof(string));
            }

            if (needsComment)
            {
                equipmentMaintenanceSupplyDataTable.Columns.Add("ENTRETIEN_PRODFACT_COMMENT", typeof(string));
            }

            return equipmentMaintenanceSupplyDataTable;
        }

        /// <summary>
        /// The needsQuantity and needsComment flags must match those used to build the table,
        /// because every column written here has to exist. needsDuration writes the quantity column
        /// too, so it needs a table built with needsQuantity set to true.
        /// </summary>
        private static void FillMaintenanceProdFactDataTable(DataTable equimpentMaintenanceSupplyDataTable, DataAccessReaderResult reader, decimal? cost, bool needsQuantity, bool needsComment, bool needsDuration)
        {
            DataRow row = equimpentMaintenanceSupplyDataTable.NewRow();

            row["ENTRETIEN_PRODFACT_NOM_TYPE"] = reader.GetStringValue("ENTRETIEN_PRODFACT_NOM_TYPE");
            row["ENTRETIEN_PRODFACT_NOM"] = reader.GetStringValue("ENTRETIEN_PRODFACT_NOM");
            // Cost is passed in by the caller and not read from the reader; a null cost is stored
            // as DBNull.
            row["ENTRETIEN_PRODFACT_COUT"] = cost == null ? DBNull.Value : (object)cost;

            if (needsQuantity)
            {
                decimal? quantity = reader.GetNullableValue<decimal>("ENTRETIEN_PRODFACT_QTE");

                row["ENTRETIEN_PRODFACT_QTE"] = quantity == null ? DBNull.Value : (object)quantity.Value;
                row["ENTRETIEN_PRODFACT_UNITE"] = reader.GetStringValue("ENTRETIEN_PRODFACT_UNITE");
                row["ENTRETIEN_PRODFACT_BATCHNUM"] = reader.GetStringValue("ENTRETIEN_PRODFACT_BATCHNUM");
            }
            if (needsDuration)
            {
                // Replaces the raw type name written above with a localized label whose resource
                // key is the fixed prefix plus the raw value.
                row["ENTRETIEN_PRODFACT_NOM_TYPE"] = ApplicationResources.Instance.GetString("Core.Third.FarmLabor.InputFarmLaborForm." + reader.GetStringValue("ENTRETIEN_PRODFACT_NOM_TYPE"));
                int? hours = reader.GetNullableValue<int>("ENTRETIEN_PRODFACT_DURATION");
                // The duration is divided by 60 into a decimal, so 90 becomes 1.5 and 30 becomes
                // 0.5. This block runs after the quantity block, so with both flags set the
                // duration value overwrites any quantity read from the reader.
                row["ENTRETIEN_PRODFACT_QTE"] = hours == null ? DBNull.Value : (object)(Convert.ToDecimal(hours.Value) / 60);
            }
            if (needsComment)
            {
                row["ENTRETIEN_PRODFACT_COMMENT"] = reader.GetStringValue("ENTRETIEN_PRODFACT_COMMENT");
            }

            equimpentMaintenanceSupplyDataTable.Rows.Add(row);
        }

        #endregion

        #region MileosResult

        /// <summary>
        /// Returns Mileos results for every plot id in filter.Ids within the current domain. The
        /// rows are copied into a detached table, so the returned reader does not depend on the
        /// database session.
        /// </summary>
        public static IDataReader LoadMileosResultsFromPlotIds(FilterBase filter, ConnectBase connect, BusinessResult businessResult)
        {
            // subResult receives only this query's outcome, which keeps the success check below
            // separate from errors already held in businessResult.
            BusinessResult subResult = new BusinessResult();

            using (DataTable plotMileosResultDataTable = GetPlotMileosResultDataTableDescription())
            {
                // The SQL aliases match the table's column names, which lets
                // FillPlotMileosResultDataTable read by the same keys. Rows come back sorted by
                // ResultDate, and an empty id list returns no rows.
                const string strSql = @"
SELECT
	PMR.ResultDate AS MILEOPLOTRESULT_DATERESULTAT,
	PMR.Risk AS MILEOPLOTRESULT_RISQUE,
	PMR.Advice AS MILEOPLOTRESULT_CONSEIL,
	PMR.TypeProductAdviced AS MILEOPLOTRESULT_TYPE_PRODUIT_CONSEILLE,
	PMR.TreatmentDateAdviced AS MILEOPLOTRESULT_DATE_TRAITEMENT_CONSEILLE,
    PMR.Protection AS MILEOPLOTRESULT_PROTECTION
FROM PV.PlotMileosResult PMR
WHERE PMR.DomainId = @DomainId AND PMR.PlotId IN (SELECT Id FROM @PlotIds)
ORDER BY PMR.ResultDate ; ";

                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, subResult))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(strSql))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The plot ids are sent as one table-valued parameter, which the IN clause
                        // reads as a subquery.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.Ids));

                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                FillPlotMileosResultDataTable(plotMileosResultDataTable, reader);
                            }
                        }
                    }
                    // Complete is called only when no error was recorded for this query.
                    if (subResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }

                // The merge takes place after the session is disposed, so the caller sees this
                // query's outcome whether or not the session was completed.
                businessResult.Merge(subResult);

                // The reader is built over the filled table; with no matches it has no rows but
                // still exposes all six columns.
                return plotMileosResultDataTable.CreateDataReader();
            }
        }

        /// <summary>
        /// The result date is the only column always read with GetValue; risk, advised treatment
        /// date and protection may be stored as DBNull.
        /// </summary>
        private static DataTable GetPlotMileosResultDataTableDescription()
        {
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                    {"MILEOPLOTRESULT_DATERESULTAT", typeof (DateTime)},
                    {"MILEOPLOTRESULT_RISQUE", typeof (int)},
                    {"MILEOPLOTRESULT_CONSEIL", typeof (string)},
                    {"MILEOPLOTRESULT_TYPE_PRODUIT_CONSEILLE", typeof (string)},
                    {"MILEOPLOTRESULT_DATE_TRAITEMENT_CONSEILLE", typeof (DateTime)},
                    {"MILEOPLOTRESULT_PROTECTION", typeof (int)}
                }
            };
        }

        /// <summary>
        /// Adds one row from the reader's current record, turning null risk, advised treatment date
        /// and protection into DBNull.Value.
        /// </summary>
        private static void FillPlotMileosResultDataTable(DataTable plotMileosResultDataTable, DataAccessReaderResult reader)
        {
            DataRow row = plotMileosResultDataTable.NewRow();
            row["MILEOPLOTRESULT_DATERESULTAT"] = reader.GetValue<DateTime>("MILEOPLOTRESULT_DATERESULTAT");

            int? risque = reader.GetNullableValue<int>("MILEOPLOTRESULT_RISQUE");
            row["MILEOPLOTRESULT_RISQUE"] = risque == null ? DBNull.Value : (object)risque;

            row["MILEOPLOTRESULT_CONSEIL"] = reader.GetStringValue("MILEOPLOTRESULT_CONSEIL");
            row["MILEOPLOTRESULT_TYPE_PRODUIT_CONSEILLE"] = reader.GetStringValue("MILEOPLOTRESULT_TYPE_PRODUIT_CONSEILLE");

            DateTime? date = reader.GetNullableValue<DateTime>("MILEOPLOTRESULT_DATE_TRAITEMENT_CONSEILLE");
            row["MILEOPLOTRESULT_DATE_TRAITEMENT_CONSEILLE"] = date == null ? DBNull.Value : (object)date;

            int? protection = reader.GetNullableValue<int>("MILEOPLOTRESULT_PROTECTION");
            row["MILEOPLOTRESULT_PROTECTION"] = protection == null ? DBNull.Value : (object)protection;

            plotMileosResultDataTable.Rows.Add(row);
        }
        #endregion

        #region Characteristics

        /// <summary>
        /// Maps a concept to the base table, the base table's key column and the key column used in
        /// its companion characteristic table. For Plot the key is Id and the characteristic table
        /// uses PlotId; for Farm both columns are FarmId. Other concepts leave every label unset,
        /// so callers must reject them first.
        /// </summary>
        private static SubQueryLabels GetSubQueryLabels(Concept concept)
        {
            SubQueryLabels subQueryLabels = new SubQueryLabels();
            switch (concept)
            {
                case Concept.Plot:
                    subQueryLabels.TableName = "PV.Plot";
                    subQueryLabels.TableKey = "Id";
                    subQueryLabels.TableDataKey = "PlotId";
                    break;
                case Concept.Farm:
                    subQueryLabels.TableName = "PV.Farm";
                    subQueryLabels.TableKey = "FarmId";
                    subQueryLabels.TableDataKey = "FarmId";
                    break;
            }
            return subQueryLabels;
        }

        /// <summary>
        /// Returns one row per visible characteristic defined for the concept, with the value
        /// stored for the given business id or an empty value when none is stored. Only Plot and
        /// Farm are accepted.
        /// </summary>
        public static IDataReader LoadCharacteristicsFromBusinessId(Concept concept, Guid businessId, ConnectBase connect, BusinessResult br)
        {
            // This check has to run before GetSubQueryLabels, because other concepts would leave
            // the table and key names unset in the formatted SQL.
            if (concept != Concept.Plot && concept != Concept.Farm)
            {
                throw new ArgumentException("Only used for farm or plot.", "concept");
            }

            BusinessResult subResult = new BusinessResult();

            SubQueryLabels subQueryLabels = GetSubQueryLabels(concept);

            using(var dtCharacteristics = new DataTable
            {
                Locale = CultureInfo.CurrentCulture
            })
            {
                dtCharacteristics.Columns.Add("CHARACTERISTIC_NAME", typeof(string));
                dtCharacteristics.Columns.Add("CHARACTERISTIC_VALUE", typeof(string));
                dtCharacteristics.Columns.Add("CHARACTERISTIC_KIND", typeof(int));
                // {0} is the base table, {1} its key and {2} the key column in the
                // {0}_Characteristic table. For Plot the query reads PV.Plot and joins
                // PV.Plot_Characteristic on TC.PlotId = T.Id. The CROSS JOIN with LEFT JOINs keeps
                // characteristics that have no stored value. List values are stored as GUID text
                // and replaced by the matching list item's name.
                string strCharacteristic = string.Format(CultureInfo.InvariantCulture, @"
SELECT
	V.Name AS Name,
	V.VariableTypeKindId AS Kind,
	CASE WHEN V.VariableTypeKindId = @ListKindId THEN ILV.Name ELSE TC.Value END AS Value,
    VE.UnitName AS UnitName
FROM {0} T
CROSS JOIN PV.Characteristic C
INNER JOIN PV.Variable V ON C.VariableId = V.Id AND C.DomainId = V.DomainId
INNER JOIN PV.VariableExtended VE ON VE.VariableId = V.Id AND VE.DomainId = V.DomainId
LEFT JOIN {0}_Characteristic TC ON TC.CharacteristicVariableId = C.VariableId AND TC.DomainId = C.DomainId AND TC.{2} = T.{1}
LEFT JOIN PV.ItemListVariable ILV ON
	ILV.CharacteristicVariableId = C.VariableId AND
	ILV.DomainId = C.DomainId AND
	V.VariableTypeKindId = @ListKindId AND
	CAST(ILV.Id AS nvarchar(36)) = TC.Value
WHERE T.DomainId = @DomainId AND T.{1} = @Id AND V.ConceptId = @ConceptId AND C.IsVisible = 1
ORDER BY Name ;", subQueryLabels.TableName, subQueryLabels.TableKey, subQueryLabels.TableDataKey);

                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, subResult))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(strCharacteristic))
                    {
                        // @ListKindId is used twice in the SQL: once to choose the list item name
                        // and once to limit the item join to list-type variables.
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@Id", businessId);
                        command.SetParam("@ConceptId", (int)concept);
                        command.SetParam("@ListKindId", (int)CharacteristicKind.List);
                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                DataRow row = dtCharacteristics.NewRow();
                                row["CHARACTERISTIC_NAME"] = reader.GetStringValue("Name");
                                var unit = reader.GetStringValue("UnitName");
                                // A non-empty unit is added to the name in parentheses, so "Depth"
                                // with unit "cm" becomes "Depth (cm)".
                                if (!string.IsNullOrEmpty(unit)) {
                                    row["CHARACTERISTIC_NAME"] = row["CHARACTERISTIC_NAME"]?.ToString() + " (" + unit + ")";
                                }

                                string value = reader.GetStringValue("Value");
                                // List values have already been resolved to item names by the SQL,
                                // yet they are reported with the Numeric kind, the same as numeric
                                // values.
                                switch ((CharacteristicKind)(reader.GetValue<int>("Kind")))
                                {
                                    case CharacteristicKind.Numeric:
                                    case CharacteristicKind.List:
                                        row["CHARACTERISTIC_VALUE"] = value;
                                        row["CHARACTERISTIC_KIND"] = (int)CharacteristicKind.Numeric;
                                        break;
                                    case CharacteristicKind.Text:
                                        row["CHARACTERISTIC_VALUE"] = value;
                                        row["CHARACTERISTIC_KIND"] = (int)CharacteristicKind.Text;
                                        break;
                                    case CharacteristicKind.Date:
                                        // Only the first ten characters of a stored date text are
                                        // kept, so any non-empty value is expected to be at least
                                        // ten characters long; null or empty values pass through
                                        // unchanged.
                                        row["CHARACTERISTIC_VALUE"] = value.IsNotNullOrEmpty() ? value.Substring(0, 10) : value;
                                        row["CHARACTERISTIC_KIND"] = (int)CharacteristicKind.Date;
                                        break;
                                    case CharacteristicKind.Logical:
                                        // Only the exact text "True" gives the localized Yes
                                        // label; any other text, including null or empty, gives
                                        // No.
                                        row["CHARACTERISTIC_VALUE"] = value == "True" ? ApplicationResources.Instance.GetString("Core.Export.Masse.ExportMass.Yes") : ApplicationResources.Instance.GetString("Core.Export.Masse.ExportMass.No");
                                        row["CHARACTERISTIC_KIND"] = (int)CharacteristicKind.Logical;
                                        break;
                                }
                                // A kind missing from the switch still adds a row, but its value
                                // and kind cells stay DBNull.
                                dtCharacteristics.Rows.Add(row);
                            }
                        }
                    }

                    if (subResult.IsSuccess)
                    {
                        session.Complete();
                    }

                    br.Merge(subResult);

                    // The reader is built over the in-memory table, so the caller can read it
                    // after the session ends.
                    return dtCharacteristics.CreateDataReader();
                }
            }
        }
        #endregion

        #region Soil Analysis

        /// <summary>
        /// Private to the class, so only DataAccessDalService code can use it. Most measures are
        /// grouped as a nullable value, a unit string and a nullable coefficient, and several also
        /// have a content-class code and label. Every numeric field is nullable, so a missing
        /// measurement stays null and is not read as zero.
        /// </summary>
        private class SoilAnalysisRepresentation
        {
            public Guid Id { get; set; }
            public string FarmName { get; set; }
            public DateTime? AnalysisDate { get; set; }
            public string Name { get; set; }
            public string Number { get; set; }
            public decimal? SamplingDepth { get; set; }
            public string Comment { get; set; }
            /// <summary>
            /// Visibility is the only non-nullable number here besides Id, so it defaults to 0 when
            /// it is not set.
            /// </summary>
            public short Visibility { get; set; }
            public decimal? PHWater { get; set; }
            public decimal? PHKCL { get; set; }
            public decimal? CNRatio { get; set; }
            public decimal? TotalCaCO3 { get; set; }
            public string UnitTotalCaCO3 { get; set; }
            public decimal? CoeffTotalCaCO3 { get; set; }
            public decimal? FreeCaCO3 { get; set; }
            public string UnitFreeCaCO3 { get; set; }
            public decimal? CoeffFreeCaCO3 { get; set; }
            public decimal? OrganicMatter { get; set; }
            public string UnitOrganicMatter { get; set; }
            public decimal? CoeffOrganicMatter { get; set; }
            public string Code_ElementContentClassOrganicMatter { get; set; }
            public string Label_ElementContentClassOrganicMatter { get; set; }
            public decimal? TotalCarbon { get; set; }
            public string UnitTotalCarbon { get; set; }
            public decimal? CoeffTotalCarbon { get; set; }
            public decimal? P2O5 { get; set; }
            public string UnitP2O5 { get; set; }
            public decimal? CoeffP2O5 { get; set; }
            public string Code_ElementContentClassP2O5 { get; set; }
            public string Label_ElementContentClassP2O5 { get; set; }
            public decimal? K2O { get; set; }
            public string UnitK2O { get; set; }
            public decimal? CoeffK2O { get; set; }
            public string Code_ElementContentClassK2O { get; set; }
            public string Label_ElementContentClassK2O { get; set; }
            public decimal? CaO { get; set; }
            public string UnitCaO { get; set; }
            public decimal? CoeffCaO { get; set; }
            public decimal? MgO { get; set; }
            public string UnitMgO { get; set; }
            public decimal? CoeffMgO { get; set; }
            public string Code_ElementContentClassMgO { get; set; }
            public string Label_ElementContentClassMgO { get; set; }
            public decimal? Sulfur { get; set; }
            public string UnitSulfur { get; set; }
            public decimal? CoeffSulfur { get; set; }
            public decimal? NTotal { get; set; }
            public string UnitNtotal { get; set; }
            public decimal? CoeffNTotal { get; set; }
            public string Code_ElementContentClassNTotal { get; set; }
            public string Label_ElementContentClassNTotal { get; set; }
            /// <summary>
            /// The nitrogen forms use a value, value-unit and value-unit-coefficient naming pattern
            /// instead of the Unit and Coeff prefixes used above, so both patterns must be kept in
            /// mind when mapping fields.
            /// </summary>
            public decimal? NitricN { get; set; }
            public string NitricNUnit { get; set; }
            public decimal? NitricNUnitCoeff { get; set; }
            public decimal? AmmoniacalN { get; set; }
            public string AmmoniacalNUnit { get; set; }
            public decimal? AmmoniacalNUnitCoeff { get; set; }
            public decimal? MineralN { get; set; }
            public string MineralNUnit { get; set; }
            public decimal? MineralNUnitCoeff { get; set; }
            public decimal? OrganicN { get; set; }
            public string OrganicNUnit { get; set; }
            public decimal? OrganicNUnitCoeff { get; set; }
        }
        #endregion
        #endregion
    }
}
