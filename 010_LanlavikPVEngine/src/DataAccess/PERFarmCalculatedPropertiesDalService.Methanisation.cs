/*
 * Reads a farm's methanisation inputs and crop surfaces for one harvest year from SQL Server, and
 * loads the values of one norm crop for that farm. Each query method builds a parameterized
 * command on the connection it is given, filters by domain, farm and harvest year, and reads the
 * rows with a data reader. On a SqlException it records the error in the BusinessResult and
 * rethrows. GetOFAGCropSurface holds the shared surface query, and its two wrappers fix whether it
 * filters by grouping name or by crop code. NormCropResult needs Code set first; GetNormCropValues
 * fills its properties, and GetColumnNames and GetValues then return the chosen fields in matching
 * order.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Classe définissant les méthodes du service d'accès aux seules données de POCO.PERFarmCalculatedProperties (hors ORM).
    /// </summary>
    public partial class PERFarmCalculatedPropertiesDalService
    {
        #region methodes
        /// <summary>
        /// Permet de récupérer les valeurs injectées dans PERFarmCalculatedProperties les informations concernant la méthanisation
        /// </summary>
        /// <param name="farmId"></param>
        /// <param name="harvestYearId"></param>
        /// <param name="pERMethData"></param>
        /// <param name="connectLocal"></param>
        /// <param name="businessResult"></param>
        private static void GetPERMethanisation(Guid farmId, Guid harvestYearId, PERMethanationData pERMethData, Progiciel.Data.Connect connectLocal, BusinessResult businessResult)
        {
            // Selects one row per methanisation entry with its kind id, quantity and N/P values.
            // Only the kind id decides which group of properties in pERMethData a row fills.
            const string emptyQuery =
                @" SELECT 
                                        P.OFAGMethanationKindId
                                        ,P.Quantity
                                        ,P.N
                                        ,P.P
	                                FROM PV.PERMethanation P
	                                WHERE
	                                    P.DomainId = @DomainId
	                                    AND P.HarvestYearId = @HarvestYearId
	                                    AND P.FarmId = @FarmId ";
            Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(emptyQuery);
            // Clears the parameter collection before adding parameters, so the command carries
            // only the three parameters the query names.
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
            // Only SqlException is caught, and it is rethrown after analysis. pERMethData may hold
            // the rows already read when the failure occurs.
            try
            {                
                // SqlDataReader
                
                Microsoft.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader();

                // With no rows, pERMethData keeps its values from before the call. If two rows
                // share a kind, the later row overwrites the earlier one.
                while (dataReader.Read())
                {                   
                    
                    // Kind ids that match none of the branches below are skipped without error.
                    int ofagMethanationKindId = SqlQueryService.GetIntFromDataReader(dataReader, "OFAGMethanationKindId");
                    if (ofagMethanationKindId.Equals((int)OFAGMethanationKindEnum.methanationPhase1))
                    {
                        // Quantity is read with the non-nullable getter, while N and P below are
                        // read as nullable and turned into 0 when NULL. A row with quantity 12 and
                        // NULL N therefore gives LiquidQty 12 and LiquidN 0.
                        pERMethData.PERMethDigestatLiquidQty = SqlQueryService.GetDecimalFromDataReader(dataReader, "Quantity");
                        pERMethData.PERMethDigestatLiquidN = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "N") ?? 0;
                        pERMethData.PERMethDigestatLiquidP = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "P") ?? 0;
                    }
                    else if (ofagMethanationKindId.Equals((int)OFAGMethanationKindEnum.methanationPhase2))
                    {
                        pERMethData.PERMethDigestatSolidQty = SqlQueryService.GetDecimalFromDataReader(dataReader, "Quantity");
                        pERMethData.PERMethDigestatSolidN = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "N") ?? 0;
                        pERMethData.PERMethDigestatSolidP = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "P") ?? 0;
                    }
                    else if (ofagMethanationKindId.Equals((int)OFAGMethanationKindEnum.methanationType1))
                    {
                        pERMethData.PERMethFumierQty = SqlQueryService.GetDecimalFromDataReader(dataReader, "Quantity");
                        pERMethData.PERMethFumierN = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "N") ?? 0;
                        pERMethData.PERMethFumierP = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "P") ?? 0;
                    }
                    else if (ofagMethanationKindId.Equals((int)OFAGMethanationKindEnum.methanationType2))
                    {
                        pERMethData.PERMethLisierQty = SqlQueryService.GetDecimalFromDataReader(dataReader, "Quantity");
                        pERMethData.PERMethLisierN = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "N") ?? 0;
                        pERMethData.PERMethLisierP = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "P") ?? 0;
                    }
                    else if (ofagMethanationKindId.Equals((int)OFAGMethanationKindEnum.methanationType3))
                    {
                        // For this kind only the quantity is kept. The row's N and P values are
                        // ignored, and the class has no properties for them.
                        pERMethData.PERMethResidusLegumesQty = SqlQueryService.GetDecimalFromDataReader(dataReader, "Quantity");                        
                    }                    
                }

                // Closing the reader here frees the connection for the next command run on it.
                dataReader.Close();
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                // The handler records the SQL error in businessResult, and the bare throw rethrows
                // the original exception with its stack trace.
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Récupère la somme des surfaces des cultures présentes dans l'assolement d'une exploitation par GroupingItemName
        /// </summary>
        /// <param name="farmId"></param>
        /// <param name="harvestYearId"></param>
        /// <param name="groupingItemName"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        private static decimal GetOFAGCropSurfaceFromGroupingItemName(Guid farmId, Guid harvestYearId, string groupingItemName, Progiciel.Data.Connect connect, BusinessResult businessResult, bool onlyForeign = false)
        {
            // Passes a null code, so the shared query filters only by grouping name. An empty
            // groupingItemName makes the call return 0 without touching the database.
            return GetOFAGCropSurface(farmId, harvestYearId, groupingItemName, null, connect, businessResult, onlyForeign);
        }

        /// <summary>
        /// Récupère la somme des surfaces des cultures présentes dans l'assolement d'une exploitation par code
        /// </summary>
        /// <param name="farmId"></param>
        /// <param name="harvestYearId"></param>
        /// <param name="code"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        private static decimal GetOFAGcropSurfaceFromCode(Guid farmId, Guid harvestYearId, string code, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Passes a null grouping name and keeps onlyForeign at its default of false, so plots
            // are filtered by OFAG crop code whatever their country.
            return GetOFAGCropSurface(farmId, harvestYearId, null, code, connect, businessResult);
        }
        #endregion

        #region methodes statiques

        /// <summary>
        /// Récupère la somme des surfaces des cultures présentes dans l'assolement d'une exploitation par groupingItemName et/ou par code. 
        /// si aucun des paramètre n'est passé alors on retourne 0
        /// </summary>
        /// <param name="farmId">Id de l'exploitation</param>
        /// <param name="harvestYearId">Id du millesime</param>
        /// <param name="groupingItemName">Nom du groupe</param>
        /// <param name="code">Code de la culture</param>
        /// <param name="connect">instance de connexion MWC</param>
        /// <param name="businessResult">Instance de résultat de données</param>
        /// <returns>Surface des cultures par code ou groupe, retourne 0 si aucun groupe ou code n'est au donné</returns>
        private static decimal GetOFAGCropSurface(Guid farmId, Guid harvestYearId, string groupingItemName, string code, Progiciel.Data.Connect connect, BusinessResult businessResult, bool onlyForeign = false)
        {
            // Starts at 0 and is returned unchanged when neither a grouping name nor a code is
            // given.
            decimal surface = 0.0m;
            // Query
            string selectQuery =
               @"    SELECT ISNULL(SUM(Surface), 0) SURFACE
                                        FROM PV.Plot P
                                            INNER JOIN PV.PlotPER PER on P.Id = PER.PlotPERId AND P.DomainId = PER.DomainId
                                            INNER JOIN PV.OFAGCrop OFAG on PER.OFAGCropId = OFAG.Id -- Pas de jointure sur DomainId car la culture OFAG est sur le domaine 105
                                            LEFT OUTER JOIN PV_System.OFAGGrouping Grouping on OFAG.OFAGGroupingId = Grouping.Id    
                              ";

            // Adds the joins from a plot's city up through the two region levels to its country.
            // These joins are needed only for the country filter added to the WHERE clause.
            if (onlyForeign)
            {
                selectQuery +=
                   @"           INNER JOIN PV.City ON (P.DomainId = PV.City.DomainId AND P.CityId = PV.City.Id)
	                                    INNER JOIN PV.RegionLevel2 ON (PV.City.RegionLevel2LocationId = PV.RegionLevel2.LocationId)
	                                    INNER JOIN PV_System.RegionLevel1 ON (PV.RegionLevel2.RegionLevel1LocationId = PV_System.RegionLevel1.LocationId )
	                                    INNER JOIN PV_System.Country ON (PV_System.RegionLevel1.CountryLocationId = PV_System.Country.LocationId) ";
            }

            // The WHERE clause is appended after any optional joins, because SQL requires all
            // joins to come before WHERE.
            selectQuery +=
               @"
                                        WHERE P.DomainId = @DomainId
                                            AND P.FarmId = @FarmId
                                            AND P.HarvestYearId = @HarvestYearId ";
            if (onlyForeign)
            {
                // Keeps only plots whose country's managed country id differs from the one bound
                // to @ManagedCountry below.
                selectQuery += @" AND PV_System.Country.ManagedCountryId <> @ManagedCountry ";
            }
            // The grouping name wins when both filters are given, and the code is then ignored.
            // The parameter block below uses the same if/else order, so each placeholder in the
            // SQL gets its matching parameter.
            if (!string.IsNullOrEmpty(groupingItemName))
            {
                // Because of this WHERE test, crops with no grouping row from the LEFT OUTER JOIN
                // are dropped when filtering by grouping name. They still count when filtering by
                // code.
                selectQuery += @"AND Grouping.Name = @GroupingItemName ;";

            }
            else if (!string.IsNullOrEmpty(code))
            {
                selectQuery += "AND OFAG.Code = @Code ;";
            }
            else
            {
                // Neither filter is set, so the method returns 0 before creating a command. This
                // keeps the query from summing every plot of the farm.
                return surface;
            }
            Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(selectQuery);
            // Parameters
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
            // @ManagedCountry is added only in the onlyForeign case, matching the only case where
            // the query text refers to it.
            if (onlyForeign)
            {
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ManagedCountry", (int)Country.ManagedCountryEnum.France));
            }
            if (!string.IsNullOrEmpty(groupingItemName))
            {
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@GroupingItemName", groupingItemName));
            }
            else if (!string.IsNullOrEmpty(code))
            {
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", code));
            }
            try
            {
                Microsoft.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader();
                // The SUM aggregate returns exactly one row. ISNULL turns the empty case into 0,
                // so two matching plots of 3.5 and 2.25 give 5.75 and no match gives 0.
                while (dataReader.Read())
                {
                    surface = SqlQueryService.GetDecimalFromDataReader(dataReader, "SURFACE");
                }
                dataReader.Close();
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
            // An SqlException never reaches this line because it is rethrown, so the value
            // returned here always comes from a completed read or the early return above.
            return surface;
        }
        #endregion
    }

    /// <summary>
    /// Classe contenant les information pour la méthanisation
    /// </summary>
    public class PERMethanationData
    {
        /// <summary>
        /// propriete digestatLiquidQty
        /// </summary>
        public decimal PERMethDigestatLiquidQty { get; set; }

        /// <summary>
        /// propriete digestat LiquidN
        /// </summary>
        public decimal? PERMethDigestatLiquidN { get; set; }

        /// <summary>
        /// propriete digestat LiquidP
        /// </summary>
        public decimal? PERMethDigestatLiquidP { get; set; }

        /// <summary>
        /// propriete digestatSolidQty
        /// </summary>
        public decimal PERMethDigestatSolidQty { get; set; }
        /// <summary>
        /// propriete digestatSolidN
        /// </summary>
        public decimal? PERMethDigestatSolidN { get; set; }

        /// <summary>
        /// propriete digestatSolidP
        /// </summary>
        public decimal? PERMethDigestatSolidP { get; set; }

        /// <summary>
        /// propriete fumierQty
        /// </summary>
        public decimal PERMethFumierQty { get; set; }

        /// <summary>
        /// propriete fumierN
        /// </summary>
        public decimal? PERMethFumierN { get; set; }

        /// <summary>
        /// propriete fumierP
        /// </summary>
        public decimal? PERMethFumierP { get; set; }

        /// <summary>
        /// propriete lisierQty
        /// </summary>
        public decimal PERMethLisierQty { get; set; }

        /// <summary>
        /// propriete lisierN
        /// </summary>
        public decimal? PERMethLisierN { get; set; }

        /// <summary>
        /// propriete lisierP
        /// </summary>
        public decimal? PERMethLisierP { get; set; }

        /// <summary>
        /// propriete residus légumes Qty
        /// </summary>
        public decimal PERMethResidusLegumesQty { get; set; }
    }

    /// <summary>
    /// Classe contenant les informations pour les cultures norme
    /// </summary>
    public class NormCropResult
    {
        /// <summary>
        /// Propriété code
        /// </summary>
        public NormCropCode Code { get; set; }

        /// <summary>
        /// Propriété Standard Yield
        /// </summary>
        public int? StandardYield { get; set; }

        /// <summary>
        /// Propriété Surface
        /// </summary>
        public decimal? Surface { get; set; }

        /// <summary>
        /// Propriété CustomYield
        /// </summary>
        public decimal? CustomYield { get; set; }

        /// <summary>
        /// Propriété N
        /// </summary>
        public decimal? NNeeds { get; set; }

        /// <summary>
        /// Propriété PNeeds
        /// </summary>
        public decimal? PNeeds { get; set; }

        /// <summary>
        /// Propriété SameValue
        /// </summary>
        public short SameValue { get; set; }

        /// <summary>
        /// Retourner la liste de noms des champs dans la classe
        /// </summary>
        /// <param name="required"></param>
        /// <returns></returns>
        public List<DataColumn> GetColumnNames(NormCropRequiredFields required)
        {
            // Builds one typed DataColumn per selected field, named from a template with XXX
            // replaced by the string value of Code.
            List<DataColumn> values = new List<DataColumn>();

            // Enum.GetValues returns the members sorted by their numeric value. GetValues walks
            // the same order, so each column here lines up with the value at the same index there.
            foreach (NormCropRequiredFields value in Enum.GetValues(typeof(NormCropRequiredFields)))
            {
                // Takes each flag fully contained in required and skips All, so the combined value
                // adds no extra column.
                if ((required & value) == value && value != NormCropRequiredFields.All)
                {
                    // The else-if chain adds at most one column per enum member, and a member that
                    // matches none of the branches adds nothing.
                    if (value.HasFlag(NormCropRequiredFields.Surface))
                    {
                        // Each column's type matches its property: int for StandardYield, short
                        // for SameValue, and decimal for the others.
                        values.Add(new DataColumn("PER_CULT_NORME_XXX_SURF".Replace("XXX", EnumHelperPV.StringValueOf(Code)), typeof(decimal)));
                    }
                    else if (value.HasFlag(NormCropRequiredFields.StandardYield))
                    {
                        values.Add(new DataColumn("PER_CULT_NORME_XXX_RDT_STD".Replace("XXX", EnumHelperPV.StringValueOf(Code)), typeof(int)));
                    }
                    else if (value.HasFlag(NormCropRequiredFields.CustomYield))
                    {
                        values.Add(new DataColumn("PER_CULT_NORME_XXX_RDT_PERSO".Replace("XXX", EnumHelperPV.StringValueOf(Code)), typeof(decimal)));
                    }
                    else if (value.HasFlag(NormCropRequiredFields.NNeeds))
                    {
                        values.Add(new DataColumn("PER_CULT_NORME_XXX_BES_PLOT_PER_N".Replace("XXX", EnumHelperPV.StringValueOf(Code)), typeof(decimal)));
                    }
                    else if (value.HasFlag(NormCropRequiredFields.PNeeds))
                    {
                        values.Add(new DataColumn("PER_CULT_NORME_XXX_BES_PLOT_PER_P".Replace("XXX", EnumHelperPV.StringValueOf(Code)), typeof(decimal)));
                    }
                    else if (value.HasFlag(NormCropRequiredFields.SameValue))
                    {
                        values.Add(new DataColumn("PER_CULT_NORME_XXX_MEME_VAL".Replace("XXX", EnumHelperPV.StringValueOf(Code)), typeof(short)));
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Retourner la liste des champs dans la classe
        /// </summary>
        /// <param name="required"></param>
        /// <returns></returns>
        public List<Object> GetValues(NormCropRequiredFields required)
        {
            // Returns the property values in the same order as the columns from GetColumnNames for
            // the same required flags. Nullable properties are added as null when they have no
            // value.
            List<Object> selectedValues = new List<Object>();

            // Uses the same enumeration and test as GetColumnNames. Changing the branch order in
            // only one of the two methods would shift values out of line with their columns.
            foreach (NormCropRequiredFields value in Enum.GetValues(typeof(NormCropRequiredFields)))
            {
                if ((required & value) == value && value != NormCropRequiredFields.All)
                {
                    if (value.HasFlag(NormCropRequiredFields.Surface))
                    {
                        selectedValues.Add(Surface);
                    }
                    else if (value.HasFlag(NormCropRequiredFields.StandardYield))
                    {
                        selectedValues.Add(StandardYield);
                    }
                    else if (value.HasFlag(NormCropRequiredFields.CustomYield))
                    {
                        selectedValues.Add(CustomYield);
                    }
                    else if (value.HasFlag(NormCropRequiredFields.NNeeds))
                    {
                        selectedValues.Add(NNeeds);
                    }
                    else if (value.HasFlag(NormCropRequiredFields.PNeeds))
                    {
                        selectedValues.Add(PNeeds);
                    }
                    else if (value.HasFlag(NormCropRequiredFields.SameValue))
                    {
                        // SameValue is a short and is boxed as 0 or 1, so it is never null, unlike
                        // the other values.
                        selectedValues.Add(SameValue);
                    }
                }
            }
            // The list's length equals the number of selected flags that match one of the
            // branches.
            return selectedValues;
        }
        /// <summary>
        /// Méthode permettant de récupérer les Norme de Culture d'une exploitation par code
        /// </summary>
        /// <param name="farmId"></param>
        /// <param name="harvestYearId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public void GetNormCropValues(Guid farmId, Guid harvestYearId, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Query
            string selectQuery =
                @"    SELECT 
					        		PV.Plot.Surface AS SURF,
                                    PV.PlotPER.StandardYield AS RDT_STD,
                                    PV.PlotPER.CustomYield AS RDT_PERSO,
                                    PV.PlotPER.N AS BESOIN_PLOT_N,
                                    PV.PlotPER.P AS BESOIN_PLOT_P,
                                    PV.NormCrop.StandardYield AS BESOIN_REF_RDT_STD
					        FROM
						        PV.Plot
                                    INNER JOIN PV.PlotPER ON (PV.PlotPER.PlotPERId = PV.Plot.Id AND PV.PlotPER.DomainId = PV.Plot.DomainId)
                                    INNER JOIN PV.NormCrop ON PV.NormCrop.Id = PV.PlotPER.NormCropId
					        WHERE
						        PV.Plot.DomainId = @DomainId
						        AND
								PV.Plot.HarvestYearId = @HarvestYearId
						        AND
								PV.Plot.FarmId = @FarmId
                                AND
                                PV.Plot.PVPlotKindId IN (Select Id From @PVPlotKindIds)
                                AND
                                PV.NormCrop.Code = @Code ";
            // Joins each plot to its PER settings and to the norm crop, restricted to the farm,
            // harvest year, plot kinds and the crop code of this instance.
            Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand(selectQuery);
            // Parameters
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

            // PvPlot kind (Normal - Mixte - Silo)
            HashSet<int> pvPlotKindIds = new HashSet<int> { (int)PlotTypeEnum.Normal, (int)PlotTypeEnum.Mixed, (int)PlotTypeEnum.Silo };
            // Sends the allowed plot kinds as a table-valued parameter, which the query reads with
            // its sub-select on @PVPlotKindIds.
            command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", pvPlotKindIds));

            // Code must be set before the call, because its string value selects the norm crop
            // rows.
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", EnumHelperPV.StringValueOf(Code)));
            try
            {
                // SqlDataReader
                Microsoft.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader();

                // Counts the rows read, so the first row can set the values that every later row
                // is compared against.
                int i = 0;

                // With no rows, every property keeps its value from before the call.
                while (dataReader.Read())
                {
                    int? rstd = null;
                    decimal? rperso = null;
                    decimal? bespern = null;
                    decimal? bespelp = null;

                    // Adds each plot's surface to the current Surface, with null counted as 0. On
                    // a fresh instance, plots of 10 and 5 give 15.
                    Surface = (Surface ?? 0) + SqlQueryService.GetDecimalFromDataReader(dataReader, "SURF");
                    // The standard yield stays null when the column is NULL. The custom yield and
                    // N/P needs below become 0 instead.
                    rstd = SqlQueryService.GetNullableIntFromDataReader(dataReader, "RDT_STD");
					rperso = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RDT_PERSO") ?? 0;
					bespern = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BESOIN_PLOT_N") ?? 0;
					bespelp = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BESOIN_PLOT_P") ?? 0;

                    // The first row sets the values to compare against and marks them as the same
                    // for now.
                    if (i == 0)
                    {
                        StandardYield = rstd;
                        CustomYield = rperso;
                        NNeeds = bespern;
                        PNeeds = bespelp;
                        SameValue = 1;
                    }
                    else
                    {
                        // Lifted == on nullables treats two nulls as equal and a null versus a
                        // value as unequal. A plot with standard yield 70 followed by one with
                        // NULL therefore ends the loop.
                        if (StandardYield == rstd && CustomYield == rperso && NNeeds == bespern && PNeeds == bespelp)
                        {
                            SameValue = 1;
                        }
                        else
                        {
                            // When plots disagree, SameValue becomes 0 and Surface is reset to 0,
                            // and the loop stops. The yield and needs keep the first row's values.
                            SameValue = 0;
                            Surface = 0;
                            break;
                        }
                    }
                    i++;
                }

                // The reader is closed before the referential lookup, which runs its own command
                // on the same connection.
                dataReader.Close();

                // si le rendement standard ou les besoins N/P sont nuls ou négatifs, on va sur le referentiel pour obtenir les valeurs
                if (StandardYield <= 0 || NNeeds <= 0 || PNeeds <= 0)
                {
                    // A null StandardYield, NNeeds or PNeeds makes its lifted comparison false, so
                    // no rows means no lookup. A plot whose N is NULL has NNeeds 0, which does
                    // trigger it. When the lookup runs, all three values are replaced, including
                    // any that were positive.
                    decimal[] refValues = GetNormCropReferentialValues(connect);
                    // refValues holds the yield, N and P at indexes 0, 1 and 2. The yield came
                    // from an int column, so the cast back to int loses nothing.
                    StandardYield = (int)refValues[0];
                    NNeeds = refValues[1];
                    PNeeds = refValues[2];
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Méthode permettant de récupérer les valeurs dans le table de Norme de Culture (NormCrop)
        /// </summary>
        /// <param name="connect"></param>
        /// <returns></returns>
        private decimal[] GetNormCropReferentialValues(Progiciel.Data.Connect connect)
        {
            // Uses a local BusinessResult, so errors from this lookup are not added to the
            // caller's result.
            BusinessResult businessResult = new BusinessResult();
            // Starts as three zeros, which are returned unchanged when no NormCrop row matches the
            // code.
            decimal[] referenceValues = new decimal[3];

            // The session and the command and reader inside it are in using blocks, so they are
            // disposed even when the query throws.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                const string selectQuery = @"
					    SELECT N, P, StandardYield
					    FROM
						    PV.NormCrop
					    WHERE
						    PV.NormCrop.DomainId = @DomainId
						    AND
                            PV.NormCrop.Code = @Code ";

                using (Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(selectQuery))
                {
                    command.Parameters.Clear();
                    // This query filters on the Lanlavik domain id parameter instead of the domain
                    // id used by the other queries in this file.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", EnumHelperPV.StringValueOf(Code)));

                    using (Data.SqlClient.DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // If several rows match the code, the last row read supplies all three
                        // values.
                        while (dataReader.Read())
                        {
                            // The indexes follow the yield, N, P order that GetNormCropValues
                            // expects, not the column order of the SELECT. NULL columns become 0.
                            referenceValues[0] = SqlQueryService.GetNullableIntFromDataReader(dataReader, "StandardYield") ?? 0;
                            referenceValues[1] = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "N") ?? 0;
                            referenceValues[2] = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "P") ?? 0;
                        }
                    }
                }
                // Complete is called only after the read finishes without throwing, before the
                // session is disposed.
                session.Complete();
            }
            return referenceValues;
        }
    }
}
