using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Common.Fertilizing;
using System.Data;
using Lanlavik.Data;
using System.Globalization;
using Lanlavik.PV.Common.Action;
using Microsoft.Data.SqlClient;


namespace Lanlavik.PV.Engine.DataAccess
{
	/// <summary>
	/// Classe de service data access des PV.Operation.
	/// </summary>
	public partial class DataAccessDalService
	{
        /// <summary>
        /// Retourne l'id de la destination de la parcelle associée à une parcelle de fertilisation, qui pourra être utilisé dans le rapport de fertilisation
        /// </summary>
        /// <param name="fertiPlotId">Guid</param>
        /// <returns>L'id de la destination</returns>
        /// <remarks>
        /// Algorithme à utiliser pour la destination de type prairie : 
        /// 1. s'il n'y a aucune prairie : retourner valeur par défaut
        /// 2. s'il n'y a qu'une prairie : retourner sa destination
        /// 3. s'il n'y a qu'un mode d'exploitation pâturage, retourner 'Pâturage'
        /// 4. si aucune des conditions précédentes :
        /// 							a. déterminer la prairie ayant le pourcentage le plus élevé 
        /// 												(pourcentage de répartition, sinon objectif de rendement, sinon 100%)
        /// 							b. s'il n'existe qu'une seule prairie avec le pourcentage le plus élevé, retourner sa destination
        /// 							c. sinon, retourner la prairie ayant l'exportation d’azote au m² la plus élevée parmi celles ayant le pourcentage le plus élevé
        /// 												(si l'exportation d'azote n'est pas renseignée pour une prairie, utilisation de 0 pour le comparer aux prairies restantes)
        /// </remarks>
        private int GetCropDestinationId(Guid fertiPlotId)
        {
            ParameterHelper.CheckNullParameter(fertiPlotId, "fertiPlotId");

            // This result only receives the messages from the exception handler.
            var businessResult = new Lanlavik.Data.BusinessResult();
            int cropDestinationVal = 0;
            var crop = new CropExport();

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {

                    {
                        //Récupération de l'ensemble des prairies de la parcelle de fertilisation
                        crop.MeadowExports = GetMeadowExports(fertiPlotId, connect);

                        //Chargement des données concernant les prairies (mode d'exploitation)
                        Dictionary<string, decimal> meadowFarmingModes = GetMeadowFarmingModes(fertiPlotId, connect);
                        if (meadowFarmingModes.Count == 0)
                        {
                            // No meadow mode at all gives 0, which is also the value returned for
                            // unknown codes.
                            return cropDestinationVal;
                        }
                        else
                        {
                            // This stays null until a branch picks a mode. It is then mapped by
                            // the string overload.
                            string codeMeadowFarmingMode = null;
                            //S'il n'y a qu'une seule prairie
                            if (meadowFarmingModes.Count == 1)
                            {
                                //Retourne la destination correspondant au mode d'exploitation
                                codeMeadowFarmingMode = meadowFarmingModes.Keys.ToList()[0];
                            }
                            //Sinon, s'il n'y a qu'un mode d'exploitation de type pâturage
                            else if (!string.IsNullOrEmpty(meadowFarmingModes.Keys.ToList().Find(delegate(string item) { return item == MeadowFarmingModeCode.FASTROTATIONPASTURE || item == MeadowFarmingModeCode.FREEINTENSIVEPASTURE || item == MeadowFarmingModeCode.SLOWROTATIONPASTURE || item == MeadowFarmingModeCode.FASTROTATIONGRAZING || item == MeadowFarmingModeCode.SLOWROTATIONGRAZING; })))
                            {
                                //Retourne 'Pâturage'
                                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.Grazing), CultureInfo.InvariantCulture);
                                // With two or more modes, the presence of any pasture or grazing
                                // code among them is enough to return Grazing. Shares and exports
                                // are not looked at in that case.
                                return cropDestinationVal;
                            }
                            //Sinon :
                            //	1.Détermine la ou les prairies ayant le pourcentage le plus élevé 
                            //			(sinon objectif de rendement, sinon 100%)
                            else
                            {
                                string keyMax = string.Empty;
                                decimal maxValue = default(decimal);
                                foreach (KeyValuePair<string, decimal> kvp in meadowFarmingModes)
                                {
                                    string key = kvp.Key;
                                    decimal value = kvp.Value;
                                    // The first entry is always taken, and the strict comparison
                                    // keeps the earliest key on a tie. For example, {A: 40, B: 60,
                                    // C: 60} gives keyMax = B and maxValue = 60.
                                    if (string.IsNullOrEmpty(keyMax) || value > maxValue)
                                    {
                                        keyMax = key;
                                        maxValue = value;
                                    }
                                } 
                                
                                // If more than one mode shares maxValue, the tie is settled by
                                // nitrogen export. In the example above, B and C both hold 60, so
                                // this branch runs.
                                if (meadowFarmingModes.Values.ToList().FindAll(delegate(decimal item) { return item == maxValue; }).Count > 1)
                                { 
                                decimal? meadowHigherExportNValue = null;

                                //		2. Recherche la prairie avec la plus grande exportation d’azote.
                                //(si l'exportation d'azote n'est pas renseignée pour une prairie, utilisation de 0 pour le comparer aux prairies restantes)
                                foreach (KeyValuePair<string, decimal> kvp in meadowFarmingModes)
                                {
                                    string key = kvp.Key;
                                    decimal value = kvp.Value;
                                    if (value == maxValue)
                                    {
                                        //Calcul du pourcentage real en fonction de la destination de la prairie
                                        int destinationId = GetCropDestinationId(key);
                                        // Tied modes are matched to exports through their crop
                                        // destination id, not through the code, and only the first
                                        // export with that destination is used. Two codes that map
                                        // to the same destination therefore compare against the
                                        // same export.
                                        MeadowExport meadowExport = crop.MeadowExports.Find(delegate(MeadowExport item) { return item.CropDestinationId == destinationId; });
                                        if (meadowExport!=null)
                                        {
                                            // The strict comparison means that on equal exports
                                            // the mode enumerated first keeps the win.
                                            // MeadowExportNValue always has a value here, because
                                            // GetMeadowExports turns NULL into 0.
                                            if (!meadowHigherExportNValue.HasValue || meadowExport.MeadowExportNValue.Value > meadowHigherExportNValue)
                                            {
                                                meadowHigherExportNValue = meadowExport.MeadowExportNValue.Value;
                                                codeMeadowFarmingMode = key;
                                            }
                                        }
                                    }

                                }
                                // This is reached when no tied mode found a matching export. It
                                // falls back to the first key in the dictionary, whatever its
                                // share.
                                if (string.IsNullOrEmpty(codeMeadowFarmingMode))
                                {
                                    codeMeadowFarmingMode = meadowFarmingModes.Keys.ToList()[0];
                                }
                                }
                                //sinon
                                else
                                { codeMeadowFarmingMode = keyMax;
                                }

                            }
                            //Retourne la destination correspondant au mode d'exploitation
                            cropDestinationVal = GetCropDestinationId(codeMeadowFarmingMode);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                    // The exception is passed to the handler and then rethrown, so callers still
                    // see the SqlException.
                    throw;
                }

                // Every path that does not return early ends here with the destination mapped from
                // the chosen mode.
                return cropDestinationVal;
            }
        }

