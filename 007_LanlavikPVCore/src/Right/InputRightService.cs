using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Right
{
    using Right = Lanlavik.PV.Common.Right.Right;

    /// <summary>
    /// Service de communication pour cu droit.
    /// </summary>
    public class InputRightService : ServiceBase, IInputRightService
    {
        #region Public Methods

        /// <summary>
        /// Charge tous les droits pour un role donne.
        /// </summary>
        /// <param name="rightFilter">Le filtre de recuperation des droits.</param>
        /// <param name="businessResult">Le resultat d'execution.</param>        
        /// <returns>La liste des droits chargés.</returns>
        public List<Right> LoadHierarchicalRights(RightFilter rightFilter, out BusinessResult businessResult)
        {
            // Controle parametres
            ParameterHelper.CheckNullParameter(rightFilter, "rightFilter");

            List<Right> rights = new List<Right>();
            businessResult = new BusinessResult();
            List<TechnicalRoleRight> technicalRoleRights = TechnicalRightDalService.LoadTechnicalRoleRights(
                RightKinds.All, null, null, null, rightFilter, RightInfoLevels.RightIdAndValue, null, null, businessResult);

            // With no role rights an empty list is returned, and businessResult is the one passed
            // to the loader.
            if (!EnumerableHelper.IsNullOrEmpty(technicalRoleRights))
            {
                RightRuleCommonService rightRuleNonStatic = new RightRuleCommonService();
                RightInfoLevels rightInfoLevels = RightInfoLevels.RightCaptionAndHierarchy;

                // Conversion vers droits par module
                rights = (rightRuleNonStatic.ConvertTechnicalRoleRightsToHierarchicalRights(
                    technicalRoleRights, rightInfoLevels, null, out businessResult)).Values.ToList<Right>();
            }

            return rights;
        }

        /// <summary>
        /// Charge tous les droits pour un role donne.
        /// </summary>
        /// <remarks>
        /// Les droits enfants et masqués sont chargés.
        /// </remarks>
        /// <param name="rightFilter">Le filtre de recuperation des droits.</param>
        /// <param name="businessResult">Le resultat d'execution.</param>        
        /// <returns>La liste des droits chargés.</returns>
        public List<Right> LoadFlatRights(RightFilter rightFilter, out BusinessResult businessResult)
        {
            List<Right> rights = new List<Right>();

            // Resultat d'execution
            businessResult = new BusinessResult();

            // Controle parametres
            ParameterHelper.CheckNullParameter(rightFilter, "rightFilter");

            List<TechnicalRoleRight> technicalRoleRights = TechnicalRightDalService.LoadTechnicalRoleRights(
                RightKinds.All, null, null, null, rightFilter, RightInfoLevels.RightIdAndValue, null, null, businessResult);

            // With no role rights an empty list is returned, and businessResult is the one passed
            // to the loader.
            if (!EnumerableHelper.IsNullOrEmpty(technicalRoleRights))
            {
                RightInfoLevels rightInfoLevels = RightInfoLevels.RightIdHierarchyAndValue;

                // Conversion vers droits par module
                rights = RightRuleCommonService.ConvertTechnicalRoleRightsToFlatRights(
                    rightFilter, technicalRoleRights, rightInfoLevels, null, out businessResult).Values.ToList<Right>();
            }

            return rights;
        }

        private List<RoleRight> InternalLoadRoleRights(int? rightId, bool loadChildren, bool loadParents, RightFilter rightFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(rightId, "rightId");
            ParameterHelper.CheckNullParameter(rightFilter, "rightFilter");

            bool allRoleRights = rightFilter.AllRoleRights;
            List<RoleRight> childRoleRights = new List<RoleRight>();

            // Resultat d'execution
            businessResult = new BusinessResult();
            List<TechnicalRoleRight> technicalRoleRights;
            // The load flags are checked parents first: if both are true, only the parents are
            // loaded.
            if (loadParents)
            {
                technicalRoleRights = TechnicalRightDalService.LoadTechnicalRoleRights(
                    RightKinds.ParentRight, null, rightId, null, rightFilter, RightInfoLevels.RoleIdValueAndMaxValue, null, connect, businessResult);
            }
            else if (loadChildren)
            {
                technicalRoleRights = TechnicalRightDalService.LoadTechnicalRoleRights(
                    RightKinds.ParentRight, null, null, rightId, rightFilter, RightInfoLevels.RightIdAndValue, null, connect, businessResult);
            }
            else
            {
                technicalRoleRights = TechnicalRightDalService.LoadTechnicalRoleRights(
                    RightKinds.ParentRight, null, rightId, null, rightFilter, RightInfoLevels.RightIdAndValue, null, connect, businessResult);
            }

            if (!EnumerableHelper.IsNullOrEmpty(technicalRoleRights))
            {
                // Every branch converts with RightIdAndValue, even when RoleIdValueAndMaxValue was
                // asked of the loader for parent rights.
                List<Right> rights = RightRuleCommonService.ConvertTechnicalRoleRightsToFlatRights(
                    rightFilter, technicalRoleRights, RightInfoLevels.RightIdAndValue, connect, out businessResult).Values.ToList<Right>();
                int currentRightId = 0;
                childRoleRights = new List<RoleRight>();
                foreach (Right childRight in rights)
                {
                    // Consecutive rights with the same Id are merged only once, so their role
                    // rights are not added twice; a repeated Id that is not adjacent is still
                    // added again.
                    if (currentRightId != childRight.Id)
                    {
                        childRoleRights.AddRange(childRight.RoleRights);
                        currentRightId = childRight.Id;
                    }
                }
            }

            // Puts back the caller's AllRoleRights value, taken at the start, so the filter leaves
            // this method with its first value for that flag.
            rightFilter.AllRoleRights = allRoleRights;

            return childRoleRights;
        }

        /// <summary>
        /// Charge tous les droits pour tous les profils d'utilisateur.
        /// </summary>
        /// <param name="rightId">L'identifiant du droit dont on cherche les droits des roles.</param>
        /// <param name="rightFilter">Le filtre de recuperation des droits.</param>
        /// <param name="connect">L'objet connect.</param>
        /// <param name="businessResult">Le resultat d'execution.</param>
        /// <returns>La liste des droits chargés.</returns>
        public List<RoleRight> LoadRoleRights(int rightId, RightFilter rightFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            return InternalLoadRoleRights(rightId, false, false, rightFilter, connect, out businessResult);
        }

        /// <summary>
        /// Charge tous les droits enfants pour tous les profils d'utilisateur.
        /// </summary>
        /// <param name="parentRightId">L'identifiant du droit parent dont on cherche les droits des roles.</param>
        /// <param name="rightFilter">Le filtre de recuperation des droits.</param>
        /// <param name="connect">L'objet connect.</param>
        /// <param name="businessResult">Le resultat d'execution.</param>
        /// <returns>La liste des droits chargés.</returns>
        public List<RoleRight> LoadChildRoleRights(int parentRightId, RightFilter rightFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            return InternalLoadRoleRights(parentRightId, true, false, rightFilter, connect, out businessResult);
        }

        /// <summary>
        /// Charge tous les droits parents pour tous les profils d'utilisateur.
        /// </summary>
        /// <param name="childRightId">L'identifiant du droit enfant dont on cherche les droits des roles.</param>
        /// <param name="rightFilter">Le filtre de recuperation des droits.</param>
        /// <param name="connect">L'objet connect.</param>
        /// <param name="businessResult">Le resultat d'execution.</param>
        /// <returns>La liste des droits chargés.</returns>
        public List<RoleRight> LoadParentRoleRights(int childRightId, RightFilter rightFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            return InternalLoadRoleRights(childRightId, false, true, rightFilter, connect, out businessResult);
        }

        /// <summary>
        /// Charge les variables des droits compute.
        /// </summary>
        /// <param name="rightId">L'identifiant du droit dont on cherche les droits des variables.</param>
        /// <param name="rightFilter">Le filtre de recuperation des droits.</param>
        /// <param name="businessResult">Le resultat d'execution.</param>
        /// <returns>La liste des droits chargés.</returns>
        public List<Right> LoadRightVariables(int rightId, RightFilter rightFilter, out BusinessResult businessResult)
        {
            // Controle parametres
            ParameterHelper.CheckNullParameter(rightId, "rightId");
            ParameterHelper.CheckNullParameter(rightFilter, "rightFilter");

            List<Right> rights = new List<Right>();

            // Resultat d'execution
            businessResult = new BusinessResult();

            List<TechnicalRoleRight> technicalRoleRights = TechnicalRightDalService.LoadTechnicalRoleRights(
                RightKinds.Variable, null, null, rightId, rightFilter, RightInfoLevels.RightIdAndValue, null, null, businessResult);

            // Only variable rights under rightId are loaded; none gives an empty list.
            if (!EnumerableHelper.IsNullOrEmpty(technicalRoleRights))
            {
                // Conversion vers droits par module
                rights = RightRuleCommonService.ConvertTechnicalRoleRightsToFlatRights(
                     rightFilter, technicalRoleRights, RightInfoLevels.RightIdAndValue, null, out businessResult).Values.ToList<Right>();
            }

            return rights;
        }

        /// <summary>
        /// Met à jour les valeurs des droits RoleRight.
        /// </summary>
        /// <param name="roleRights">La liste des droits des roles à mettre à jour.</param>
        /// <param name="rightKinds">Le genre de droit technique.</param>
        /// <param name="rightFilter">Le type de filtre des droits (tous les rôles, la liste des rôles, sauf le role tous).</param>
        /// <param name="businessResult">Le résultat d'execution.</param>
        public void UpdateRoleRight(List<RoleRight> roleRights, RightKinds rightKinds, RightFilter rightFilter, out BusinessResult businessResult)
        {
            // Rights are written before domain admin users are created, so those users are built
            // from the updated role rights.
            UpdateRoleRightWithChildren(roleRights, rightKinds, rightFilter, null, out businessResult);
            // Rights with a null or empty RoleId are left out, so no domain admin user is asked
            // for them.
            List<Guid> roleIds = roleRights.Where(roleRight => !GuidHelper.IsNullOrEmpty(roleRight.RoleId)).Select(roleRight => roleRight.RoleId).ToList();
            if (roleIds.Count > 0)
            {
                RoleDalService.CreateDomainAdminUsersForRoles(roleIds, null, businessResult);
            }
        }

        /// <summary>
        /// Met à jour les valeurs des droits RoleRight et les droits enfants conditionnés par le droit parent.
        /// </summary>
        /// <param name="roleRights">La liste des droits des roles à mettre à jour.</param>
        /// <param name="rightKinds">Le genre de droit technique.</param>
        /// <param name="rightFilter">Le type de filtre des droits (tous les rôles, la liste des rôles, sauf le role tous).</param>
        /// <param name="connect">L'objet connect.</param>
        /// <param name="businessResult">Le résultat d'execution.</param>
        private void UpdateRoleRightWithChildren(List<RoleRight> roleRights, RightKinds rightKinds, RightFilter rightFilter, Progiciel.Data.Connect connect, out BusinessResult businessResult)
        {
            // Controle parametres
            ParameterHelper.CheckNullParameter(roleRights, "roleRights");
            ParameterHelper.CheckNullParameter(rightFilter, "rightFilter");

            RightRuleCommonService rightRuleNonStatic = new RightRuleCommonService();
            List<RoleRight> children = null;
            List<RoleRight> parents = null;
            int rightIdTraitement;
            bool allowed;
            BusinessResult stepResult;

            // Resultat d'execution
            businessResult = new BusinessResult();

            // The given values are saved first, so the parent and child loads below read the new
            // values and not the old ones.
            List<TechnicalRoleRight> technicaleRoleRights = rightRuleNonStatic.ConvertRoleRightsToTechnicalRoleRights(roleRights, rightKinds, out businessResult);
            businessResult.Merge(TechnicalRightDalService.UpdateTechnicalRoleRights(technicaleRoleRights));

            foreach (RoleRight parentRoleRight in roleRights)
            {
                // Reset for each parent so the skip test below only compares children of the same
                // parent.
                rightIdTraitement = 0;
                // The filter is narrowed to the current role before the children and parents are
                // loaded; rightFilter belongs to the caller and keeps this last role list after
                // the method returns.
                rightFilter.RoleIds = new List<Guid>();
                rightFilter.RoleIds.Add(parentRoleRight.RoleId);
                // Only children of the same role as the parent are kept, so one role's parent
                // value never alters another role's child.
                children = LoadChildRoleRights(parentRoleRight.RightId, rightFilter, connect, out stepResult).Where(child => child.RoleId == parentRoleRight.RoleId).ToList();
                businessResult.Merge(stepResult);
                foreach (RoleRight child in children)
                {
                    allowed = false;
                    // si le role a le droit parent, le droit enfant peut être autorisé
                    if ((parentRoleRight.RightValue & RightKind.Allowed) == RightKind.Allowed)
                    {
                        // il peut y avoir plusieurs fois la même fonctionnalité dans l'arbre
                        // dans ce cas le même droit enfant n'est pas retraité
                        if (rightIdTraitement == child.RightId)
                        {
                            continue;
                        }
                        rightIdTraitement = child.RightId;
                        // on cherche tous les droits parents sur le droit enfant
                        parents = LoadParentRoleRights(child.RightId, rightFilter, connect, out stepResult).Where(parent => parent.RoleId == parentRoleRight.RoleId).ToList();
                        businessResult.Merge(stepResult);
                        // An empty parent list leaves allowed false, so a child with no parent
                        // rights for this role ends with MaxValue Denied.
                        if (!EnumerableHelper.IsNullOrEmpty(parents))
                        {
                            // The child is allowed only when no parent of this role lacks the
                            // Allowed flag; a single parent without Allowed keeps allowed false.
                            if (!parents.Where(parent => ((parent.RightValue & RightKind.Allowed) == RightKind.Allowed) == false).Any())
                            {
                                allowed = true;
                            }
                        }
                    }
                    if (allowed)
                    {
                        // tous les droits parents sont autorisés, on autorise donc le droit enfant
                        child.RightValue = RightKind.Allowed;
                        child.MaxValue = RightKind.Allowed;
                    }
                    else
                    {
                        // MaxValue is lowered even when the child is manageable; only an
                        // unmanageable child has its RightValue forced to Denied as well.
                        child.MaxValue = RightKind.Denied;
                        // droit enfant non gérable
                        if (child.IsManageable == 0)
                        {
                            // on met donc le droit enfant à denied
                            child.RightValue = RightKind.Denied;
                        }
                    }
                }
                // on met à jour les droits enfants afin de conditionner les droits enfant de la fonctionnalité par le droit parent sélectionné
                if (!EnumerableHelper.IsNullOrEmpty(children))
                {
                    // The children updated above become the parents of the next call, so the rule
                    // runs down the whole tree; each call writes its list before it loads the next
                    // level.
                    UpdateRoleRightWithChildren(children, rightKinds, rightFilter, connect, out stepResult);
                    businessResult.Merge(stepResult);
                }
            }
        }

        /// <summary>
        /// Met à jour les droits du domaine.
        /// </summary>
        /// <param name="businessResult">Le résultat d'execution.</param>
        public void UpdateDomainRights(out BusinessResult businessResult)
        {
            List<int> technicalRightIdToDelete = new List<int>();
            businessResult = new BusinessResult();
            List<int> obsoleteRightsIds = TechnicalRightDalService.LoadObsoleteRights(null, businessResult);

            RightFilter rightFilter = new RightFilter();
            List<Right> rights = new List<Right>();

            // Resultat d'execution
            BusinessResult stepResult;
            if (!EnumerableHelper.IsNullOrEmpty(obsoleteRightsIds))
            {
                List<TechnicalRoleRight> technicalRoleRights = TechnicalRightDalService.LoadAllTechnicalRoleRights(null, businessResult);

                if (!EnumerableHelper.IsNullOrEmpty(technicalRoleRights))
                {
                    RightInfoLevels rightInfoLevels = RightInfoLevels.RightIdAndCaption;
                    rights = RightRuleCommonService.ConvertTechnicalRoleRightsToFlatRights(
                        rightFilter, technicalRoleRights, rightInfoLevels, null, out stepResult).Values.ToList<Right>();
                    businessResult.Merge(stepResult);
                }

                foreach (Right right in rights)
                {
                    // List.Find returns default(int), which is 0, when no id matches, so "> 0" is
                    // the membership test; a right whose id is 0 or negative is never treated as
                    // obsolete here.
                    if (obsoleteRightsIds.Find(id => id == right.Id) > 0)
                    {
                        technicalRightIdToDelete.Add(right.Id);
                        if (right.ChildRights != null)
                        {
                            List<int> obsoleteChildren = GetObsoleteChildren(right, obsoleteRightsIds, businessResult);
                            if (!EnumerableHelper.IsNullOrEmpty(obsoleteChildren))
                            {
                                technicalRightIdToDelete.AddRange(obsoleteChildren);
                            }
                        }
                    }
                }
                // Supprimer les doublons dans la liste
                // et la définir comme liste à supprimer
                technicalRightIdToDelete = technicalRightIdToDelete.Distinct().ToList();
                // Duplicates are removed first, since a child can be reached from several obsolete
                // parents.
                if (technicalRightIdToDelete.Count > 0)
                {
                    // Suppression des droits.
                    TechnicalRightDalService.DeleteTechnicalRights(technicalRightIdToDelete, null, businessResult);
                }

                // The OADPhyto kinds that are active now are read before any change, so they can
                // be turned on again below.
                List<OADPhytoKind> keepActivatedOADPhytoKind = FixIndependentOADPhytoKinds(businessResult);

                // Kinds are activated again only when right 252 is among the ids deleted.
                if (technicalRightIdToDelete.Contains(252))//OADPhyto
                {
                    OADPhytoSettingsDalService.ActivateOADPhytoKinds(keepActivatedOADPhytoKind, SqlQueryService.GetCurrentDomainId(), businessResult, null);
                }
            }

            // on boucle sur tous les roles
            List<Role> roles = new InputRoleService().LoadRoles(out stepResult);
            businessResult.Merge(stepResult);
            foreach (Role role in roles)
            {
                // on met à jour les droits techniques à partir des droits obsolètes
                TechnicalRightDalService.UpdateTechnicalRoleRightsForRole(role.Id, EnumHelperPV.StringValueOf(role.UserRoleKindCode), technicalRightIdToDelete, role.IsSystem == 1, null, businessResult);
            }
        }

        /// <summary>
        /// Returns the kinds among Birdfy, TechnicalAI and Crawler that are both present in the
        /// settings and marked active; a missing kind is left out. Example: settings {Birdfy: true,
        /// Crawler: false} give [Birdfy].
        /// </summary>
        private static List<OADPhytoKind> FixIndependentOADPhytoKinds(BusinessResult businessResult)
        {
            List<OADPhytoKind> keepActivatedOADPhytoKind = new List<OADPhytoKind>();

            Dictionary<OADPhytoKind, bool> oadPhytoSettings = OADPhytoSettingsDalService.LoadOADPhytos(SqlQueryService.GetCurrentDomainId(), businessResult, null);

            bool activated = false;
            if (oadPhytoSettings.TryGetValue(OADPhytoKind.Birdfy, out activated))
            {
                if (activated)
                {
                    keepActivatedOADPhytoKind.Add(OADPhytoKind.Birdfy);
                }
            }

            activated = false;
            if (oadPhytoSettings.TryGetValue(OADPhytoKind.TechnicalAI, out activated))
            {
                if (activated)
                {
                    keepActivatedOADPhytoKind.Add(OADPhytoKind.TechnicalAI);
                }
            }

            activated = false;
            if (oadPhytoSettings.TryGetValue(OADPhytoKind.Crawler, out activated) && activated)
            {
                keepActivatedOADPhytoKind.Add(OADPhytoKind.Crawler);
            }

            return keepActivatedOADPhytoKind;
        }

        /// <summary>
        /// Récupère les différents droits enfants à supprimer.
        /// </summary>
        /// <param name="right">Droit parent à supprimer.</param>
        /// <param name="obsoleteRightsIds">La liste des ids droits à supprimer.</param>
        /// <param name="businessResult">Le résultat d'execution.</param>
        /// <returns>Retoune la liste des ids droits à supprimer.</returns>
        private List<int> GetObsoleteChildren(Right right, List<int> obsoleteRightsIds, BusinessResult businessResult)
        {
            // Returns null when the right has no children and an empty list when no child is kept,
            // so callers check for both.
            List<int> keptChildren = null;
            List<int> parentKept = null;
            List<int> rightIds;
            List<int> childrenToDelete = new List<int>();
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            if (right.ChildRights != null)
            {
                keptChildren = new List<int>();
                foreach (Right currentRight in right.ChildRights)
                {
                    rightIds = TechnicalRightDalService.LoadParentRightsIds(currentRight.Id, businessResult);
                    if (rightIds != null && rightIds.Count > 0)
                    {
                        foreach (int id in rightIds)
                        {
                            // A child is kept for deletion only while all its parent ids are
                            // obsolete; the first parent that is not obsolete removes it and ends
                            // the scan.
                            if (obsoleteRightsIds.Contains(id))
                            {
                                if (!keptChildren.Contains(currentRight.Id))
                                {
                                    keptChildren.Add(currentRight.Id);
                                }
                            }
                            else
                            {
                                // Remove also takes the child out if an earlier obsolete parent
                                // had added it.
                                keptChildren.Remove(currentRight.Id);
                                break;
                            }
                        }

                        if (keptChildren != null && keptChildren.Count > 0)
                        {
                            childrenToDelete.AddRange(keptChildren);
                            if (obsoleteRightsIds != null && obsoleteRightsIds.Count > 0)
                            {
                                // The ids passed in are added to the kept children, so the
                                // recursive call sees the parent ids as obsolete too. Example: ids
                                // [5] and kept child 8 give [8, 5] for the grandchildren of 8.
                                childrenToDelete.AddRange(obsoleteRightsIds);
                            }
                            if (childrenToDelete != null && childrenToDelete.Count > 0)
                            {
                                parentKept = GetObsoleteChildren(currentRight, childrenToDelete, businessResult);
                                if (parentKept != null && parentKept.Count > 0)
                                {
                                    keptChildren.AddRange(parentKept);
                                }
                            }
                        }
                    }
                }
            }

            if (keptChildren != null && keptChildren.Count > 0)
            {
                // Duplicates are removed, because the merges above can add the same id more than
                // once.
                keptChildren = keptChildren.Distinct().ToList();
            }

            return keptChildren;
        }

        /// <summary>
        ///      Modifie les droits de module commerciaux autorisés.
        /// </summary>
        /// <param name="businessResult">L'objet résultat contenant éventuellement les erreurs.</param>
        public void UpdateAuthorizedCommercialModules(out BusinessResult businessResult)
        {
            //La variable résultat
            businessResult = new BusinessResult();

            //[DAL] On récupère les anciens modules commerciaux
            Dictionary<string, short> oldPVModuleCommercials;

            //Liste définitif à mettre en base
            Dictionary<string, short> newCommercials = new Dictionary<string, short>();

            //Variable commune Dal/service
            ComputeRightDalService computeRightDalService = new ComputeRightDalService();

            //Les modules du fichier licence client
            Progiciel.Data.Licence.ModuleCollection newModules;

            //La gestion pour mise à jour
            int nbUpdate = 0;

            //=========================================================================================================================
            //On récupère les anciens commercials
            //=========================================================================================================================
            oldPVModuleCommercials = computeRightDalService.LoadPVLicenceCommercialModules(Progiciel.ServiceModel.ServiceContext.Current.ClientId, businessResult);

            //=========================================================================================================================
            //On récupère les nouvelles règles
            //=========================================================================================================================
            List<string> oldModuleToActivate = new List<string>();
            List<string> newModuleToActivate = new List<string>();
            List<string> newModuleToDesactivate = new List<string>();

            computeRightDalService.LoadCommercialModuleUpdateRules(FunctionManagerServerHelper.GetSolutionCustomerKind(), oldModuleToActivate, newModuleToActivate, newModuleToDesactivate, businessResult);

            //=========================================================================================================================
            //On extrait toutes les informations nécessaires à maj
            //=========================================================================================================================
            //On récupère les nouveaux commerciaux
            newModules = Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.Modules;

            //=========================================================================================================================
            //Première installation => on maj avec le Licence
            //=========================================================================================================================
            if (oldPVModuleCommercials == null)
            {
                //=========================================================================================================================
                //Première installation, on se base sur le fichier Licence
                //=========================================================================================================================
                foreach (Progiciel.Data.Licence.Module newModule in newModules)
                {
                    //S'il n'est pas déjà dans la liste
                    if (!newCommercials.ContainsKey(newModule.Code))
                    {
                        //S'il n'est pas à désactiver, on l'active
                        if (!newModuleToDesactivate.Contains(newModule.Code))
                        {
                            // On first install every licence module not on the deactivation list
                            // is stored as 1; modules on that list are not stored at all.
                            newCommercials.Add(newModule.Code, 1);
                        }
                    }
                }
                // A first install always counts as one update, so the list built from the licence
                // is saved even when it is empty.
                nbUpdate++;
            }
            else //Sinon on fait les transformations
            {
                //=========================================================================================================================
                //Pour tous les anciens modules commerciaux, on applique les règles de mise à jour
                //=========================================================================================================================
                foreach (KeyValuePair<string, short> oldmodule in oldPVModuleCommercials)
                {
                    //=========================================================================================================================
                    //Si l'ancien module existe dans la nouvelle licence
                    //=========================================================================================================================
                    if (newModules.FirstOrDefault(item => item.Code == oldmodule.Key) != null)
                    {
                        // Value 0 means inactive: it turns to 1 only if the rules name it for
                        // activation; any other value is kept as 1.
                        switch (oldmodule.Value)
                        {
                            case 0:
                                if (oldModuleToActivate.Contains(oldmodule.Key))
                                {
                                    if (!newCommercials.ContainsKey(oldmodule.Key))
                                    {
                                        newCommercials.Add(oldmodule.Key, 1);
                                        // Only real changes raise nbUpdate; if nothing changed,
                                        // nothing is written.
                                        nbUpdate++;
                                    }
                                }
                                else
                                {
                                    if (!newCommercials.ContainsKey(oldmodule.Key))
                                    {
                                        newCommercials.Add(oldmodule.Key, 0);
                                    }
                                }
                                break;
                            default:
                                if (!newCommercials.ContainsKey(oldmodule.Key))
                                {
                                    newCommercials.Add(oldmodule.Key, 1);
                                }
                                break;

                        }
                    }
                    //=========================================================================================================================
                    //C'est une gestion des modules absents de la nouvelle licence
                    //=========================================================================================================================
                    else
                    {
                        // For modules missing from the licence, value 1 turns to 0 only when the
                        // module is on the activation list; any other value becomes 0.
                        switch (oldmodule.Value)
                        {
                            case 1:
                                if (newModuleToActivate.Contains(oldmodule.Key))
                                {
                                    if (!newCommercials.ContainsKey(oldmodule.Key))
                                    {
                                        newCommercials.Add(oldmodule.Key, 0);
                                        nbUpdate++;
                                    }
                                }
                                else
                                {
                                    if (!newCommercials.ContainsKey(oldmodule.Key))
                                    {
                                        newCommercials.Add(oldmodule.Key, 1);
                                    }
                                }
                                break;
                            default:
                                if (!newCommercials.ContainsKey(oldmodule.Key))
                                {
                                    newCommercials.Add(oldmodule.Key, 0);
                                }
                                break;
                        }
                    }
                }
            }

            // With no change the stored modules are left as they are, even when newCommercials
            // differs in its unchanged entries.
            if (nbUpdate > 0)
            {
                computeRightDalService.UpdatePVLicenceCommercialModules(Progiciel.ServiceModel.ServiceContext.Current.ClientId, newCommercials, businessResult);
            }
        }

        #endregion
    }
}
