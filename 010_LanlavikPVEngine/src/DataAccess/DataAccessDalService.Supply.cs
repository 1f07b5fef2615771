/*
 * Builds and runs the SQL for supply printing. LoadSupply loads supplies with their fertilizer
 * contents, using one column and join set for export and another for display.
 * LoadSupplyFertiPlotAction loads fertilizer supply details for plot actions. Both methods
 * assemble the statement in the same order: SELECT list, FROM and joins, a WHERE on the
 * table-valued @SupplyIds, then the caller's orderBy text. Each then adds parameters under the
 * same conditions as the SQL fragments that use them. Each returns a reader opened with
 * CloseConnection, so the caller's disposal of the reader ends the connection. SQL errors are
 * recorded in businessResult and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using System.Globalization;
using Lanlavik.PV.Common;
using PV.Engine.Entities.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Classe d'accés aux données : Impression
    /// </summary>
    public partial class DataAccessDalService
    {
        #region Supply

        /// <summary>
        /// CU 3.6 - Impression Approvisionnement
        /// Charger la liste des Supply à afficher (sans le national data set des engrais).
        /// </summary>
        /// <param name="filter">Filtre à Appliquer</param>
        /// <param name="orderBy">application du tri de colonnes (possible car on est en mode déconnecté)</param>
        /// <param name="connect">Connexion</param>
        /// <returns>les champs d'un Supply</returns>
        public IDataReader LoadSupply(SupplyPrintingFilter filter,
            string orderBy,
            Connect connect, BusinessResult businessResult)
        {
            // filter is required, because every branch below reads it.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // A null value in these local copies means "no filter on this criterion".
            List<Guid> supplyIds = null;
            Guid? harvestYearId = null;

            // A local BusinessResult lets the catch block call Analyze even when the caller passed
            // none.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (filter.SupplyIds != null)
                supplyIds = filter.SupplyIds;

            if (filter.HarvestYearId.HasValue)
                harvestYearId = filter.HarvestYearId;

            Connect localConnect = DalHelper.GetConnectLocal(connect);

            try
            {
                string sqlQuery;

                // Both branches end with a trailing comma, so the shared column list appended
                // below continues the same SELECT. In export mode the SELECT starts with the extra
                // Cuaderno contents (organic, nitric and urea N, soluble P2O5, COT and the metal
                // contents). It also includes the detail code of the FertiRef reference
                // fertilizer.
                if (filter.IsExport)
                {
                    sqlQuery = "SELECT\r\n" +
                                        "PV.CuadernoFertilizerDataSet.OrganicN AS APPRO_TENEUR_ORGANICN ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.NitricN AS APPRO_TENEUR_NITRICN ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.UreaN AS APPRO_TENEUR_UREAN ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.SolubleP2O5 AS APPRO_TENEUR_SOLUBLEP2O5 ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.COT AS APPRO_TENEUR_COT ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.Cd as APPRO_TENEUR_Cd ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.Pb as APPRO_TENEUR_Pb ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.Ni as APPRO_TENEUR_Ni ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.Hg as APPRO_TENEUR_Hg ,\r\n" +
                                        "PV.CuadernoFertilizerDataSet.Cr as APPRO_TENEUR_Cr ,\r\n" +
                                        "FertiRef.FertilizingMaterialDetailsCode AS  APPRO_DETAILMATIEREFERTILISANTE , ";
                }
                else
                {
                    // In display mode, DISTINCT removes duplicate rows produced by the joins. The
                    // names come from localized resources, and each unit symbol falls back to
                    // Unit.Symbol through ISNULL when the resource expression is NULL. The four
                    // Cuaderno contents here use aliases that differ from the export ones.
                    sqlQuery = "SELECT DISTINCT" +
                                        "			PV.Supply.Name AS APPRO_NOM," +
                                            SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId", "APPRO_NOMFAMILLE") + "," +
                                            SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyCategory.NameResourceId", "APPRO_NOMCATEGORIE") + "," +
                                        "ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + ", PV.Unit.Symbol ) AS APPRO_UNITE,	" +
                                        "PV.Unit.Conversion	AS APPRO_COEF_UNITE," +
                                        "PV_System.SupplyKind.SupplyFertilizerKindId AS APPRO_TYPE," +
                                        "ISNULL(" + SqlQueryService.GetResourceString("Unite_achat.SymbolResourceId") + ", Unite_achat.Symbol ) AS APPRO_UNITE_ACHAT," +
                                        "PV.CuadernoFertilizerDataSet.OrganicN AS APPRO_TENEUR_N_ORGANIQUE ," +
                                        "PV.CuadernoFertilizerDataSet.NitricN AS APPRO_TENEUR_N_NITRIQUE ," +
                                        "PV.CuadernoFertilizerDataSet.UreaN AS APPRO_TENEUR_N_URIQUE ," +
                                        "PV.CuadernoFertilizerDataSet.SolubleP2O5 AS APPRO_TENEUR_P2O5_SOLUBLE , ";
                }



                // These columns are shared by both modes: ids, recognition id, nutrient contents
                // from FertilizerDataSet, and the Cuaderno material. The FROM keyword follows
                // them. The fragments rely on their embedded tabs and spaces to separate SQL
                // keywords, so keep that whitespace when editing.
                sqlQuery = sqlQuery +
                                        "\r\n			PV.Supply.Id AS APPRO_IDT,\n" +
                                        "            PV.Supply.SupplyKindId AS APPRO_TYPE_IDT,\n" +
                                        "            PV.Fertilizer.RecognitionId AS FERTILIZER_RECOGNITION_ID,\n" +
                                        "            PV.FertilizerDataSet.N AS APPRO_TENEUR_N,\n" +
                                        "			PV.FertilizerDataSet.P2O5 AS APPRO_TENEUR_P,\n" +
                                        "			PV.FertilizerDataSet.K2O AS APPRO_TENEUR_K,\n" +
                                        "			PV.FertilizerDataSet.MgO AS APPRO_TENEUR_MG,\n" +
                                        "			PV.FertilizerDataSet.CaO AS APPRO_TENEUR_CA,\n" +
                                        "			PV.FertilizerDataSet.SO3 AS APPRO_TENEUR_S,\t\t\t\t\t\t\t\t\t			\n" +
                                        "			PV.FertilizerDataSet.NH4 AS APPRO_TENEUR_NH4,\n" +
                                        "			PV.FertilizerDataSet.Na2O AS APPRO_TENEUR_NA2O,\n" +
                                        "			PV.FertilizerDataSet.B AS APPRO_TENEUR_B,\n" +
                                        "			PV.FertilizerDataSet.Cu AS APPRO_TENEUR_CU,\n" +
                                        "			PV.FertilizerDataSet.Zn AS APPRO_TENEUR_ZN,\n" +
                                        "			PV.FertilizerDataSet.Mn AS APPRO_TENEUR_MN,\n" +
                                        "			PV.FertilizerDataSet.Fe AS APPRO_TENEUR_FE,\n" +
                                        "			PV.FertilizerDataSet.Mo AS APPRO_TENEUR_MO,\n" +
                                        "			PV.FertilizerDataSet.Co AS APPRO_TENEUR_CO,\n" +
                                        "            PV.FertilizerDataSet.OrganicMatter AS APPRO_TENEUR_MATORG,\n" +
                                        "            PV.FertilizerDataSet.DryMatter AS APPRO_TENEUR_MS,\n" +
                                        "            PV.FertilizerDataSet.C_N AS APPRO_TENEUR_CN,\n" +
                                        "            \n" +
                                        "            PV.Fertilizer.CuadernoFertilizerMaterialId AS  APPRO_CUADERNOFERTIMATID,\n" +
                                        "            PV_System.CuadernoFertilizerMaterial.Name AS APPRO_NOM_MAT_FERT\n" +
                                        "		FROM" +
                                        "			PV.Supply";

                if (filter.IsExport)
                {
                    // In export mode, the INNER JOIN on FertilizerDataSet keeps only supplies that
                    // have a data set row. FertiRef is a second alias of Fertilizer, matched
                    // through NationalSupplyId in the @LanlavikDomainId domain, and supplies the
                    // reference detail code. SupplyKind and Unit are not joined here because the
                    // export columns do not use them.
                    sqlQuery = sqlQuery + "		INNER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id)\n" +
                                        "            LEFT OUTER JOIN PV.CuadernoFertilizerDataSet ON (PV.CuadernoFertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.CuadernoFertilizerDataSet.FertilizerSupplyId= PV.Supply.Id)\n" +
                                        "			LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)\n" +
                                        "            LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)\n" +
                                        "            LEFT OUTER JOIN PV.Fertilizer AS FertiRef ON (PV.Supply.NationalSupplyId = FertiRef.FertilizerId AND FertiRef.DomainId = @LanlavikDomainId )";
                }
                else
                {
                    // In display mode, kind, category and unit are inner joins, so a supply
                    // missing one of those rows is dropped. Fertilizer data are left-joined, so
                    // supplies that are not fertilizers still appear with NULL contents.
                    // Unite_achat is the purchase unit.
                    sqlQuery = sqlQuery + "		INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId" +
                                        "		INNER JOIN PV_System.SupplyCategory ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id" +
                                        "		INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId" +
                                        "       LEFT OUTER JOIN PV.Fertilizer ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)" +
                                        "       LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)" +
                                        "		LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id)" +
                                        "       LEFT OUTER JOIN PV.CuadernoFertilizerDataSet ON (PV.CuadernoFertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.CuadernoFertilizerDataSet.FertilizerSupplyId= PV.Supply.Id)" +
                                        "       LEFT OUTER JOIN PV.Unit Unite_achat ON Unite_achat.Id = PV.Supply.PurchaseUnitId ";
                }

                // With ids, rows are limited to the current domain and to the ids in the
                // @SupplyIds table parameter. With a null or empty list, the query filters on Id
                // IS NULL instead of returning every supply.
                if (supplyIds != null && supplyIds.Count > 0)
                {
                    sqlQuery = sqlQuery + " WHERE (PV.Supply.DomainId = @DomainId AND PV.Supply.Id IN (SELECT Id FROM @SupplyIds)) ";
                }
                else
                {
                    sqlQuery = sqlQuery + " WHERE PV.Supply.Id IS NULL ";
                }

                // The harvest-year condition applies only when a non-empty year is given. Supplies
                // of kinds other than the three organic kinds always pass this condition.
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    // In export mode, an organic-kind row passes only if its FertilizerDataSet
                    // year matches and its Cuaderno year is missing or equal. Example: a manure
                    // data set for the chosen year Y with a Cuaderno row for another year gives
                    // ISNULL(other, Y) = Y, which is false, so the row is excluded. With no
                    // Cuaderno row, ISNULL yields Y and the row passes.
                    if (filter.IsExport)
                    {
                        sqlQuery = sqlQuery + " AND (\r\n" +
                                                    "\t\t\t\t\t\t\t\t\t\t(PV.Supply.SupplyKindId <> @LivestockManureId\r\n" +
                                                    "\t\t\t\t\t\t\t\t\t\tAND PV.Supply.SupplyKindId <> @OrgAmendmentAndFertilizerId\r\n" +
                            "\t\t\t\t\t\t\t\t\t\tAND PV.Supply.SupplyKindId <> @OtherOrgAmendmentId)\r\n" +
                            "\t\t\t\t\t\t\t\t\t\tOR (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId AND (ISNULL(PV.CuadernoFertilizerDataSet.HarvestYearId,@HarvestYearId)=@HarvestYearId) ))  ";
                    }
                    else
                    {
                        // In display mode, organic kinds must have a FertilizerDataSet row for the
                        // chosen year. No Cuaderno year is checked here.
                        sqlQuery = sqlQuery + " AND (\r\n" +
                                                   "\t\t\t\t\t\t\t\t\t\t(PV.Supply.SupplyKindId <> @LivestockManureId\r\n" +
                                                   "\t\t\t\t\t\t\t\t\t\tAND PV.Supply.SupplyKindId <> @OrgAmendmentAndFertilizerId\r\n" +
                            "\t\t\t\t\t\t\t\t\t\tAND PV.Supply.SupplyKindId <> @OtherOrgAmendmentId)\r\n" +
                            "\t\t\t\t\t\t\t\t\t\tOR ((PV.Supply.SupplyKindId = @LivestockManureId\r\n" +
                            "\t\t\t\t\t\t\t\t\t\tOR PV.Supply.SupplyKindId = @OrgAmendmentAndFertilizerId\r\n" +
                            "\t\t\t\t\t\t\t\t\t\tOR PV.Supply.SupplyKindId = @OtherOrgAmendmentId) AND PV.FertilizerDataSet.HarvestYearId = @HarvestYearId) )";
                    }

                }

                // orderBy is appended as given, right after the WHERE text. It must therefore be
                // empty or a complete clause that can follow it.
                sqlQuery = sqlQuery + orderBy;

                // Création de la requête
                SqlCommand command = localConnect.CreateSqlCommand(sqlQuery);

                command.Parameters.Clear();

                // @DomainId and @LanlavikDomainId are always added, even though the SQL references
                // them only with a non-empty id list and in export mode respectively.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("LanlavikDomainId"));
                // The year and kind parameters are added under the same test as the year
                // condition, so that the SQL and its parameters always match.
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    // Each kind's string value is parsed as an invariant-culture integer. A value
                    // that is not numeric makes Convert.ToInt32 throw before the query runs.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@LivestockManureId", Convert.ToInt32(SupplyKinds.LivestockManure.StringValueOf(), CultureInfo.InvariantCulture)));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@OrgAmendmentAndFertilizerId", Convert.ToInt32(SupplyKinds.OrgAmendmentAndFertilizer.StringValueOf(), CultureInfo.InvariantCulture)));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@OtherOrgAmendmentId", Convert.ToInt32(SupplyKinds.OtherOrgAmendment.StringValueOf(), CultureInfo.InvariantCulture)));
                }
                // paramètres de filtrage
                if (supplyIds != null && supplyIds.Count > 0)
                {
                    // This table-valued parameter feeds "SELECT Id FROM @SupplyIds". It is added
                    // only when that fragment was written.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                }

                // There is no finally block here, because the connection must stay open while the
                // caller reads. Disposing the reader closes it.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                // The error is recorded in businessResult and then rethrown unchanged.
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }
        }

        /// <summary>
        /// CU 3.6 bis - Impression Approvisionnement
        /// Charger la liste des Supply à afficher (sans le national data set des engrais)
        /// ET affichage des informations complémentaires des Supply engrais (Pour l'affichage des opérations sur 
        /// parcelle ayant un appro engrais).
        /// </summary>
        /// <param name="filter">Filtre à appliquer</param>
        /// <param name="orderBy">tri à appliquer</param>
        /// <param name="connect">Connexion</param>
        /// <returns>les champs d'un Supply d'enrais</returns>
        public IDataReader LoadSupplyFertiPlotAction(SupplyFertiPlotActionPrintingFilter filter, string orderBy,
            Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            Guid? harvestId = null;
            // An empty list with no filter ids leads to the Id IS NULL branch below.
            List<Guid> supplyIds = new List<Guid>();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // IsNullOrEmpty also rejects Guid.Empty, so an empty id is treated as "no harvest".
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestId))
            {
                harvestId = filter.HarvestId;
            }

            if (filter.SupplyIds != null)
                supplyIds = filter.SupplyIds;

            Connect localConnect = DalHelper.GetConnectLocal(connect);

            try
            {
                // Création de la requête
                string sqlQuery = " SELECT " +
                                            "PV.Supply.Id AS IDT_APPRO," +
                                            "PV.Supply.Name AS NOM_APPRO," +
                                            "PV_System.SupplyCategory.Id AS ID_CATEGORIE," +
                                            "PV_System.SupplyFertilizerKind.Id AS TYPE_FERTILISANT," +
                                            "ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + ", PV.Unit.Symbol ) AS UNITE_APPRO," +
                                            "PV.Unit.Conversion AS COEFF_CONV_UNITE_APPRO," +
                                            "PV.FertilizerDataSet.N AS TENEUR_N," +
                                            "PV.FertilizerDataSet.P2O5 AS TENEUR_P," +
                                            "PV.FertilizerDataSet.K2O AS TENEUR_K," +
                                            "ISNULL(" + SqlQueryService.GetResourceString("Unit_2.SymbolResourceId") + ", Unit_2.Symbol  ) AS UNITE_TENEUR_APPRO," +
                                            "Unit_2.Conversion AS COEFF_CONV_UNITE_TENEUR_APPRO," +
                                            "PV_System.CuadernoFertilizerMaterial.Name AS APPRO_NOM_MAT_FERT," +
                                            "\r\n" +
                                            "PV.Fertilizer.IsStandardizedOrApproved\t\t\t    AS FERTILISANT_NORME_OU_HOMOLOGUE," +
                                            "PV.FertilizerDataSet.LivestockOrigin               AS POURCENTAGE_ORIGINE_ELEVAGE" +
                                        " FROM" +
                                            " PV.Supply" +
                                            " INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId" +
                                            " INNER JOIN PV_System.SupplyCategory ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id" +
                                            " INNER JOIN PV_System.SupplyFertilizerKind ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId" +
                                            " INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId" +
                                            " LEFT OUTER JOIN PV.Unit as Unit_2 ON Unit_2.Id = PV_System.SupplyKind.ComponentDataUnitId" +
                                            "  LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)" +
                                            "  LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)\r\n";

                // With a harvest, the join accepts the data set for that year or a year-less one.
                // Example: a supply with rows for year Y and for NULL yields two rows.
                if (!GuidHelper.IsNullOrEmpty(harvestId))
                {
                    sqlQuery = sqlQuery + " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)) ";
                }
                else
                {
                    // Without a harvest, only the year-less data set is joined. A supply lacking
                    // one still appears with NULL contents.
                    sqlQuery = sqlQuery + " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND PV.FertilizerDataSet.HarvestYearId IS NULL) ";
                }
                

                //WHERE
                if (supplyIds != null && supplyIds.Count > 0)
                {
                    sqlQuery += " WHERE" +
                                " PV.Supply.DomainId = @DomainId" +
                                " AND" +
                                " PV.Supply.Id IN (SELECT Id FROM @SupplyIds) ";
                }
                else
                {
                    sqlQuery += " WHERE PV.Supply.Id IS NULL ";
                }

                // The caller's sort text is appended verbatim after the WHERE clause.
                sqlQuery = sqlQuery + orderBy;

                // Création de la requête
                SqlCommand command = localConnect.CreateSqlCommand(sqlQuery);

                command.Parameters.Clear();

                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
               
                // paramètres de filtrage
                if (!GuidHelper.IsNullOrEmpty(harvestId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestId.Value));
                }
                if (supplyIds != null && supplyIds.Count > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                }

                // As in LoadSupply, the caller's disposal of the reader also closes the
                // connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }
        }
        #endregion

    }
}