        /// <summary>
        /// Retourne l'id de la destination de la parcelle associée à une parcelle, qui pourra être utilisé dans le rapport de fertilisation
        /// </summary>
        /// <param name="meadowFarmingModeCode">Code du mode d'exploitation de la prairie</param>
        /// <returns>L'id de la destination</returns>
        private int GetCropDestinationId(string meadowFarmingModeCode)
        {
            // Maps one mode code to a destination id. The mapping is many to one: three different
            // codes give PermanentConvertibleGrassland, for example.
            ParameterHelper.CheckNullParameter(meadowFarmingModeCode, "meadowFarmingModeCode");

            // The default of 0 is what an unmatched code returns.
            int cropDestinationVal = 0;
            if (meadowFarmingModeCode == MeadowFarmingModeCode.FASTROTATIONPASTURE || meadowFarmingModeCode == MeadowFarmingModeCode.FREEINTENSIVEPASTURE || meadowFarmingModeCode == MeadowFarmingModeCode.FASTROTATIONGRAZING)
            {
                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.PermanentConvertibleGrassland), CultureInfo.InvariantCulture);
            }
            else if (meadowFarmingModeCode == MeadowFarmingModeCode.SLOWROTATIONPASTURE)
            {
                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.GrassLandPermanentProductive), CultureInfo.InvariantCulture);
            }
            else if (meadowFarmingModeCode == MeadowFarmingModeCode.SILAGING)
            {
                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.PermanentConvertibleGrasslandDehydratable), CultureInfo.InvariantCulture); 
            }
            else if (meadowFarmingModeCode == MeadowFarmingModeCode.WRAPPING)
            {
                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.GrasslandProductivePermanentEnruled), CultureInfo.InvariantCulture);
            }
            else if (meadowFarmingModeCode == MeadowFarmingModeCode.EARLYHAY || meadowFarmingModeCode == MeadowFarmingModeCode.HAYREGROWTH)
            {
                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.Hey), CultureInfo.InvariantCulture);
            }
            else if (meadowFarmingModeCode == MeadowFarmingModeCode.LATEHAY)
            {
                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.LatePasture), CultureInfo.InvariantCulture);
            }
            else if (meadowFarmingModeCode == MeadowFarmingModeCode.SAPPYHARVESTING || meadowFarmingModeCode == MeadowFarmingModeCode.EXCLUSIVEMOWING)
            {
                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.ExclusiveMowedMeadow), CultureInfo.InvariantCulture);
            }
             else if (meadowFarmingModeCode == Lanlavik.PV.Common.Fertilizing.MeadowFarmingModeCode.SLOWROTATIONGRAZING)
            {
                cropDestinationVal = Convert.ToInt32(EnumHelperPV.StringValueOf(CropDestination.Grazing), CultureInfo.InvariantCulture);
            }
            // Any code not listed above returns 0, the same value as "no meadow".
            return cropDestinationVal;
        }

        /// <summary>
        /// Charge la liste des exports en Azote d'une parcelle de fertilisation
        /// </summary>
        /// <param name="fertiPlotId">Guid</param>
        /// <param name="connect">Connexion</param>
        /// <returns>MeadowExportCollection</returns>
        private static MeadowExportCollection GetMeadowExports(Guid fertiPlotId, Connect connect)
        {
            MeadowExportCollection MeadowExports = new MeadowExportCollection();

            // Both joins are LEFT OUTER, so a fertilized plot with no crop destination still
            // yields one row with NULL columns. The plot filter also appears in the WHERE clause.
            string queryOther = @" SELECT
								PV.Crop_CropDestination.MeadowExport,
								PV.Crop_CropDestination.CropDestinationId
							FROM
								PV.FertiPlot
								LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = PV.FertiPlot.CropId AND PV.Crop.DomainId = PV.FertiPlot.DomainId)
								LEFT OUTER JOIN PV.Crop_CropDestination ON (PV.Crop_CropDestination.CropId = PV.FertiPlot.CropId AND PV.Crop_CropDestination.DomainId = PV.FertiPlot.DomainId)
							WHERE
								PV.FertiPlot.DomainId = @DomainId
								AND PV.FertiPlot.Id = @FertiPlotId ";

            SqlCommand sqlCommand = connect.CreateSqlCommand(queryOther);
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
            SqlDataReader dataReader = sqlCommand.ExecuteReader();
            while (dataReader.Read())
            {
                MeadowExport meadowExport = new MeadowExport();
                meadowExport.CropDestinationId = SqlQueryService.GetIntFromDataReader(dataReader, "CropDestinationId");
                meadowExport.MeadowExportNValue = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowExport");
                if (!meadowExport.MeadowExportNValue.HasValue)
                {
                    // A NULL export becomes 0, so tie-breaking can compare values without null
                    // checks.
                    meadowExport.MeadowExportNValue = 0; //si NULL pour la prairie, la valeur de l'azote exporté sera 0.
                }
                MeadowExports.Add(meadowExport);
            }
            // The reader is closed before returning because the same connection runs the next
            // command. A connection allows only one open reader unless multiple active result sets
            // are enabled.
            dataReader.Close();

            return MeadowExports;
        }

        /// <summary>
        /// Charge le code du mode d'exploitation (sous la forme d'un dictionnary de code, objectif, distribution du rendement) de toutes les prairies associées à une parcelle de fertilisation
        /// </summary>
        /// <param name="fertiPlotId">Guid</param>
        /// <param name="connect">Connexion</param>
        /// <returns>Dictionary&lt;meadowFarmingModeCode, objectifRendement et distributionRendement&gt;</returns>
        private static Dictionary<string, decimal> GetMeadowFarmingModes(Guid fertiPlotId, Connect connect)
        {
            Dictionary<string, decimal> meadowFarmingModes = new Dictionary<string, decimal>();
            // The WHERE clause filters on the link table, which turns the first LEFT JOIN into an
            // inner one in effect. A plot with no linked list data returns no rows, and the result
            // is an empty dictionary.
            string query = @" SELECT 
									PV.FertiPlot.Id,
									PV.FertiPlot.ObjectiveYieldDistribRate1,
									PV.FertiPlot.ObjectiveYieldDistribRate2,
									PV.FertiPlot.ObjectiveYieldDistribRate3,
									FertiListData_1.Code as Code1,
									FertiListData_2.Code as Code2,
									FertiListData_3.Code as Code3,
									FertiListData_4.Code as Code4
							FROM
									PV.FertiPlot
									LEFT OUTER JOIN PV.FertiPlot_FertiListData ON (PV.FertiPlot_FertiListData.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlot_FertiListData.DomainId = PV.FertiPlot.DomainId)
									LEFT OUTER JOIN PV.FertiListData AS FertiListData_1 ON (FertiListData_1.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId1)
									LEFT OUTER JOIN PV.FertiListData AS FertiListData_2 ON (FertiListData_2.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId2)
									LEFT OUTER JOIN PV.FertiListData AS FertiListData_3 ON (FertiListData_3.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId3)
									LEFT OUTER JOIN PV.FertiListData AS FertiListData_4 ON (FertiListData_4.Id = PV.FertiPlot_FertiListData.FertiListDataId AND PV.FertiPlot_FertiListData.FertiListDataKindId = @FertiListDataKindId4)
							WHERE
									PV.FertiPlot_FertiListData.FertiPlotId =  @FertiPlotId
									AND
									PV.FertiPlot.DomainId = @DomainId";

            SqlCommand sqlCommand = connect.CreateSqlCommand(query);
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId1", GetFertiListDataKindId(FertiListDataKind.LanduseMode1)));
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId2", GetFertiListDataKindId(FertiListDataKind.LanduseMode2)));
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId3", GetFertiListDataKindId(FertiListDataKind.LanduseMode3)));
            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiListDataKindId4", GetFertiListDataKindId(FertiListDataKind.LanduseMode4)));
            SqlDataReader dataReader = sqlCommand.ExecuteReader();
            while (dataReader.Read())
            {
                // The rates come from the fertilized plot itself, so every row carries the same
                // three values. Only the code columns change between rows.
                decimal? yieldGoalDistributionRate1 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate1");
                decimal? yieldGoalDistributionRate2 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate2");
                decimal? yieldGoalDistributionRate3 = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ObjectiveYieldDistribRate3");
                string meadowFarmingModeCode1 = SqlQueryService.GetStringFromDataReader(dataReader, "Code1");
                string meadowFarmingModeCode2 = SqlQueryService.GetStringFromDataReader(dataReader, "Code2");
                string meadowFarmingModeCode3 = SqlQueryService.GetStringFromDataReader(dataReader, "Code3");
                string meadowFarmingModeCode4 = SqlQueryService.GetStringFromDataReader(dataReader, "Code4");
                // Each link row has a single kind, so the four aliased joins usually fill at most
                // one Code column per row. The null checks skip the others.
                if (meadowFarmingModeCode1 != null)
                {
                    if (!yieldGoalDistributionRate1.HasValue)
                    {
                        yieldGoalDistributionRate1 = 0; //si NULL pour le pourcentage de répartition du mode d'exploitation, la valeur sera 0.
                    }
                    // Dictionary.Add throws ArgumentException when a code is already present, and
                    // that includes a code already added from an earlier row. The same mode cannot
                    // appear twice for one plot.
                    meadowFarmingModes.Add(meadowFarmingModeCode1, yieldGoalDistributionRate1.Value);
                }
                if (meadowFarmingModeCode2 != null)
                {
                    if (!yieldGoalDistributionRate2.HasValue)
                    {
                        yieldGoalDistributionRate2 = 0; //si NULL pour le pourcentage de répartition du mode d'exploitation, la valeur sera 0.
                    }
                    meadowFarmingModes.Add(meadowFarmingModeCode2, yieldGoalDistributionRate2.Value);
                }
                if (meadowFarmingModeCode3 != null)
                {
                    if (!yieldGoalDistributionRate3.HasValue)
                    {
                        yieldGoalDistributionRate3 = 0; //si NULL pour le pourcentage de répartition du mode d'exploitation, la valeur sera 0.
                    }
                    meadowFarmingModes.Add(meadowFarmingModeCode3, yieldGoalDistributionRate3.Value);
                }
                //Si un quatrième attribut est renseigné, le pourcentage est considéré à 100 (valeur dénominateur pour le calcul)
                if (meadowFarmingModeCode4 != null)
                {
                    // A fourth mode code gets the fixed value 1. The first three use their stored
                    // rates, so this value only counts in the maximum search against those rates.
                    meadowFarmingModes.Add(meadowFarmingModeCode4, 1);
                }
            }
            // The reader is closed for the same reason: the caller keeps using this connection.
            dataReader.Close();

            return meadowFarmingModes;
        }

        /// <summary>
        /// Charge les actions à exporter
        /// </summary>
        /// <param name="filter">filtre FertiPlotActionPrintingFilter</param>
        /// <param name="orderBy">ordre de trie sql</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Message de retour : peut être null</param>
        /// <returns>Chargement effectué avec succès</returns>
        public IDataReader LoadFertiPlotAction(FertiPlotActionPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            Guid fertiPlotId = Guid.Empty;
            List<Guid> actionIds = null;

            // A result object always exists, so the exception handler never receives null.
            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }

            if (!GuidHelper.IsNullOrEmpty(filter.FertiPlotId))
            {
                fertiPlotId = filter.FertiPlotId;
            }
            if (filter.ActionIds != null)
            {
                actionIds = filter.ActionIds;
            }
            // The connection comes from the helper, based on the one passed in.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            {
                try
                {
                    String query = @"SELECT DISTINCT
														PV.Action.Id                    AS PARC_FUM_INTERV_IDINTERV,
														PV.ActionSupport.SupportId      AS PARC_FUM_INTERV_IDSUPPORT,";

                    // The plot column is added only when filtering by plot, because PV.Plot is
                    // joined only in that case. The set of columns therefore depends on the
                    // filter.
                    if (fertiPlotId != Guid.Empty)
                    {
                        query += "       PV.Plot.Id                      AS PARC_FUM_INTERV_IDPARC,";
                    }

                    query += @"           PV.Action.StartingDate          AS PARC_FUM_INTERV_DATEDEBUT,
														PV.Action.EndingDate            AS PARC_FUM_INTERV_DATEFIN,
														PV.Operation.Name               AS PARC_FUM_INTERV_NOMOP,
														PV.Operation.Id                 AS PARC_FUM_INTERV_IDOPERATION," + SqlQueryService.GetResourceStringFromTarget("PV_System.OperationKind.NameResourceId", "PARC_FUM_INTERV_NOMCATEGINTERV") + @",
														PV_System.OperationKind.Id      AS PARC_FUM_INTERV_IDCATEGINTERV,
														PV.ActionSupport.WorkedSurface  AS PARC_FUM_INTERV_SURFTRV,
														PV.Action.Comment               AS PARC_FUM_INTERV_COMMENT,
														PV.Action.MotivationComment     AS PARC_FUM_INTERV_MOTIVATIONCOMMENT,
														PV.Action.DrenchVolume          AS PARC_FUM_INTERV_VOLBOUILLIE,
														PV.Action.ActionOrder           AS PARC_FUM_INTERV_NUMORDRE,
														PV.BurryingDelay.Name           AS PARC_FUM_INTERV_DELAIENFOUISSEMENT,
														PV.BurryingMode.Name            AS PARC_FUM_INTERV_MODEENFOUISSEMENT
													FROM
														  PV.Action
														  INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
														  INNER JOIN PV.Operation  ON (PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId)
														  INNER JOIN PV_System.OperationKind  ON PV.Operation.OperationKindId = PV_System.OperationKind.Id
														  LEFT OUTER JOIN PV.BurryingDelay  ON (PV.BurryingDelay.DomainId = PV.Action.DomainId AND PV.BurryingDelay.Id = PV.Action.BurryingDelayId)
														  LEFT OUTER JOIN PV.BurryingMode  ON (PV.BurryingMode.DomainId = PV.Action.DomainId AND PV.BurryingMode.Id = PV.Action.BurryingModeId) ";

                    // This is the same condition as the column check above. Both must stay in
                    // step, or the select list will refer to PV.Plot without joining it.
                    if (!GuidHelper.IsNullOrEmpty(fertiPlotId))
                    {
                        query += @" LEFT OUTER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
									  LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id) ";

                        query += @" WHERE
										((PV.FertiPlot.DomainId = @DomainId AND PV.FertiPlot.Id = @FertiPlotId) ";
                        
                        // This closes the plot condition, and the AND chains it to the action
                        // filter below. The action filter is always appended, so the WHERE clause
                        // is never left dangling.
                        query += @") AND ";
                    }
                    else
                    {
                        // Without a plot filter, the action filter is the first condition.
                        query += " WHERE ";
                    }

                    // If no action ids are given, the IS NULL condition is used. It matches no
                    // row, because Action.Id is joined through inner joins, so the reader comes
                    // back empty.
                    if (actionIds != null && actionIds.Count > 0)
                    {
                        //Filtre sur les actionIds
                        query += " (PV.Action.DomainId = @DomainId AND PV.Action.Id IN (SELECT Id FROM @ActionIds)) ";
                    }
                    else
                    {
                        //Filtre par défaut pour employer la requête suivante
                        query += " PV.Action.Id IS NULL ";
                    }

                    //Filtre sur le statut validé
                    query += " AND PV.Action.ActionStatusId = @ActionStatusId ";
                    // orderBy is appended as given, so it must be a full clause including ORDER
                    // BY, or empty.
                    query += orderBy;

                    SqlCommand command = connectLocal.CreateSqlCommand(query);
                    // The command is new, so clearing it leaves the parameter list exactly as
                    // added below.
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The table parameter is added only when the query refers to @ActionIds. This
                    // must match the condition used to build the filter.
                    if (actionIds != null && actionIds.Count > 0)
                    {
                        // Ajout des ids des actions dans le paramètre de type guidtable  
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    }
                    if (!GuidHelper.IsNullOrEmpty(fertiPlotId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlotId));
                    }
                    // Only validated actions are returned.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", GetActionStatusesId(ActionStatuses.Validated)));

                    // CloseConnection makes the connection close when the caller closes the
                    // reader. The caller owns the reader and must dispose of it.
                    return command.ExecuteReader(CommandBehavior.CloseConnection);

                }
                catch (SqlException ex)
                {
                    (new SqlDataExceptionHandler<object>()).Analyze(ex, businessResult);
                    throw;
                }

            }
        }
	}
}
