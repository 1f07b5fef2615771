/*
 * Reads and writes PV.TechnicalRights, which holds per-role values both for the rights catalogue
 * kept in PV_System and for instance rights, and rebuilds a role's rows from what the installed
 * licence allows. Creating a role's rows goes through the first CreateTechnicalRoleRightsForRole
 * overload: it copies catalogue rights for the role, then calls the second overload on the same
 * connection for instance rights. LoadTechnicalRoleRights builds a three-part UNION query from the
 * licence and the filter, then prunes personal-licence rows with
 * LoadObsoletePersonalRightsAndHeaderIds and the recursive GetObsoletePersonnalRights. The Load,
 * Add, Update and Delete TechnicalRights group works row by row on ids, and most writing commands
 * pass SyncConcept to the synchronisation helper.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Common.Right
{
    /// <summary> Service de gestion des données en base des listes compilés des droits techniques </summary>
    public static class TechnicalRightDalService
    {
        /// <summary>Concept de synchronisation</summary>
        public static SyncConcept SyncConcept
        {
            // Every call to SyncSqlQueryService.UseContextInQuery in this class passes this value,
            // so each synchronised write here is tagged with the technical-right concept.
            get
            {
                return SyncConcept.TechnicalRight;
            }
        }

        /// <summary>Création des droits techniques de la liste de rôle spécifiée</summary>
        /// <param name="userRoleId">Id du rôle dont on veut créer les droits techniques</param>
        /// <param name="obsoleteRightsIds">Liste d'identifiants de droits à ignoré </param>
        /// <param name="userRoleIsSystem">Indique le type de copy des droits techniques si le rôle est systeme ou Non </param>
        /// <param name="connect">Objet de connexion</param>
        public static BusinessResult CreateTechnicalRoleRightsForRole(System.Guid userRoleId, List<int> obsoleteRightsIds, bool userRoleIsSystem, ConnectBase connect)
        {
            // Copies into PV.TechnicalRights the catalogue rights that the solution licence grants
            // to the role's kind, skipping rows the role already has and rights listed as
            // obsolete, then adds the missing instance-right rows through the other overload. All
            // the SQL runs as one batch. The table variable @COPYDATA is filled with candidates
            // and @SUPPDATA with rows to suppress, matches are deleted from @COPYDATA, and what is
            // left is inserted with NEWID() keys. The session is completed only when neither step
            // recorded a violation.
            BusinessResult businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(userRoleId, "userRoleId");

            string defaultValue = null;
            // A system role gets every copied right at 1 through @rightAdminDefaultValue. Any
            // other role takes the DefaultValue stored per right and technical kind in
            // PV_System.Rights_TechnicalRightsKind. The chosen text is pasted into the SELECT
            // list, so it must end with a comma, because the MaxValue column follows it.
            if (userRoleIsSystem)
            {
                defaultValue = "@rightAdminDefaultValue as Value,";
            }
            else
            {
                defaultValue = "PV_System.Rights_TechnicalRightsKind.DefaultValue as Value,";
            }
            // Insertion des RightRole  dans une table temporaire 
            string sqlInsertTemp = @"
DECLARE @COPYDATA TABLE (RightsId INT ,TechnicalRightsKindId INT , UserRoleId UNIQUEIDENTIFIER , DomainId INT, Value INT, MaxValue INT);

INSERT INTO @COPYDATA (RightsId ,TechnicalRightsKindId , UserRoleId , DomainId, Value, MaxValue)
";
            // A candidate must be linked to one of the licensed commercial modules, one of the
            // solution activities, the solution customer kind and the solution country, and to
            // this very role's kind through PV.UserRole. DISTINCT collapses the repeats these
            // joins produce, for example for a right linked to two activities or two managed
            // countries. Catalogue tables are read in the shared domain (@LanlavikDomainId), while
            // the role and the rows written belong to the current domain (@DomainId).
            sqlInsertTemp += @"
SELECT DISTINCT
    PV_System.Rights.Id as RightsId,
    PV_System.Rights_TechnicalRightsKind.TechnicalRightsKindId, 
    @UserRoleId as UserRoleId,
    @DomainId as DomainId,";
            sqlInsertTemp += defaultValue;
            // Every candidate row gets MaxValue 1 from @rightMaxValue, whatever the role kind or
            // default value.
            sqlInsertTemp += @"
    @rightMaxValue as MaxValue
FROM PV_System.Rights
INNER JOIN PV_System.Rights_Activity
    ON PV_System.Rights_Activity.RightsId = PV_System.Rights.Id
INNER JOIN PV_System.Rights_CommercialModule
    ON (PV_System.Rights_CommercialModule.RightsId = PV_System.Rights.Id
        AND PV_System.Rights_CommercialModule.CommercialModuleCode IN (SELECT * FROM @CommercialModuleCodes))
INNER JOIN PV_System.Rights_CustomerKind_AppMode 
    ON PV_System.Rights_CustomerKind_AppMode.RightsId = PV_System.Rights.Id
INNER JOIN PV_System.Rights_ManagedCountry
    ON PV_System.Rights_ManagedCountry.RightsId = PV_System.Rights.Id
INNER JOIN PV_System.ManagedCountry
    ON PV_System.ManagedCountry.Id = PV_System.Rights_ManagedCountry.ManagedCountryId
INNER JOIN PV_System.Country
    ON PV_System.Country.ManagedCountryId = PV_System.ManagedCountry.Id
INNER JOIN PV_System.Rights_TechnicalRightsKind
    ON PV_System.Rights_TechnicalRightsKind.RightsId = PV_System.Rights.Id
INNER JOIN PV_System.Rights_UserRoleKind
    ON PV_System.Rights_UserRoleKind.RightsId = PV_System.Rights.Id 
INNER JOIN PV.UserRole ON PV.UserRole.UserRoleKindCode = PV_System.Rights_UserRoleKind.UserRoleKindCode
WHERE PV_System.Rights_CustomerKind_AppMode.CustomerKindCode = @CustomerKindCode
  AND PV_System.Country.Code = @CountryCode
  AND PV_System.Rights_Activity.ActivityCode IN (SELECT * FROM @ActivityCodes)                    
  AND PV_System.Rights.DomainId = @LanlavikDomainId  
  AND PV_System.Country.DomainId = @LanlavikDomainId  
  AND PV_System.ManagedCountry.DomainId = @LanlavikDomainId 
  AND PV.UserRole.Id = @UserRoleId
  AND PV.UserRole.DomainId = @DomainId ;";

            // insertion des droits techniques du roleId 
            sqlInsertTemp += @"
DECLARE @SUPPDATA TABLE (RightsId INT ,TechnicalRightsKindId INT , UserRoleId UNIQUEIDENTIFIER , DomainId INT);

INSERT INTO @SUPPDATA (RightsId ,TechnicalRightsKindId , UserRoleId , DomainId)
SELECT 
    PV.TechnicalRights.RightsId,
    PV.TechnicalRights.TechnicalRightsKindId, 
    PV.TechnicalRights.UserRoleId,
    PV.TechnicalRights.DomainId
FROM PV.TechnicalRights 
WHERE PV.TechnicalRights.UserRoleId = @UserRoleId 
    AND PV.TechnicalRights.DomainId = @DomainId ;
";

            // Si la liste des rights obsolètes n'est pas null
            if (obsoleteRightsIds != null && obsoleteRightsIds.Count > 0)
            {
                // Obsolete rights go into @SUPPDATA once for every technical kind they have, so
                // the DELETE below drops them from the candidates just as it drops rows the role
                // already holds. That DELETE matches on right, kind, role and domain together. A
                // role that holds only a Read row for a right therefore still gets the Write row
                // for it, if Write is a candidate. This block is only written when the list has
                // items.
                sqlInsertTemp += @"
INSERT INTO @SUPPDATA (RightsId ,TechnicalRightsKindId , UserRoleId , DomainId)
SELECT DISTINCT
    PV_System.Rights.Id,
    PV_System.Rights_TechnicalRightsKind.TechnicalRightsKindId, 
    @UserRoleId ,
    @DomainId
FROM PV_System.Rights 
INNER JOIN PV_System.Rights_TechnicalRightsKind     
    ON (PV_System.Rights_TechnicalRightsKind.RightsId = PV_System.Rights.Id AND PV_System.Rights_TechnicalRightsKind.DomainId = PV_System.Rights.DomainId)
WHERE PV_System.Rights.DomainId = @LanlavikDomainId 
    AND PV_System.Rights.Id IN (SELECT * FROM @ObsoleteRightsIds) ;
";
            }
            /*
             * Suppression des autres données presents dans la table temporaire
             */
            sqlInsertTemp += @"
DELETE @COPYDATA
FROM @COPYDATA CD
INNER JOIN @SUPPDATA SD
    ON CD.RightsId = SD.RightsId AND CD.TechnicalRightsKindId = SD.TechnicalRightsKindId AND CD.UserRoleId = SD.UserRoleId AND CD.DomainId = SD.DomainId ; ";

            /*
             * insertion des données reste dans la table temporaire tout en assignant un code unique
             */
            string sqlInsert = @"
