/*
 * Provides rights and licence lookups for server code, mostly as extension methods on a function
 * manager. The IsRightType and HasRight methods fetch a function by id, cast it to FunctionPV and
 * pass it to FunctionManagerHelper, but a "THIRDPARTY" function in the manager overrides the
 * answer first. GetFarmGroupDisplayInfo combines the main concept function, functions "19" and
 * "127" and linked functions into one right type, header label and resource kind. The country and
 * user helpers first read a function held in the manager and, when it is absent, load it through
 * ComputeRightDalService. The solution helpers read the installed licence of
 * ServiceContext.Current.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Holds static methods only and no fields, so every answer comes from the manager, licence or
    /// data service passed in or reached at call time.
    /// </summary>
    public static class FunctionManagerServerHelper
    {
        /// <summary>
        /// A "THIRDPARTY" function in the manager makes this return false for any functionId.
        /// Otherwise the lookup goes through the FunctionPV overload, so an unknown id, or a
        /// function that is not a FunctionPV, counts as None and gives true.
        /// </summary>
        public static bool IsRightTypeNone(this Lanlavik.Rights.FunctionManagerBase functionManagerServer, string functionId)
        {
            if (functionManagerServer.ContainFunctionById("THIRDPARTY"))
            {
                return false;
            }
            return FunctionManagerServerHelper.IsRightTypeNone(functionManagerServer.GetFunction(functionId) as FunctionPV);
        }
        /// <summary>
        /// A null function counts as None here, while the FunctionPV overloads for
        /// AddFromReferential and Creation treat null as false.
        /// </summary>
        public static bool IsRightTypeNone(FunctionPV function)
        {
            return function == null || Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(function);
        }
        /// <summary>
        /// Extends FunctionManager rather than FunctionManagerBase and performs the null check
        /// inline. A "THIRDPARTY" function or a missing function id both give false.
        /// </summary>
        public static bool IsRightTypeConsultation(this FunctionManager functionManagerServer, string functionId)
        {
            if (functionManagerServer.ContainFunctionById("THIRDPARTY"))
            {
                return false;
            }
            FunctionPV function = functionManagerServer.GetFunction(functionId) as FunctionPV;
            return function != null && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeConsultation(function);
        }
        /// <summary>
        /// Gives false for a missing function id and when "THIRDPARTY" is present. With
        /// "THIRDPARTY", None, Consultation and Modification all answer false, while
        /// AddFromReferential, Creation and HasRight answer true.
        /// </summary>
        public static bool IsRightTypeModification(this FunctionManager functionManagerServer, string functionId)
        {
            if (functionManagerServer.ContainFunctionById("THIRDPARTY"))//par defaut les droits des thirds parties deviennent des droits de consultation
            {
                return false;
            }
            FunctionPV function = functionManagerServer.GetFunction(functionId) as FunctionPV;
            return function != null && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeModification(function);
        }
        /// <summary>
        /// When "THIRDPARTY" is present this returns true before any lookup. Otherwise the function
        /// is resolved and handed to the FunctionPV overload below.
        /// </summary>
        public static bool IsRightTypeAddFromReferential(this Lanlavik.Rights.FunctionManagerBase functionManagerServer, string functionId)
        {
            if (functionManagerServer.ContainFunctionById("THIRDPARTY"))//par defaut les droits des thirds parties deviennent des droits de modification
            {
                return true;
            }            
            return FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManagerServer.GetFunction(functionId) as FunctionPV);
        }
        /// <summary>
        /// A null argument, which covers an unknown id or a non-FunctionPV from the extension
        /// above, gives false.
        /// </summary>
        public static bool IsRightTypeAddFromReferential(FunctionPV function)
        {
            return function != null && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeAddFromReferential(function);
        }        
        /// <summary>
        /// Works like IsRightTypeAddFromReferential: true for "THIRDPARTY", otherwise the
        /// FunctionPV overload decides.
        /// </summary>
        public static bool IsRightTypeCreation(this Lanlavik.Rights.FunctionManagerBase functionManagerServer, string functionId)
        {
            if (functionManagerServer.ContainFunctionById("THIRDPARTY"))//par defaut les droits des thirds parties deviennent des droits de modification
            {
                return true;
            }
            return FunctionManagerServerHelper.IsRightTypeCreation(functionManagerServer.GetFunction(functionId) as FunctionPV);
        }
        /// <summary>
        /// A null argument gives false; otherwise FunctionManagerHelper decides.
        /// </summary>
        public static bool IsRightTypeCreation(FunctionPV function)
        {
            return function != null && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeCreation(function);
        }

        /// <summary>
        /// Starts from Modification and changes the result only when the function exists and its
        /// RightKind carries the Reverse flag. Then None and Consultation map to Modification and
        /// Modification maps to None. Example: Reverse with Modification gives None, and the same
        /// function without Reverse gives Modification. This method does not check "THIRDPARTY".
        /// </summary>
        public static RightType GetReverseFunctionRightType(this Lanlavik.Rights.FunctionManager functionManagerServer, string functionId)
        {
            RightType functionRightType = RightType.Modification;            
            FunctionPV function = functionManagerServer.GetFunction(functionId) as FunctionPV;
            // The mask test lets RightKind hold other flags alongside Reverse. A RightType value
            // outside the three cases in the switch leaves the Modification default.
            if (function != null && (function.RightKind & RightKind.Reverse) == RightKind.Reverse)
            {
                switch (function.RightType)
                {
                    case RightType.None:
                        functionRightType = RightType.Modification;
                        break;
                    case RightType.Consultation:
                        functionRightType = RightType.Modification;
                        break;
                    case RightType.Modification:
                        functionRightType = RightType.None;
                        break;
                }
            }
            return functionRightType;
        }
        /// <summary>
        /// "THIRDPARTY" grants every kind. A found function defers to
        /// FunctionManagerHelper.HasRight. A missing function grants only RightKind.Array.
        /// </summary>
        public static bool HasRight(this FunctionManager functionManagerServer, string functionId, RightKind rightKind)
        {
            if (functionManagerServer.ContainFunctionById("THIRDPARTY"))//par defaut les droits des thirds parties deviennent des droits de modification
            {
                return true;
            }
            FunctionPV function = functionManagerServer.GetFunction(functionId) as FunctionPV;
            if (function != null)
            {
                return Lanlavik.PV.Common.Right.FunctionManagerHelper.HasRight(function, rightKind);
            }
            else if (rightKind == RightKind.Array)
            {
                // This test uses equality rather than a flag mask, so a rightKind that combines
                // Array with other flags falls through to false when the function is missing.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Nested branches choose three outputs together. They depend on whether the licence maps
        /// to Cooperative, on the right types of functions "19" and "127", and on the main
        /// function's RightLinkLevel and linked ids. Linked functions are looked up only in the
        /// branches that need them.
        /// </summary>
        public static FarmGroupDisplayInfo GetFarmGroupDisplayInfo(this FunctionManager functionManagerServer, string mainConceptFunctionId, Lanlavik.Data.BusinessResult br)
        {
            FarmGroupDisplayInfo farmGroupDisplayInfo = new FarmGroupDisplayInfo();
            // These defaults are returned whenever no branch assigns: right None with the farm
            // label and the FarmGroup kind. Example: a Cooperative licence whose function "19" is
            // not Modification returns exactly these values.
            RightType finalFarmGroupRightType = RightType.None;
            FunctionPV mainConceptFunctionPV = functionManagerServer.GetFunction(mainConceptFunctionId) as FunctionPV;
            if (mainConceptFunctionPV == null)
            {                
                // Missing functions are replaced by placeholders whose RightType is None, so the
                // comparisons below never meet null.
                mainConceptFunctionPV = new FunctionPV { RightType = RightType.None };
            }
            FunctionPV rightBlock = functionManagerServer.GetFunction("19") as FunctionPV;
            if (rightBlock == null)
            {                
                rightBlock = new FunctionPV { RightType = RightType.None };
            }
            FunctionPV rightFarmGroup = functionManagerServer.GetFunction("127") as FunctionPV;
            if (rightFarmGroup == null)
            {
                rightFarmGroup = new FunctionPV { RightType = RightType.None };
            }
            FunctionPV farmGroupFuncPV = null;
            FunctionPV domainFuncPV = null;
            FarmGroupResourceKind finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
            // Both labels are resolved in the current service context language on every call, even
            // when the chosen branch uses neither of them.
            string initialFarmGroupDisplayLabel = Lanlavik.ApplicationResources.Instance.GetStringByLanguage("Core.Third.Farm.Message.FarmLabel", Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
            string farmGroupLabel = Lanlavik.ApplicationResources.Instance.GetStringByLanguage("Core.Third.Farm.Message.FarmGroupLabel", Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
            string finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
            // GetSolutionCustomerKind throws InvalidOperationException for a licence client kind
            // it does not map, so the whole method throws in that case.
            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Cooperative)
            {

                // For Cooperative, only function "19" and the link level matter: Farm gives
                // Modification, and any other level gives None with an empty label and the None
                // kind. Function "127" and the linked functions are not read on this path.
                if (rightBlock.RightType == RightType.Modification)
                {
                    if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Farm)
                    {
                        finalFarmGroupRightType = RightType.Modification;
                        finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                        finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                    }
                    else
                    {
                        finalFarmGroupRightType = RightType.None;
                        finalFarmGroupHeaderLabel = String.Empty;
                        finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                    }
                }
            }
            else
            {
                // Outside Cooperative, function "19" must be Modification or None. Any other right
                // type on it, such as Consultation, keeps the defaults.
                if (rightBlock.RightType == RightType.Modification)
                {
                    if (rightFarmGroup.RightType == RightType.Modification)
                    {
                        // Under "127" Modification, a Domain link decides from the main function's
                        // own right; the domain-linked function is not looked up here. Example:
                        // RightType Modification with Modification set to 1 matches none of the
                        // three branches and keeps the defaults.
                        if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunctionPV.DomainLinkedRightsId != null)
                        {
                            if (mainConceptFunctionPV.RightType == RightType.Modification && mainConceptFunctionPV.AddFromReferential != 1 && mainConceptFunctionPV.Modification != 1)
                            {
                                finalFarmGroupRightType = RightType.Modification;
                                finalFarmGroupHeaderLabel = farmGroupLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                            }
                            else if ((mainConceptFunctionPV.AddFromReferential == 1 && mainConceptFunctionPV.RightType == RightType.Consultation) || mainConceptFunctionPV.RightType == RightType.Consultation)
                            {
                                finalFarmGroupRightType = RightType.Consultation;
                                finalFarmGroupHeaderLabel = farmGroupLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                            }
                            else if (mainConceptFunctionPV.RightType == RightType.None)
                            {
                                finalFarmGroupRightType = RightType.None;
                                finalFarmGroupHeaderLabel = String.Empty;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                            }
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.FarmGroup && mainConceptFunctionPV.FarmGroupLinkedRightsId != null)
                        {
                            // When the id is not positive the lookup is skipped, and a missing
                            // linked function is read as None. The direct cast also throws if the
                            // function found is not a
                            // FunctionPV.
                            if (mainConceptFunctionPV.FarmGroupLinkedRightsId > 0)
                            {
                                farmGroupFuncPV = (FunctionPV)functionManagerServer.GetFunction(Convert.ToString(mainConceptFunctionPV.FarmGroupLinkedRightsId, CultureInfo.InvariantCulture));
                            }
                            farmGroupFuncPV = farmGroupFuncPV ?? new FunctionPV { RightType = RightType.None };
                            // The same three-way rule as the Domain case applies, but to the
                            // linked function. The main function's own RightType is not read on
                            // this path.
                            if (farmGroupFuncPV.RightType == RightType.Modification && farmGroupFuncPV.AddFromReferential != 1 && farmGroupFuncPV.Modification != 1)
                            {
                                finalFarmGroupRightType = RightType.Modification;
                                finalFarmGroupHeaderLabel = farmGroupLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                            }
                            else if ((farmGroupFuncPV.AddFromReferential == 1 && farmGroupFuncPV.RightType == RightType.Consultation) || farmGroupFuncPV.RightType == RightType.Consultation)
                            {
                                finalFarmGroupRightType = RightType.Consultation;
                                finalFarmGroupHeaderLabel = farmGroupLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                            }
                            else if (farmGroupFuncPV.RightType == RightType.None)
                            {
                                finalFarmGroupRightType = RightType.None;
                                finalFarmGroupHeaderLabel = String.Empty;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                            }
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Farm)
                        {
                            // A Farm link keeps the farm label and the FarmGroup kind, with
                            // Modification.
                            finalFarmGroupRightType = RightType.Modification;
                            finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                            finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                        }
                        else
                        {
                            // Any other link level, including Domain or FarmGroup whose linked id
                            // is null, gets Modification. Label and kind switch to the group form
                            // only for Domain or a positive FarmGroupLinkedRightsId. Example:
                            // Domain with a null DomainLinkedRightsId gives Modification, the
                            // farm-group label and Group.
                            finalFarmGroupRightType = RightType.Modification;
                            if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Domain || (mainConceptFunctionPV.FarmGroupLinkedRightsId != null && mainConceptFunctionPV.FarmGroupLinkedRightsId > 0))
                            {
                                finalFarmGroupHeaderLabel = farmGroupLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                            }
                        }
                    }
                    // This is a separate if, not an else. Because rightFarmGroup is not reassigned
                    // above, exactly one of the two "127" blocks runs.
                    if (rightFarmGroup.RightType != RightType.Modification)
                    {
                        // Here the domain-linked function is fetched and combined with the main
                        // one. A None on either side gives None. Otherwise the result is
                        // Modification only when both are Modification with their Modification
                        // field at exactly 0, and Consultation in every other case.
                        if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunctionPV.DomainLinkedRightsId != null)
                        {
                            if (mainConceptFunctionPV.DomainLinkedRightsId > 0)
                            {
                                domainFuncPV = (FunctionPV)functionManagerServer.GetFunction(Convert.ToString(mainConceptFunctionPV.DomainLinkedRightsId, CultureInfo.InvariantCulture));
                            }
                            domainFuncPV = domainFuncPV ?? new FunctionPV { RightType = RightType.None };
                            if ((mainConceptFunctionPV.RightType == RightType.None) || (domainFuncPV.RightType == RightType.None))
                            {
                                finalFarmGroupRightType = RightType.None;
                                finalFarmGroupHeaderLabel = String.Empty;
                                // When the main function is Modification but the linked one is
                                // None, the kind stays Group while the right is None and the label
                                // is empty.
                                if (mainConceptFunctionPV.RightType == RightType.Modification)
                                {
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                                }
                                else
                                {
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                                }
                            }
                            else
                            {
                                // Example: main Modification with Modification 0 and linked
                                // Consultation gives Consultation with the group label.
                                // AddFromReferential is not consulted on this path.
                                if (mainConceptFunctionPV.RightType == RightType.Modification && mainConceptFunctionPV.Modification == 0 && domainFuncPV.RightType == RightType.Modification && domainFuncPV.Modification == 0)
                                {
                                    finalFarmGroupRightType = RightType.Modification;
                                    finalFarmGroupHeaderLabel = farmGroupLabel;
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                                }
                                else
                                {
                                    finalFarmGroupRightType = RightType.Consultation;
                                    finalFarmGroupHeaderLabel = farmGroupLabel;
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                                }
                            }
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.FarmGroup && mainConceptFunctionPV.FarmGroupLinkedRightsId != null)
                        {
                            if (mainConceptFunctionPV.FarmGroupLinkedRightsId > 0)
                            {
                                farmGroupFuncPV = (FunctionPV)functionManagerServer.GetFunction(Convert.ToString(mainConceptFunctionPV.FarmGroupLinkedRightsId, CultureInfo.InvariantCulture));
                            }
                            farmGroupFuncPV = farmGroupFuncPV ?? new FunctionPV { RightType = RightType.None };
                            // Both the linked function and the main function must be non-None.
                            // Modification needs both to be Modification with AddFromReferential
                            // and Modification not equal to 1; any other pairing drops to
                            // Consultation.
                            if ((farmGroupFuncPV.RightType == RightType.None) || (mainConceptFunctionPV.RightType == RightType.None))
                            {
                                finalFarmGroupRightType = RightType.None;
                                finalFarmGroupHeaderLabel = String.Empty;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                            }
                            else
                            {
                                if (farmGroupFuncPV.RightType == RightType.Modification && farmGroupFuncPV.AddFromReferential != 1 && farmGroupFuncPV.Modification != 1 && mainConceptFunctionPV.RightType == RightType.Modification && mainConceptFunctionPV.AddFromReferential != 1 && mainConceptFunctionPV.Modification != 1)
                                {
                                    finalFarmGroupRightType = RightType.Modification;
                                    finalFarmGroupHeaderLabel = farmGroupLabel;
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                                }
                                else
                                {
                                    finalFarmGroupRightType = RightType.Consultation;
                                    finalFarmGroupHeaderLabel = farmGroupLabel;
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                                }
                            }
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunctionPV.CompanyLinkedRightsId == null && mainConceptFunctionPV.DomainLinkedRightsId == null)
                        {
                            // DomainLinkedRightsId is always null here, since the non-null Domain
                            // case is caught above. This branch therefore needs
                            // CompanyLinkedRightsId to be null as well.
                            finalFarmGroupRightType = RightType.None;
                            finalFarmGroupHeaderLabel = String.Empty;
                            finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunctionPV.CompanyLinkedRightsId > 0 || (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.FarmAndThird && mainConceptFunctionPV.FarmGroupLinkedRightsId > 0))
                        {
                            // && binds tighter than ||, so this matches either Domain with a
                            // positive company id or FarmAndThird with a positive farm-group id.
                            // Example: Domain with CompanyLinkedRightsId 0 matches no branch and
                            // keeps the defaults.
                            finalFarmGroupRightType = RightType.None;
                            finalFarmGroupHeaderLabel = String.Empty;
                            finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Farm)
                        {
                            // Farm again gives Modification with the farm label. Other link levels
                            // not matched above keep the defaults.
                            finalFarmGroupRightType = RightType.Modification;
                            finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                            finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                        }
                    }
                }
                else if (rightBlock.RightType == RightType.None)
                {
                    // With function "19" at None, the decision tree mirrors the Modification
                    // block, but results mostly keep the farm label and the FarmGroup kind rather
                    // than the group ones.
                    if (rightFarmGroup.RightType == RightType.Modification)
                    {
                        if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunctionPV.DomainLinkedRightsId != null)
                        {
                            // This is the same rule on the main function's own right as under "19"
                            // Modification, except that Modification and Consultation report the
                            // farm label and the FarmGroup kind.
                            if (mainConceptFunctionPV.RightType == RightType.Modification && mainConceptFunctionPV.AddFromReferential != 1 && mainConceptFunctionPV.Modification != 1)
                            {
                                finalFarmGroupRightType = RightType.Modification;
                                finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                            }
                            else if (mainConceptFunctionPV.AddFromReferential == 1 && mainConceptFunctionPV.RightType == RightType.Consultation || mainConceptFunctionPV.RightType == RightType.Consultation)
                            {
                                finalFarmGroupRightType = RightType.Consultation;
                                finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                            }
                            else if (mainConceptFunctionPV.RightType == RightType.None)
                            {
                                finalFarmGroupRightType = RightType.None;
                                finalFarmGroupHeaderLabel = String.Empty;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                            }
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.FarmGroup && mainConceptFunctionPV.FarmGroupLinkedRightsId != null)
                        {
                            if (mainConceptFunctionPV.FarmGroupLinkedRightsId > 0)
                            {
                                farmGroupFuncPV = (FunctionPV)functionManagerServer.GetFunction(Convert.ToString(mainConceptFunctionPV.FarmGroupLinkedRightsId, CultureInfo.InvariantCulture));
                            }
                            farmGroupFuncPV = farmGroupFuncPV ?? new FunctionPV { RightType = RightType.None };
                            // Only a Consultation linked function switches to the group label and
                            // the Group kind. Modification keeps the farm label and the FarmGroup
                            // kind.
                            if (farmGroupFuncPV.RightType == RightType.Modification && farmGroupFuncPV.AddFromReferential != 1 && farmGroupFuncPV.Modification != 1)
                            {
                                finalFarmGroupRightType = RightType.Modification;
                                finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                            }
                            else if ((farmGroupFuncPV.AddFromReferential == 1 && farmGroupFuncPV.RightType == RightType.Consultation) || farmGroupFuncPV.RightType == RightType.Consultation)
                            {
                                finalFarmGroupRightType = RightType.Consultation;
                                finalFarmGroupHeaderLabel = farmGroupLabel;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.Group;
                            }
                            else if (farmGroupFuncPV.RightType == RightType.None)
                            {
                                finalFarmGroupRightType = RightType.None;
                                finalFarmGroupHeaderLabel = String.Empty;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                            }
                        }
                        else
                        {
                            // Every other link level, Farm included, gives Modification with the
                            // farm label. This branch has no group-label switch, unlike its
                            // counterpart under "19" Modification.
                            finalFarmGroupRightType = RightType.Modification;
                            finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                            finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                        }
                    }
                    else if (rightFarmGroup.RightType != RightType.Modification)
                    {
                        // Its test is the complement of the one above, so every "127" right other
                        // than Modification reaches this block.
                        if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunctionPV.DomainLinkedRightsId != null)
                        {
                            if (mainConceptFunctionPV.DomainLinkedRightsId > 0)
                            {
                                domainFuncPV = (FunctionPV)functionManagerServer.GetFunction(Convert.ToString(mainConceptFunctionPV.DomainLinkedRightsId, CultureInfo.InvariantCulture));
                            }
                            domainFuncPV = domainFuncPV ?? new FunctionPV { RightType = RightType.None };
                            // Unlike the "19" Modification path, a None on either side always
                            // yields the None kind, even when the main function is Modification.
                            if ((mainConceptFunctionPV.RightType == RightType.None) || (domainFuncPV.RightType == RightType.None))
                            {
                                finalFarmGroupRightType = RightType.None;
                                finalFarmGroupHeaderLabel = String.Empty;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                            }
                            else
                            {
                                if (mainConceptFunctionPV.RightType == RightType.Modification && mainConceptFunctionPV.Modification == 0 && domainFuncPV.RightType == RightType.Modification && domainFuncPV.Modification == 0)
                                {
                                    finalFarmGroupRightType = RightType.Modification;
                                    finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                                }
                                else
                                {
                                    finalFarmGroupRightType = RightType.Consultation;
                                    finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                                }
                            }
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.FarmGroup && mainConceptFunctionPV.FarmGroupLinkedRightsId != null)
                        {
                            if (mainConceptFunctionPV.FarmGroupLinkedRightsId > 0)
                            {
                                farmGroupFuncPV = (FunctionPV)functionManagerServer.GetFunction(Convert.ToString(mainConceptFunctionPV.FarmGroupLinkedRightsId, CultureInfo.InvariantCulture));
                            }
                            farmGroupFuncPV = farmGroupFuncPV ?? new FunctionPV { RightType = RightType.None };
                            // This combines the two functions as under "19" Modification, but
                            // reports the farm label and the FarmGroup kind for both Modification
                            // and Consultation.
                            if ((farmGroupFuncPV.RightType == RightType.None) || (mainConceptFunctionPV.RightType == RightType.None))
                            {
                                finalFarmGroupRightType = RightType.None;
                                finalFarmGroupHeaderLabel = String.Empty;
                                finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                            }
                            else
                            {
                                if (farmGroupFuncPV.RightType == RightType.Modification && farmGroupFuncPV.AddFromReferential != 1 && farmGroupFuncPV.Modification != 1 && mainConceptFunctionPV.RightType == RightType.Modification && mainConceptFunctionPV.AddFromReferential != 1 && mainConceptFunctionPV.Modification != 1)
                                {
                                    finalFarmGroupRightType = RightType.Modification;
                                    finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                                }
                                else
                                {
                                    finalFarmGroupRightType = RightType.Consultation;
                                    finalFarmGroupHeaderLabel = initialFarmGroupDisplayLabel;
                                    finalFarmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
                                }
                            }
                        }
                        else if (mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Domain || mainConceptFunctionPV.FarmGroupLinkedRightsId > 0 || mainConceptFunctionPV.RightLinkLevel == RightLinkLevel.Farm)
                        {
                            // Domain with null linked ids, a positive farm-group id at any other
                            // level, or a Farm link all give None. Example: Farm with "19" None
                            // and "127" Consultation returns None, an empty label and the None
                            // kind, while under "19" Modification the same Farm link gives
                            // Modification.
                            finalFarmGroupRightType = RightType.None;
                            finalFarmGroupHeaderLabel = String.Empty;
                            finalFarmGroupResourceKind = FarmGroupResourceKind.None;
                        }
                    }
                }
            }
            // The three chosen values are copied onto the freshly created result object.
            farmGroupDisplayInfo.FarmGroupRightType = finalFarmGroupRightType;
            farmGroupDisplayInfo.FarmGroupHeaderLabel = finalFarmGroupHeaderLabel;
            farmGroupDisplayInfo.FarmGroupResourceKind = finalFarmGroupResourceKind;
            return farmGroupDisplayInfo;
        }
        public static string GetSolutionCountryCode()
        {
            // Upper-casing with the invariant culture keeps the returned code independent of the
            // current thread culture.
            return Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence.Country.ToUpperInvariant();
        }
        /// <summary>
        /// Reads the "CountrySolution" function held in the manager. When it is absent, the
        /// function is loaded with a null first argument and the caller's business result, or a new
        /// one if none was given. A function still missing after the load throws
        /// InvalidOperationException.
        /// </summary>
        public static PV.Common.UnitSystemKind GetSolutionUnitSystemKind(this FunctionManager functionManagerServer, Lanlavik.Data.BusinessResult businessResult)
        {
            CountryInfoFunction countryFunction = functionManagerServer.GetFunction("CountrySolution") as CountryInfoFunction;
            if (countryFunction == null)
            {
                if(businessResult == null)
                {
                    businessResult = new Lanlavik.Data.BusinessResult();
                }
                countryFunction = ComputeRightDalService.LoadCountryInfoFunction(null, businessResult);
            }
            if(countryFunction == null)
            {
                throw new InvalidOperationException("CountrySolution function is not loaded.");
            }

            return countryFunction.UnitSystemKind;            
        }
        /// <summary>
        /// Follows the same cached-then-loaded pattern as GetSolutionUnitSystemKind and returns
        /// ManagedCountryId. It throws if neither source yields the function.
        /// </summary>
        public static int GetSolutionManagedCountryId(this Lanlavik.Rights.FunctionManager functionManagerServer, Lanlavik.Data.BusinessResult businessResult)
        {
            CountryInfoFunction countryFunction = functionManagerServer.GetFunction("CountrySolution") as CountryInfoFunction;
            if (countryFunction == null)
            {
                if (businessResult == null)
                {
                    businessResult = new Lanlavik.Data.BusinessResult();
                }
                countryFunction = ComputeRightDalService.LoadCountryInfoFunction(null, businessResult);
            }
            if (countryFunction == null)
            {
                throw new InvalidOperationException("CountrySolution function is not loaded.");
            }

            return countryFunction.ManagedCountryId;
        }        
        /// <summary>
        /// Unlike the two country helpers above, this one does not throw when the function stays
        /// missing; it returns String.Empty instead.
        /// </summary>
        public static string GetSolutionManagedCountryCurrencySymbol(this FunctionManager functionManagerServer, Lanlavik.Data.BusinessResult businessResult)
        {
            string currencySymbol = String.Empty;
            CountryInfoFunction countryFunction = functionManagerServer.GetFunction("CountrySolution") as CountryInfoFunction;
            if (countryFunction == null)
            {
                if (businessResult == null)
                {
                    businessResult = new Lanlavik.Data.BusinessResult();
                }
                countryFunction = ComputeRightDalService.LoadCountryInfoFunction(null, businessResult);
            }
            if (countryFunction != null)
            {
                currencySymbol = countryFunction.MainCurrency.CurrencySymbol;
            }
            return currencySymbol;
        }
        public static PV.Common.CustomerKind GetSolutionCustomerKind()
        {
            // Uses the licence installed in the current service context.
            return FunctionManagerServerHelper.GetSolutionCustomerKind(Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence);
        }
        /// <summary>
        /// Maps the licence client kind as follows. Provider gives Cooperative without a
        /// ProviderLicence and Gecoop with one. Direct gives Lanlavik, Network gives Gecoop and
        /// Subscriber gives Cooperative. Any other value throws, and GetFarmGroupDisplayInfo
        /// depends on the Cooperative result.
        /// </summary>
        public static PV.Common.CustomerKind GetSolutionCustomerKind(Lanlavik.Progiciel.Data.Licence.InstalledLicence licence)
        {
            switch (licence.ClientKind)
            {
                case Progiciel.Data.Licence.ClientKind.Provider:
                    if (licence.ProviderLicence == null)
                    {
                        return PV.Common.CustomerKind.Cooperative;
                    }
                    else
                    {
                        return PV.Common.CustomerKind.Gecoop;
                    }
                case Progiciel.Data.Licence.ClientKind.Direct:
                    return PV.Common.CustomerKind.Lanlavik;
                case Progiciel.Data.Licence.ClientKind.Network:
                    return PV.Common.CustomerKind.Gecoop;
                case Progiciel.Data.Licence.ClientKind.Subscriber:
                    return PV.Common.CustomerKind.Cooperative;
                default:
                    throw new InvalidOperationException("The client kind of the licence is not managed.");
            }
        }
        /// <summary>
        /// Each call creates a new ComputeRightDalService and passes mainLicenceModules with a null
        /// middle argument. It does not use any function manager cache.
        /// </summary>
        public static PV.Common.CommercialModuleKinds GetSolutionCommercialModuleKinds(bool mainLicenceModules, Lanlavik.Data.BusinessResult businessResult)
        {
            ComputeRightDalService computeRightDalService = new ComputeRightDalService();
            AuthorizedCommercialModulesFunction authorizedModuleFunction = computeRightDalService.LoadAuthorizedModuleFunction(mainLicenceModules, null, businessResult);
            return authorizedModuleFunction.Modules;
        }
        /// <summary>
        /// A true mainLicenceActivities selects the provider licence's activities only when a
        /// ProviderLicence exists; otherwise the installed licence's own activities are used. A
        /// null or empty collection throws, so callers never receive an empty collection.
        /// </summary>
        public static Lanlavik.Progiciel.Data.Licence.ActivityCollection GetSolutionActivityKinds(bool mainLicenceActivities)
        {
            Lanlavik.Progiciel.Data.Licence.ActivityCollection result;
            Lanlavik.Progiciel.Data.Licence.InstalledLicence licence = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence;
            if (mainLicenceActivities && licence.ProviderLicence != null)
            {
                result = licence.ProviderLicence.Activities;
            }
            else
            {
                result = licence.Activities;
            }
            if (result == null || result.Count == 0)
            {
                throw new InvalidOperationException("The licence has no activity.");
            }
            return result;
        }
        /// <summary>
        /// Joins the codes as single-quoted, comma-separated values. Example: codes A and B give
        /// "'A','B'". The string.Empty default is kept only if the collection enumerates nothing
        /// after passing the count check above.
        /// </summary>
        public static string GetSolutionActivityCodes(bool mainLicenceActivities)
        {
            string result = string.Empty;
            Lanlavik.Progiciel.Data.Licence.ActivityCollection activityCollection = GetSolutionActivityKinds(mainLicenceActivities);
            if (activityCollection.Any()) 
            {
                result = "'" + String.Join("','", activityCollection.Select(item => item.Code)) + "'";
            }
            return result;
        }        
        public static IEnumerable<string> GetListOfSolutionActivityCodes(bool mainLicenceActivities)
        {
            // The initial capacity of 5 is only a sizing hint. Codes are added in collection
            // order, and an empty licence throws through GetSolutionActivityKinds.
            List<string> listOfActivityCodes = new List<string>(5);
            Lanlavik.Progiciel.Data.Licence.ActivityCollection activityCollection = GetSolutionActivityKinds(mainLicenceActivities);
            for (int i = 0; i < activityCollection.Count; i++)
            {
                listOfActivityCodes.Add(activityCollection[i].Code);
            }
            return listOfActivityCodes;
        }
        public static PV.Common.UserKind GetUserKind(this FunctionManager functionManagerServer, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            // Forwards the manager, connection and business result unchanged to
            // ComputeRightDalService.GetUserKind.
            return ComputeRightDalService.GetUserKind(functionManagerServer, connect, businessResult);
        }
        public static PV.Common.ThirdUserKind GetUserThirdUserKind(this Lanlavik.Rights.FunctionManager functionManagerServer, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            // Reads the "UserInfos" function held in the manager. When it is absent, the function
            // is loaded with the given connection and a business result, new if the caller passed
            // null. A function still missing after the load throws InvalidOperationException.
            UserInfoFunction userInfoFunction = functionManagerServer.GetFunction("UserInfos") as UserInfoFunction;
            if (userInfoFunction == null)
            {
                if (businessResult == null)
                {
                    businessResult = new Lanlavik.Data.BusinessResult();
                }
                userInfoFunction = ComputeRightDalService.LoadUserInfoFunction(connect, businessResult);

            }
            if (userInfoFunction == null)
            {
                throw new InvalidOperationException("UserInfos function is not loaded.");
            }

            return userInfoFunction.ThirdUserKind;
        }
        /// <summary>
        /// Follows the same "UserInfos" fallback, but the load receives a null connection rather
        /// than one supplied by the caller.
        /// </summary>
        public static bool GetIsUserAdmin(this FunctionManager functionManagerServer, Lanlavik.Data.BusinessResult businessResult)
        {
            UserInfoFunction userInfoFunction = functionManagerServer.GetFunction("UserInfos") as UserInfoFunction;
            if (userInfoFunction == null)
            {
                if (businessResult == null)
                {
                    businessResult = new Lanlavik.Data.BusinessResult();
                }
                userInfoFunction = ComputeRightDalService.LoadUserInfoFunction(null, businessResult);
            }
            return userInfoFunction.IsUserAdmin;
        }
        /// <summary>
        /// Has no load fallback: "AvailableTasksPVFunction" must already be in the manager, and the
        /// lookup result goes to ParameterHelper.CheckNullParameter before its id set is searched
        /// for taskPVId.
        /// </summary>
        public static bool GetTaskPVAvailability(this FunctionManager functionManagerServer, Guid taskPVId)
        {
            AvailableTasksPVFunctionPV availableTasksPVFunctionPV = functionManagerServer.GetFunction("AvailableTasksPVFunction") as AvailableTasksPVFunctionPV;
            PV.Common.ParameterHelper.CheckNullParameter(availableTasksPVFunctionPV, "availableTasksPVFunction");
            return availableTasksPVFunctionPV.AvailableTasksPVIds.Contains(taskPVId);
        }
        /// <summary>
        /// Builds a new manager by adding each function in enumeration order. A null sequence
        /// throws when the foreach starts.
        /// </summary>
        public static FunctionManager CreateFunctionManager(IEnumerable<FunctionPV> functions)
        {
            FunctionManager functionManager = new FunctionManager();
            foreach (FunctionPV function in functions)
            {
                functionManager.AddFunction(function);
            }
            return functionManager;
        }
    }
}
