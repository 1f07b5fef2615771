/*
 * Reads and writes crop reference data for the crop data-access service, and inserts, loads and
 * updates growth stages. The data covers meadow exports per crop destination, botanical species
 * ids, PAC crop ids, PER crop associations, RN codes and a crop's attachment kind. Crop updates
 * and deletions are handed to CropUpdater and CropDeleter, and growth-stage loading goes to
 * GrowthStageLoader. Each query is limited by a domain parameter, either the current domain or the
 * Lanlavik domain, depending on the method. Growth-stage writes run inside a TransactionScope that
 * completes only when the business result is clean. UpdateGrowthStages calls AddGrowthStages to
 * insert stages it could not find when the filter targets the minimal level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using System.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System.Transactions;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// CropDalService.
    /// </summary>
    /// <history>
    /// 22148 06/01/2016 Création
    /// Implémentation du pattern générique
    /// </history>
    public partial class CropDalService
    {
        /// <summary>
        /// Builds one MeadowExport per crop destination of the crop by merging that destination's
        /// separate nitrogen, phosphorus and potassium rows. Each non-null value is multiplied by
        /// internalUnitConversions[yieldUnitId], so yieldUnitId must be a key of that dictionary as
        /// soon as any value is non-null. For example, rows (destination 3, Nitrogen, 2.5) and (3,
        /// Phosphorus, 1.0) with a conversion of 1000 give one export with N = 2500, P = 1000 and K
        /// left null. If the crop has no destination rows, the national list for the species is
        /// returned instead.
        /// </summary>
        private static MeadowExportCollection LoadCropMeadowExport(Guid cropId, int botanicalSpeciesId, Guid yieldUnitId, Dictionary<Guid, decimal> internalUnitConversions, Connect connectLocal)
        {
            MeadowExportCollection meadowExports = new MeadowExportCollection();
            // The name expression from GetResourceString is spliced into the select list, and the
            // reader below reads it back under the column name Name.
            string sql = @"
SELECT
    PV.Crop_CropDestination.CropDestinationId,
    PV.Crop_CropDestination.FertiElementId,
    PV.Crop_CropDestination.MeadowExport, " + SqlQueryService.GetResourceString("PV_System.CropDestination.NameResourceId", "Name") + @" 
FROM PV.Crop_CropDestination
INNER JOIN PV_System.CropDestination ON PV.Crop_CropDestination.CropDestinationId = PV_System.CropDestination.Id
WHERE PV.Crop_CropDestination.DomainId = @DomainId
AND PV.Crop_CropDestination.CropId = @CropId;";
            using (SqlCommand command = connectLocal.CreateSqlCommand(sql))
            {
                command.Parameters.Clear();
                // The crop's destinations are read in the domain given by CreateDomainIdParameter,
                // whereas the national fallback uses the Lanlavik domain.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));
                using (SqlDataReader dataReader = command.ExecuteReader())
                {
                    // Keying by destination id lets the one-row-per-nutrient result fold into a
                    // single MeadowExport per destination.
                    Dictionary<int, MeadowExport> localCropFertilizerNutrientMeadowExport = new Dictionary<int, MeadowExport>();
                    while (dataReader.Read())
                    {
                        int cropDestinationId = SqlQueryService.GetIntFromDataReader(dataReader, "CropDestinationId");
                        if (!localCropFertilizerNutrientMeadowExport.ContainsKey(cropDestinationId))
                        {
                            localCropFertilizerNutrientMeadowExport.Add(cropDestinationId, new MeadowExport());
                        }
                        // Id and name are rewritten on every row of the destination. This is
                        // harmless because every row of the same destination joins to the same
                        // CropDestination record.
                        localCropFertilizerNutrientMeadowExport[cropDestinationId].CropDestinationId = cropDestinationId;
                        localCropFertilizerNutrientMeadowExport[cropDestinationId].Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");

                        // Elements other than N, P and K fall to the default branch and set no
                        // value. Their destination still gets an entry carrying its id and name.
                        FertiElements fertiElement = FertilizingHelper.GetFertiElements(SqlQueryService.GetIntFromDataReader(dataReader, "FertiElementId"));

                        switch (fertiElement)
                        {
                            case FertiElements.Nitrogen:
                                // If two rows of the same destination carry the same element, the
                                // later row overwrites the earlier value.
                                localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportNValue = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowExport");
                                if (localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportNValue != null)
                                {
                                    localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportNValue = localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportNValue * internalUnitConversions[yieldUnitId];
                                }
                                break;
                            case FertiElements.Phosphorus:
                                localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportPValue = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowExport");
                                if (localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportPValue != null)
                                {
                                    localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportPValue = localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportPValue * internalUnitConversions[yieldUnitId];
                                }
                                break;
                            case FertiElements.Potassium:
                                localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportKValue = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowExport");
                                if (localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportKValue != null)
                                {
                                    localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportKValue = localCropFertilizerNutrientMeadowExport[cropDestinationId].MeadowExportKValue * internalUnitConversions[yieldUnitId];
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    meadowExports.AddRange(localCropFertilizerNutrientMeadowExport.Values.ToList());
                }
            }

            // The fallback triggers only when the crop has no destination rows at all. A
            // destination whose values are all null still counts as a result and does not trigger
            // it.
            if (meadowExports.IsNullOrEmpty())
            {
                // National exports carry only the destination id and name; their N, P and K values
                // stay unset.
                meadowExports = LoadNationalMeadowExport(botanicalSpeciesId, connectLocal);
            }

            return meadowExports;
        }

        /// <summary>
        /// Charge les exports prairies nationnaux.
        /// </summary>
        /// <param name="botanicalSpeciesId">L'espèce de la prairie.</param>
        /// <param name="connect">La connexion à la base de données.</param>
        /// <returns>Les exports prairies nationnaux.</returns>
        /// <history>
        /// [08/11/2017][60028][FAR] Creation
        /// </history>
        public static MeadowExportCollection LoadNationalMeadowExport(int botanicalSpeciesId, Connect connect)
        {
            // Lists the crop destinations linked to a botanical species in the Lanlavik domain,
            // with no nutrient values.
            MeadowExportCollection meadowExports = new MeadowExportCollection();
            // DISTINCT collapses repeated (Id, Name) pairs when a species is linked to the same
            // destination by more than one BotanicalSpec_CropDest row.
            string sql = @"
SELECT DISTINCT 
    PV_System.CropDestination.Id, " + SqlQueryService.GetResourceString("PV_System.CropDestination.NameResourceId", "Name") + @" 
FROM PV_System.CropDestination
INNER JOIN PV.BotanicalSpec_CropDest ON PV_System.CropDestination.Id = PV.BotanicalSpec_CropDest.CropDestinationId
WHERE PV.BotanicalSpec_CropDest.DomainId = @DomainId AND PV.BotanicalSpec_CropDest.BotanicalSpeciesId = @BotanicalSpeciesId;";
            using (SqlCommand command = connect.CreateSqlCommand(sql))
            {
                command.Parameters.Clear();
                // The Lanlavik domain parameter, not the current domain, selects the national
                // links.
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpeciesId));
                using (SqlDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        MeadowExport meadowExport = new MeadowExport();
                        meadowExport.CropDestinationId = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                        meadowExport.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                        meadowExports.Add(meadowExport);
                    }
                }
            }
            return meadowExports;
        }

        /// <summary>
        /// Met à jour les cultures (ingrédients) ainsi que les cultures d'association (s'il y en a).
        /// </summary>
        /// <param name="crops">Les cultures à mettre à jour.</param>
        /// <param name="cropFilter">Le filtre du chargement.</param>
        /// <returns>Les cultures ainsi que leur associations modifiées (CropId => NationalCropId).</returns>
        /// <history>
        /// [15/12/2016][PFE_16500][3.2.0] Création
        /// </history>
        /// <history>
        /// [22/09/2017][FAR][60028] Modification pour la gestion de référentiels nationaux	
        /// [31/01/2018][FAR][60028] - ajout cropfilter en paramètre
        /// [05/03/2018][FAR][60028] - Passage mode connecté
        /// [29/10/2018][PFE_18097][7.3.2.0] - Normalisation des Ids (CropId -> CultureId)
        /// </history>
        public static BusinessResult<Dictionary<Guid, Guid>> UpdateCrops(CropCollection crops, CropFilter cropFilter)
        {
            // The service's IsReferentialUpdate setting is copied onto the updater before Execute,
            // so the updater runs in the same referential mode as the service.
            CropUpdater cropUpdater = new CropUpdater();
            cropUpdater.IsReferentialUpdate = IsReferentialUpdate;
            cropUpdater.Execute(crops, cropFilter);
            BusinessResult<Dictionary<Guid, Guid>> businessResult = new BusinessResult<Dictionary<Guid, Guid>>();
            // Violations from the updater are merged into a new result. The value returned is the
            // updater's own ModifiedCropsIds dictionary, read after Execute has filled it.
            businessResult.Merge(cropUpdater.BR);
            businessResult.Value = cropUpdater.ModifiedCropsIds;
            return businessResult;
        }

        /// <summary>
        /// Maps each crop id to its botanical species id by reading PV.Harvest rows in the current
        /// domain. Ids with no row in that domain are simply absent from the dictionary. Repeated
        /// ids in cropIds do not produce repeated rows, because the filter is an IN over the table
        /// parameter.
        /// </summary>
        public static Dictionary<Guid, int> GetBotanicalSpeciesId(IEnumerable<Guid> cropIds, Connect conn, BusinessResult br)
        {
            var speciesIdByCrop = new Dictionary<Guid, int>();

            const string queryGetSpeciesByCrop = @"
SELECT 
    Id, 
    BotanicalSpeciesId 
FROM PV.Harvest 
WHERE 
    Id IN (SELECT id FROM @Ids)
    AND DomainId = @DomainId
;";

            // The session wraps the caller's connection and routes SQL errors into br through the
            // crop exception handler.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCrop>(conn, br))
            using (var command = session.CreateSqlCommand(queryGetSpeciesByCrop))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", cropIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by ordinal, so the select list order Id,
                        // BotanicalSpeciesId must be kept.
                        var id = reader.GetGuid(0);
                        var bsId = reader.GetInt32(1);

                        speciesIdByCrop.Add(id, bsId);
                    }
                }

                // The session is completed only when br is successful. In every case, the rows
                // read so far are still returned.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return speciesIdByCrop;
        }

        /// <summary>
        /// Supprime les cultures (ingrédients).
        /// </summary>
        /// <param name="cropIds">Les ids des ingrédients à supprimer.</param>
        /// <returns>BusinessResult.</returns>
        /// <history>
        /// [15/12/2016][PFE_16500][3.2.0] Création
        /// </history> 
        public static BusinessResult DeleteCrops(List<Guid> cropIds, CropFilter cropFilter)
        {
            // An empty id list returns an empty result without creating a deleter. cropIds itself
            // must not be null, since Count is read first.
            if (cropIds.Count <= 0)
            {
                return new BusinessResult();
            }

            CropDeleter cropDeleter = new CropDeleter();
            cropDeleter.Execute(cropIds, cropFilter);
            return cropDeleter.BR;
        }

        /// <summary>
        /// Obtention des associations Id -> PACCropId pour chaque culture transmise. 
        /// </summary>
        /// <param name="cropIds"></param>
        /// <param name="isReferential"></param>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        /// <history>
        /// [04/10/2018][PFE_18097][7.3.2.0] Création
        /// [25/01/2018][FAR][TFS 28522] Ajout connect en paramètre, si pas de connexion on en crée une, sinon on l'utilise.
		/// [24/12/2021][FAR][9.3.5.0][TFS 26844] Correction sur le retour de la fonction qui retourne null dans les autres cas.
        /// </history>
        public static List<Tuple<Guid, Guid?>> GetPACCropIds(IEnumerable<Guid> cropIds, bool isReferential, ConnectBase connect, BusinessResult br)
        {
            // Returns (CropId, PACCropId) pairs for the crops found. Crops missing from the chosen
            // domain are absent, and a null PACCropId is kept as a null Guid?.
            var query = @"
SELECT PV.Crop.CropId, PV.Crop.PACCropId 
FROM PV.Crop 
WHERE PV.Crop.CropId IN (SELECT id FROM @CropIds) AND PV.Crop.DomainId = @DomainId
";
            var listCropIds = new List<Tuple<Guid, Guid?>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerVariety>(connect, br))
            using (var command = session.CreateSqlCommand(query))
            {
                // Referential crops are looked up in the Lanlavik domain; all others are looked up
                // in the current domain.
                command.SetParam("@DomainId", isReferential ? SqlQueryService.GetLanlavikDomainId() : SqlQueryService.GetCurrentDomainId());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));
                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // The IsDBNull test is needed because GetGuid cannot read a null column.
                        listCropIds.Add(Tuple.Create(dataReader.GetGuid(0), dataReader.IsDBNull(1) ? (Guid?)null : dataReader.GetGuid(1)));
                    }
                }

                // Unlike GetBotanicalSpeciesId, the session is completed without checking br.
                session.Complete();
            }

            return listCropIds;
        }

        /// <summary>
        /// Obtention du PACCropId pour la culture transmise. 
        /// </summary>
        /// <param name="cropId"></param>
        /// <param name="isReferential"></param>
        /// <returns></returns>
        /// <history>
        /// [24/12/2021][FAR][9.3.5.0][TFS 26844] Correction sur le retour de la fonction qui retourne null dans les autres cas.
        /// </history>
        public Guid? GetPACCropId(Guid cropId, bool isReferential, BusinessResult businessResult)
        {
            // Passes a null connection and reads the first pair. The crop must exist in the chosen
            // domain, because an empty list makes the [0] index throw ArgumentOutOfRangeException.
            return GetPACCropIds(cropId.Yield(), isReferential, null, businessResult)[0].Item2;
        }

        /// <summary>
        /// Obtention des Ids de cultures liés via la table PERCropAssociation.
        /// </summary>
        /// <param name="cropId">Id de la culture rechercher</param>
        /// <returns>Le tuple contient deux Ids de type Guid : a correspondu à l'OFAGCropId et b à la NormCropId</returns>
        /// <history>
        /// [09/12/2019][IP-000042][9.2.1.0] - Creation
        /// </history>
        /// <history>
        /// [24/02/2020][IP-000201][9.2.3.0] - Utilisation de l'Id business résultat en paramètre passé pour la gestion des exceptions
        /// </history>
        /// <history>
        /// [20/09/2019][FAR][9.3.1.0][TFS 24114] Remplacement de DataExceptionHandler par SqlDataExceptionHandler
        /// </history>
        public static Tuple<Guid?, Guid?> GetAssociatedPERCropIds(Guid cropId, BusinessResult businessResult)
        {
            // The LEFT OUTER JOIN keeps a crop that has no PER association, giving one row with
            // both ids null. Only the first row is read, so a crop with several associations
            // yields just one of them.
            string sqlQuery = @"  SELECT PER.OFAGCropId as OFAGCropId, PER.NormCropId as NormCropId
                            FROM PV.Crop C
                            LEFT OUTER JOIN PV.PERCropAssociation PER ON C.CropId = PER.CropId AND C.DomainId = PER.DomainId
                            WHERE C.DomainId = @DomainId
                            AND C.CropId = @CropId ";
            // A crop missing from the current domain returns no row at all and keeps this (null,
            // null) default, so the result cannot tell a missing crop from a crop with no
            // association.
            var perCropIds = new Tuple<Guid?, Guid?>(null, null);

            // This session is built from the business result alone, with no caller connection.
            using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(businessResult))
            using (DataAccessCommand dbCmd = session.CreateSqlCommand(sqlQuery))
            {
                dbCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));
                dbCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                using (DataAccessReaderResult drRessult = dbCmd.ExecuteReader())
                {
                    if (drRessult.Read())
                    {
                        perCropIds = Tuple.Create(SqlQueryService.GetNullableGuidFromDataReader(drRessult, "OFAGCropId"), SqlQueryService.GetNullableGuidFromDataReader(drRessult, "NormCropId"));
                    }
                }

                session.Complete();
            }

            return perCropIds;
        }

        /// <summary>
        /// Récupération du code RN d'une culture.
        /// </summary>
        /// <param name="cropNames"></param>
        /// <returns></returns>
        /// <history>
        /// [12/11/2020][TFS 24600]	Création : - La jointure avec PV.CropVariety est supprimée
        /// </history>
        public static BusinessResult<Dictionary<string, string>> GetCropCodeRN(List<string> cropNames)
        {
            // Maps each given harvest name to the RN code of its national crop, opening and
            // closing its own connection. Failures are not caught here: a SqlException leaves the
            // method instead of being written into the returned result.
            BusinessResult<Dictionary<string, string>> businessResult = new BusinessResult<Dictionary<string, string>>();
            businessResult.Value = new Dictionary<string, string>();

            using (Connect connect = new Connect())
            {
                connect.Open();

                // The WHERE test on NationalCrop.DomainId discards rows whose crop has no national
                // crop, so only names with a national crop in the Lanlavik domain get an entry.
                string sqlQuery = @"SELECT NationalCrop.CodeRN as CodeRN,
                                        PV.Harvest.Name as CropName
                                FROM PV.Crop
                                INNER JOIN PV.Harvest 
                                    ON (PV.Crop.CropId = PV.Harvest.Id AND PV.Harvest.DomainId = PV.Crop.DomainId)
                                LEFT OUTER JOIN PV.Crop AS NationalCrop
                                    ON (NationalCrop.CropId = PV.Crop.NationalCropId) 
                                WHERE PV.Harvest.Name IN (SELECT Code FROM @CropNames)
                                    AND PV.Crop.DomainId = @DomainId
                                    AND NationalCrop.DomainId = @LanlavikDomainId;";

                using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
                {
                    // Names are passed as a string table parameter and matched through SELECT Code
                    // FROM @CropNames.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringTableParameter("@CropNames", cropNames));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string name = SqlQueryService.GetStringFromDataReader(reader, "CropName");
                            string codeRN = SqlQueryService.GetStringFromDataReader(reader, "CodeRN");
                            // Dictionary.Add throws on a repeated key, so two matching crops
                            // sharing one harvest name in the domain make the call fail.
                            businessResult.Value.Add(name, codeRN);
                        }

                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Obtention du type de fumier d'une culture.
        /// </summary>
        /// <param name="cropId">Identifiant de la culture.</param>
        /// <param name="br">Business Result.</param>
        /// <returns>Type de la culture.</returns>
        /// <history>
        /// [05/02/2018][TFS 28526] Création
        /// [20/09/2019][FAR][9.3.1.0][TFS 24114] Remplacement de DataExceptionHandler par SqlDataExceptionHandler
        /// </history>
        internal static AttachmentKind GetAttachmentKind(Guid cropId, BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(cropId, "cropId");
            // A null br is replaced by a local result so the session always has one to write into.
            // The caller then cannot see any violation recorded.
            if (br == null)
            {
                br = new BusinessResult();
            }

            // Undefined is returned when no row matches, for instance when the crop is unknown in
            // the current domain or its species is not in the Lanlavik domain.
            AttachmentKind attachmentKind = AttachmentKind.Undefined;

            using (Connect connect = new Connect())
            {
                connect.Open();
                using (var session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
                {
                    // The harvest is looked up in the current domain and its botanical species in
                    // the Lanlavik domain.
                    string sqlQuery = @"
SELECT PV_System.BotanicalSpecies.AttachmentKindId
FROM PV.Harvest
INNER JOIN PV_System.BotanicalSpecies ON (PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId)
WHERE PV.Harvest.Id = @CropId
AND PV.Harvest.DomainId = @DomainId
AND PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId";

                    using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                    {
                        command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@CropId", cropId);
                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            if (dataReader.Read())
                            {
                                // The stored int is cast directly to AttachmentKind.
                                attachmentKind = (AttachmentKind)dataReader.GetValue<int>("AttachmentKindId");
                            }
                        }
                    }

                    // The session is completed only on success. The attachment kind read so far is
                    // returned either way.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return attachmentKind;
        }

        /// <summary>
        /// Ajoute des stades phénologiques.
        /// </summary>
        /// <param name="growthStages">Les étapes de croissance.</param>        
        /// <param name="growthStageFilter">Filtre.</param>
        /// <param name="businessResult">Résultat.</param>
        /// <history>
        /// [15/02/2018][FAR-60028]Creation multiregistre
        /// [23/02/2020][FAR][9.2.3.0][TFS 23914] - Transformation des appels d'exception en rajoutant le message d'erreur en plus du stack trace
        /// [24/02/2021][FAR][9.3.2.0][TFS 24469] : Gestion de la synchronisation
        /// [20/01/2022][FAR][9.3.5.1][25122] Mise en place du framework pour rendre les services transactionnels
        /// </history>
        public void AddGrowthStages(GrowthStageCollection growthStages, GrowthStageFilter growthStageFilter, BusinessResult businessResult)
        {
            // Inserts each growth stage into the current domain, one INSERT per stage, all inside
            // a single new transaction that is kept only if the business result has no violations.
            ParameterHelper.CheckNullParameter(growthStages, "growthStages");
            ParameterHelper.CheckNullParameter(growthStageFilter, "growthStageFilter");

            // The sync check receives whether the filter is at the minimal info level.
            SyncSqlQueryService.CheckSyncNullParameter(growthStageFilter.FilterInfoLevels == FilterInfoLevels.MinLevel);

            // The statement lists every column, including Id, so the caller supplies each stage's
            // Id instead of the database generating it.
            const string sqlQuery = @"INSERT INTO PV.GrowthStage (Id, DomainId, BotanicalSpeciesId, NationalId, Name, Code, GrowthStageOrder, SiexCode)
                                            VALUES (@Id, @DomainId, @BotanicalSpeciesId, @NationalId, @Name, @Code, @GrowthStageOrder, @SiexCode);";

            // A null business result is replaced by a local one, so a caller passing null cannot
            // see the recorded violations.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew gives this insert its own transaction, independent of any ambient scope.
            // Because of this, when UpdateGrowthStages calls here, the inserted rows commit or
            // roll back separately from that update. The method also opens its own Connect and
            // never reuses a caller's connection.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();

                foreach (GrowthStage growthStage in growthStages)
                {
                    try
                    {
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
                        {
                            // The command is new for each stage, so it starts with no parameters.
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", growthStage.Id));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", growthStage.BotanicalSpeciesId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", growthStage.NationalId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", growthStage.Name));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", growthStage.Code));
                            // GrowthStageOrder is sent as a small int, so Order values must fit
                            // that range.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@GrowthStageOrder", growthStage.Order));
                            // SiexCode is sent as null when the stage has no CuadernoInfo.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", growthStage.CuadernoInfo?.SiexCode));

                            // The growth-stage sync context is attached to each command before it
                            // runs.
                            SyncSqlQueryService.UseContextInQuery(GrowthStageSyncConcept, sqlCommand);

                            sqlCommand.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // The first SqlException is recorded against the failing stage, and the
                        // loop stops, so later stages are not attempted.
                        new SqlDataExceptionHandlerGrowthStage().Analyze(sqlException, growthStage, businessResult);

                        // Les actions suivantes (éventuelles) à cet ajout de données ne pourront aboutir, donc on interrompt l'exécution du code de cette méthode
                        break;
                    }
                }

                // The test covers the whole business result, including any violations it held on
                // entry. If any violation is present, even earlier inserts of this call are rolled
                // back.
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }
        }

        /// <summary>
        /// Charge les stades phénologiques.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <param name="connect">Conexion</param>
        /// <param name="br">Business Result.</param>
        /// <returns>Stades charcargés.</returns>
        /// <history>
        /// [15/02/2018][FAR-60028]Creation multiregistre
        /// [24/02/2021][FAR][9.3.2.0][TFS 24469] : Gestion de la synchronisation
        /// [20/01/2022][FAR][9.3.5.1][25122] Amélioration de la gestion de la connexion
        /// </history>
        public GrowthStageCollection LoadGrowthStages(GrowthStageFilter filter, Connect connect, BusinessResult br)
        {
            // The species id and data kinds are required only outside synchronization. Loading
            // itself is done by GrowthStageLoader on the given connection and business result, and
            // its result is copied into a new collection.
            ParameterHelper.CheckNullParameter(filter, "growthStageFilter");
            if (!filter.IsSynchronizing())
            {
                ParameterHelper.CheckNullParameter(filter.BotanicalSpeciesId, "botanicalSpeciesId");
                ParameterHelper.CheckNullParameter(filter.DataKinds, "dataKinds");
            }
            SyncSqlQueryService.CheckSyncNullParameter(filter.IsSynchronizing());

            var growthStageLoader = new GrowthStageLoader(filter, connect, br);
            growthStageLoader.Process();

            return new GrowthStageCollection(growthStageLoader.Result);
        }

        /// <summary>
        /// Met à jour les stades phénologiques.
        /// </summary>
        /// <param name="growthStages">Les étapes de croissance.</param>
        /// <param name="growthStageFilter">Filtre.</param>
        /// <param name="connect">Connection.</param>
        /// <param name="businessResult">Résultat.</param>
        /// <history>
        /// [15/02/2018][FAR-60028]Creation multiregistre
        /// [23/02/2020][FAR][9.2.3.0][TFS 23914] - Transformation des appels d'exception en rajoutant le message d'erreur en plus du stack trace
        /// [24/02/2021][FAR][9.3.2.0][TFS 24469] : Gestion de la synchronisation
        /// [18/11/2021][FAR][9.3.5.0][TFS 25122] Passage en services transactionnels
        /// </history>
        public void UpdateGrowthStages(GrowthStageCollection growthStages, GrowthStageFilter growthStageFilter, Connect connect, BusinessResult businessResult)
        {
            // Updates growth stages by Id in the current domain. A stage with no matching row is
            // either inserted or reported, depending on the filter level.
            ParameterHelper.CheckNullParameter(growthStages, "growthStages");
            ParameterHelper.CheckNullParameter(growthStageFilter, "growthStageFilter");

            SyncSqlQueryService.CheckSyncNullParameter(growthStageFilter.FilterInfoLevels == FilterInfoLevels.MinLevel);

            // With a caller connection, the update joins the ambient transaction (Required). With
            // no connection, it runs in a new independent transaction on a connection it opens and
            // disposes itself.
            TransactionScopeOption transactionScopeOption = TransactionScopeOption.Required;
            var createOwnConnection = false;
            if (connect == null)
            {
                transactionScopeOption = TransactionScopeOption.RequiresNew;
                createOwnConnection = true;
            }

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
            {
                if (createOwnConnection)
                {
                    // The connection is opened inside the scope so that it enlists in this
                    // transaction.
                    connect = new Connect();
                    connect.Open();
                }

                const string sqlQuery = @"UPDATE PV.GrowthStage
                                                        SET NationalId = @NationalId,
                                                            Name = @Name,
                                                            Code = @Code,
                                                            GrowthStageOrder = @GrowthStageOrder,
                                                            SiexCode = @SiexCode
                                                        WHERE DomainId = @DomainId
                                                        AND Id=@Id;";

                foreach (GrowthStage growthStage in growthStages)
                {
                    // Null entries in the collection are skipped without any violation.
                    if (growthStage != null)
                    {
                        try
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", growthStage.Id));
                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalId", growthStage.NationalId));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", growthStage.Name));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", growthStage.Code));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@GrowthStageOrder", growthStage.Order));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", growthStage.CuadernoInfo?.SiexCode));

                                SyncSqlQueryService.UseContextInQuery(GrowthStageSyncConcept, command);

                                // ExecuteNonQuery returns the affected row count. A count of 0
                                // means no stage with this Id exists in the current domain.
                                int res = command.ExecuteNonQuery();
                                if (res == 0)
                                {
                                    //Si la synchronisation cible les champs minimalistes, on ajoute
                                    if (growthStageFilter.FilterInfoLevels == FilterInfoLevels.MinLevel)
                                    {
                                        // The insert goes through AddGrowthStages, which uses its
                                        // own connection and a RequiresNew transaction. That
                                        // insert therefore commits on its own, even if this
                                        // update's scope later rolls back. It shares
                                        // businessResult, so a violation already recorded there
                                        // also stops the insert from committing.
                                        GrowthStageCollection cropGrowthStages = new GrowthStageCollection();
                                        cropGrowthStages.Add(growthStage);
                                        AddGrowthStages(cropGrowthStages, growthStageFilter, businessResult);
                                    }
                                    else
                                    {
                                        // Synchronisation de l'entité qui n'existe pas
                                        businessResult.EntitiesRef[growthStage].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                                    }
                                }
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // As in AddGrowthStages, the first SqlException is analysed against
                            // its stage and ends the loop.
                            new SqlDataExceptionHandlerGrowthStage().Analyze(sqlException, growthStage, businessResult);

                            // Les actions suivantes (éventuelles) à cet ajout de données ne pourront aboutir, donc on interrompt l'exécution du code de cette méthode
                            break;
                        }
                    }
                }

                // Completion here depends on IsSuccess. When a caller connection is used, the
                // ambient transaction may still roll back whatever this scope completes.
                if (businessResult.IsSuccess)
                {
                    transaction.Complete();
                }

                if (createOwnConnection)
                {
                    // Only a connection created by this method is disposed; a caller's connection
                    // is left open for the caller.
                    connect.Dispose(); // Sera utile, en attendant la refacto de la fameuse connexion
                }
            }
        }
    }
}