INSERT INTO PV.TechnicalRights (Id, RightsId ,TechnicalRightsKindId , UserRoleId , DomainId, Value, MaxValue)
SELECT NEWID(), RightsId, TechnicalRightsKindId, UserRoleId, DomainId, Value, MaxValue
FROM @COPYDATA ;
";

            // The command text starts as only the final INSERT. Parameters are attached first, and
            // the temporary script is put in front of the INSERT at the end, so the batch that
            // runs is the script and then the INSERT.
            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<TechnicalRoleRight>>(connect, businessResult))
            {
                using (var command = dataSession.CreateSqlCommand(sqlInsert))
                {
                    // Insertion des rigts techniques du rôle pas encore créer 
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Catalogue rows are matched on the shared domain id passed as
                    // @LanlavikDomainId, while @DomainId, added just above, is the domain of the
                    // role and of the rows written.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", userRoleId));
                    // Country, customer kind, activities and commercial modules all come from the
                    // solution licence through FunctionManagerServerHelper, so the same role
                    // receives a different set of rows under a different licence.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode()));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@CustomerKindCode", EnumHelperPV.StringValueOf(FunctionManagerServerHelper.GetSolutionCustomerKind())));
                    // Both values are 1. The second one is only referenced in the SQL when
                    // userRoleIsSystem is true, because only then is @rightAdminDefaultValue
                    // pasted into the SELECT list.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@rightMaxValue", 1));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@rightAdminDefaultValue", 1));
                    // The table parameter is attached for any non-null list, including an empty
                    // one, but the SQL only refers to @ObsoleteRightsIds when the list has items.
                    // A null list means neither a parameter nor a reference.
                    if (obsoleteRightsIds != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ObsoleteRightsIds", obsoleteRightsIds));
                    }
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@ActivityCodes", FunctionManagerServerHelper.GetListOfSolutionActivityCodes(true)));
                    // The module codes are the licensed modules plus Core, so a right linked only
                    // to Core passes the module join whatever the licence contains; 40 is only the
                    // starting capacity of the list.
                    List<string> commercialModuleCodes = new List<string>(40);
                    commercialModuleCodes.AddRange(EnumHelperPV.StringListValuesOf(FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult), false));
                    commercialModuleCodes.Add(EnumHelperPV.StringValuesOf(CommercialModuleKinds.Core, false));
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@CommercialModuleCodes", commercialModuleCodes));

                    // Prise en compte du contexte de synchro 
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                    // UseContextInQuery is called while CommandText still holds only the INSERT.
                    // The script that declares and fills @COPYDATA and @SUPPDATA is placed in
                    // front here, and the INSERT needs that script in the same batch because table
                    // variables only live for one batch.
                    command.CommandText = string.Format(CultureInfo.InvariantCulture, "{0} {1}", sqlInsertTemp, command.CommandText);
                    command.ExecuteNonQuery();
                }
                // The instance-right step runs only when the catalogue step left no violation, and
                // it is given this session's connection. Its result is merged, so one
                // BusinessResult reports both steps.
                if (!businessResult.HasViolations())
                {
                    businessResult.Merge(CreateTechnicalRoleRightsForRole(userRoleId, dataSession.Connection));
                }
                // This check is repeated because the merged result may carry violations from the
                // instance-right step; the session is only completed when neither step reported
                // one.
                if (!businessResult.HasViolations())
                {
                    dataSession.Complete();
                }
            }

            // The result carries the violations of both steps; the method returns no list of
            // created rows.
            return businessResult;
        }


        /// <summary>Création des droits techniques de la liste de rôle spécifiée</summary>
        /// <param name="userRoleId">Id du rôle dont on veut créer les droits techniques</param>
        /// <param name="connect">Objet de connexion</param>
        public static BusinessResult CreateTechnicalRoleRightsForRole(System.Guid userRoleId, ConnectBase connect)
        {
            // Adds a Write row with Value 1 and MaxValue 1 for each instance right of the current
            // domain that the role lacks. The EXCEPT compares all six columns, but its second half
            // uses the same constants for Value and MaxValue. In effect a row is skipped when the
            // role already holds a row with the same instance right, kind and domain, whatever its
            // stored value. Example: a role with a Write row set to 0 for instance X gets no new
            // row for X, while a role holding only a Read row for X still gets a Write row.
            ParameterHelper.CheckNullParameter(userRoleId, "userRoleId");
            BusinessResult businessResult = new BusinessResult();
            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<TechnicalRoleRight>>(connect, businessResult))
            {
                // The Write kind id is written into the SQL as text from the enum's integer value,
                // formatted with the invariant culture. It is declared as a one-character string,
                // like @vValue and @vMaxValue, and SQL Server converts these to the int and
                // smallint columns on comparison and insert.
                var sql = " DECLARE @vTechnicalRightsKindId nvarchar(1) = '" + ((int)TechnicalRightKinds.Write).ToString(CultureInfo.InvariantCulture) + "' ;";
                sql += @" DECLARE @vValue nvarchar(1) = '1';
                                                            DECLARE @vMaxValue nvarchar(1) = '1';";
                // Insertion temporaire des droits techniques duRole a partir des instances != de celle du role

                sql += @" INSERT INTO PV.TechnicalRights(
                                                                Id,
	                                                            InstanceRightId,
	                                                            TechnicalRightsKindId,
	                                                            UserRoleId,
	                                                            DomainId,
	                                                            Value,
	                                                            MaxValue)
                                                            SELECT 
                                                                NEWID(),
                                                                I.Id,
                                                                I.TechnicalRightsKindId,
                                                                I.UserRoleId,
                                                                I.DomainId,
                                                                I.Value,
                                                                I.MaxValue
                                                            FROM (
                                                                    (SELECT DISTINCT PV.InstanceRight.Id as Id,
                                                                        @vTechnicalRightsKindId as TechnicalRightsKindId,
                                                                        @UserRoleId as UserRoleId,
                                                                        PV.InstanceRight.DomainId as DomainId,
                                                                        @vValue as Value,
                                                                        @vMaxValue as MaxValue
		                                                            FROM PV.InstanceRight
		                                                            WHERE PV.InstanceRight.DomainId = @DomainId)
			                                                        EXCEPT
				                                                        ( SELECT 
					                                                        PV.TechnicalRights.InstanceRightId,
					                                                        PV.TechnicalRights.TechnicalRightsKindId, 
					                                                        PV.TechnicalRights.UserRoleId,
					                                                        PV.TechnicalRights.DomainId ,
					                                                        @vValue,
					                                                        @vMaxValue
				                                                        FROM PV.TechnicalRights 
				                                                        WHERE PV.TechnicalRights.UserRoleId = @UserRoleId 
					                                                        AND PV.TechnicalRights.DomainId = @DomainId)) I;";

                // Only @DomainId and @UserRoleId are needed. @DomainId limits both the instance
                // rights that are read and the role's existing rows used by the EXCEPT.
                using (var command = dataSession.CreateSqlCommand(sql))
                {
                    // The domain id comes from SqlQueryService.GetCurrentDomainId and is set
                    // through SetParam, unlike the first overload, which builds it with
                    // CreateDomainIdParameter.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@UserRoleId", userRoleId);
                    command.ExecuteNonQuery();
                }

                // The session is completed only when no error was recorded. The first overload
                // merges this result and checks it again before completing its own session.
                if (businessResult.IsSuccess)
                {
                    dataSession.Complete();
                }
            }
            // An empty or missing instance-right set simply inserts nothing and still returns a
            // successful result.
            return businessResult;
        }

        /// <summary> Parcours successif de l'arbre des droits fils du droit d'identifiant spécifié </summary>
        /// <param name="rightsId">Identifiant du droit technique du parent </param>
        /// <param name="obsoleteRightsAndHeaderIds">Liste d'identifiants de droits techniques d'en tête obsolètes</param>
        /// <param name="technicalRoleRights">Liste de droits techniques</param>
        /// <param name="personalObsoleteRightsAndHeaderIds">Liste d'identifiants de droits techniques d'en tête obsolètes pour la licence personnelle</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        private static void GetObsoletePersonnalRights(int rightsId, List<int> obsoleteRightsAndHeaderIds, List<TechnicalRoleRight> technicalRoleRights,
                                                          List<int> personalObsoleteRightsAndHeaderIds, BusinessResult businessResult)
        {
            // Walks down the rights graph from rightsId and collects the children that can only be
            // reached through obsolete parents. Children are rows whose parent is rightsId and
            // whose Kind carries the PersonalLicence flag. The list is not made distinct, so a
            // right present in several rows, one per role, is examined once per row. A child is
            // left alone when any row with the same right id hangs under another parent that is
            // not in obsoleteRightsAndHeaderIds. Example: right 20 under obsolete 10 and also
            // under live 30 is kept; if 20 sits only under 10, it is collected.
            var childrens = technicalRoleRights.Where(x => x.ParentRightId.Equals(rightsId) && ((int)x.Kind & (int)TechnicalRightKinds.PersonalLicence) == (int)TechnicalRightKinds.PersonalLicence).Select(x => x.RightId).ToList();
            foreach (var childRightsId in childrens)
            {
                if (!technicalRoleRights.Any(x => x.RightId == childRightsId && x.ParentRightId != rightsId && !obsoleteRightsAndHeaderIds.Contains(x.ParentRightId.Value)))
                {
                    // A child seen in several rows can be added to
                    // personalObsoleteRightsAndHeaderIds more than once, while
                    // obsoleteRightsAndHeaderIds is guarded by Contains. Putting the child into
                    // obsoleteRightsAndHeaderIds before the recursion lets its own children treat
                    // it as an obsolete parent in the test above.
                    personalObsoleteRightsAndHeaderIds.Add(childRightsId.Value);
                    if (!obsoleteRightsAndHeaderIds.Contains(childRightsId.Value))
                    {
                        obsoleteRightsAndHeaderIds.Add(childRightsId.Value);
                    }
                    GetObsoletePersonnalRights(childRightsId.Value, obsoleteRightsAndHeaderIds, technicalRoleRights, personalObsoleteRightsAndHeaderIds,
                                                  businessResult);
                }
            }
        }

        /// <summary>
        /// Chargement des droits techniques des roles en fonction des critéres spécifiés
        /// </summary>
        /// <param name="rightKinds">Types de droits</param>
        /// <param name="technicalRightKinds">Types de droit techniques</param>
        /// <param name="rightId">Identifiant du droit</param>
        /// <param name="parentRightId">Identifiant du droit parent</param>
        /// <param name="rightFilter">Critéres de filtre</param>
        /// <param name = "rightInfoLevels">Niveau de chargement</param>
        /// <param name="mainInstalledLicence">Objet encapsulant les informations sur la licence principale</param>
        /// <param name="connect">Objet de connexion</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        /// <returns>Liste des droits techniques chargés</returns>
        public static List<TechnicalRoleRight> LoadTechnicalRoleRights(Lanlavik.Rights.RightKind rightKinds, TechnicalRightKinds? technicalRightKinds, int? rightId,
                                                                       int? parentRightId, RightFilter rightFilter, RightInfoLevels rightInfoLevels,
                                                                       PVLicence mainInstalledLicence, ConnectBase connect, BusinessResult businessResult)
        {
            // Loads per-role catalogue rights matching the filter in one query. The query can be
            // extended by UNION with personal-licence rows that have no role and with heading
            // rows, one per heading and selected role. Personal-licence rows of obsolete rights
            // are then pruned, and resource ids are replaced with labels. Each filter fragment
            // below is a separate string appended in a fixed order, so only fragments placed
            // before the first UNION narrow the stored-rights branch. Returns null when
            // businessResult holds violations after the licence step, because no query then runs.
            string sqlFilters = string.Empty;
            string sqlFiltersWithExtparams = string.Empty;
            string sqlFiltersWithoutRolesParams = string.Empty;
            string sqlFiltersWithUserRolesParam = string.Empty;
            string sqlFiltersWithoutTechnicalRightsKind = string.Empty;
            string sqlTechnicalRightKinds = string.Empty;
            string sqlCompleteFilters = string.Empty;
            List<TechnicalRoleRight> technicalRoleRights = null;
            string sqlUserRolesIdCondition = string.Empty;
            PVLicence solutionLicence = null;
            // Both obsolete lists start empty, and only LoadObsoletePersonalRightsAndHeaderIds
            // fills them, on the provider-licence path, so pruning is skipped otherwise.
            var obsoleteRightsAndHeaderIds = new List<int>();
            var obsoleteRightsAndHeaderIdsPersonalValue = new List<int>();
            List<int> obsoleteRightsIdToRemove = null;

            // A null businessResult is replaced so the method can proceed, but the caller then
            // cannot see the violations recorded in it.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // This result is only handed to the data session. The decision to complete the session
            // below is taken from businessResult, not from this object.
            BusinessResult internalBusinessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(rightKinds, "rightKinds");
            ParameterHelper.CheckNullParameter(rightFilter, "rightFilter");
            ParameterHelper.CheckNullParameter(rightInfoLevels, "rightInfoLevels");

            // The main branch returns one row per stored technical right of each role. It is
            // limited to rights of the shared domain (@LanlavikDomainId) and to roles of the
            // current domain (@DomainId), and to the given customer kind and application mode.
            string select = @" SELECT  
                    PV_System.Rights.Id as RightsId, 
                    PV_System.Rights.NameResourceId AS RightsName,
                    PV_System.Rights.RightsKindId,
                    PV_System.Rights.RightsLinkLevelId, 
                    PV_System.Rights.FarmGroupLinkedRightsId,
                    PV_System.Rights.DomainLinkedRightsId, 
                    PV_System.Rights.CompanyLinkedRightsId, 
                    PV_System.RightsGraph.OrderNumber, 
                    PV_System.RightsGraph.ParentRightsId, 
                    PV_System.RightsGraph.IsVisible, 
                    PV.UserRole.Id as UserRoleId,
                    PV.UserRole.Name as UserRoleName,
                    PV.UserRole.NameResourceId as UserRoleNameResourceId,
                    PV.UserRole.IsSystem AS UserRoleIsSystem, 
                    PV.TechnicalRights.TechnicalRightsKindId,  
                    PV.TechnicalRights.Value as TechnicalRightsValue,
                    PV.TechnicalRights.MaxValue as TechnicalRightsMaxValue,
                    PV_System.Rights_CustomerKind_AppMode.IsManageable as IsManageable,
                    PV_System.Rights_CustomerKind_AppMode.MaxTechnicalRightsKindId as MaxTechnicalRightsKindId
               FROM PV.UserRole 
				    INNER JOIN PV.TechnicalRights ON (PV.TechnicalRights.DomainId = PV.UserRole.DomainId AND PV.TechnicalRights.UserRoleId = PV.UserRole.Id) 
				    INNER JOIN PV_System.Rights  ON (PV_System.Rights.Id = PV.TechnicalRights.RightsId)
                    INNER JOIN PV_System.RightsGraph  
                            ON (PV_System.RightsGraph.RightsId = PV_System.Rights.Id  AND PV_System.RightsGraph.DomainId = PV_System.Rights.DomainId)
                    INNER JOIN PV_System.Rights_CustomerKind_AppMode  
                            ON (PV_System.Rights_CustomerKind_AppMode.RightsId = PV_System.Rights.Id AND PV_System.Rights_CustomerKind_AppMode.DomainId = PV_System.Rights.DomainId) 
                WHERE PV.UserRole.DomainId = @DomainId 
                    AND PV_System.Rights.DomainId = @LanlavikDomainId                     
                    AND PV_System.Rights_CustomerKind_AppMode.CustomerKindCode = @CustomerKindCode
                    AND PV_System.Rights_CustomerKind_AppMode.AppModeCode = @AppModeCode ";

            // The second branch returns rows with no role: the right data for rights matching the
            // personal-licence activities, modules, customer kind, role kind and country, with
            // fixed Value 1, MaxValue 1, IsManageable 0 and UserRoleIsSystem 1, and with the kind
            // given by @PersonalLicenceTechnicalRightsKindId. Its column list must stay aligned
            // with the main branch, because UNION pairs columns by position and also removes
            // duplicate rows. The two code lists inside IN (...) are text markers replaced before
            // execution, not bound parameters.
            string selectInit = @" UNION
               SELECT  
                    PV_System.Rights.Id as RightsId, 
                    PV_System.Rights.NameResourceId AS RightsName,
                    PV_System.Rights.RightsKindId,
                    PV_System.Rights.RightsLinkLevelId, 
                    PV_System.Rights.FarmGroupLinkedRightsId,
                    PV_System.Rights.DomainLinkedRightsId, 
                    PV_System.Rights.CompanyLinkedRightsId, 
                    PV_System.RightsGraph.OrderNumber, 
                    PV_System.RightsGraph.ParentRightsId, 
                    PV_System.RightsGraph.IsVisible, 
                    null as UserRoleId,  
                    '' as UserRoleName,
                    '' as UserRoleNameResourceId,
                    CAST(1 as smallint) as UserRoleIsSystem, 
                    @PersonalLicenceTechnicalRightsKindId as TechnicalRightsKindId,  
                    CAST(1 as smallint) as TechnicalRightsValue,
                    CAST(1 as smallint) as TechnicalRightsMaxValue,
                    CAST(0 as smallint) as IsManageable,
                    PV_System.Rights_CustomerKind_AppMode.MaxTechnicalRightsKindId as MaxTechnicalRightsKindId
               FROM PV_System.Rights   
                    INNER JOIN PV_System.RightsGraph  
                        ON (PV_System.RightsGraph.RightsId = PV_System.Rights.Id AND PV_System.RightsGraph.DomainId = PV_System.Rights.DomainId) 
                    INNER JOIN PV_System.Rights_CustomerKind_AppMode  
                        ON (PV_System.Rights_CustomerKind_AppMode.RightsId = PV_System.Rights.Id AND PV_System.Rights_CustomerKind_AppMode.DomainId = PV_System.Rights.DomainId) 
                    INNER JOIN PV_System.Rights_UserRoleKind  
                        ON (PV_System.Rights_UserRoleKind.RightsId = PV_System.Rights.Id AND PV_System.Rights_UserRoleKind.DomainId = PV_System.Rights.DomainId)                      
                WHERE  PV_System.Rights.DomainId = @LanlavikDomainId 
                  AND PV_System.Rights.Id IN (SELECT PV_System.Rights_Activity.RightsId
								                FROM PV_System.Rights_Activity
								                WHERE ActivityCode IN (@PersonalLicenceActivityCodes) 
								                  AND DomainId = @LanlavikDomainId)  
                  AND PV_System.Rights.Id IN (SELECT PV_System.Rights_CommercialModule.RightsId
								                FROM PV_System.Rights_CommercialModule
								                WHERE CommercialModuleCode IN (@PersonalLicenceCommercialModuleCodes) 
								                  AND DomainId = @LanlavikDomainId)                 
                  AND PV_System.Rights_CustomerKind_AppMode.CustomerKindCode = @PersonalLicenceCustomerKindCode 
                  AND PV_System.Rights_UserRoleKind.UserRoleKindCode = @PersonalLicenceUserRoleKindCode  
                  AND PV_System.Rights_CustomerKind_AppMode.AppModeCode = @AppModeCode
                  AND PV_System.Rights.Id IN (SELECT PV_System.Rights_ManagedCountry.RightsId
								                FROM PV_System.Country
									                INNER JOIN PV_System.ManagedCountry
										                ON  (PV_System.Country.DomainId = PV_System.ManagedCountry.DomainId 
											                 AND PV_System.Country.ManagedCountryId = PV_System.ManagedCountry.Id)
									                INNER JOIN PV_System.Rights_ManagedCountry 
										                ON  (PV_System.ManagedCountry.DomainId = PV_System.Rights_ManagedCountry.DomainId 
											                AND PV_System.ManagedCountry.Id = PV_System.Rights_ManagedCountry.ManagedCountryId)
								                WHERE PV_System.Country.DomainId = @LanlavikDomainId
								                      AND PV_System.Country.Code = @PersonalLicenceCountryCode) ";

            // The third branch pairs every heading right of the shared domain with every role
            // chosen by @UserRoleIdCondition, through the comma join of PV.UserRole and
            // PV_System.Rights. Example: 3 headings and 2 roles give 6 rows. These rows carry kind
            // 0, Value 0, MaxValue 0 and MaxTechnicalRightsKindId 1. @HeadingRightKind is both the
            // filter and the RightsKindId returned, and the role marker is replaced by a subquery
            // in the text.
            string selectHeadings = @" UNION 
               SELECT  
                    PV_System.Rights.Id as RightsId, 
                    PV_System.Rights.NameResourceId AS RightsName,
                    @HeadingRightKind as RightsKindId, 
                    PV_System.Rights.RightsLinkLevelId, 
                    PV_System.Rights.FarmGroupLinkedRightsId,
                    PV_System.Rights.DomainLinkedRightsId, 
                    PV_System.Rights.CompanyLinkedRightsId,
                    PV_System.RightsGraph.OrderNumber, 
                    PV_System.RightsGraph.ParentRightsId, 
                    PV_System.RightsGraph.IsVisible,  
                    PV.UserRole.Id as UserRoleId,
                    PV.UserRole.Name as UserRoleName,
                    PV.UserRole.NameResourceId as UserRoleNameResourceId,
                    PV.UserRole.IsSystem AS UserRoleIsSystem, 
                    0 as TechnicalRightsKindId,  
                    CAST(0 as smallint) as TechnicalRightsValue,
                    CAST(0 as smallint) as TechnicalRightsMaxValue,
                    CAST(0 as smallint) as IsManageable,
                    1 as MaxTechnicalRightsKindId
               FROM PV.UserRole, PV_System.Rights 
                    INNER JOIN PV_System.RightsGraph  
                            ON (PV_System.RightsGraph.RightsId = PV_System.Rights.Id AND PV_System.RightsGraph.DomainId = PV_System.Rights.DomainId)                                                          
                WHERE PV_System.Rights.DomainId = @LanlavikDomainId 
                      AND PV_System.Rights.RightsKindId = @HeadingRightKind 
                      AND PV.UserRole.DomainId = @DomainId
                      AND PV.UserRole.Id IN (@UserRoleIdCondition )  ";

            // The ORDER BY sorts the whole UNION by parent, then order number, right id and role
            // name, so siblings of one parent come out together in display order, each followed by
            // its role rows.
            string orderBy = " ORDER BY PV_System.RightsGraph.ParentRightsId, PV_System.RightsGraph.OrderNumber, PV_System.Rights.Id, UserRoleName ; ";

            // RequiresNew gives this load its own transaction scope, apart from any transaction
            // the caller already has open.
            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, TransactionScopeOption.RequiresNew, internalBusinessResult))
            {
                // Si null les données de la licence principal 
                InstalledLicence installedLicence = ServiceContext.Current.InstalledLicence;
                // Without a provider licence, the installed licence is the main one, and a
                // mainInstalledLicence passed by the caller is kept as is. With a provider
                // licence, the installed licence becomes solutionLicence, and the provider licence
                // replaces mainInstalledLicence whatever the caller passed.
                if (installedLicence.ProviderLicence == null)
                {
                    if (mainInstalledLicence == null)
                    {

                        // Modules are requested with true here. The solution licence below
                        // requests them with false, and the provider-based main licence again with
                        // true.
                        mainInstalledLicence = new PVLicence
                        {
                            Activities = installedLicence.Activities,
                            CommercialModules = FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult),
                            CountryCode = installedLicence.Country,
                        };
                        /* Convertion de clientKind en CustomerKind */
                        switch (installedLicence.ClientKind)
                        {
                            // ClientKind maps to CustomerKind as follows: Leader and SuperAdmin
                            // give Leader, MultiStructure gives InvitedOrg, Specialized gives
                            // Specialized, and any other value gives Single. The same table
                            // appears three times in this method, so a change to the mapping has
                            // to be made in each copy.
                            case Progiciel.Data.Licence.ClientKind.ClientLeader:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.Leader;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientMultiStructure:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.InvitedOrg;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientSpecialized:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.Specialized;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientSuperAdmin:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.Leader;
                                    break;
                                }
                            default:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.Single;
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    if (solutionLicence == null)
                    {
                        // solutionLicence is only ever set in this branch, so every later test of
                        // it against null is a test for a provider licence being present.
                        solutionLicence = new PVLicence
                        {
                            Activities = installedLicence.Activities,
                            CommercialModules = FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(false, businessResult),
                            CountryCode = installedLicence.Country,
                        };
                        /* Convertion de clientKind en CustomerKind */
                        switch (installedLicence.ClientKind)
                        {
                            case Progiciel.Data.Licence.ClientKind.ClientLeader:
                                {
                                    solutionLicence.CustomerKind = CustomerKind.Leader;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientMultiStructure:
                                {
                                    solutionLicence.CustomerKind = CustomerKind.InvitedOrg;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientSpecialized:
                                {
                                    solutionLicence.CustomerKind = CustomerKind.Specialized;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientSuperAdmin:
                                {
                                    solutionLicence.CustomerKind = CustomerKind.Leader;
                                    break;
                                }
                            default:
                                {
                                    solutionLicence.CustomerKind = CustomerKind.Single;
                                    break;
                                }
                        }

                        // From here on, the provider licence's activities, country and client kind
                        // form the main licence that the country and customer-kind parameters
                        // below are read from.
                        mainInstalledLicence = new PVLicence
                        {
                            Activities = installedLicence.ProviderLicence.Activities,
                            CommercialModules = FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult),
                            CountryCode = installedLicence.ProviderLicence.Country,
                        };
                        /* Convertion de clientKind en CustomerKind */
                        switch (installedLicence.ProviderLicence.ClientKind)
                        {
                            case Progiciel.Data.Licence.ClientKind.ClientLeader:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.Leader;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientMultiStructure:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.InvitedOrg;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientSpecialized:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.Specialized;
                                    break;
                                }
                            case Progiciel.Data.Licence.ClientKind.ClientSuperAdmin:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.Leader;
                                    break;
                                }
                            default:
                                {
                                    mainInstalledLicence.CustomerKind = CustomerKind.Single;
                                    break;
                                }
                        }
                    }
                }

                // Every query step depends on the licence step leaving no violation, including
                // violations that GetSolutionCommercialModuleKinds may record in businessResult.
                if (!businessResult.HasViolations())
                {
                    var technicalRoleRightsWhithoutLabel = new List<TechnicalRoleRight>();
                    // Types de droits 
                    sqlFilters = " AND PV_System.Rights.RightsKindId IN (" + EnumHelperPV.StringValuesOf(rightKinds, true) + ") ";

                    // Id de droit donné 
                    if (rightId != null)
                    {
                        // With WithChildRightId, rightId names a child, and the filter keeps the
                        // rights that are its parents in PV_System.RightsGraph; otherwise it keeps
                        // rightId itself. Example: rightId 42 with parents 7 and 9 yields the rows
                        // of rights 7 and 9, not of 42.
                        if ((rightInfoLevels & RightInfoLevels.WithChildRightId) == RightInfoLevels.WithChildRightId)
                        {
                            sqlFiltersWithExtparams = sqlFiltersWithExtparams + " AND PV_System.Rights.Id IN (SELECT RG2.ParentRightsId FROM PV_System.RightsGraph as RG2 WHERE RG2.RightsId = " + rightId.ToString() + ") ";
                        }
                        else
                        {
                            sqlFiltersWithExtparams = sqlFiltersWithExtparams + " AND PV_System.Rights.Id = " + rightId.ToString() + " ";
                        }
                    }

                    // De droit parent donné 
                    if (parentRightId != null)
                    {
                        // The parent filter adds to any right filter above, so both conditions
                        // apply when both ids are given.
                        sqlFiltersWithExtparams = sqlFiltersWithExtparams + " AND PV_System.RightsGraph.ParentRightsId = " + parentRightId.ToString() + " ";
                    }
                    // Construction du select des roles 
                    sqlUserRolesIdCondition = " SELECT PV.UserRole.Id FROM PV.UserRole WHERE PV.UserRole.DomainId = @DomainId ";
                    // Filtre des roles specifiés 
                    if (rightFilter.RoleIds != null && rightFilter.RoleIds.Count > 0)
                    {
                        // Explicit role ids take priority over the current-user lookup. The main
                        // branch is filtered through the @UserRoleIds table parameter, and the
                        // heading branch takes its roles from the same table. With no role ids,
                        // the heading branch defaults to all roles of the current domain.
                        sqlFiltersWithoutRolesParams = " AND PV.UserRole.Id IN ( SELECT id FROM @UserRoleIds) ";
                        sqlUserRolesIdCondition = "  SELECT id FROM @UserRoleIds ";
                    }
                    else // Un tiers donné 
                    {
                        // Without explicit roles, and unless all role rights are requested, the
                        // main and heading branches are both limited to roles linked to the
                        // current user's Third row. An empty user id leaves all roles of the
                        // domain in place.
                        if (rightFilter.AllRoleRights == false && new System.Guid(ServiceContext.Current.UserId) != System.Guid.Empty)
                        {
                            sqlFiltersWithExtparams += @" AND PV.UserRole.Id IN (SELECT PV.UserRole_Third.UserRoleId 
							                                                         FROM PV.Third 
							                                                         INNER JOIN  PV.UserRole_Third
								                                                        ON PV.Third.Id = PV.UserRole_Third.ThirdId
								                                                        AND PV.Third.DomainId = PV.UserRole_Third.DomainId
							                                                         WHERE PV.Third.UserId = @UserId 
							                                                         AND PV.Third.DomainId = @DomainId
							                                                        )  ";
                            sqlUserRolesIdCondition = @" SELECT PV.UserRole_Third.UserRoleId 
		                                                         FROM PV.Third 
		                                                         INNER JOIN  PV.UserRole_Third
			                                                        ON PV.Third.Id = PV.UserRole_Third.ThirdId
			                                                        AND PV.Third.DomainId = PV.UserRole_Third.DomainId
		                                                         WHERE PV.Third.UserId = @UserId 
		                                                         AND PV.Third.DomainId = @DomainId ";
                        }
                    }

                    // Types des droits techniques    
                    if ((technicalRightKinds & TechnicalRightKinds.TransmitOnly) == TechnicalRightKinds.TransmitOnly)
                    {
                        // technicalRightKinds is nullable, so when it is null every test here is
                        // false and no technical-kind filter is added. Each selected flag adds the
                        // numeric value of its enum string form to a comma list. For example,
                        // TransmitOnly and Write together give two ids joined by ", ", and the
                        // main branch then keeps TechnicalRightsKindId IN those ids.
                        sqlTechnicalRightKinds = Convert.ToInt32(EnumHelperPV.StringValueOf(TechnicalRightKinds.TransmitOnly), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    }
                    if ((technicalRightKinds & TechnicalRightKinds.Read) == TechnicalRightKinds.Read)
                    {
                        // The Trim test only decides whether a separator is needed before the next
                        // id.
                        if (!string.IsNullOrEmpty(sqlTechnicalRightKinds.Trim()))
                        {
                            sqlTechnicalRightKinds += ", ";
                        }
                        sqlTechnicalRightKinds += Convert.ToInt32(EnumHelperPV.StringValueOf(TechnicalRightKinds.Read), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    }
                    if ((technicalRightKinds & TechnicalRightKinds.Write) == TechnicalRightKinds.Write)
                    {
                        if (!string.IsNullOrEmpty(sqlTechnicalRightKinds.Trim()))
                        {
                            sqlTechnicalRightKinds += ", ";
                        }
                        sqlTechnicalRightKinds += Convert.ToInt32(EnumHelperPV.StringValueOf(TechnicalRightKinds.Write), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    }
                    // With none of the three flags set, the string stays empty and the main branch
                    // is not narrowed by technical kind.
                    if (!string.IsNullOrEmpty(sqlTechnicalRightKinds.Trim()))
                    {
                        sqlFiltersWithoutTechnicalRightsKind = " AND PV.TechnicalRights.TechnicalRightsKindId IN (" + sqlTechnicalRightKinds + ") ";
                    }

                    // Rôles du type spécifié 
                    if (rightFilter.RoleKind != UserRoleKinds.None)
                    {
                        // The role kind goes into the SQL as its enum name in quotes, not as a
                        // parameter, and it narrows only the main branch.
                        sqlFiltersWithUserRolesParam = " AND PV.UserRole.UserRoleKindCode = '" + rightFilter.RoleKind.ToString() + "' ";
                    }

                    // Fragments are appended in this order: the personal-activity limit, right
                    // kinds, technical kinds, id and parent filters, explicit roles, then role
                    // kind. All of them belong to the main branch because the UNION parts are
                    // added afterwards.
                    sqlCompleteFilters = select;

                    // Filtre sur les fonctionnalités de type PersonalLicence uniquement 
                    if (rightFilter.OnlyTechnicalRightsOfPersonalLicenceActivities && solutionLicence != null)
                    {
                        // This limit only applies with a provider licence. It reuses the
                        // @PersonalLicenceActivityCodes marker, which the solution-licence block
                        // below replaces in the text.
                        sqlCompleteFilters += @" AND PV_System.Rights.Id IN (SELECT PV_System.Rights_Activity.RightsId
								                                        FROM PV_System.Rights_Activity
								                                        WHERE ActivityCode IN (@PersonalLicenceActivityCodes) 
								                                          AND DomainId = @LanlavikDomainId)  ";
                    }

                    if (!string.IsNullOrEmpty(sqlFilters))
                    {
                        sqlCompleteFilters = sqlCompleteFilters + sqlFilters;
                    }

                    // Filtres de droits spécifiés dans le filtre 
                    if (!string.IsNullOrEmpty(sqlFiltersWithoutTechnicalRightsKind))
                    {
                        sqlCompleteFilters = sqlCompleteFilters + sqlFiltersWithoutTechnicalRightsKind;
                    }
                    if (!string.IsNullOrEmpty(sqlFiltersWithExtparams))
                    {
                        sqlCompleteFilters = sqlCompleteFilters + sqlFiltersWithExtparams;
                    }
                    if (!string.IsNullOrEmpty(sqlFiltersWithoutRolesParams))
                    {
                        sqlCompleteFilters = sqlCompleteFilters + sqlFiltersWithoutRolesParams;
                    }
                    if (!string.IsNullOrEmpty(sqlFiltersWithUserRolesParam))
                    {
                        sqlCompleteFilters = sqlCompleteFilters + sqlFiltersWithUserRolesParam;
                    }

                    // Si depuis la solution et qu'on veut autoriser le métier à voir les droits de l'Init 
                    if ((solutionLicence != null && solutionLicence.CommercialModules != 0) || rightFilter.Initialization)
                    {
                        // The personal-licence branch is added either with a provider licence
                        // whose modules are non-zero or when Initialization is set. Only the
                        // right-kind filter is repeated after it, so role, id, parent and
                        // technical-kind filters do not narrow these rows.
                        sqlCompleteFilters += selectInit;
                        sqlCompleteFilters += sqlFilters;
                    }
                    // Filtre sur les tets a ajoutés 
                    if ((rightKinds & RightKinds.Headings) == RightKinds.Headings)
                    {
                        // Heading rows are added only when Headings is among the requested right
                        // kinds, and no filter fragment follows them.
                        sqlCompleteFilters += selectHeadings;
                    }

                    // OrderBy
                    sqlCompleteFilters += orderBy;

                    using (var command = dataSession.CreateSqlCommand(sqlCompleteFilters))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // Si un tiers donné
                        if (rightFilter.RoleIds == null || rightFilter.RoleIds.Count <= 0)
                        {
                            // @UserId is attached whenever no explicit roles are given. new Guid
                            // on the context's user id throws a FormatException for a string that
                            // is not a GUID.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", new System.Guid(ServiceContext.Current.UserId)));
                        }
                        // Prise en compte de la clé de pays
                        // Avec prend la clé de pauys de la licence principale par défaut 
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", mainInstalledLicence.CountryCode));

                        // Prise en compte de la kind de client 
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CustomerKindCode", EnumHelperPV.StringValueOf(mainInstalledLicence.CustomerKind)));

                        //Passage du MobilityMode pour les rights
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@AppModeCode", (rightFilter.OrganismMobilityMode == OrganismMobilityMode.Multi ? OrganismMobilityMode.Multi : OrganismMobilityMode.Fix).ToString()));

                        // Pour les niveaux de DirectoryKindHeadings ou +
                        if ((rightKinds & RightKinds.Headings) == RightKinds.Headings)
                        {
                            // The heading kind is 1, and it is attached only when the heading
                            // branch is part of the text.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@HeadingRightKind", 1));
                        }

                        // Roles spécifiés 
                        if (rightFilter.RoleIds != null && rightFilter.RoleIds.Count > 0)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UserRoleIds", rightFilter.RoleIds));
                        }

                        // Chargement des fonctionnalités compatible avec la modularité de la licence principale 
                        string commercialModuleCodes = EnumHelperPV.StringValuesOf(FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult), true);
                        commercialModuleCodes = commercialModuleCodes + "," + EnumHelperPV.StringValuesOf(CommercialModuleKinds.Core, true);
                        command.CommandText = command.CommandText.Replace("@ActivityCodes", FunctionManagerServerHelper.GetSolutionActivityCodes(true));
                        command.CommandText = command.CommandText.Replace("@CommercialModuleCodes", commercialModuleCodes);
                        // Replacing the marker turns IN (@UserRoleIdCondition ) into a subquery
                        // over the role source chosen above; the marker only exists when the
                        // heading branch was appended.
                        command.CommandText = command.CommandText.Replace("@UserRoleIdCondition", sqlUserRolesIdCondition);

                        // Si on souhaite apporter les fonctionnalités d'intialisation (ceux de la licence perso) au métier : Le métier a le droit d'attribuer les droits de l'Init
                        if (rightFilter.Initialization)
                        {
                            // With Initialization, the personal branch uses the solution
                            // activities and modules requested with false plus Core, the main
                            // licence's customer kind and country, and the filter's role kind. Its
                            // rows are given the PersonalInitialization technical kind.
                            string personalLicenceCommercialModuleCodes = EnumHelperPV.StringValuesOf(FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(false, businessResult), true);
                            personalLicenceCommercialModuleCodes = personalLicenceCommercialModuleCodes + "," + EnumHelperPV.StringValuesOf(CommercialModuleKinds.Core, true);
                            command.CommandText = command.CommandText.Replace("@PersonalLicenceActivityCodes", FunctionManagerServerHelper.GetSolutionActivityCodes(false));
                            command.CommandText = command.CommandText.Replace("@PersonalLicenceCommercialModuleCodes", personalLicenceCommercialModuleCodes);

                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PersonalLicenceCustomerKindCode", EnumHelperPV.StringValueOf(mainInstalledLicence.CustomerKind)));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PersonalLicenceUserRoleKindCode", EnumHelperPV.StringValueOf(rightFilter.RoleKind)));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PersonalLicenceCountryCode", mainInstalledLicence.CountryCode));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PersonalLicenceTechnicalRightsKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(TechnicalRightKinds.PersonalInitialization), CultureInfo.InvariantCulture)));
                        }

                        // Si on veut qu'à l'init on ait accès a des fonctionnalité solution 
                        // En prends une seule fois la licence solution 
                        if (solutionLicence != null)
                        {
                            // With a provider licence, the personal branch is tied to the Leader
                            // customer kind, the BureauDirector role kind and the solution
                            // licence's country. Its rows get the PersonalLicence kind, which is
                            // the flag the pruning below looks for.
                            string solutionCommercialModuleCodes = EnumHelperPV.StringValuesOf(FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(false, businessResult), true);
                            solutionCommercialModuleCodes = solutionCommercialModuleCodes + "," + EnumHelperPV.StringValuesOf(CommercialModuleKinds.Core, true);
                            command.CommandText = command.CommandText.Replace("@PersonalLicenceActivityCodes", FunctionManagerServerHelper.GetSolutionActivityCodes(false));
                            command.CommandText = command.CommandText.Replace("@PersonalLicenceCommercialModuleCodes", solutionCommercialModuleCodes);
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PersonalLicenceCountryCode", solutionLicence.CountryCode));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PersonalLicenceCustomerKindCode", EnumHelperPV.StringValueOf(CustomerKind.Leader)));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@PersonalLicenceUserRoleKindCode", EnumHelperPV.StringValueOf(DirectoryKind.BureauDirector)));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PersonalLicenceTechnicalRightsKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(TechnicalRightKinds.PersonalLicence), CultureInfo.InvariantCulture)));
                           
                            // Note the argument order. obsoleteRightsAndHeaderIds receives the
                            // obsolete non-heading ids, and
                            // obsoleteRightsAndHeaderIdsPersonalValue receives all obsolete ids,
                            // headings included. The session connection is cast to
                            // Progiciel.Data.Connect; if the cast yields null, the loader opens a
                            // connection of its own.
                            LoadObsoletePersonalRightsAndHeaderIds(obsoleteRightsAndHeaderIds, obsoleteRightsAndHeaderIdsPersonalValue, dataSession.Connection as Progiciel.Data.Connect, businessResult);
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            // The list is created only once the reader exists, so it stays null if
                            // execution never reaches this point.
                            technicalRoleRights = new List<TechnicalRoleRight>();
                            while (reader.Read())
                            {
                                // Common fields are read in every mode. In NoLabel mode the names,
                                // role, values and linked-right ids are skipped and RightLinkLevel
                                // is forced to None.
                                var item = new TechnicalRoleRight();
                                // Caractéristiques communes
                                item.RightId = SqlQueryService.GetIntFromDataReader(reader, "RightsId");
                                item.OrderNumber = SqlQueryService.GetNullableIntFromDataReader(reader, "OrderNumber");
                                item.ParentRightId = SqlQueryService.GetNullableIntFromDataReader(reader, "ParentRightsId");
                                item.IsVisible = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsVisible");
                                item.IsSystem = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "UserRoleIsSystem");
                                item.IsManageable = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsManageable");
                                item.MaxTechnicalRightsKindId = SqlQueryService.GetIntFromDataReader(reader, "MaxTechnicalRightsKindId");
                                item.RightKind = (RightKinds)SqlQueryService.GetIntFromDataReader(reader, "RightsKindId");
                                item.Kind = (TechnicalRightKinds)SqlQueryService.GetIntFromDataReader(reader, "TechnicalRightsKindId");
                                // Pour un comportement optimal de l'arborescence 
                                if ((rightInfoLevels & RightInfoLevels.NoLabel) != RightInfoLevels.NoLabel)
                                {
                                    item.RightName = SqlQueryService.GetStringFromDataReader(reader, "RightsName");
                                    item.RightLinkLevel = (RightLinkLevel)SqlQueryService.GetIntFromDataReader(reader, "RightsLinkLevelId");
                                    // Enum.ToString gives a bare number only for a value with no
                                    // named member, so this catches a stored -1 that the enum does
                                    // not name and turns it into None.
                                    if (item.RightLinkLevel.ToString() == "-1")
                                    {
                                        item.RightLinkLevel = RightLinkLevel.None;
                                    }
                                    item.FarmGroupLinkedRightsId = SqlQueryService.GetNullableIntFromDataReader(reader, "FarmGroupLinkedRightsId");
                                    item.DomainLinkedRightsId = SqlQueryService.GetNullableIntFromDataReader(reader, "DomainLinkedRightsId");
                                    item.CompanyLinkedRightsId = SqlQueryService.GetNullableIntFromDataReader(reader, "CompanyLinkedRightsId");
                                    item.RoleId = SqlQueryService.GetGuidFromDataReader(reader, "UserRoleId");
                                    item.RoleName = SqlQueryService.GetStringFromDataReader(reader, "UserRoleName");
                                    // A role with no Name keeps its NameResourceId in RoleName and
                                    // is queued so its label is resolved along with the right
                                    // names. The item is queued before RoleName is overwritten,
                                    // but it is the same object, so the queue sees the resource
                                    // id. Personal-branch rows carry '' as their name and are not
                                    // queued.
                                    if (item.RoleName == null)
                                    {
                                        technicalRoleRightsWhithoutLabel.Add(item);
                                        item.RoleName = SqlQueryService.GetStringFromDataReader(reader, "UserRoleNameResourceId");
                                    }

                                    // Value and MaxValue are read as smallint, which matches the
                                    // CASTs used in the UNION branches.
                                    item.Value = (int)SqlQueryService.GetSmallIntFromDataReader(reader, "TechnicalRightsValue");
                                    item.MaxValue = (int)SqlQueryService.GetSmallIntFromDataReader(reader, "TechnicalRightsMaxValue");
                                }
                                else
                                {
                                    item.RightLinkLevel = RightLinkLevel.None;
                                }
                                technicalRoleRights.Add(item);
                            }
                        }

                        // Supprimer les obsolétes de la liste de droits techniques cas de init 
                        if (obsoleteRightsAndHeaderIds != null && obsoleteRightsAndHeaderIds.Count > 0)
                        {
                            obsoleteRightsIdToRemove = new List<int>();
                            foreach (var rightsIds in obsoleteRightsAndHeaderIds)
                            {
                                obsoleteRightsIdToRemove.Add(rightsIds);

                                GetObsoletePersonnalRights(rightsIds, obsoleteRightsAndHeaderIdsPersonalValue, technicalRoleRights, obsoleteRightsIdToRemove, businessResult);
                            }

                            // Supprimer les droits techniques qui sont vides  
                            if (obsoleteRightsIdToRemove != null && obsoleteRightsIdToRemove.Count > 0)
                            {
                                // Only rows whose Kind carries the PersonalLicence flag are
                                // removed, so role rows sharing a removed right id stay. Example:
                                // obsolete right 20 with one personal-branch row and two role rows
                                // leaves the two role rows in the result.
                                technicalRoleRights.RemoveAll(x => obsoleteRightsIdToRemove.Contains(x.RightId.Value) && ((int)x.Kind & (int)TechnicalRightKinds.PersonalLicence) == (int)TechnicalRightKinds.PersonalLicence);
                            }
                        }
                    }

                    // All right resource ids and the queued role resource ids are sent to
                    // LoadResourceString in a single call. Each RightName and queued RoleName is
                    // then looked up in the returned dictionary, so every id has to be present as
                    // a key, or the indexer throws KeyNotFoundException.
                    if ((rightInfoLevels & RightInfoLevels.NoLabel) != RightInfoLevels.NoLabel)
                    {
                    List<string> labelIds = new List<string>();
                    // Récupère les resourceIds sur les rôles 

                    labelIds.AddRange(technicalRoleRights.Select(item => item.RightName));
                    labelIds.AddRange(technicalRoleRightsWhithoutLabel.Select(item => item.RoleName));

                    // Chargement side-by-side des libellés des droits
                    Dictionary<String, String> labels = SqlQueryService.LoadResourceString(labelIds, dataSession.Connection, businessResult);

                    foreach (var TechnicalRoleRight in technicalRoleRights)
                    {
                        TechnicalRoleRight.RightName = labels[TechnicalRoleRight.RightName];
                    }

                    foreach (var techRight in technicalRoleRightsWhithoutLabel)
                    {
                        techRight.RoleName = labels[techRight.RoleName];
                    }
                    }
                }
                // Completion follows businessResult, including violations recorded by the licence
                // helpers or by the label load.
                if (!businessResult.HasViolations())
                {
                    dataSession.Complete();
                }
            }
            // The list can be null (no query ran) or empty (no rows matched); callers have to
            // handle both.
            return technicalRoleRights;

        }

        /// <summary>
        /// Chargement des droits techniques des instances de droits en fonction du filtre spécifié
        /// </summary>
        /// <param name="rightFilter">Critéres de filtre</param>
        /// <param name="connect">Objet de connexion</param>
        /// <returns>Objet encapsulant la liste des droits techniques chargés</returns>
        public static BusinessResult<TechnicalRoleRightCollection> LoadTechnicalRoleRights(RightFilter rightFilter, ConnectBase connect)
        {
            // Loads the instance-right rows of PV.TechnicalRights for the current domain with role
            // name, value, kind code and system flag, ordered by role name. AllRoleRights takes
            // every role. Otherwise explicit RoleIds are used when present, then the current
            // user's roles when AllUserRole is set, and with neither the rows are not narrowed by
            // role. Ids are required only when WithIds is part of LoadingLevel.
            ParameterHelper.CheckNullParameter(rightFilter, "rightFilter");
            bool isLoadingByIds = (rightFilter.LoadingLevel & LoadingLevels.WithIds) == LoadingLevels.WithIds;
            if (isLoadingByIds)
            {
                ParameterHelper.CheckNullParameter(rightFilter.Ids, "ids");
            }

            TechnicalRoleRightCollection technicalRoleRights = null;
            TechnicalRoleRight technicalRoleRight;

            var businessResult = new BusinessResult<TechnicalRoleRightCollection>();
            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<TechnicalRoleRight>>(connect, businessResult))
            {
                string sql = @"   SELECT 
	                                    TR.InstanceRightId,
	                                    UR.Id,
	                                    UR.Name,
	                                    TR.Value,
	                                    UR.IsSystem,
	                                    UR.UserRoleKindCode 
                                    FROM PV.TechnicalRights AS TR
                                    INNER JOIN PV.UserRole AS UR 
	                                    ON TR.UserRoleId = UR.Id
	                                    AND TR.DomainId = UR.DomainId
                                    WHERE TR.DomainId = @DomainId";

                // Instances de droits spécifiées
                if (isLoadingByIds)
                {
                    // The instance ids come in as a GUID table parameter, so any number of ids
                    // fits in one statement.
                    sql += " AND TR.InstanceRightId IN (SELECT Id FROM @InstanceRightIds)";
                }

                // The role conditions are skipped entirely when AllRoleRights is set, even if
                // RoleIds are given.
                if (!rightFilter.AllRoleRights)
                {
                    // Roles spécifiés 
                    if (!EnumerableHelper.IsNullOrEmpty(rightFilter.RoleIds))
                    {
                        sql += " AND UR.Id IN (SELECT Id FROM @UserRoleIds)";
                    }
                    // Roles de l'utilisateur connecté
                    else if (rightFilter.AllUserRole)
                    {
                        sql += @" AND UR.Id IN (SELECT PV.UserRole_Third.UserRoleId 
		                                         FROM PV.Third 
		                                         INNER JOIN  PV.UserRole_Third
			                                        ON PV.Third.Id = PV.UserRole_Third.ThirdId
			                                        AND PV.Third.DomainId = PV.UserRole_Third.DomainId
		                                         WHERE PV.Third.UserId = @UserId 
		                                         AND PV.Third.DomainId = @DomainId)";
                    }
                }

                // The sort is by role name only, so rows of one role with different instance
                // rights keep no guaranteed order among themselves.
                sql += " ORDER BY UR.Name ASC;";

                using (var command = dataSession.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    if (isLoadingByIds)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@InstanceRightIds", rightFilter.Ids));
                    }

                    // The parameter branches mirror the SQL branches above, so each name
                    // referenced in the text receives exactly one value.
                    if (!rightFilter.AllRoleRights)
                    {
                        if (!EnumerableHelper.IsNullOrEmpty(rightFilter.RoleIds))
                        {
                            command.SetParam("@UserRoleIds", rightFilter.RoleIds);
                        }
                        else if (rightFilter.AllUserRole)
                        {
                            command.SetParam("@UserId", new System.Guid(ServiceContext.Current.UserId));
                        }
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        technicalRoleRights = new TechnicalRoleRightCollection();
                        while (reader.Read())
                        {
                            technicalRoleRight = new TechnicalRoleRight();
                            technicalRoleRight.InstanceRightId = reader.GetGuidValue("InstanceRightId");
                            technicalRoleRight.RoleId = reader.GetGuidValue("Id");
                            technicalRoleRight.RoleName = reader.GetStringValue("Name");
                            technicalRoleRight.Value = reader.GetValue<short>("Value");
                            // For instance rights, MaxValue and MaxTechnicalRightsKindId are fixed
                            // at 1 rather than read from the table, and Kind is left unset.
                            technicalRoleRight.MaxValue = 1;
                            technicalRoleRight.MaxTechnicalRightsKindId = 1;
                            // UserRoleKindCode is stored as text and turned back into the enum by
                            // EnumValueOf.
                            technicalRoleRight.UserRoleKindCode = EnumHelperPV.EnumValueOf<UserRoleKinds>(reader.GetStringValue("UserRoleKindCode"));
                            technicalRoleRight.IsSystem = reader.GetNullableValue<short>("IsSystem");
                            technicalRoleRights.Add(technicalRoleRight);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    dataSession.Complete();
                }
            }

            // Value is set even when a violation was recorded, so a failed load can return a null
            // or partly filled collection together with the violations.
            businessResult.Value = technicalRoleRights;
            return businessResult;
        }

        /// <summary> Chargement de tous les droits techniques standard </summary>
        /// <param name = "connect">Objet de connexion</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        /// <returns>Liste des droits techniques standard</returns>
        public static List<TechnicalRoleRight> LoadAllTechnicalRoleRights(Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Lists every catalogue right of the shared domain once for each current-domain role
            // whose kind is linked to that right. Names are resolved in SQL through
            // GetResourceString, and a role falls back to its resource label when Name is null.
            // Unlike the other loaders, no licence, activity or country filter applies. It returns
            // null when businessResult already holds violations or when a SqlException is
            // recorded.
            List<TechnicalRoleRight> technicalRoleRights = null;
            TechnicalRoleRight technicalRoleRight = null;
            bool isConnectedLocally = false;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string sql = @" SELECT DISTINCT 
                    PV_System.Rights.Id as RightsId, 
                    " + SqlQueryService.GetResourceString("PV_System.Rights.NameResourceId", "RightsName") + @",
                    PV_System.Rights.RightsKindId,
                    PV_System.Rights.RightsLinkLevelId, 
                    PV_System.Rights.FarmGroupLinkedRightsId,
                    PV_System.Rights.DomainLinkedRightsId, 
                    PV_System.Rights.CompanyLinkedRightsId, 
                    PV_System.RightsGraph.OrderNumber, 
                    PV_System.RightsGraph.ParentRightsId, 
                    PV_System.RightsGraph.IsVisible, 
                    PV.UserRole.Id as UserRoleId,  
                    ISNULL(PV.UserRole.Name," + SqlQueryService.GetResourceString("PV.UserRole.NameResourceId") + @") as UserRoleName,
                    PV.UserRole.IsSystem AS UserRoleIsSystem
               FROM PV_System.Rights   
                    INNER JOIN PV_System.RightsGraph  
                        ON (PV_System.RightsGraph.RightsId = PV_System.Rights.Id AND PV_System.RightsGraph.DomainId = PV_System.Rights.DomainId)  
                    INNER JOIN PV_System.Rights_UserRoleKind  
                        ON (PV_System.Rights_UserRoleKind.RightsId = PV_System.Rights.Id AND PV_System.Rights_UserRoleKind.DomainId = PV_System.Rights.DomainId) 
                    INNER JOIN PV.UserRole  
                        ON PV.UserRole.UserRoleKindCode = PV_System.Rights_UserRoleKind.UserRoleKindCode 
                WHERE  PV_System.Rights.DomainId = @LanlavikDomainId  
                    AND PV.UserRole.DomainId = @DomainId 
                ORDER BY PV_System.RightsGraph.ParentRightsId, PV_System.RightsGraph.OrderNumber, PV_System.Rights.Id, UserRoleName ";

            // RequiresNew keeps this read out of any ambient transaction the caller holds.
            using (TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // A null connect is replaced by one opened here and flagged, so that it is
                // disposed after a successful read.
                if (connect == null)
                {
                    connect = new Progiciel.Data.Connect();
                    connect.Open();
                    isConnectedLocally = true;
                }

                if (!businessResult.HasViolations())
                {
                    try
                    {
                        using (var command = connect.CreateSqlCommand(sql))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            using (var reader = command.ExecuteReader())
                            {
                                technicalRoleRights = new List<TechnicalRoleRight>();
                                while (reader.Read())
                                {
                                    technicalRoleRight = new TechnicalRoleRight();
                                    /* Info des droits */
                                    technicalRoleRight.RightId = SqlQueryService.GetIntFromDataReader(reader, "RightsId");
                                    technicalRoleRight.OrderNumber = SqlQueryService.GetNullableIntFromDataReader(reader, "OrderNumber");
                                    technicalRoleRight.ParentRightId = SqlQueryService.GetNullableIntFromDataReader(reader, "ParentRightsId");
                                    technicalRoleRight.IsVisible = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsVisible");
                                    technicalRoleRight.IsSystem = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "UserRoleIsSystem");
                                    technicalRoleRight.RightKind = (RightKinds)SqlQueryService.GetIntFromDataReader(reader, "RightsKindId");
                                    technicalRoleRight.RightName = SqlQueryService.GetStringFromDataReader(reader, "RightsName");
                                    technicalRoleRight.RightLinkLevel = (RightLinkLevel)SqlQueryService.GetIntFromDataReader(reader, "RightsLinkLevelId");
                                    // Same mapping as in LoadTechnicalRoleRights: a -1 level with
                                    // no named member becomes None.
                                    if (technicalRoleRight.RightLinkLevel.ToString() == "-1")
                                    {
                                        technicalRoleRight.RightLinkLevel = RightLinkLevel.None;
                                    }
                                    technicalRoleRight.FarmGroupLinkedRightsId = SqlQueryService.GetNullableIntFromDataReader(reader, "FarmGroupLinkedRightsId");
                                    technicalRoleRight.DomainLinkedRightsId = SqlQueryService.GetNullableIntFromDataReader(reader, "DomainLinkedRightsId");
                                    technicalRoleRight.CompanyLinkedRightsId = SqlQueryService.GetNullableIntFromDataReader(reader, "CompanyLinkedRightsId");
                                    technicalRoleRight.RoleId = SqlQueryService.GetGuidFromDataReader(reader, "UserRoleId");
                                    technicalRoleRight.RoleName = SqlQueryService.GetStringFromDataReader(reader, "UserRoleName");
                                    technicalRoleRights.Add(technicalRoleRight);
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // The error is recorded and null is returned from inside the scope, so the
                        // scope is disposed without being completed.
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                        return null;
                    }
                    if (isConnectedLocally)
                    {
                        connect.Dispose();
                    }
                }
            }
            return technicalRoleRights;
        }

        /// <summary>
        /// Mets à jour les droits techniques specifiés
        /// </summary>
        /// <param name="technicalRoleRights">Liste de droits techniques</param>
        /// <returns>Objet encapsulant le résultat traitement - Liste des droits techniques importants à prendre en compte dans l'updateFMEditor </returns>
        public static BusinessResult<List<System.Guid>> UpdateTechnicalRoleRights(List<TechnicalRoleRight> technicalRoleRights)
        {
            // Updates Value and MaxValue of each given row. A row is matched on kind, role and
            // current domain, plus either the catalogue right id or, when that is null, the
            // instance right id. All rows run on one new connection inside one RequiresNew
            // transaction. The first SqlException is recorded with its row and stops the loop, and
            // the transaction is then left uncompleted, so the earlier updates are not kept
            // either.
            ParameterHelper.CheckNullParameter(technicalRoleRights, "technicalRoleRights");

            var businessResult = new BusinessResult<List<System.Guid>>();

            var InstanceRightIdsImportant = new List<System.Guid>();

            var sqlUpdateBase = @" UPDATE PV.TechnicalRights 
                                                SET PV.TechnicalRights.Value = @Value, PV.TechnicalRights.MaxValue = @MaxValue 
                                                WHERE PV.TechnicalRights.TechnicalRightsKindId = @TechnicalRightsKindId 
                                                AND PV.TechnicalRights.UserRoleId = @UserRoleId 
                                                AND PV.TechnicalRights.DomainId = @DomainId ";

            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Progiciel.Data.Connect())
                {
                    connect.Open();
                    foreach (TechnicalRoleRight item in technicalRoleRights)
                    {
                        string sqlUpdate;
                        // The two forms differ only in the last condition; a row that has both ids
                        // set is matched on RightsId.
                        if (item.RightId.HasValue)
                        {
                            sqlUpdate = sqlUpdateBase + "AND PV.TechnicalRights.RightsId = @RightsId;";
                        }
                        else
                        {
                            sqlUpdate = sqlUpdateBase + "AND PV.TechnicalRights.InstanceRightId = @InstanceRightId;";
                        }

                        try
                        {
                            using (var command = connect.CreateSqlCommand(sqlUpdate))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", item.RoleId));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@TechnicalRightsKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(item.Kind), CultureInfo.InvariantCulture)));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@Value", item.Value));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@MaxValue", item.MaxValue));
                                if (item.RightId.HasValue)
                                {
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@RightsId", item.RightId));
                                }
                                else
                                {
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@InstanceRightId", item.InstanceRightId));
                                }

                                // Prise en compte de la syncro seulement on envoi les rightsId Non custom 
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                // Si la requete ne change pas la valeur c'est qu'on ne peut pas modifier le tri
                                // Vérifier que la ligne soit differente de NULL 
                                if (command.ExecuteNonQuery() == 0)
                                {
                                    if (item.InstanceRightId.HasValue)
                                    {
                                        InstanceRightIdsImportant.Add((System.Guid)item.InstanceRightId);
                                    }
                                }

                                command.Parameters.Clear();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            new SqlDataExceptionHandler<object>().Analyze(sqlException, item, businessResult);
                            // Leaving the loop on the first error means the later rows are never
                            // attempted.
                            break;
                        }
                    }

                    // Value stays null when a violation was recorded, so callers can tell failure
                    // from an empty list.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                        businessResult.Value = InstanceRightIdsImportant;
                    }
                }
            }
            return businessResult;
        }

        /// <summary>Suppression des droits techniques des rôles dont les ID sont spécifiés en paramètre</summary>
        /// <param name="roleIds">Liste des identifiants des rôles utilisateur</param>
        /// <param name="connect">Objet de connexion</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        public static void DeleteTechnicalRoleRightsForRoles(List<System.Guid> roleIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Removes every row of the given roles in the current domain, catalogue and instance
            // alike, with one DELETE using a GUID table parameter; an empty list does nothing.
            // DalHelper chooses the transaction option and the connection from connect, and the
            // finally block hands both the local and the caller's connection to
            // DisposeConnectLocal.
            ParameterHelper.CheckNullParameter(roleIds, "roleIds");
            ParameterHelper.CheckNullParameter(connect, "connect");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            if (roleIds.Count > 0)
            {
                // The scope option depends on whether a connection was supplied, so the delete
                // either joins the caller's work or runs on its own.
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        var sql = @" DELETE PV.TechnicalRights 
                                                FROM PV.TechnicalRights                                                     
                                                WHERE PV.TechnicalRights.UserRoleId IN (SELECT Id FROM @roleIds) 
															AND PV.TechnicalRights.DomainId = @DomainId  ;";
                        using (var command = connectLocal.CreateSqlCommand(sql))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@roleIds", roleIds));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                            // Prise en compte du contexte de synchro 
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                            command.ExecuteNonQuery();
                        }
                        // A SqlException skips Complete, so the scope is disposed uncompleted and
                        // the delete does not take effect.
                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Suppression d'une liste de droits techniques spécifiés en paramètre
        /// </summary>
        /// <param name="rightsIds">Liste d'identifiants de droits techniques à supprimer</param>
        /// <param name="connect">Objet de connexion</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        public static void DeleteTechnicalRights(List<int> rightsIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Deletes the current-domain rows whose catalogue right id is in the list, for every
            // role; an empty list does nothing. Without a connection, it opens one and uses
            // RequiresNew so the delete commits on its own. With a caller's connection, it uses
            // Required and joins any ambient transaction.
            ParameterHelper.CheckNullParameter(rightsIds, "rightsIds");

            var sql = @" DELETE FROM PV.TechnicalRights                                                     
                                                        WHERE PV.TechnicalRights.RightsId IN (SELECT Id FROM @rightsIds) 
													          AND PV.TechnicalRights.DomainId = @DomainId  ;";
            // Required is the default and is switched to RequiresNew only when no connection is
            // supplied.
            System.Transactions.TransactionScopeOption transactionScopeOption = TransactionScopeOption.Required;

            bool isConnectedLocally = false;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            if (connect == null)
            {
                transactionScopeOption = System.Transactions.TransactionScopeOption.RequiresNew;
            }
            if (rightsIds.Count > 0)
            {

                using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOption))
                {
                    if (connect == null)
                    {
                        connect = new Progiciel.Data.Connect();
                        connect.Open();
                        isConnectedLocally = true;
                    }
                    try
                    {
                        using (var command = connect.CreateSqlCommand(sql))
                        {
                            command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@rightsIds", rightsIds));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                            // Prise en compte du contexte de synchro 
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                            command.ExecuteNonQuery();
                        }
                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }

                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }
                    if (isConnectedLocally)
                    {
                        connect.Dispose();
                    }
                }
            }
        }

        /// <summary>Suppression des droits techniques des rôles dont les ID sont spécifiés en paramètre</summary>
        /// <param name="instanceRightIds">Liste des identifiants des instances de droits</param>
        /// <param name="connect">Objet de connexion</param>
        /// <returns>Objet encapsulant le résultat traitement</returns>
        public static BusinessResult DeleteTechnicalRights(HashSet<System.Guid> instanceRightIds, ConnectBase connect)
        {
            // Deletes the current-domain rows tied to the given instance rights, for every role;
            // an empty set returns a fresh successful result without opening a session. Unlike the
            // other delete methods here, this command is not passed through the synchronisation
            // context.
            ParameterHelper.CheckNullParameter(instanceRightIds, "instanceRightIds");
            var businessResult = new BusinessResult();
            if (instanceRightIds.Any())
            {
                // Instance rows are found through InstanceRightId, so catalogue rows, where that
                // column is not set, are never touched by this statement.
                var sql = @" DELETE PV.TechnicalRights 
                                                            FROM PV.TechnicalRights 
                                                            WHERE PV.TechnicalRights.DomainId = @DomainId
	                                                            AND PV.TechnicalRights.InstanceRightId IN (SELECT Id FROM @InstanceRightIds);";

                using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<TechnicalRight>>(connect, businessResult))
                {
                    using (var command = dataSession.CreateSqlCommand(sql))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@InstanceRightIds", instanceRightIds));

                        command.ExecuteNonQuery();
                    }
                    if (businessResult.IsSuccess)
                    {
                        dataSession.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Modification des droits techniques en fonction du type de rôle spécifié
        /// D abord suppression de tous les droits dont le type de rôle est différent de celui spécifié
        /// Puis si aucun droit technique custom du rôle n'existe dans la table de droits techniques compilés alors génération des droits d'après tous les droits standard disponibles en fonction du type de rôle spécifié
        /// </summary>
        /// <param name="roleId">Id du rôle dont on veut mettre à jour les droits techniques</param>
        /// <param name="newRoleKindCode">Kind du nouveau rôle utilisateur</param>
        /// <param name="obsoleteRightsIds">Liste d'identifiants de droits à ignoré</param>
        /// <param name="userRoleIsSystem">Booléen indiquant si on copie les direct rights du RoleSystem</param>
        /// <param name="connect">Connection à ouvrir</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        public static void UpdateTechnicalRoleRightsForRole(System.Guid roleId, string newRoleKindCode, List<int> obsoleteRightsIds, bool userRoleIsSystem, ConnectBase connect, BusinessResult businessResult)
        {
            // First deletes the catalogue rows whose right is not linked to newRoleKindCode, then
            // recreates the missing ones through CreateTechnicalRoleRightsForRole on the same
            // connection. The EXCEPT yields the right ids held in the domain minus those linked to
            // the new kind. Example: a role holding rights 1, 2 and 3, where only 1 and 3 are
            // linked to the new kind, loses every row for right 2. Instance rows have no RightsId
            // and so are never deleted here.
            var sql = string.Empty;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // With an empty roleId, the delete covers every role of the current domain; otherwise
            // it covers only roleId.
            if (GuidHelper.IsNullOrEmpty(roleId))
            {
                sql = @" DELETE FROM PV.TechnicalRights                              
                              WHERE PV.TechnicalRights.DomainId = @DomainId
                              AND PV.TechnicalRights.RightsId IN 
                                (SELECT DISTINCT PV_System.Rights.Id 
                                    FROM PV.TechnicalRights 
                                        INNER JOIN PV_System.Rights ON PV_System.Rights.Id = PV.TechnicalRights.RightsId 
                                    WHERE PV.TechnicalRights.DomainId = @DomainId
                                        AND PV_System.Rights.DomainId = @LanlavikDomainId
                                 EXCEPT 
                                 SELECT DISTINCT PV_System.Rights.Id 
                                   FROM PV.TechnicalRights 
                                        INNER JOIN PV_System.Rights ON PV_System.Rights.Id = PV.TechnicalRights.RightsId 
                                        INNER JOIN PV_System.Rights_UserRoleKind ON PV_System.Rights_UserRoleKind.RightsId = PV_System.Rights.Id 
                                   WHERE PV_System.Rights_UserRoleKind.UserRoleKindCode = @NewUserRoleKindCode 
                                    AND PV.TechnicalRights.DomainId = @DomainId
                                    AND PV_System.Rights.DomainId = @LanlavikDomainId) ; ";
            }
            else
            {
                sql = @" DELETE FROM PV.TechnicalRights 
                            WHERE PV.TechnicalRights.UserRoleId = @UserRoleId 
                              AND PV.TechnicalRights.DomainId = @DomainId
                              AND PV.TechnicalRights.RightsId IN 
                                (SELECT DISTINCT PV_System.Rights.Id 
                                    FROM PV.TechnicalRights 
                                        INNER JOIN PV_System.Rights ON PV_System.Rights.Id = PV.TechnicalRights.RightsId 
                                    WHERE PV.TechnicalRights.UserRoleId = @UserRoleId 
                                        AND PV.TechnicalRights.DomainId = @DomainId
                                        AND PV_System.Rights.DomainId = @LanlavikDomainId
                                 EXCEPT 
                                 SELECT DISTINCT PV_System.Rights.Id 
                                   FROM PV.TechnicalRights 
                                        INNER JOIN PV_System.Rights ON PV_System.Rights.Id = PV.TechnicalRights.RightsId 
                                        INNER JOIN PV_System.Rights_UserRoleKind ON PV_System.Rights_UserRoleKind.RightsId = PV_System.Rights.Id 
                                   WHERE PV_System.Rights_UserRoleKind.UserRoleKindCode = @NewUserRoleKindCode 
                                    AND PV.TechnicalRights.DomainId = @DomainId
                                    AND PV_System.Rights.DomainId = @LanlavikDomainId) ; ";
            }
            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<TechnicalRight>>(connect, businessResult))
            {
                using (var command = dataSession.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // @UserRoleId is attached in both cases even though the text for an empty
                    // roleId does not use it.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", roleId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@NewUserRoleKindCode", newRoleKindCode));

                    // Prise en compte du contexte de synchro 
                    // Mise à jour uniquement des droits techniques non custom  
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                    command.ExecuteNonQuery();
                    // Chargement des Ids des droits standard disponibles pour la clé de type de rôle
                    LoadAvailableRightsForUserRoleKind(UserRoleKinds.Super, dataSession.Connection, businessResult);

                    // Création de tous les droits techniques manquants
                    businessResult.Merge(CreateTechnicalRoleRightsForRole(roleId, obsoleteRightsIds, userRoleIsSystem, dataSession.Connection));

                    if (!businessResult.HasViolations())
                    {
                        dataSession.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Retourne tous les Rights obsolétes 
        /// </summary>
        /// <param name="connect">Objet de connexion</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        /// <returns>Retourne tous les Rights obsolétes</returns>
        public static List<int> LoadObsoleteRights(Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Returns the shared-domain catalogue rights that the solution licence does not cover:
            // all rights minus the union of three sets. The first set is rights linked to a
            // licensed module or Core, with a solution activity, the customer kind, the country
            // and a technical kind. The second is rights with no module link at all that pass the
            // same tests. The third is every heading. Example: a right tied only to an unlicensed
            // module is returned, while a right with no module row and a matching activity is not.
            // Returns null when businessResult already holds violations.
            var isConnectedLocally = false;
            List<int> rightIds = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Licence principale et Licence serveur : 
            // Les droits techniques de la licence cliente amputée des droits techniques de la licence donnée 
            var sql = @" SELECT PV_System.Rights.Id as RightsId 
                   FROM PV_System.Rights
                   WHERE PV_System.Rights.DomainId = @LanlavikDomainId
                EXCEPT (
                    SELECT DISTINCT PV_System.Rights.Id as RightsId
                    FROM PV_System.Rights
                    INNER JOIN PV_System.RightsGraph  
                            ON PV_System.RightsGraph.RightsId = PV_System.Rights.Id 
                    INNER JOIN PV_System.Rights_Activity
                        ON PV_System.Rights_Activity.RightsId = PV_System.Rights.Id
                    INNER JOIN PV_System.Rights_CommercialModule
                        ON (PV_System.Rights_CommercialModule.RightsId = PV_System.Rights.Id
                            AND PV_System.Rights_CommercialModule.CommercialModuleCode IN (@CommercialModuleCodes))
                    INNER JOIN PV_System.Rights_CustomerKind_AppMode 
                        ON PV_System.Rights_CustomerKind_AppMode.RightsId = PV_System.Rights.Id
                    INNER JOIN PV_System.Rights_ManagedCountry
                        ON PV_System.Rights_ManagedCountry.RightsId = PV_System.Rights.Id
                    INNER JOIN PV_System.ManagedCountry
                        ON PV_System.ManagedCountry.Id = PV_System.Rights_ManagedCountry.ManagedCountryId
                    INNER JOIN PV_System.Country
                        ON PV_System.Country.ManagedCountryId = PV_System.ManagedCountry.Id
                    INNER JOIN PV_System.Rights_TechnicalRightsKind
                        ON PV_System.Rights_TechnicalRightsKind.RightsId = PV_System.Rights.Id
                    WHERE PV_System.Rights_CustomerKind_AppMode.CustomerKindCode = @CustomerKindCode
                      AND PV_System.Country.Code = @CountryCode
                      AND PV_System.Rights_Activity.ActivityCode IN (@ActivityCodes)                    
                      AND PV_System.Rights.DomainId = @LanlavikDomainId  
                      AND PV_System.RightsGraph.DomainId = @LanlavikDomainId                            
                      AND PV_System.Country.DomainId = @LanlavikDomainId  
                      AND PV_System.ManagedCountry.DomainId = @LanlavikDomainId                       

                UNION 
                   
                   SELECT DISTINCT 
                        PV_System.Rights.Id as RightsId                    
                   FROM PV_System.Rights 
                        INNER JOIN PV_System.RightsGraph  
                            ON PV_System.RightsGraph.RightsId = PV_System.Rights.Id 
                        INNER JOIN PV_System.Rights_Activity  
                            ON PV_System.Rights_Activity.RightsId = PV_System.Rights.Id 
                        INNER JOIN PV_System.Rights_CustomerKind_AppMode  
                            ON PV_System.Rights_CustomerKind_AppMode.RightsId = PV_System.Rights.Id 
                        INNER JOIN PV_System.Rights_ManagedCountry  
                            ON PV_System.Rights_ManagedCountry.RightsId = PV_System.Rights.Id 
                        INNER JOIN PV_System.ManagedCountry  
                            ON PV_System.ManagedCountry.Id = PV_System.Rights_ManagedCountry.ManagedCountryId 
                        INNER JOIN PV_System.Country  
                            ON PV_System.Country.ManagedCountryId = PV_System.ManagedCountry.Id 
                        INNER JOIN PV_System.Rights_TechnicalRightsKind  
                            ON PV_System.Rights_TechnicalRightsKind.RightsId = PV_System.Rights.Id                         
                    WHERE PV_System.Rights_Activity.ActivityCode IN (@ActivityCodes) 
                          AND PV_System.Rights_CustomerKind_AppMode.CustomerKindCode = @CustomerKindCode 
                          AND PV_System.Country.Code = @CountryCode
                          AND PV_System.Rights.DomainId = @LanlavikDomainId 
                          AND PV_System.RightsGraph.DomainId = @LanlavikDomainId  
                          AND PV_System.Country.DomainId = @LanlavikDomainId  
                          AND PV_System.ManagedCountry.DomainId = @LanlavikDomainId
                          AND ( PV_System.Rights.Id NOT IN (SELECT PV_System.Rights_CommercialModule.RightsId FROM PV_System.Rights_CommercialModule))
                   
                UNION 
                   SELECT DISTINCT 
                        PV_System.Rights.Id as RightsId
                   FROM PV_System.Rights 
                        INNER JOIN PV_System.RightsGraph  
                            ON PV_System.RightsGraph.RightsId = PV_System.Rights.Id                                          
                    WHERE PV_System.Rights.DomainId = @LanlavikDomainId 
                          AND PV_System.Rights.RightsKindId = @HeadingRightKind 
                          AND PV_System.RightsGraph.DomainId = @LanlavikDomainId ); ";

            // A null connect is replaced by one opened here and flagged, so that it is disposed
            // once the read is over.
            if (connect == null)
            {
                connect = new Progiciel.Data.Connect();
                connect.Open();
                isConnectedLocally = true;
            }

            if (!businessResult.HasViolations())
            {
                try
                {
                    using (var command = connect.CreateSqlCommand(sql))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode()));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CustomerKindCode", EnumHelperPV.StringValueOf(FunctionManagerServerHelper.GetSolutionCustomerKind())));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@HeadingRightKind", 1));
                        // The activity and module lists sit inside IN (...), and a single scalar
                        // parameter cannot expand into several values there, so these markers are
                        // replaced in the text with the code lists themselves.
                        command.CommandText = command.CommandText.Replace("@ActivityCodes", FunctionManagerServerHelper.GetSolutionActivityCodes(true));

                        // Ceci revient a faire FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult) + Core
                        string commercialModuleCodes = EnumHelperPV.StringValuesOf(FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult), true);
                        // Core is appended after a comma, so rights linked to Core are never
                        // reported as obsolete for module reasons.
                        commercialModuleCodes = commercialModuleCodes + "," + EnumHelperPV.StringValuesOf(CommercialModuleKinds.Core, true);
                        command.CommandText = command.CommandText.Replace("@CommercialModuleCodes", commercialModuleCodes);
                        using (var reader = command.ExecuteReader())
                        {
                            rightIds = new List<int>();
                            while (reader.Read())
                            {
                                rightIds.Add(SqlQueryService.GetIntFromDataReader(reader, "RightsId"));
                            }
                        }

                    }

                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                }

                if (isConnectedLocally)
                {
                    connect.Dispose();
                }
            }
            return rightIds;
        }

        /// <summary>
        /// Retourne tous les Rights du Personal AppMode non commercialisé dans la solution duquel on vient
        /// Si BL pas de droits obsolètes donc on retourne NULL
        /// </summary>
        /// <param name="obsoletePersonalRightsIds">Liste des droits techniques obsolétes liste par reférence</param>
        /// <param name="obsoletePersonalRightsAndHeaderIds">Liste des droits techniques d'en tête obsolètes à retourner liste par reférence</param>
        /// <param name="connect">Objet de connexion</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        public static void LoadObsoletePersonalRightsAndHeaderIds(List<int> obsoletePersonalRightsIds, List<int> obsoletePersonalRightsAndHeaderIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Fills the two caller lists with rights of the Leader customer kind and the
            // BureauDirector role kind that the personal side of the solution licence does not
            // cover, together with every heading. That side means activities and modules requested
            // with false, plus Core, and the solution country. EXCEPT and UNION work on (Id,
            // RightsKindId) pairs. Each returned id goes into obsoletePersonalRightsAndHeaderIds,
            // and ids without the Headings flag also go into obsoletePersonalRightsIds. Both lists
            // are appended to, not cleared, and must not be null.
            var isConnectedLocally = false;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Les droits gérés par le métier :
            // Les droits techniques de la licence cliente amputée des droits techniques de la licence principale,                
            // Modif le 18/06/18 > Droits de niveau manage utiisateur (Utilisateur client ou sous client) compris dans la licence principale pour pouvoir be faire manageover
            // Modif le 18/06/18 > Droits de niveau manage director (SuperUtilisateur ou Admin) compris dans la licence principale pour pouvoir be faire manageover
            // les seuls droits de niveau manage utilisateur ou manage director compris dans la licence personnelle
            var sql = @" SELECT PV_System.Rights.Id as RightsId, PV_System.Rights.RightsKindId 
                   FROM PV_System.Rights
                        INNER JOIN PV_System.Rights_UserRoleKind
                            ON (PV_System.Rights_UserRoleKind.RightsId = PV_System.Rights.Id AND PV_System.Rights_UserRoleKind.DomainId = PV_System.Rights.DomainId)
                        INNER JOIN PV_System.Rights_CustomerKind_AppMode 
                            ON (PV_System.Rights_CustomerKind_AppMode.RightsId = PV_System.Rights.Id AND PV_System.Rights_CustomerKind_AppMode.DomainId = PV_System.Rights.DomainId)                  
                   WHERE PV_System.Rights.DomainId = @LanlavikDomainId
                         AND PV_System.Rights_UserRoleKind.UserRoleKindCode = @UserRoleKindCode
                         AND PV_System.Rights_CustomerKind_AppMode.CustomerKindCode = @CustomerKindCode
                   EXCEPT (
                               SELECT  
                                    PV_System.Rights.Id as RightsId, PV_System.Rights.RightsKindId                    
                               FROM PV_System.Rights   
                                    INNER JOIN PV_System.Rights_CustomerKind_AppMode  
                                        ON (PV_System.Rights_CustomerKind_AppMode.RightsId = PV_System.Rights.Id AND PV_System.Rights_CustomerKind_AppMode.DomainId = PV_System.Rights.DomainId) 
                                    INNER JOIN PV_System.Rights_UserRoleKind  
                                        ON (PV_System.Rights_UserRoleKind.RightsId = PV_System.Rights.Id AND PV_System.Rights_UserRoleKind.DomainId = PV_System.Rights.DomainId)                      
                               WHERE  PV_System.Rights.DomainId = @LanlavikDomainId 
                                  AND PV_System.Rights.Id IN (SELECT PV_System.Rights_Activity.RightsId
								                        FROM PV_System.Rights_Activity
								                        WHERE ActivityCode IN (@ActivityCodes) 
								                          AND DomainId = @LanlavikDomainId)  
                                  AND PV_System.Rights.Id IN (SELECT PV_System.Rights_CommercialModule.RightsId
								                        FROM PV_System.Rights_CommercialModule
								                        WHERE CommercialModuleCode IN (@CommercialModuleCodes) 
								                          AND DomainId = @LanlavikDomainId)                 
                                  AND PV_System.Rights_CustomerKind_AppMode.CustomerKindCode = @CustomerKindCode 
                                  AND PV_System.Rights_UserRoleKind.UserRoleKindCode = @UserRoleKindCode                  
                                  AND PV_System.Rights.Id IN (SELECT PV_System.Rights_ManagedCountry.RightsId
								                        FROM PV_System.Country
									                        INNER JOIN PV_System.ManagedCountry
										                        ON  (PV_System.Country.DomainId = PV_System.ManagedCountry.DomainId 
											                         AND PV_System.Country.ManagedCountryId = PV_System.ManagedCountry.Id)
									                        INNER JOIN PV_System.Rights_ManagedCountry 
										                        ON  (PV_System.ManagedCountry.DomainId = PV_System.Rights_ManagedCountry.DomainId 
											                        AND PV_System.ManagedCountry.Id = PV_System.Rights_ManagedCountry.ManagedCountryId)
								                        WHERE PV_System.Country.DomainId = @LanlavikDomainId
								                          AND PV_System.Country.Code = @CountryCode)
                            )
                    UNION 
                       SELECT DISTINCT 
                            PV_System.Rights.Id as RightsId, PV_System.Rights.RightsKindId
                       FROM PV_System.Rights                                         
                        WHERE PV_System.Rights.DomainId = @LanlavikDomainId 
                              AND PV_System.Rights.RightsKindId = @HeadingRightKind ; ";

            // A caller's connection is used as is; otherwise one is opened here and disposed after
            // the read.
            if (connect == null)
            {
                connect = new Progiciel.Data.Connect();
                connect.Open();
                isConnectedLocally = true;
            }

            if (!businessResult.HasViolations())
            {
                try
                {
                    using (var command = connect.CreateSqlCommand(sql))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode()));
                        // Customer kind and role kind are fixed to Leader and BureauDirector here
                        // instead of coming from the solution licence, unlike LoadObsoleteRights.
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@CustomerKindCode", EnumHelperPV.StringValueOf(CustomerKind.Leader)));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@UserRoleKindCode", EnumHelperPV.StringValueOf(DirectoryKind.BureauDirector)));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@HeadingRightKind", 1));

                        command.CommandText = command.CommandText.Replace("@ActivityCodes", FunctionManagerServerHelper.GetSolutionActivityCodes(false));

                        string commercialModuleCodes = EnumHelperPV.StringValuesOf(FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(false, businessResult), true);
                        commercialModuleCodes = commercialModuleCodes + "," + EnumHelperPV.StringValuesOf(CommercialModuleKinds.Core, true);
                        command.CommandText = command.CommandText.Replace("@CommercialModuleCodes", commercialModuleCodes);
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                obsoletePersonalRightsAndHeaderIds.Add(SqlQueryService.GetIntFromDataReader(reader, "RightsId"));

                                // The test is bitwise, so a kind that combines Headings with other
                                // flags counts as a heading and is kept out of
                                // obsoletePersonalRightsIds.
                                if ((SqlQueryService.GetIntFromDataReader(reader, "RightsKindId") & (int)RightKinds.Headings) != (int)RightKinds.Headings)
                                {
                                    obsoletePersonalRightsIds.Add(SqlQueryService.GetIntFromDataReader(reader, "RightsId"));
                                }
                            }
                        }
                    }

                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                }
                // A connection opened here is disposed, while a caller's connection is left open.
                if (isConnectedLocally)
                {
                    connect.Dispose();
                }
            }
        }

        /// <summary>
        /// Retourne les ids des Rights du Role Kind Specifié
        /// </summary>
        /// <param name="userRoleKind">Type du rôle utilisateur pour lequel on veut connaitre les droits techniques disponibles</param>
        /// <param name="connect">Objet de connexion</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        /// <returns>Liste d'Ids des Rights du Role Kind Specifié</returns>
        public static List<int> LoadAvailableRightsForUserRoleKind(UserRoleKinds userRoleKind, ConnectBase connect, BusinessResult businessResult)
        {
            // Returns the ids of shared-domain rights that pass every licence test at once: a
            // solution activity, a place in the rights graph, a technical kind, a licensed module
            // or Core, the solution country, the given role kind and the solution customer kind.
            // Each test is a separate IN subquery, so a right appears once however many links it
            // has. Activities and modules are requested with true, which is the same set
            // CreateTechnicalRoleRightsForRole copies from.
            List<int> rightIds = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            var sql = @"  SELECT 
                        PV_System.Rights.Id as RightsId
                    FROM PV_System.Rights
                    WHERE 
                     PV_System.Rights.DomainId = @LanlavikDomainId  
                     AND PV_System.Rights.Id IN (SELECT PV_System.Rights_Activity.RightsId
								                    FROM PV_System.Rights_Activity
								                    WHERE DomainId = @LanlavikDomainId
								                      AND ActivityCode IN (@ActivityCodes)
								                     )     
					 AND PV_System.Rights.Id IN (SELECT PV_System.RightsGraph.RightsId
								                    FROM PV_System.RightsGraph
								                    WHERE DomainId = @LanlavikDomainId
								                     )
                     AND PV_System.Rights.Id IN (SELECT PV_System.Rights_TechnicalRightsKind.RightsId
								                    FROM PV_System.Rights_TechnicalRightsKind
								                    WHERE DomainId = @LanlavikDomainId
								                     )
                     AND PV_System.Rights.Id IN (SELECT PV_System.Rights_CommercialModule.RightsId
								                    FROM PV_System.Rights_CommercialModule
								                    WHERE DomainId = @LanlavikDomainId
								                      AND CommercialModuleCode IN (@CommercialModuleCodes)
								                     )
                     AND PV_System.Rights.Id IN (SELECT PV_System.Rights_ManagedCountry.RightsId
								                    FROM PV_System.Country
								                    INNER JOIN PV_System.ManagedCountry
									                    ON  (PV_System.Country.DomainId = PV_System.ManagedCountry.DomainId 
									                    AND PV_System.Country.ManagedCountryId = PV_System.ManagedCountry.Id)
								                    INNER JOIN PV_System.Rights_ManagedCountry 
									                    ON  (PV_System.ManagedCountry.DomainId = PV_System.Rights_ManagedCountry.DomainId 
									                        AND PV_System.ManagedCountry.Id = PV_System.Rights_ManagedCountry.ManagedCountryId) 
								                    WHERE PV_System.Country.DomainId = @LanlavikDomainId
								                      AND PV_System.Country.Code = @CountryCode 
								                     ) 
                     AND PV_System.Rights.Id IN (SELECT PV_System.Rights_UserRoleKind.RightsId
								                    FROM PV_System.Rights_UserRoleKind
								                    WHERE DomainId = @LanlavikDomainId
								                      AND UserRoleKindCode = @UserRoleKindCode 
								                     )
                     AND PV_System.Rights.Id IN (SELECT PV_System.Rights_CustomerKind_AppMode.RightsId
								                    FROM PV_System.Rights_CustomerKind_AppMode
								                    WHERE DomainId = @LanlavikDomainId
								                      AND CustomerKindCode = @CustomerKindCode 
								                     )    ; ";

            using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<TechnicalRight>>(connect, businessResult))
            {
                using (var command = dataSession.CreateSqlCommand(sql))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode()));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@CustomerKindCode", EnumHelperPV.StringValueOf(FunctionManagerServerHelper.GetSolutionCustomerKind())));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@HeadingRightKind", 1));
                    // The role kind is passed as the string returned by EnumHelperPV.StringValueOf
                    // and compared with UserRoleKindCode.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@UserRoleKindCode", EnumHelperPV.StringValueOf(userRoleKind)));
                    command.CommandText = command.CommandText.Replace("@ActivityCodes", FunctionManagerServerHelper.GetSolutionActivityCodes(true));

                    string commercialModuleCodes = EnumHelperPV.StringValuesOf(FunctionManagerServerHelper.GetSolutionCommercialModuleKinds(true, businessResult), true);
                    commercialModuleCodes = commercialModuleCodes + "," + EnumHelperPV.StringValuesOf(CommercialModuleKinds.Core, true);
                    command.CommandText = command.CommandText.Replace("@CommercialModuleCodes", commercialModuleCodes);
                    using (var reader = command.ExecuteReader())
                    {
                        rightIds = new List<int>();
                        while (reader.Read())
                        {
                            rightIds.Add(reader.GetValue<int>("RightsId"));
                        }
                    }
                }


                if (!businessResult.HasViolations())
                {
                    dataSession.Complete();
                }
            }

            return rightIds;
        }

        /// <summary>Retourne les Ids des  Rights parents du right d'id spécifié</summary>
        /// <param name="rightsId">Id du Right fils</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        /// <returns>Liste d'Ids des  Rights parents du right d'id spécifié.</returns>
        public static List<int> LoadParentRightsIds(int rightsId, BusinessResult businessResult)
        {
            // Returns the direct parents of rightsId in PV_System.RightsGraph, leaving out parents
            // that are heading rights. A SqlException is recorded and null returned. The read runs
            // on a new connection inside a RequiresNew scope.
            ParameterHelper.CheckNullParameter(rightsId, "rightsId");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            List<int> parentRightsIds;
            using (var transactionScopeTechnicalRight = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Progiciel.Data.Connect connect = new Progiciel.Data.Connect())
                {
                    connect.Open();

                    try
                    {
                        // Heading parents are removed through NOT IN on the heading kind, so a
                        // right whose only parents are headings yields an empty list rather than
                        // null.
                        var command = connect.CreateSqlCommand(@" SELECT ParentRightsId      
                                            FROM PV_System.RightsGraph
                                            WHERE PV_System.RightsGraph.DomainId = @DomainId
                                              AND PV_System.RightsGraph.RightsId = @RightsId 
                                              AND ParentRightsId NOT IN (SELECT PV_System.Rights.Id FROM PV_System.Rights WHERE PV_System.Rights.DomainId = @DomainId AND PV_System.Rights.RightsKindId = @HeadingRightKind); ");
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@RightsId", rightsId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@HeadingRightKind", 1));
                        using (var reader = command.ExecuteReader())
                        {
                            parentRightsIds = new List<int>();
                            while (reader.Read())
                            {
                                parentRightsIds.Add(SqlQueryService.GetIntFromDataReader(reader, "ParentRightsId"));
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                        return null;
                    }
                }

                // The read-only scope is completed only without violations; the SqlException path
                // returns before reaching this point.
                if (!businessResult.HasViolations())
                {
                    transactionScopeTechnicalRight.Complete();
                }
            }

            return parentRightsIds;
        }

        /// <summary>Chargement des droits techniques</summary>
        /// <param name="technicalRightFilter">Filtre de droits techniques</param>
        /// <returns>Objet encapsulant le droit techniques chargés</returns>
        public static BusinessResult<TechnicalRightCollection> LoadTechnicalRights(TechnicalRightFilter technicalRightFilter)
        {
            // Reads the catalogue rows of PV.TechnicalRights (RightsId not null) in the current
            // domain for synchronisation, on a connection of its own. As written, the statement
            // keeps @SELECT, @FROM and @WHERE markers that are not valid T-SQL;
            // SqlQueryService.CompleteQuery receives the command with table name, key column,
            // threshold and filter before it runs. When the sync action is Delete, only Id is read
            // and the other fields keep their defaults. A SqlException leaves Value null.
            ParameterHelper.CheckNullParameter(technicalRightFilter, "technicalRightFilter");
            SyncSqlQueryService.CheckSyncNullParameter(technicalRightFilter.FilterInfoLevels == FilterInfoLevels.WithLastEntityId);

            TechnicalRightCollection technicalRights = null;
            TechnicalRight technicalRight;
            string sql;
            SqlCommand command;
            SqlDataReader reader;

            var businessResult = new BusinessResult<TechnicalRightCollection>();
            // The sync action is read once, before the query, and decides for every row whether
            // the data columns are read.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using (var connectLocal = new Progiciel.Data.Connect())
            {
                connectLocal.Open();

                sql = @"   @SELECT PV.TechnicalRights.Id,
                                                        PV.TechnicalRights.TechnicalRightsKindId,
                                                        PV.TechnicalRights.UserRoleId,
                                                        PV.TechnicalRights.RightsId,
                                                        PV.TechnicalRights.Value,
                                                        PV.TechnicalRights.MaxValue
                                                @FROM PV.TechnicalRights 
                                                @WHERE PV.TechnicalRights.DomainId = @DomainId
                                                    AND PV.TechnicalRights.RightsId IS NOT NULL";
                sql += ";";
                try
                {
                    command = connectLocal.CreateSqlCommand(sql);
                    try
                    {

                        var lastEntityId = 0;
                        // The threshold is read when the last-entity mode is on or
                        // RespectThreshold is set. A failure there returns the result without
                        // setting Value.
                        if ((technicalRightFilter.FilterInfoLevels & FilterInfoLevels.WithLastEntityId) == FilterInfoLevels.WithLastEntityId || technicalRightFilter.RespectThreshold)
                        {
                            // The threshold call writes to a result of its own, which is merged
                            // here so its violations reach the caller.
                            var tempResult = new BusinessResult();
                            lastEntityId = ThresholdService.GetThresholdValue(ThresholdConcept.TechnicalRight, connectLocal, tempResult);
                            businessResult.Merge(tempResult);
                            if (businessResult.HasViolations())
                            {
                                return businessResult;
                            }
                        }

                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // lastEntityId stays 0 when no threshold was read, and is passed to
                        // CompleteQuery in either case.
                        SqlQueryService.CompleteQuery(command, "PV.TechnicalRights", "Id", lastEntityId, technicalRightFilter);

                        using (reader = command.ExecuteReader())
                        {
                            technicalRights = new TechnicalRightCollection();
                            while (reader.Read())
                            {
                                technicalRight = new TechnicalRight();
                                technicalRight.Id = SyncSqlQueryService.GetEntityId<System.Guid>(reader, "Id");
                                // Delete actions carry only the identity, so the reader's other
                                // columns are not touched for them.
                                if (syncAction != SyncAction.Delete)
                                {
                                    technicalRight.TechnicalRightsKindId = SqlQueryService.GetIntFromDataReader(reader, "TechnicalRightsKindId");
                                    technicalRight.UserRoleId = SqlQueryService.GetGuidFromDataReader(reader, "UserRoleId");
                                    technicalRight.RightsId = SqlQueryService.GetIntFromDataReader(reader, "RightsId");
                                    technicalRight.Value = SqlQueryService.GetSmallIntFromDataReader(reader, "Value");
                                    technicalRight.MaxValue = SqlQueryService.GetSmallIntFromDataReader(reader, "MaxValue");
                                }

                                technicalRights.Add(technicalRight);
                            }
                            // On récupère la nouvelle valeur de seuil
                            if (technicalRightFilter.FilterInfoLevels == FilterInfoLevels.WithLastEntityId)
                            {
                                // Saving happens only when FilterInfoLevels equals
                                // WithLastEntityId exactly, whereas the threshold was read
                                // whenever that flag was merely set. With extra flags, or with
                                // RespectThreshold alone, the new threshold is not saved.
                                SyncSqlQueryService.SaveLastEntityId<TechnicalRight, System.Guid>(technicalRights, item => item.Id, lastEntityId);
                            }
                        }
                    }
                    finally
                    {
                        // The command is not in a using block, so it is disposed here on every
                        // path, the early return included; the reader is disposed by its own
                        // using.
                        if (command != null)
                        {
                            command.Dispose();
                            command = null;
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // Errors are mapped into the result and the collection is dropped, so a caller
                    // never gets part of a read together with an error.
                    new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    technicalRights = null;
                }
            }

            businessResult.Value = technicalRights;
            return businessResult;
        }

        /// <summary>Ajout d'une liste de droits techniques</summary>
        /// <param name="technicalRights">Objet encapsulant la liste des droits techniques à ajouter</param>
        /// <param name="technicalRightFilter">Filtre de droits techniques</param>
        /// <param name="connect">Objet de connexion</param>
        /// <returns>Objet encapsulant le résultat traitement</returns>
        public static BusinessResult AddTechnicalRights(TechnicalRightCollection technicalRights, TechnicalRightFilter technicalRightFilter, Progiciel.Data.Connect connect)
        {
            // Inserts each non-null row with the Id the caller supplies, under the current domain.
            // A row may carry a catalogue right id, an instance right id or both, sent as nullable
            // parameters. The first SqlException is recorded with the failing row and stops the
            // loop, and the transaction scope is then not completed, so no row of the batch is
            // kept. DalHelper picks the scope option and the connection as in the other methods.
            ParameterHelper.CheckNullParameter(technicalRights, "technicalRights");
            ParameterHelper.CheckNullParameter(technicalRightFilter, "technicalRightFilter");
            SyncSqlQueryService.CheckSyncNullParameter(technicalRightFilter.FilterInfoLevels == FilterInfoLevels.WithLastEntityId);

            var sql = @"INSERT INTO PV.TechnicalRights (Id, TechnicalRightsKindId, DomainId, UserRoleId, RightsId, InstanceRightId, Value, MaxValue) 
                                                                VALUES (@Id, @TechnicalRightsKindId, @DomainId, @UserRoleId, @RightsId, @InstanceRightId, @Value, @MaxValue);";
            Progiciel.Data.Connect connectLocal = null;

            var businessResult = new BusinessResult();
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // Null entries are skipped without recording a violation.
                    foreach (TechnicalRight technicalRight in technicalRights)
                    {
                        if (technicalRight != null)
                        {
                            try
                            {
                                using (var command = connectLocal.CreateSqlCommand(sql))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", technicalRight.Id));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@TechnicalRightsKindId", technicalRight.TechnicalRightsKindId));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", technicalRight.UserRoleId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@RightsId", technicalRight.RightsId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@InstanceRightId", technicalRight.InstanceRightId));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@Value", technicalRight.Value));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@MaxValue", technicalRight.MaxValue));

                                    // Prise en compte du contexte de synchro 
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The failing row is passed to Analyze so the violation can name
                                // it.
                                new SqlDataExceptionHandler<object>().Analyze(sqlException, technicalRight, businessResult);
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    // The connection is released in finally, before the scope is completed or
                    // disposed.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>Mise à jour d'une liste de droits techniques</summary>
        /// <param name="technicalRights">Objet encapsulant la liste des droits techniques à mettre à jour</param>
        /// <param name="technicalRightFilter">Filtre de droits techniques</param>
        /// <param name="connect">Objet de connexion</param>
        /// <returns>Objet encapsulant le résultat traitement</returns>
        public static BusinessResult UpdateTechnicalRights(TechnicalRightCollection technicalRights, TechnicalRightFilter technicalRightFilter, Progiciel.Data.Connect connect)
        {
            ParameterHelper.CheckNullParameter(technicalRights, "technicalRights");
            ParameterHelper.CheckNullParameter(technicalRightFilter, "technicalRightFilter");
            SyncSqlQueryService.CheckSyncNullParameter(technicalRightFilter.FilterInfoLevels == FilterInfoLevels.WithLastEntityId);

            // Overwrites every column of each non-null row found by Id in the current domain; a
            // row whose Id is absent updates nothing and records no violation. DomainId is set to
            // the same value it is matched on, so rows never move between domains. Null entries,
            // error handling and transaction use follow AddTechnicalRights.
            var sql = @"  UPDATE PV.TechnicalRights SET
                                                    PV.TechnicalRights.TechnicalRightsKindId = @TechnicalRightsKindId, 
                                                    PV.TechnicalRights.DomainId = @DomainId, 
                                                    PV.TechnicalRights.UserRoleId = @UserRoleId, 
                                                    PV.TechnicalRights.RightsId = @RightsId, 
                                                    PV.TechnicalRights.InstanceRightId = @InstanceRightId, 
                                                    PV.TechnicalRights.Value = @Value, 
                                                    PV.TechnicalRights.MaxValue = @MaxValue
                                                WHERE PV.TechnicalRights.Id = @Id
                                                AND PV.TechnicalRights.DomainId = @DomainId;";
            Progiciel.Data.Connect connectLocal = null;

            var businessResult = new BusinessResult();
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    foreach (TechnicalRight technicalRight in technicalRights)
                    {
                        if (technicalRight != null)
                        {
                            try
                            {
                                using (var command = connectLocal.CreateSqlCommand(sql))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", technicalRight.Id));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@TechnicalRightsKindId", technicalRight.TechnicalRightsKindId));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", technicalRight.UserRoleId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@RightsId", technicalRight.RightsId));
                                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@InstanceRightId", technicalRight.InstanceRightId));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@Value", technicalRight.Value));
                                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@MaxValue", technicalRight.MaxValue));

                                    // Prise en compte du contexte de synchro 
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                new SqlDataExceptionHandler<object>().Analyze(sqlException, technicalRight, businessResult);
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>Suppression d'une liste de droits techniques</summary>
        /// <param name="technicalRightIds">Liste d'identifiants de droits techniques à supprimer</param>
        /// <param name="technicalRightFilter">Filtre de droits techniques</param>
        /// <param name="connect">Objet de connexion</param>
        /// <param name="businessResult">Objet encapsulant le résultat traitement</param>
        public static void DeleteTechnicalRights(List<System.Guid> technicalRightIds, TechnicalRightFilter technicalRightFilter, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Deletes rows of the current domain by their own Id through a GUID table parameter;
            // an empty list does nothing. A null businessResult is replaced by a local one, so
            // errors then do not reach the caller.
            ParameterHelper.CheckNullParameter(technicalRightIds, "technicalRightIds");
            ParameterHelper.CheckNullParameter(technicalRightFilter, "technicalRightFilter");
            SyncSqlQueryService.CheckSyncNullParameter(technicalRightFilter.FilterInfoLevels == FilterInfoLevels.WithLastEntityId);
            var sql = @"DELETE FROM PV.TechnicalRights 
														WHERE PV.TechnicalRights.Id IN (SELECT Id FROM @technicalRightIds) 
														AND PV.TechnicalRights.DomainId = @DomainId;";
            Progiciel.Data.Connect connectLocal = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // No scope or connection is opened for an empty list.
            if (technicalRightIds.Count > 0)
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        using (var command = connectLocal.CreateSqlCommand(sql))
                        {
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@technicalRightIds", technicalRightIds));

                            // Prise en compte du contexte de synchro 
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                            command.ExecuteNonQuery();
                        }

                        if (!businessResult.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }
    }
}
