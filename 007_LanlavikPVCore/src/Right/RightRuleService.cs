using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Core.Right.InstanceRight;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Right.InstanceRight;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Right
{
    public class RightRuleService : ServiceBase, IRightRuleService
    {
        /// <summary>
        /// Met à jour les droits techniques d'un rôle utilisateur
        /// </summary>
        /// <param name="roleId">Identifiant du rôle à mettre à jour</param>
        /// <param name="newRoleKindCode">Code du nouveau type de rôle utilisateur</param>
        /// <param name="userRoleIsSystem">Indique si le rôle utilisateur est système</param>
        /// <param name="businessResult">Objet necessaire à la gestion des erreurs et informations </param>
        public void UpdateTechnicalRoleRightsForRole(Guid roleId, string newRoleKindCode, bool userRoleIsSystem, out BusinessResult businessResult)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(roleId, "roleId");

            businessResult = new BusinessResult();
            // The two null arguments are passed through as they are, and any errors reach the
            // caller only through businessResult.
            TechnicalRightDalService.UpdateTechnicalRoleRightsForRole(roleId, newRoleKindCode, null, userRoleIsSystem, null, businessResult);
        }

        /// <summary>
        /// Récupérer les droits au calcul que l'utilisateur peut utiliser
        /// </summary>
        /// <param name="computedRightIds">Liste des droits au calcul</param>
        /// <param name="connect">Objet de connexion</param>
        /// <returns>Liste des droits autorisé</returns>
        public BusinessResult<List<int?>> GetAuthorizedComputedRights(List<int?> computedRightIds, Lanlavik.Progiciel.Data.Connect connect)
        {
            // Errors raised while loading the functions go into a throwaway BusinessResult, so
            // they are not reported by this method's result.
            FunctionManager functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(connect, new BusinessResult(), false);
            return GetAuthorizedComputedRights(computedRightIds, functionManager);

        }

        /// <summary>
        /// Permet de filtrer une liste d'entité en fonction du droit au calcul
        /// </summary>
        /// <typeparam name="T">Type de l'entité</typeparam>
        /// <param name="entities">Liste d'entité</param>
        /// <param name="func">Expression lambda pour extraire la propriété ComputedRightId de l'entité</param>
        /// <param name="functionManager">Gestionnaire des droits au calcul</param>
        public static void FilterEntities<T>(List<T> entities, Func<T, int?> func, FunctionManager functionManager) where T : class
        {
            // A null list or a null manager leaves the list untouched instead of throwing.
            if (entities != null && functionManager != null)
            {
                var computedRightIds = entities.Select(item => func(item)).ToList();

                // An entity with no computed right id is always kept. An entity with an id is kept
                // only when its function's RightType is not None.
                var authorizedRightIds = computedRightIds
                    .Where(item => !item.HasValue || functionManager.GetFunction(item.ToString()).RightType != RightType.None);

                // This removes entities in place from the caller's list. An entity is kept when
                // its id equals any authorized id, so entities that share an id are kept or
                // removed together.
                entities.RemoveAll(item => !authorizedRightIds.Contains(func(item)));
            }
        }

        /// <summary>
        /// Récupérer les droits au calcul que l'utilisateur peut utiliser
        /// </summary>
        /// <param name="computedRightIds">Liste des droits au calcul</param>
        /// <param name="functionManager">Gesitonnaire des droits de calcul</param>
        /// <returns>Liste des droits autorisé</returns>
        public BusinessResult<List<int?>> GetAuthorizedComputedRights(List<int?> computedRightIds, FunctionManager functionManager)
        {
            BusinessResult<List<int?>> businessResult = new BusinessResult<List<int?>>();
            List<int?> computedRightIdsResult = new List<int?>();
            foreach (int? computedRightId in computedRightIds)
            {
                // A null id means no computed right is required, so it passes through. The input
                // order and any duplicates are kept in the result.
                if (!computedRightId.HasValue || functionManager.GetFunction(Convert.ToString(computedRightId)).RightType != Lanlavik.Rights.RightType.None)
                {
                    computedRightIdsResult.Add(computedRightId);
                }

            }
            businessResult.Value = computedRightIdsResult;

            return businessResult;
        }

        #region Init et Vérif des droits d'instances

        /// <summary>
        /// Initialiser les droits d'instances:
        /// - Charge l'ensemble des droits d'instances à initialiser
        /// - Création des droits pour le role admins
        /// - Met à jour l'ensemble des droits d'instances
        /// </summary>
        /// <param name="connect">Object de connection</param>
        /// <returns>Businessresult</returns>
        public static BusinessResult<RoleInstanceRightCollection> InitializeInstanceRight(ConnectBase connect)
        {
            // This only delegates, so the steps in the summary above are carried out by
            // InstanceRightDalService.
            return InstanceRightDalService.InitializeInstanceRight(connect);
        }

        /// <summary>
        /// Permet de récupérer la liste des ids de droits d'instance que l'utilisateur est autorisé à utiliser
        /// </summary>
        /// <param name="instanceRightIds">Liste des ids de droit d'instance</param>
        /// <param name="connect">Object de connection</param>
        /// <returns>La liste des ids de droits d'instances autorisé</returns>
        public static BusinessResult<HashSet<Guid>> GetAuthorizedInstanceRights(HashSet<Guid> instanceRightIds, ConnectBase connect)
        {
            BusinessResult<HashSet<Guid>> businessResult = new BusinessResult<HashSet<Guid>>();
            HashSet<Guid> instanceRightIdsResult = new HashSet<Guid>();
            
            // The load is restricted to the requested ids at the Low loading level, with
            // AllUserRole set and AllRoleRights cleared.
            var TechnicalRightBusinessResult = InstanceRightDalService.LoadInstanceRights(new RightFilter()
            {
                AllRoleRights = false,
                AllUserRole = true,
                LoadingLevel = LoadingLevel.Low,
                Ids = instanceRightIds
            }, connect);

            businessResult.Merge(TechnicalRightBusinessResult);
            // On failure the merged errors are returned at once and Value stays unset, so callers
            // must check IsSuccess before reading it.
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            if (!TechnicalRightBusinessResult.Value.IsNullOrEmpty())
            {
                // Only a right whose InstanceRightValue is 1 counts as granted. Ids that were
                // requested but not returned by the load are left out of the result, as are ids
                // with any other value.
                instanceRightIdsResult.UnionWith(TechnicalRightBusinessResult.Value.Where(item => item.InstanceRightValue == 1).Select(item => item.InstanceRightId));
            }
            businessResult.Value = instanceRightIdsResult;
            return businessResult;
        }

        /// <summary>
        ///Récupérer la requète permetant de vérifier l'instance right passée en paramètre
        /// </summary>
        /// <param name="instanceRightIdColumnName">Colonne Contenant l'instance right</param>
        /// <param name="userId">Id de l'utilisateur</param>
        /// <returns>Query select pour savoir si l'instance right passé en paramètre est autorisé</returns>
        public static string GetQueryIsAuthorizedInstanceRight(string instanceRightIdColumnName, string userId)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(instanceRightIdColumnName, "instanceRightIdColumnName");

            // The column name is inserted verbatim as {0}, so callers pass a column reference from
            // the outer query and this SELECT runs as a correlated subquery. It must never carry
            // user input. Only userId has its single quotes doubled before it is embedded as a
            // string literal. The caller must also bind a @DomainId parameter, and every join
            // matches on DomainId as well as the key.
            return string.Format(CultureInfo.InvariantCulture, @"   SELECT TOP 1 TR.Value
                                                FROM PV.TechnicalRights AS TR
                                                INNER JOIN PV.UserRole_Third AS URT 
	                                                ON URT.UserRoleId = TR.UserRoleId
	                                                AND URT.DomainId = TR.DomainId
                                                INNER JOIN PV.Third AS T
	                                                ON T.Id = URT.ThirdId
	                                                AND T.DomainId = URT.DomainId
                                                WHERE TR.Value = 1
	                                                AND TR.InstanceRightId = {0}
                                                    AND TR.DomainId = @DomainId
	                                                AND T.UserId = '{1}'", instanceRightIdColumnName, userId?.Replace("'", "''"));
        }

        #endregion 
    }
}
