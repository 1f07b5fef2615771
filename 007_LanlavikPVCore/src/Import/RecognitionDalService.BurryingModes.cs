/*
 * Matches imported rows against burying modes, seeds and other supplies already in the database,
 * and gives each row a recognition state and, where one is found, an identifier. Burying modes go
 * through two passes. The referential pass follows a row's NationalId to the domain item linked to
 * a referential item, and creates that domain item through CreateBurryingModeFromRN when rights
 * allow. The ortho pass matches by name and skips rows the first pass marked RecognizedByGlobalID.
 * Seeds are matched within their farm group first and then among seeds with no group; other
 * supplies flagged IsReferential are matched by name in the referential domain. Each public method
 * changes the rows in place and returns the same list in a BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Rights;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using System.Data;
using Lanlavik.Data;
using System.Transactions;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Import
{
    public partial class RecognitionDalService
    {
        // DEV 57410 : ajout du mode d'enfouissement en ref
        // Le Nationalid du mode d'enfouissement en ref existe différemment dans chaque collection refnat qu'en ortho
        // on prend en compte l'import de mode d'enfouissement Lanlavik
        public static BusinessResult<List<BurryingModeRecognition>> BurryingModesRecognitionRef(List<BurryingModeRecognition> datas, List<string> keys, FunctionManagerBase functionManager)
        {
            // check
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // bR collects SQL errors raised in the session below, and its IsSuccess decides
            // whether that session is completed.
            BusinessResult<List<BurryingModeRecognition>> bR = new BusinessResult<List<BurryingModeRecognition>>();

            // The batch returns one ResultCode per lookup. Code 1 means a current-domain item has
            // a NationalId pointing at the referential item, and ItemId is that item. Code 2 means
            // the referential item exists but no domain item links to it. Code 3 means @NationalId
            // names no referential item. For codes 2 and 3, ItemId is a fresh NEWID(). If several
            // domain items link to the same referential item, code 1 yields several rows, and only
            // the first is read below.
            string commandBurryingMode = @" -- Est-ce qu'un mode d'enfouissement du RN correspond à l'élément qu'on recherche
                            IF EXISTS ( SELECT Id
                                    FROM PV.BurryingMode
                                    WHERE DomainId = @LanlavikDomainId 
                                        AND PV.BurryingMode.Id = @NationalId)
                                
                                BEGIN 
                                      -- On recherche alors si un item dossier est associé a celui du RN
                                    IF EXISTS ( SELECT Id 
                                                FROM Pv.BurryingMode
                                                WHERE DomainId = @DomainId AND NationalId in (
                                                                                                SELECT Id
                                                                                                FROM PV.BurryingMode
                                                                                                WHERE DomainId = @LanlavikDomainId 
                                                                                                    AND PV.BurryingMode.Id = @NationalId))
                                        BEGIN
                                                -- Un item dossier a été trouvé à partir du RN, on renvoi donc son identifiant
                                                SELECT 1 as ResultCode, Id as ItemId
                                                FROM PV.BurryingMode
                                                WHERE DomainId = @DomainId AND NationalId in (   SELECT Id
                                                                                                FROM PV.BurryingMode
                                                                                                WHERE DomainId = @LanlavikDomainId 
                                                                                                    AND PV.BurryingMode.Id = @NationalId)
                                        END
                                    ELSE
                                        BEGIN
                                                -- aucun item dossier lié à un itemdu RN  n'a été trouvé, il faut le créer avec le NationalId de celui du référentiel!
                                                SELECT 2 as ResultCode, NEWID() as ItemId     
                                        END
                                END
                            ELSE
                                BEGIN
                                    SELECT 3 as ResultCode, NEWID() as ItemId 
                                END ";
            // The session receives bR so that its exception handler can record SQL errors there;
            // Complete is called only when bR still reports success at the end.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<BurryingModeRecognition>>(bR))
            {
                foreach (var dataEntityReco in datas)
                {
                    // Only rows with a non-empty NationalId, and only when the import keys include
                    // the code key, are looked up. Every other row falls through to the default
                    // assignment after this block.
                    if (keys.Contains("VAR_BURRYINGMODE_CODE") && !GuidHelper.IsNullOrEmpty(dataEntityReco.NationalId))
                    {
                        // on vérifie si un NationalId existe en ortho pour ce mode d'enfouissement en reférentiel
                        using (var cmd = session.CreateSqlCommand(commandBurryingMode))
                        {
                            cmd.Parameters.Clear();
                            // Three parameters are bound: the referential domain, the current
                            // domain, and the row's NationalId that the batch compares against
                            // referential Ids.
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@NationalId", dataEntityReco.NationalId));
                            using (var reader = cmd.ExecuteReader())
                            {
                                // If the batch returned no row, the row keeps its incoming
                                // BusinessId and State and moves on through the continue after the
                                // command block.
                                if (reader.Read())
                                {
                                    // Code 2 with either the creation right or the
                                    // add-from-referential right on function "37" creates the
                                    // domain copy, and the helper then sets BusinessId, Name and
                                    // State itself. Without either right, code 2 falls through: it
                                    // gets the NEWID from the batch and ends as ToCreate, the same
                                    // as code 3.
                                    if (DataReaderHelper.GetValue<int>(reader, "ResultCode") == 2 &&
                                        (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "37") || FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "37")))
                                    {
                                        // A null connect is passed, and the helper opens its own
                                        // session with TransactionScopeOption.RequiresNew,
                                        // separate from the session of this loop.
                                        RecognitionDalService.CreateBurryingModeFromRN(dataEntityReco, bR, null);
                                        continue;
                                    }

                                    // For code 1 this is the existing domain item; for code 3, or
                                    // code 2 without rights, it is the server-generated id the row
                                    // will be created with.
                                    dataEntityReco.BusinessId = DataReaderHelper.GetGuidValue(reader, "ItemId");

                                    if (DataReaderHelper.GetValue<int>(reader, "ResultCode") == 1)
                                    {
                                        // RecognizedByGlobalID is what
                                        // BurryingModesRecognitionOrtho checks in order to leave a
                                        // row alone.
                                        dataEntityReco.State = RecognitionState.RecognizedByGlobalID;
                                        continue;
                                    }
                                    //on a pas trouvé le GlobalId, on est donc en Nouveau (on crée)
                                    dataEntityReco.State = RecognitionState.ToCreate;
                                }
                            }
                        }


                        // Rows that were sent to the database never reach the default below, even
                        // when the reader returned nothing.
                        continue;
                    }

                    // Default for rows not looked up: for example, a row with an empty NationalId,
                    // or any row when VAR_BURRYINGMODE_CODE is absent from keys, gets a new Guid
                    // and ToCreate.
                    dataEntityReco.BusinessId = Guid.NewGuid();
                    dataEntityReco.State = RecognitionState.ToCreate;
                }

                if (bR.IsSuccess)
                    session.Complete();
            }
            // The returned value is the same list instance that was passed in, with its rows
            // modified in place.
            bR.Value = datas;
            return bR;
        }

        /// <summary>
        /// Loads the referential burying modes and picks the one whose Id equals the row's
        /// NationalId. It then adds a visible domain copy with a new Id, the referential name, and
        /// a NationalId pointing back to the referential item. The row is then marked
        /// RecognizedByName and carries the new Id and name. If the filter does not return the
        /// referential item, the row is left unchanged. Errors from loading or adding are recorded
        /// in br.
        /// </summary>
        private static void CreateBurryingModeFromRN(BurryingModeRecognition burryingModeEntityReco, BusinessResult br, ConnectBase connect)
        {
            // pour tous les enitités localisés en RN, on crée leur équivalent en orthophoto si la fonctionnalité est disponible
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, System.Transactions.TransactionScopeOption.RequiresNew, br))
            {

                // création d'un nouvel element
                BurryingModeFilter burryingModeFilter = new BurryingModeFilter();
                burryingModeFilter.DataKinds = DataKinds.AllDatas;
                // The Referential info level together with AllDatas is what makes
                // LoadBurryingModes return the referential items this lookup searches.
                burryingModeFilter.FilterInfoLevels = FilterInfoLevels.Referential;
                // DisplayOnlyVisibleInList limits the loaded list, so a referential item filtered
                // out here is not copied.
                burryingModeFilter.DefaultFilterSettings = new DefaultFilterSettings() { DisplayOnlyVisibleInList = true };
                BurryingModeDalService burryingModeDalService = new BurryingModeDalService();
                // The whole filtered list is loaded and searched in memory; FirstOrDefault yields
                // null when no Id matches.
                BurryingMode burryingModeRN = burryingModeDalService.LoadBurryingModes(burryingModeFilter, br).FirstOrDefault(o => o.Id == burryingModeEntityReco.NationalId);

                if (burryingModeRN != null)
                {

                    BurryingMode burryingModeCreation = new BurryingMode()
                    {
                        Id = Guid.NewGuid(),
                        Name = burryingModeRN.Name,
                        NationalId = burryingModeRN.Id,
                        IsVisible = 1
                    };
                    // The same filter object used for loading is passed to AddBurryingModes along
                    // with a one-item collection.
                    burryingModeDalService.AddBurryingModes(burryingModeFilter, new BurryingModeCollection() { burryingModeCreation }, br);

                    burryingModeEntityReco.BusinessId = burryingModeCreation.Id;
                    burryingModeEntityReco.Name = burryingModeCreation.Name;
                    // NationalId is rewritten with the referential Id it already matched, so the
                    // row and the created item agree.
                    burryingModeEntityReco.NationalId = burryingModeRN.Id;
                    burryingModeEntityReco.State = RecognitionState.RecognizedByName;
                }
                session.Complete();
            }
        }



        /// <summary>
        /// Runs a name query built from keys for each row not already RecognizedByGlobalID. One
        /// match sets BusinessId and RecognizedByName. Two or more matches set DoubtByName and keep
        /// the incoming BusinessId. No match sets Guid.Empty and ToCreate. A SqlException stops the
        /// loop, leaving later rows untouched, and is handed to the handler with bR.
        /// </summary>
        public static BusinessResult<List<BurryingModeRecognition>> BurryingModesRecognitionOrtho(List<BurryingModeRecognition> datas, List<string> keys)
        {
            // check
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<BurryingModeRecognition>> bR = new BusinessResult<List<BurryingModeRecognition>>();

            // Counts matches for the current row only; it is reset after each row that returned
            // data.
            int nbBurryingMode = 0;

            // Holds the first match between reading it and copying it to the row, and is reused
            // across rows.
            BurryingModeRecognition burryingModeReco = new BurryingModeRecognition();

            // If keys lacks VAR_BURRYINGMODE_NAME, the query has no name condition and returns
            // every burying mode of the domain. A domain with exactly one mode then recognizes
            // every row as that mode, and a domain with several marks every row DoubtByName.
            string commandStr = ComputeQueryBurryingModes(keys);

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand commandBurryingMode = connect.CreateSqlCommand(commandStr))
                        {
                            for (int i = 0; i < datas.Count; i++)
                            {
                                if (datas[i].State != RecognitionState.RecognizedByGlobalID)
                                {
                                    // One command is reused for all rows, so its parameters are
                                    // cleared and bound again for each row.
                                    commandBurryingMode.Parameters.Clear();
                                    commandBurryingMode.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    #region parameters

                                    foreach (string item in keys)
                                    {
                                        switch (item)
                                        {
                                            case "VAR_BURRYINGMODE_NAME":
                                                // @Name is bound only for the name key, which
                                                // mirrors the condition ComputeQueryBurryingModes
                                                // appends; the two switches must stay in step or the
                                                // query will reference an unbound parameter.
                                                commandBurryingMode.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", datas[i].Name, false));
                                                break;
                                        }

                                    }
                                    #endregion

                                    using (SqlDataReader burryingModeReader = commandBurryingMode.ExecuteReader())
                                    {

                                        // HasRows separates the no-match case (ToCreate) from one
                                        // or more matches.
                                        if (burryingModeReader.HasRows)
                                        {
                                            while (burryingModeReader.Read())
                                            {
                                                // Au moins 2 resultats sont retournés
                                                nbBurryingMode++;
                                                // Reading stops at the second row because two
                                                // matches are enough for doubt. For example, three
                                                // matching modes push the count to 2, the loop
                                                // breaks, and the row becomes DoubtByName.
                                                if (nbBurryingMode > 1)
                                                {
                                                    break;
                                                }
                                                burryingModeReco.BusinessId = SqlQueryService.GetGuidFromDataReader(burryingModeReader, "BurryingModeId");
                                                burryingModeReco.State = RecognitionState.RecognizedByName;
                                            }
                                            
                                            if (nbBurryingMode == 1)
                                            {
                                                datas[i].BusinessId = burryingModeReco.BusinessId;
                                                datas[i].State = burryingModeReco.State;
                                            }
                                            else
                                            {
                                                // On doubt, the row's BusinessId is left as it came
                                                // in.
                                                datas[i].State = RecognitionState.DoubtByName;
                                            }
                                            nbBurryingMode = 0;

                                        }
                                        else
                                        {
                                            // Unlike the referential pass, which gives a fresh id,
                                            // a row to create here gets Guid.Empty.
                                            datas[i].BusinessId = Guid.Empty;
                                            datas[i].State = RecognitionState.ToCreate;
                                        }
                                    }
                                }

                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Only SqlException is caught; it is passed with bR to the exception
                        // handler.
                        new SqlDataExceptionHandler<object>().Analyze(ex, bR);
                    }
                }
                // The scope is completed whether or not an exception was caught above.
                transactionScope.Complete();
            }

            bR.Value = datas;
            return bR;
        }

        /// <summary>
        /// Builds the per-row query from the keys. For example, ["VAR_BURRYINGMODE_NAME"] gives a
        /// SELECT of Id from PV.BurryingMode filtered on DomainId and on Name, followed by the
        /// collation text from SqlQueryService. Keys not handled here add nothing.
        /// </summary>
        private static string ComputeQueryBurryingModes(List<string> keys)
        {
            StringBuilder str = new StringBuilder("SELECT PV.BurryingMode.Id AS BurryingModeId FROM PV.BurryingMode WHERE PV.BurryingMode.DomainId = @DomainId ");

            foreach (string item in keys)
            {
                switch (item)
                {
                    case "VAR_BURRYINGMODE_NAME":
                        str.Append(" AND PV.BurryingMode.Name = @Name " + SqlQueryService.GetCollate());
                        break;
                }
            }
            str.Append(";");

            return str.ToString();
        }

        #region static methods


        /// <summary>
        /// This rebuilds a seed name as "variety code, localized origin, (unit symbol)", for
        /// example "ABC Certified (kg)". The unit may belong to the current domain or the Lanlavik
        /// domain. If the unit or variety is not found, the name stays unset. If several rows
        /// match, the last row wins.
        /// </summary>
        private static void SeedName(SeedRecognition reco, Connect connect)
        {
            // Joins one unit with one variety. The unit symbol comes from its resource string when
            // one exists and from PV.Unit.Symbol otherwise. Because the unit may be in either
            // domain, a unit Id present in both domains returns two rows.
            string command = "  SELECT  " +
                                    "ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + ", PV.Unit.Symbol ) as UnitSymbol," +
                                    "PV.Variety.Code " +
                                    "FROM PV.Unit, PV.Variety " +
                                    "WHERE PV.Unit.Id = @UnitId " +
                                    "AND PV.Variety.VarietyId = @VarietyId " +
                                    "AND PV.Variety.DomainId = @DomainId " +
                                    "AND PV.Unit.DomainId IN (@DomainId, @LanlavikDomainId) " +
                                    "";

            // Runs on the caller's open connection, inside whatever transaction the caller has set
            // up.
            using (SqlCommand seedCommand = connect.CreateSqlCommand(command))
            {
                seedCommand.Parameters.Clear();
                seedCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                seedCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                seedCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", reco.VarietyId));
                seedCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", reco.UnitId));
                using (SqlDataReader reader = seedCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // OriginSeedId is cast to SeedOrigins, and EnumHelper supplies the
                        // resource text that forms the middle part of the name.
                        SeedOrigins so = (SeedOrigins)reco.OriginSeedId;

                        reco.Name = SqlQueryService.GetStringFromDataReader(reader, "Code")
                                    + " " + EnumHelper.GetResourceString(so)
                                    + " (" + SqlQueryService.GetStringFromDataReader(reader, "UnitSymbol") + ")";
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Methode de reconnaissance des Seeds a partir des csv orthophotos
        /// </summary>
        public BusinessResult<List<SeedRecognition>> SeedsRecognitionOrtho(List<SeedRecognition> datas, List<string> keys)
        {
            BusinessResult<List<SeedRecognition>> bR = new BusinessResult<List<SeedRecognition>>();

            // check
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // With no keys or no rows, no connection is opened and datas is returned as is.
            if (keys.Count > 0 && datas.Count > 0)
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        try
                        {
                            // SeedName runs before matching because the seed query binds reco.Name
                            // to @Name.
                            foreach (SeedRecognition seed in datas)
                            {
                                //Si on a pas le nom on le cherche on le recreer
                                if (string.IsNullOrEmpty(seed.Name))
                                {
                                    RecognitionDalService.SeedName(seed, connect);
                                }

                                if (seed.State != RecognitionState.RecognizedByGlobalID)
                                {
                                    // The first search is limited to the seed's FarmGroupId. When
                                    // that id is empty, the query adds FarmGroupId IS NULL, so
                                    // this call and the fallback below run the same query.
                                    seed.Id = RecognitionDalService.SeedRecognitionOrthoGroupDomain(keys, seed.FarmGroupId, seed, connect);
                                    if (!GuidHelper.IsNullOrEmpty(seed.Id))
                                    {
                                        // Only a match within the farm group receives a new
                                        // AssociationId.
                                        seed.AssociationId = Guid.NewGuid();
                                        seed.State = RecognitionState.RecognizedByName;
                                    }
                                    else
                                    {
                                        // Fallback search among seeds with no farm group; a match
                                        // there keeps its AssociationId unchanged.
                                        seed.Id = RecognitionDalService.SeedRecognitionOrthoGroupDomain(keys, Guid.Empty, seed, connect);
                                        if (!GuidHelper.IsNullOrEmpty(seed.Id))
                                        {
                                            seed.State = RecognitionState.RecognizedByName;
                                        }
                                        else
                                        {
                                            // The fallback returned Guid.Empty, so Id stays empty
                                            // for a seed to create.
                                            seed.State = RecognitionState.ToCreate;
                                        }
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            // Only SqlException is caught, and the scope below is still completed.
                            new SqlDataExceptionHandler<object>().Analyze(ex, bR);
                        }
                    }
                    transactionScope.Complete();
                }
            }
            bR.Value = datas;
            return bR;
        }
        #region static methods


        /// <summary>
        /// Methode generique pour la reconnaissance des Seeds à partir du groupe départemental
        /// </summary>
        public static Guid SeedRecognitionOrthoGroupDomain(List<string> keys, Guid farmGroupId, SeedRecognition reco, ConnectBase connect)
        {
            // Returns the SeedId of the only seed matching the keys, and Guid.Empty when none
            // match or more than one match, so an ambiguous match looks the same to the caller as
            // no match.
            StringBuilder query = new StringBuilder(@"SELECT
                            SeedId as Id
                      FROM
                            PV.Seed	");

            // PV.Supply and PV.Unit are joined only when a key needs their columns: name, unit or
            // unit kind.
            if (keys.Contains("VAR_SEED_NAME") || keys.Contains("VAR_UNIT_CODE") || keys.Contains("VAR_UNITKIND_ID"))
            {
                query.Append(@" INNER JOIN PV.Supply ON (PV.Supply.Id = PV.Seed.SeedId AND PV.Supply.DomainId = PV.Seed.DomainId)
                            INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId ");
            }
            if (keys.Contains("VAR_BOTANICALSPECIES_EDICODE") || keys.Contains("VAR_BOTANICALSPECIES_NAME")
                                    || keys.Contains("VAR_BOTANICALSPECIES_ID"))
            {
                // PV.Harvest is joined on the seed's VarietyId to reach BotanicalSpeciesId, and
                // only for the botanical-species keys.
                query.Append(@" INNER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Seed.VarietyId AND PV.Harvest.DomainId = PV.Seed.DomainId) ");
            }

            // SupplyId = SeedId ne pas rajouter les triggers sinon le create avec variétés externes est impossible
            query.Append(@" WHERE
                            PV.Seed.DomainId = @DomainId  ");


            #region Keys
            // Each recognized key appends one condition. Keys with no case add nothing, and all
            // three botanical-species keys map to the same condition.
            foreach (string item in keys)
            {
                switch (item)
                {
                    case "VAR_SEED_NAME":
                        query.Append(" AND PV.Supply.Name = @Name " + SqlQueryService.GetCollate());
                        break;
                    case "VAR_UNIT_CODE":
                        query.Append(" AND PV.Supply.UnitId = @UnitId ");
                        break;
                    case "VAR_UNITKIND_ID":
                        query.Append(" AND PV.Unit.UnitKindCode = @UnitKindCode");
                        break;
                    case "VAR_VARIETY_CODE":
                        query.Append(" AND PV.Seed.VarietyId = @VarietyId");
                        break;
                    case "VAR_BOTANICALSPECIES_EDICODE":
                    case "VAR_BOTANICALSPECIES_NAME":
                    case "VAR_BOTANICALSPECIES_ID":
                        query.Append(" AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId");
                        break;
                    case "VAR_SEEDORIGIN_ID":
                        // An origin of 0 or below means no origin and filters on NULL. The
                        // matching @SeedOrigin parameter is added only for a positive origin, so
                        // both tests must stay the same.
                        if (reco.OriginSeedId > 0)
                        {
                            query.Append(" AND PV.Seed.SeedOriginId = @SeedOrigin ");
                        }
                        else
                        {
                            query.Append(" AND PV.Seed.SeedOriginId IS NULL ");
                        }

                        break;
                }
            }
            #endregion

            #region Created parameters
            // A non-empty farmGroupId restricts the match to that group; an empty one restricts it
            // to seeds with no group, never to all seeds.
            if (!GuidHelper.IsNullOrEmpty(farmGroupId))
            {
                query.Append(" AND PV.Seed.FarmGroupId = @FarmGroupId");
            }
            else
            {
                query.Append(" AND PV.Seed.FarmGroupId IS NULL");
            }
            #endregion

            using (SqlCommand commandSeed = connect.CreateSqlCommand(query.ToString()))
            {
                commandSeed.Parameters.Clear();
                commandSeed.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                #region parameters

                // These five parameters are bound whether or not the built query references them.
                commandSeed.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", reco.Name, false));
                commandSeed.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", reco.VarietyId));
                commandSeed.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", reco.UnitId));
                commandSeed.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", reco.BotanicalSpeciesId));
                // UnitKindId is cast to UnitKinds, and the string value of that enum is compared
                // with PV.Unit.UnitKindCode.
                commandSeed.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitKindCode", EnumHelperPV.StringValueOf((UnitKinds)reco.UnitKindId), false));
                // On teste si c'est pas sans origine, on ne le met pas, on ne doit pas filtrer sur null
                if (reco.OriginSeedId > 0)
                {
                    commandSeed.Parameters.Add(SqlQueryService.CreateIntParameter("@SeedOrigin", reco.OriginSeedId));
                }
                if (!GuidHelper.IsNullOrEmpty(farmGroupId))
                {
                    commandSeed.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                }

                #endregion

                using (SqlDataReader seedReader = commandSeed.ExecuteReader())
                {
                    // Every row is counted but only the first id is kept. For example, two
                    // matching seeds give nbSeeds = 2, and the method falls through to return
                    // Guid.Empty.
                    int nbSeeds = 0;
                    SeedRecognition seedReco = new SeedRecognition();

                    while (seedReader.Read())
                    {
                        // Au moins 2 resultats sont retournés
                        nbSeeds++;
                        if (nbSeeds == 1)
                        {
                            seedReco.Id = SqlQueryService.GetGuidFromDataReader(seedReader, "Id");
                            seedReco.State = RecognitionState.RecognizedByName;
                        }
                    }

                    if (nbSeeds == 1)
                    {
                        return seedReco.Id;
                    }
                }
            }

            return Guid.Empty;
        }

        #endregion

        /// <summary>
        /// Only records flagged IsReferential are matched, by name, against ProtectFluid-category
        /// supplies of the Lanlavik referential domain. Other records are returned unchanged.
        /// </summary>
        public static BusinessResult<List<OtherSupplyRecognition>> OtherSuppliesRecognitionRef(List<OtherSupplyRecognition> datas, List<string> keys)
        {
            // check
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // The counter and the holder are reset for each referential row before it is read.
            string commandStr;
            int nbOtherSupply = 0;
            OtherSupplyRecognition otherSupplyReco;
            BusinessResult<List<OtherSupplyRecognition>> bR = new BusinessResult<List<OtherSupplyRecognition>>();


            // Matches by name, under the collation from SqlQueryService, among supplies in the
            // referential domain whose supply kind belongs to the category bound to
            // @SupplyCategoryId.
            commandStr = "  SELECT   PV.Supply.Id" +
                        "   FROM    PV.Supply" +
                        "   INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId" +
                        "   WHERE   PV_System.SupplyKind.SupplyCategoryId = @SupplyCategoryId" +
                        "   AND     PV.Supply.DomainId = @LanlavikDomainId" +
                        "   AND     PV.Supply.Name = @Name" + SqlQueryService.GetCollate();



            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    try
                    {
                        foreach (OtherSupplyRecognition dataEntityReco in datas)
                        {
                            // Rows not flagged IsReferential are not queried and keep their
                            // incoming state and id.
                            if (dataEntityReco.IsReferential)
                            {
                                using (SqlCommand command = connect.CreateSqlCommand(commandStr))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", dataEntityReco.Name, false));
                                    // The category id is the string value of
                                    // SupplyCategories.ProtectFluid, parsed as an integer with the
                                    // invariant culture.
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf((SupplyCategories)SupplyCategories.ProtectFluid), System.Globalization.CultureInfo.InvariantCulture)));
                                    using (SqlDataReader supplyReader = command.ExecuteReader())
                                    {
                                        nbOtherSupply = 0;
                                        otherSupplyReco = new OtherSupplyRecognition();

                                        while (supplyReader.Read())
                                        {
                                            // Au moins 2 resultats sont retournés
                                            nbOtherSupply++;

                                            if (nbOtherSupply == 1)
                                            {
                                                otherSupplyReco.OtherSupplyId = SqlQueryService.GetGuidFromDataReader(supplyReader, "Id");
                                                otherSupplyReco.State = RecognitionState.RecognizedByName;
                                            }

                                        }

                                        // One match sets that supply's id and RecognizedByName. No
                                        // match sets a new Guid and ToCreate. Two or more set
                                        // DoubtByName and leave OtherSupplyId as it came in.
                                        if (nbOtherSupply == 1)
                                        {
                                            dataEntityReco.OtherSupplyId = otherSupplyReco.OtherSupplyId;
                                            dataEntityReco.State = otherSupplyReco.State;
                                        }
                                        else if (nbOtherSupply == 0)
                                        {
                                            dataEntityReco.OtherSupplyId = Guid.NewGuid();
                                            dataEntityReco.State = RecognitionState.ToCreate;
                                        }
                                        else
                                        {
                                            dataEntityReco.State = RecognitionState.DoubtByName;
                                        }

                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Only SqlException is caught; it stops the loop, leaves later rows
                        // unchanged, and is passed with bR to the handler.
                        new SqlDataExceptionHandler<object>().Analyze(ex, bR);
                    }
                }
                // The scope is completed even when an exception was caught above.
                transactionScope.Complete();
            }
            // The returned value is the same list instance that was passed in.
            bR.Value = datas;
            return bR;
        }
    }
}
