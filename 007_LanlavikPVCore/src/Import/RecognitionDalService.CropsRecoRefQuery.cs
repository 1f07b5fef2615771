/*
 * Recognises parsed import records (organic-farming involvements, residues, units) against
 * reference tables, and builds the SQL text for crop recognition. Each lookup method takes the
 * records and a list of key names, turns the recognised keys into extra WHERE conditions, then
 * writes a state, a business id and an association id back onto each record in place. Ortho
 * methods build one command per call and reuse it for every record, rebuilding parameters each
 * pass. Asso methods query SearchValuesInAssociation per record on a shared open connection.
 * ComputeQueryCropsRecoRef only returns SQL text, leaving parameter binding and execution to its
 * caller; the others run inside their own data access session or RequiresNew transaction scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System.Transactions;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Service de DAL du module Recognition.
    /// </summary>
    public partial class RecognitionDalService
    {
        #region OrganicFarming

        /// <summary>
        /// Recherche les associés BDF potentiels des types implication biologique
        /// </summary>
        /// <param name="datas">Composants liste associés RN</param>
        /// <param name="keys">Clés primaires du composant</param>
        internal static BusinessResult<List<OrganicFarmingInvolveRecognition>> OrganicFarmingInvolvesRecognitionOrtho(List<OrganicFarmingInvolveRecognition> datas, List<string> keys)
        {
            // Both lists must be non-null; the checks run before the empty-list test below, so a
            // null keys list is rejected even when datas is empty and nothing would be queried.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<OrganicFarmingInvolveRecognition>> businessResult = new BusinessResult<List<OrganicFarmingInvolveRecognition>>();
            // One recognition object is created once and handed to UpdateRecoStateInt for every
            // record, so anything that call keeps on it is shared across the whole loop.
            var outputRecognition = new OrganicFarmingInvolveRecognition();

            // With an empty list no query text is built and no session is opened; the result still
            // carries the empty list as its value.
            if (datas.Count > 0)
            {
                // The base filter keeps only rows whose DomainId equals @LanlavikDomainId;
                // conditions for the recognised keys are appended after it.
                var query = new StringBuilder(@"SELECT PV_System.OrganicFarmingInvolve.Id 
                                FROM PV_System.OrganicFarmingInvolve
                                WHERE (PV_System.OrganicFarmingInvolve.DomainId  = @LanlavikDomainId) ");

                // Only the name key adds a condition and any other key is ignored, so with no name
                // key every involvement of that domain matches.
                foreach (string key in keys)
                {
                    // les clés permettant de faire la recherche en fonction de ce qui a été envoyé à partir du parsing
                    if (key == "VAR_ORGANICFARMINGINVOLVE_NAME")
                    {
                        // The parsed name is compared with the resource-string expression built
                        // for NameResourceId, with the collation from GetCollate appended to the
                        // comparison.
                        query.Append(" AND (@Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + SqlQueryService.GetCollate() + " ) ");
                    }
                }
                query.Append(";");

                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
                {
                    // The command is built once from the finished text and reused for every
                    // record; no parameter is added here, the command goes with the record and its
                    // name to UpdateRecoStateInt.
                    using (DataAccessCommand command = session.CreateSqlCommand(query.ToString()))
                    {
                        foreach (var record in datas)
                        {
                            // Once businessResult reports a failure, the remaining records are
                            // skipped and keep whatever BusinessId they already held.
                            if (businessResult.IsSuccess)
                            {
                                // The integer returned by UpdateRecoStateInt becomes the record's
                                // BusinessId.
                                record.BusinessId = UpdateRecoStateInt(outputRecognition, command, record, record.Name);
                            }
                        }

                        if (businessResult.IsSuccess)
                        {
                            // Complete is called only when no failure was recorded during the
                            // loop.
                            session.Complete();
                        }
                    }
                }
            }

            // The same list, updated in place, is returned as the value whether the loop
            // succeeded, failed partway or never ran.
            businessResult.Value = datas;

            return businessResult;
        }
        #endregion

        #region Culture

        /// <summary>
        /// Méthode privée permettant de récupérer la requête pour le recognition concernant les cultures
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="isImportedConcept"></param>
        /// <param name="recoCrop"></param>
        /// <returns></returns>
        private static string ComputeQueryCropsRecoRef(List<string> keys, bool isImportedConcept, CropRecognition recoCrop)
        {
            // Only SQL text is produced; the caller must bind @LanlavikDomainId, @DomainId and
            // whichever key parameters the chosen conditions name, such as @CropCode or @SIEXCode.
            string query;

            // Une culture étant présente dans un système Pvsol et dans le Rn, ce qui n'est pas le cas pour tous les éléments 
            // il faut définir 2 requêtes suivant que l'on relit un item en dure dans le référentiel (Rn) ou dans le dossier
            StringBuilder condicionNameCode = new StringBuilder();
            // condicionNameCode holds only the name test and is applied to crop items of the
            // working domain (@DomainId), while condicionCode holds every other test and is
            // applied to reference items of the @LanlavikDomainId domain.
            StringBuilder condicionCode = new StringBuilder();

            // Keys without a case are ignored; with no recognised keys both builders stay empty
            // and the reference test matches every crop of that domain. Example: keys
            // VAR_CROP_CODE and VAR_CROP_NAMEP with Code "ABC" and an empty Name give
            // condicionCode " AND PV.Crop.Code = @CropCode" and condicionNameCode " AND
            // PV.Harvest.Name IS NULL".
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_CROP_NAMEP":
                        {
                            // A null or empty value becomes an IS NULL test instead of a
                            // comparison, because in SQL a column compared with = to a NULL
                            // parameter never matches.
                            if (string.IsNullOrEmpty(recoCrop.Name))
                            {
                                condicionNameCode.Append(" AND PV.Harvest.Name IS NULL");
                            }
                            else
                            {
                                condicionNameCode.Append(" AND PV.Harvest.Name = @CropName ");
                            }

                            break;
                        }
                    // Same rule as the name: an empty code yields IS NULL, otherwise the @CropCode
                    // parameter is compared.
                    case "VAR_CROP_CODE":
                        {
                            if (string.IsNullOrEmpty(recoCrop.Code))
                            {
                                condicionCode.Append(" AND PV.Crop.Code IS NULL");
                            }
                            else
                            {
                                condicionCode.Append(" AND PV.Crop.Code = @CropCode");
                            }

                            break;
                        }
                    // The national code, the EDI qualifier and the EDI sowing period follow the
                    // same empty-to-IS NULL rule, each with its own parameter name.
                    case "VAR_CROP_CODERN":
                        {
                            if (string.IsNullOrEmpty(recoCrop.CodeRN))
                            {
                                condicionCode.Append(" AND PV.Crop.CodeRN IS NULL");
                            }
                            else
                            {
                                condicionCode.Append(" AND PV.Crop.CodeRN = @CropCodeRN");
                            }

                            break;
                        }
                    case "VAR_CROP_EDIQUALIFIERCODE":
                        {
                            if (string.IsNullOrEmpty(recoCrop.EDISpeciesQualifierCode))
                            {
                                condicionCode.Append(" AND PV.Crop.EDISpeciesQualifierCode IS NULL");
                            }
                            else
                            {
                                condicionCode.Append(" AND PV.Crop.EDISpeciesQualifierCode = @EDISpeciesQualifierCode");
                            }

                            break;
                        }
                    case "VAR_CROP_EDISOWINGPERIODCODE":
                        {
                            if (string.IsNullOrEmpty(recoCrop.EDISowingPeriodCode))
                            {
                                condicionCode.Append(" AND PV.Crop.EDISowingPeriodCode IS NULL");
                            }
                            else
                            {
                                condicionCode.Append(" AND PV.Crop.EDISowingPeriodCode = @EDISowingPeriodCode");
                            }

                            break;
                        }
                    // The botanical species and SIEX keys have no IS NULL branch; their parameter
                    // is always compared, whatever the record holds.
                    case "VAR_CROP_BOTANICALSPECIES":
                        {
                            // The species is matched through its EDI code in
                            // PV_System.BotanicalSpecies, not by its id.
                            condicionCode.Append(" AND PV.Harvest.BotanicalSpeciesId in (SELECT Id From PV_System.BotanicalSpecies Where EDIBotanicalSpeciesCode = @EDIBotanicalSpecies)");

                            break;
                        }
                    case "VAR_CROP_CODESIEX":
                        {
                            condicionCode.Append(" AND PV.Crop.SiexCode = @SIEXCode ");

                            break;
                        }
                }
            }

            // La requête est différente suivant que l'on veut rechercher dans un concept "clonable / editable" (arbre culture)
            // ou non. Dans le cas non clonable, on s'assure que les items dupliqués dans le concept soit pris en compte
            if (isImportedConcept)
            {
                query = @" --  on recherche dans le référentiel un item avec ce code
                            IF EXISTS ( SELECT PV.Harvest.Id
                                        FROM PV.Harvest
                                        INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                        WHERE (PV.Harvest.DomainId = @LanlavikDomainId " + condicionCode + @"))

                                    BEGIN
                                        -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant
                                        SELECT 2 as ResultCode, PV.Harvest.Id as ItemId, PV.Harvest.Name as Name
                                        FROM PV.Harvest
                                        INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                        WHERE (PV.Harvest.DomainId = @LanlavikDomainId " + condicionCode + @")
                                    END

                            ELSE
                                    BEGIN
                                        -- aucun item n'existe dans le RN avec ce code, on importe pas.
                                        SELECT 4 as ResultCode, PV.NEWEMPTYID() as ItemId, '' as Name;
                                    END";
            }
            else
            {
                // Result codes: 2 returns an item of the working domain whose NationalCropId
                // points to a matching reference item, first trying one whose name also matches,
                // then any linked one; 3 returns the matching reference item itself when no domain
                // item links to it; 4 means no reference item matches. TOP 1 with ORDER BY Name
                // picks the first by name. Example: a domain crop "Wheat B" linked to reference
                // code ABC, parsed name "Wheat A": the name test fails, the second test returns
                // "Wheat B" with code 2.
                query = @"
                    --  on recherche dans le référentiel un item avec ce code
                    IF EXISTS ( SELECT PV.Harvest.Id FROM PV.Harvest INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                WHERE (PV.Harvest.DomainId = @LanlavikDomainId " + condicionCode + @"))

                        BEGIN
                            -- On regarde si un item dossier existe
                                IF EXISTS (SELECT PV.Crop.CropId
                                        FROM PV.Crop
                                        INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Crop.CropId 
                                        WHERE PV.Crop.DomainId = @DomainId
                                        " + condicionNameCode + @"
                                        AND PV.Crop.NationalCropId IN (  SELECT PV.Harvest.Id
                                                                         FROM PV.Harvest INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                                                         WHERE (PV.Harvest.DomainId = @LanlavikDomainId
                                                                         " + condicionCode + @"))
                                            )
                                BEGIN
                                    -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant
                                    SELECT TOP 1 2 as ResultCode, PV.Crop.CropId as ItemId, PV.Harvest.Name
                                    FROM PV.Crop
                                    INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Crop.CropId 
                                    WHERE PV.Crop.DomainId = @DomainId
                                    " + condicionNameCode + @"
                                    AND PV.Crop.NationalCropId IN ( SELECT PV.Harvest.Id
                                                                    FROM PV.Harvest INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                                                    WHERE (PV.Harvest.DomainId = @LanlavikDomainId
                                                                    " + condicionCode + @"))
                                    ORDER BY PV.Harvest.Name;
                                END




                            ELSE --Pas d'item dossier existant, on regarde alors si un item dossier associé à l'élément RN existe
                                -- un item référentiel existe, on recherche si un item dossier est associé à cet item du référentiel
                                IF EXISTS (SELECT PV.Crop.CropId
                                            FROM PV.Crop
                                            INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Crop.CropId 
                                            WHERE PV.Crop.DomainId = @DomainId
                                            AND PV.Crop.NationalCropId IN (  SELECT PV.Harvest.Id
                                                                            FROM PV.Harvest INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                                                            WHERE (PV.Harvest.DomainId = @LanlavikDomainId
                                                                           " + condicionCode + @")
                                                                            )
                                            )
                                    BEGIN
                                        -- un item dossier trouvé à partir du RN, on renvoi donc son identifiant
                                        SELECT TOP 1 2 as ResultCode, PV.Crop.CropId as ItemId, PV.Harvest.Name
                                        FROM PV.Crop
                                        INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Crop.CropId 
                                        WHERE PV.Crop.DomainId = @DomainId
                                        AND PV.Crop.NationalCropId IN (  SELECT PV.Harvest.Id
                                                                        FROM PV.Harvest INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                                                        WHERE (PV.Harvest.DomainId = @LanlavikDomainId
                                                                        " + condicionCode + @"))
                                        ORDER BY PV.Harvest.Name;
                                    END

                                ELSE -- aucun item dossier trouvé à partir du RN, il faut le créer avec le NationalId de celui du référentiel!
                                    BEGIN
                                        SELECT TOP 1 3 as ResultCode, PV.Harvest.Id as ItemId, PV.Harvest.Name
                                        FROM PV.Harvest INNER JOIN PV.Crop ON PV.Harvest.Id = PV.Crop.CropId
                                        WHERE PV.Harvest.DomainId = @LanlavikDomainId
                                        " + condicionCode + @" ORDER BY PV.Harvest.Name
                                    END
                        END

                    ELSE

                        BEGIN
                            -- aucun item n'existe dans le RN avec ce code, on importe pas.
                            SELECT 4 as ResultCode, PV.NEWEMPTYID() as ItemId, '' as Name;
                        END";
            }

            return query;
        }

        #endregion

        #region Residue

        /// <summary>
        /// Reconnaît les résidus par orthographe 
        /// </summary>
        /// <param name="datas">Composants liste associés RN</param>
        /// <param name="keys">Clés primaires du composant</param>
        /// <param name="businessResult">Business Result</param>
        public List<ResidueRecognition> ResiduesRecognitionOrtho(List<ResidueRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // businessId lives outside the loop and keeps the last id read; it is copied onto a
            // record only when exactly one row came back.
            int businessId = 0;
            // The out result starts fresh; the SqlException catch below is the only place in this
            // method that writes into it.
            businessResult = new BusinessResult();

            //dictionnaire des clés à rechercher
            StringBuilder query = new StringBuilder(
                @"SELECT PV_System.Residues.Id 
                    FROM PV_System.Residues 
                    WHERE PV_System.Residues.DomainId = @DomainId ");

            //suivant les clés recherchées, on ajoute ou non des paramètres supplémentaires
            foreach (string key in keys)
            {
                // Each recognised key narrows the query: the name is compared with the
                // NameResourceId resource expression and the code with the Code column; unknown
                // keys add nothing.
                switch (key)
                {
                    case "VAR_RESIDUE_NAME":
                        query.Append("AND @inputValue = " + SqlQueryService.GetFilterResourceString("NameResourceId"));
                        break;
                    case "VAR_RESIDUE_CODE":
                        query.Append("AND Code = @CodeEdi");
                        break;
                }
            }

            // RequiresNew gives these lookups their own transaction, independent of any ambient
            // transaction the caller holds.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    //crée la commande Sql puis lance la requete dans un bloc de gestion des exceptions
                    try
                    {
                        // The command is created once from the finished text and reused for every
                        // record.
                        using (SqlCommand sqlcmd = connect.CreateSqlCommand(query.ToString()))
                        {
                            foreach (ResidueRecognition record in datas)
                            {
                                // Records already marked Found are left untouched and are not
                                // queried again.
                                if (record.State != RecognitionState.Found)
                                {
                                    int numberOfOccurence = 0;
                                    // Parameters are cleared and re-added for each record so one
                                    // record's values never carry into the next; every parameter
                                    // is added even when its key did not put it into the query.
                                    sqlcmd.Parameters.Clear();
                                    //remplissage des paramètres de la recherche
                                    sqlcmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                                    sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", record.Name, false));
                                    sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeEdi", record.Code, false));

                                    //execution de la requete
                                    using (SqlDataReader executeReader = sqlcmd.ExecuteReader())
                                    {
                                        //recherche du résultat, on stoppe si plusieurs lignes trouvées
                                        while (executeReader.Read())
                                        {
                                            numberOfOccurence++;

                                            // Reading stops at the second row, since two rows
                                            // already prove the match is ambiguous; a query
                                            // returning 50 rows still leaves the counter at 2.
                                            if (numberOfOccurence > 1)
                                            {
                                                break;
                                            }

                                            // Residue ids are read as 32-bit integers, while unit
                                            // ids below are read as Guids.
                                            businessId = (int)executeReader.GetInt32(0);
                                        }
                                    }

                                    //une ligne trouvée dans le résultat de la requete, on incrémente le compteur
                                    if (numberOfOccurence == 1)
                                    {
                                        // Exactly one row: the record takes that id, becomes Found
                                        // and receives a fresh association id.
                                        record.BusinessId = businessId;
                                        record.State = RecognitionState.Found;
                                        record.AssociationId = Guid.NewGuid();
                                    }
                                    else
                                    {
                                        // Zero rows give NotFound and two give DoubleDetected; in
                                        // both cases BusinessId is reset to 0 and AssociationId is
                                        // left as it was.
                                        record.BusinessId = 0;
                                        if (numberOfOccurence == 0)
                                        {
                                            record.State = RecognitionState.NotFound;
                                        }
                                        else
                                        {
                                            record.State = RecognitionState.DoubleDetected;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The SQL error is recorded in businessResult instead of being thrown, so
                        // callers must check it; records after the failing one keep their earlier
                        // state.
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                    // Complete sits after the try block, so it runs whether or not a SqlException
                    // was caught.
                    ts.Complete();
                }
            }
            return datas;
        }

        /// <summary>
        /// Reconnaît les résidus par association 
        /// </summary>
        /// <param name="datas">Composants liste associés RN</param>
        /// <param name="keys">Clés primaires du composant</param>
        /// <param name="importId">Id de l'import</param>
        /// <param name="businessResult">Business Result</param>
        public List<ResidueRecognition> ResiduesRecognitionAsso(List<ResidueRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            businessResult = new BusinessResult();

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        // The connection is opened inside the try, so a SqlException while opening
                        // is also recorded in businessResult.
                        connect.Open();

                        //all the records of a residue import
                        foreach (ResidueRecognition record in datas)
                        {
                            //dictionnaire des clés à rechercher : on a pas besoin de plusieurs requêtes, on remplit le dico en fonction des clés disponibles dans le fichier de reconnaissance
                            Dictionary<string, string> dico = new Dictionary<string, string>();
                            // Each record gets its own dictionary and only the name key feeds it;
                            // a key list holding VAR_RESIDUE_NAME twice would make Add throw, and
                            // that exception is not caught here.
                            foreach (string key in keys)
                            {
                                if (key == "VAR_RESIDUE_NAME")
                                {
                                    dico.Add(key, record.Name);
                                }
                            }

                            // The lookup shares the already open connection and businessResult; a
                            // non-null result supplies the association id, business id and state
                            // copied onto the record.
                            FindedAssociation foundAssociation = SearchValuesInAssociation(dico, Concept.Residue, importId, connect, businessResult);

                            if (foundAssociation != null)
                            {
                                record.AssociationId = foundAssociation.AssociationId;
                                // The stored BusinessId is text and is parsed as an int with the
                                // invariant culture, so "42" gives 42; non-numeric text throws
                                // FormatException.
                                record.BusinessId = int.Parse(foundAssociation.BusinessId, CultureInfo.InvariantCulture);
                                record.State = foundAssociation.State;
                            }
                            else
                            {
                                // Without a stored association the record still gets a new
                                // association id, is marked NotFound and has BusinessId 0.
                                record.AssociationId = Guid.NewGuid();
                                record.State = RecognitionState.NotFound;
                                record.BusinessId = 0;
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                }
                // Complete runs after the connection is disposed and whether or not a SqlException
                // was caught inside.
                ts.Complete();
            }
            return datas;
        }

        #endregion

        #region Unit

        /// <summary>
        /// Recherche les unités potentielles par méthode ortho
        /// </summary>
        /// <param name="datas">données, c'est à dire les unités parsées dans le XML</param>
        /// <param name="keys">les clés identifiées</param>
        /// <param name="businessResult">la réponse en cas d'erreur</param>
        /// <returns>List de Unit trouvées potentielles</returns>
        public List<UnitRecognition> UnitsRecognitionOrtho(List<UnitRecognition> datas, List<string> keys, out BusinessResult businessResult)
        {
            // Candidates are units of the working domain or the Lanlavik domain, in the metric
            // system or the system of the solution country, excluding weather units; the country
            // row is joined only to read its UnitSystemKindCode.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            //réponse de l'opération
            businessResult = new BusinessResult();
            //requête construite pour la recherche des orthographes
            StringBuilder query = new StringBuilder(
                @"SELECT  PV.Unit.Id 
                                    FROM PV.Unit 
                                    INNER JOIN       PV_System.Country ON PV_System.Country.Code = @CountryCode 
                                        WHERE (PV.Unit.DomainId=@DomainId OR PV.Unit.DomainId=@DomainIdLanlavik) 
                                        AND (PV.Unit.UnitSystemKindCode = 'METRIC'								
	                                        OR PV.Unit.UnitSystemKindCode = PV_System.Country.UnitSystemKindCode) 
                                        AND PV.Unit.UnitUsageCode<> 'WEATHER'");

            //mémorise l'identifiant trouvé dans la requete
            Guid businessId = Guid.Empty;

            //suivant les clés recherchées, on ajoute ou non des paramètres supplémentaires
            foreach (string key in keys)
            {
                // The four symbol keys append the same clause, so a list with two of them repeats
                // an identical test on the one @Symbol parameter without changing the result;
                // symbol matches either the SymbolResourceId resource expression or the Symbol
                // column, and name works the same way with NameResourceId and Name.
                switch (key)
                {
                    case "VAR_UNIT_DENOMINATORSYMBOL":
                    case "VAR_UNIT_NUMERATORSYMBOL":
                    case "VAR_UNIT_YIELDSYMBOLP":
                    case "VAR_UNIT_SYMBOL":
                        query.Append(" AND (@Symbol = " + SqlQueryService.GetFilterResourceString("SymbolResourceId") + " Or  PV.Unit.Symbol=@Symbol" + SqlQueryService.GetCollate() + " ) ");
                        break;
                    case "VAR_UNIT_CODE":
                        query.Append(" AND  PV.Unit.Code=@Code ");
                        break;
                    case "VAR_UNIT_NAME":
                        query.Append(" AND (@Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + " Or  PV.Unit.Name=@Name " + SqlQueryService.GetCollate() + " ) ");
                        break;
                }
            }

            // Like the residue lookup, this runs in its own RequiresNew scope, but with no catch:
            // an exception propagates and the scope is disposed without Complete.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    //crée la commande Sql puis lance la requete
                    using (SqlCommand sqlcmd = connect.CreateSqlCommand(query.ToString()))
                    {
                        //pour chaque ligne = unité trouvée dans le XML
                        foreach (UnitRecognition record in datas)
                        {
                            // Only records not yet Found are queried, so a repeat call over the
                            // same list retries just the rest.
                            if (record.State != RecognitionState.Found)
                            {
                                //compteur du nombre de fois où on trouve cette unité
                                int numberOfOccurence = 0;
                                // Parameters are rebuilt for each record; all six are added
                                // whatever keys built the query, and the country code is read
                                // again for each record.
                                sqlcmd.Parameters.Clear();
                                //remplissage des paramètres de la recherche
                                sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode(), false));
                                sqlcmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                sqlcmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainIdLanlavik"));
                                sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Symbol", record.Symbol, false));
                                sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", record.Code, false));
                                sqlcmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", record.Name, false));

                                //execution de la requete
                                using (SqlDataReader executeReader = sqlcmd.ExecuteReader())
                                {
                                    //recherche du résultat, on stoppe si plusieurs lignes trouvées
                                    while (executeReader.Read())
                                    {
                                        numberOfOccurence++;

                                        // As for residues, reading stops at the second row since
                                        // two rows already mean ambiguity.
                                        if (numberOfOccurence > 1)
                                        {
                                            break;
                                        }

                                        // Unit ids are read as Guids.
                                        businessId = executeReader.GetGuid(0);
                                    }
                                    //une seule ligne trouvée dans le résultat de la requete : unité reconnue
                                    if (numberOfOccurence == 1)
                                    {
                                        record.BusinessId = businessId;
                                        record.AssociationId = Guid.NewGuid();
                                        record.State = RecognitionState.Found;
                                    }
                                    else
                                    {
                                        // When the count is not 1, HasRows separates the cases:
                                        // true after two or more rows gives DoubleDetected, false
                                        // with no rows gives NotFound. Unlike residues, BusinessId
                                        // is not reset in either case.
                                        if (executeReader.HasRows)
                                        {
                                            record.State = RecognitionState.DoubleDetected;
                                        }
                                        else
                                        {
                                            record.State = RecognitionState.NotFound;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                ts.Complete();
            }
            return datas;
        }

        /// <summary>
        /// Tache d'association pour les unites
        /// </summary>
        /// <param name="datas">données, c'est à dire les unités parsées dans le XML</param>
        /// <param name="keys">les clés identifiées</param>
        /// <param name="importId">Id de l'import</param>
        /// <param name="businessResult">la réponse en cas d'erreur</param>
        /// <returns>List de Unit trouvées potentielles</returns>
        public List<UnitRecognition> UnitsRecognitionAsso(List<UnitRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            //réponse de l'opération
            businessResult = new BusinessResult();

            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        // Opening inside the try means a SqlException while connecting is recorded
                        // in businessResult like a query error.
                        connect.Open();

                        //all the keys of an unit import
                        foreach (UnitRecognition record in datas)
                        {

                            Dictionary<string, string> dico = new Dictionary<string, string>();
                            foreach (string key in keys)
                            {
                                // Both symbol keys are stored under VAR_UNIT_YIELDSYMBOLP, so the
                                // lookup sees one symbol key whichever was parsed; a key list
                                // holding both would add that key twice and Add would throw.
                                if (key == "VAR_UNIT_YIELDSYMBOLP" || key == "VAR_UNIT_SYMBOL")
                                {
                                    dico.Add("VAR_UNIT_YIELDSYMBOLP", record.Symbol);
                                }
                            }

                            // The lookup uses the Unit concept for this import on the shared
                            // connection; a non-null result supplies association id, business id
                            // and state.
                            FindedAssociation foundAssociation = SearchValuesInAssociation(dico, Concept.Unit, importId, connect, businessResult);

                            if (foundAssociation != null)
                            {
                                record.AssociationId = foundAssociation.AssociationId;
                                // The stored BusinessId text is parsed into a Guid; text not in a
                                // Guid format throws FormatException.
                                record.BusinessId = new Guid(foundAssociation.BusinessId);
                                record.State = foundAssociation.State;
                            }
                            else
                            {
                                // Without a stored association the record gets a new association
                                // id and NotFound, but, unlike residues, its BusinessId keeps its
                                // previous value.
                                record.AssociationId = Guid.NewGuid();
                                record.State = RecognitionState.NotFound;
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                }
                // Complete runs after the connection is disposed, whether or not a SqlException
                // was caught.
                ts.Complete();
            }
            return datas;
        }

        #endregion
    }
}
