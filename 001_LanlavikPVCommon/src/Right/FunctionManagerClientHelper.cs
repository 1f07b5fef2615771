/*
 * Extension and static helpers that read rights, licence and user data on the client. Most methods
 * look up a function by id in the client FunctionManager and read its right type, flags or
 * payload; the others read the installed licence through ClientContext.Current.
 * ComputeFunctionsWithSettingMode sends the loaded functions listed by NeededFunctionsWorkaround
 * to ComputedFunctionHelper and writes the computed right types back into the same manager, so the
 * right-type queries here reflect the setting mode only after it has run. GetFarmGroupDisplayInfo
 * combines the solution's customer kind with several functions to choose the right, resource kind
 * and header label for farm-group display. The "CountrySolution" and "UserInfos" getters throw
 * InvalidOperationException when that function is missing, while the BusinessResult variants
 * report the same case as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using FunctionManager = Lanlavik.Windows.Rights.FunctionManager; // the client one: Lanlavik.Rights.FunctionManager is the server's
using ActivityCollection = Lanlavik.Progiciel.Data.Licence.ActivityCollection;

namespace Lanlavik.PV.Common.Right
{
	/// <summary>
	/// Holds no state of its own: every call reads either the manager passed in or the licence in
	/// ClientContext.Current, so results change as soon as either of those changes.
	/// </summary>
	public static class FunctionManagerClientHelper
	{

		/// <summary>
		/// Yields the fixed list of function ids that ComputeFunctionsWithSettingMode recomputes,
		/// in this order; an id added here is recomputed only if the manager already contains it.
		/// </summary>
		public static IEnumerable<string> NeededFunctionsWorkaround()
		{
			yield return "118";
			yield return "99";
			yield return "162";
			yield return "28";
			yield return "119";
			yield return "CountrySolution";
			yield return "UserInfos";
			yield return "AvailableTasksPVFunction";
			yield return "114";
			yield return "184";
			yield return "127";
			yield return "19";
			yield return "260";
			yield return "212";
			yield return "319";
			yield return "6";
			yield return "323";
			yield return "320";
		}

		public static void ComputeFunctionsWithSettingMode(this FunctionManager functionManager,
			Lanlavik.PV.Common.Settings.PVContextLevel levelToLoad, BusinessResult businessResult)
		{
			// Ids the manager does not contain are dropped before the lookup, and Cast<FunctionPV>
			// throws InvalidCastException if any function it finds is not a FunctionPV; the
			// caller's businessResult is not passed to the computation.
			List<FunctionPV> lstComputedRightsFunctions = ComputedFunctionHelper.ComputeFunctionsWithSettingMode(NeededFunctionsWorkaround().Where(id => functionManager.ContainFunction(id)).Select(id => functionManager.GetFunction(id)).Cast<FunctionPV>().ToList(),
				GetSolutionCustomerKind(),
				levelToLoad,
				ServiceProvider.Instance.CurrentConfigurationType);

			// The merge is skipped when the caller's businessResult already carries violations, or
			// when the computation returns null or an empty list, so the manager then keeps its
			// previous right types.
			if (!businessResult.HasViolations() && lstComputedRightsFunctions != null && lstComputedRightsFunctions.Count > 0)
			{
				//'pour éviter l'écrasement des fonctions déjà chargées dans le FunctionManager
				foreach (var computedRightsFunction in lstComputedRightsFunctions)
				{
					if (functionManager.GetFunction(computedRightsFunction.Id) != null)
					{
						// Only RightType is copied onto the existing instance; every other
						// property of the computed function is discarded.
						functionManager.GetFunction(computedRightsFunction.Id).RightType = computedRightsFunction.RightType;
					}
					else
					{
						functionManager.AddFunction(computedRightsFunction);
					}
				}
			}
		}

		public static bool IsRightTypeNone(this FunctionManager functionManagerClient, string functionId)
		{
			// A missing id or a function that is not a FunctionPV counts as having no right, so
			// this returns true, while the other IsRightType checks below return false in that
			// case.
			FunctionPV functionPV = functionManagerClient.GetFunction(functionId) as FunctionPV;
			return functionPV == null || FunctionManagerHelper.IsRightTypeNone(functionPV);
		}

		public static bool IsRightTypeConsultation(this FunctionManager functionManagerClient, string functionId)
		{
			FunctionPV functionPV = functionManagerClient.GetFunction(functionId) as FunctionPV;
			return functionPV != null && FunctionManagerHelper.IsRightTypeConsultation(functionPV);
		}

		public static bool IsRightTypeModification(this FunctionManager functionManagerClient, string functionId)
		{
			FunctionPV functionPV = functionManagerClient.GetFunction(functionId) as FunctionPV;
			return functionPV != null && FunctionManagerHelper.IsRightTypeModification(functionPV);
		}

		public static bool IsRightTypeAddFromReferential(this FunctionManager functionManagerClient, string functionId)
		{
			FunctionPV functionPV = functionManagerClient.GetFunction(functionId) as FunctionPV;
			return functionPV != null && FunctionManagerHelper.IsRightTypeAddFromReferential(functionPV);
		}

		public static bool IsRightTypeCreation(this FunctionManager functionManagerClient, string functionId)
		{
			FunctionPV functionPV = functionManagerClient.GetFunction(functionId) as FunctionPV;
			return functionPV != null && FunctionManagerHelper.IsRightTypeCreation(functionPV);
		}

		public static RightType GetReverseFunctionRightType(this FunctionManager functionManagerClient, string functionId)
		{
			// Stays None unless the function exists and its RightKind has the Reversal flag set;
			// any right type other than the three handled below also leaves None.
			RightType reverseRightType = RightType.None;
			FunctionPV functionPV = functionManagerClient.GetFunction(functionId) as FunctionPV;

			if (functionPV != null && (functionPV.RightKind & RightKind.Reversal) == RightKind.Reversal)
			{
				// Swaps between consultation and no access, and lowers modification to
				// consultation; for example, a reversible function with RightType.Modification
				// gives RightType.Consultation.
				switch (functionPV.RightType)
				{
					case RightType.None: reverseRightType = RightType.Consultation; break;
					case RightType.Consultation: reverseRightType = RightType.None; break;
					case RightType.Modification: reverseRightType = RightType.Consultation; break;
				}
			}

			return reverseRightType;
		}

		public static FarmGroupDisplayInfo GetFarmGroupDisplayInfo(this IFunctionManager functionManagerClient, string mainConceptFunctionId)
		{
			// Defaults apply whenever no branch below matches: no right, the FarmGroup resource
			// kind and the farm header label.
			FarmGroupDisplayInfo farmGroupDisplayInfo = new FarmGroupDisplayInfo();
			RightType farmGroupRightType = RightType.None;

			//functions' search
			FunctionPV mainConceptFunction = functionManagerClient.GetFunction(mainConceptFunctionId) as FunctionPV;

			// A missing function is replaced by an empty FunctionPV with RightType.None, so the
			// evaluation below can compare right types without null checks; the same pattern is
			// used for every function fetched here.
			if (mainConceptFunction == null)
			{
				mainConceptFunction = new FunctionPV();
				mainConceptFunction.RightType = RightType.None;
			}

			// Ids "19" and "127" are read as functionModuleFarm and functionModuleFarmGroup;
			// together with the customer kind, their right types choose the branch.
			FunctionPV functionModuleFarm = functionManagerClient.GetFunction("19") as FunctionPV;
			if (functionModuleFarm == null)
			{
				functionModuleFarm = new FunctionPV();
				functionModuleFarm.RightType = RightType.None;
			}

			FunctionPV functionModuleFarmGroup = functionManagerClient.GetFunction("127") as FunctionPV;
			if (functionModuleFarmGroup == null)
			{
				functionModuleFarmGroup = new FunctionPV();
				functionModuleFarmGroup.RightType = RightType.None;
			}

			FunctionPV domainFunction = null; //si liaison au niveau du domaine des droits
			FunctionPV farmGroupFunction = null; //si liaison au niveau du groupe de fermes
			FarmGroupResourceKind farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
			string headerLabel = ApplicationResources.Instance.GetString("Core.Third.Farm.Message.FarmLabel");
			string farmGroupLabel = ApplicationResources.Instance.GetString("Core.Third.Farm.Message.FarmGroupLabel");
			// headerLabelTmp is the label actually returned; branches switch it between
			// headerLabel and farmGroupLabel.
			string headerLabelTmp = headerLabel;

			//module FARM, functions evaluation
			if (GetSolutionCustomerKind() == CustomerKind.Individual)
			{
				// For this customer kind the header stays the farm label, and nothing changes
				// unless functionModuleFarm is in consultation; a Company-level main function then
				// gives consultation on farm groups, and any other level gives no right at Company
				// level.
				if (functionModuleFarm.RightType == RightType.Consultation)
				{
					if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Company)
					{
						farmGroupRightType = RightType.Consultation;
						farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
					}
					else
					{
						farmGroupRightType = RightType.None;
						farmGroupResourceKind = FarmGroupResourceKind.Company;
					}
				}
			}
			else //module FARM, functions evaluation
			{
				//'cas où module FARM accessible :
				if (functionModuleFarm.RightType == RightType.Consultation)
				{
					// With functionModuleFarm in consultation, the header becomes farmGroupLabel,
					// and exactly one of the two blocks below runs, depending on whether
					// functionModuleFarmGroup is in consultation.
					headerLabelTmp = farmGroupLabel;
					if (functionModuleFarmGroup.RightType == RightType.Consultation)
					{
						//'2° possibilité -> liaison au niveau domaine des droits
						if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunction.DomainLinkedRightsId != null)
						{
							// Consultation is granted only when neither AddFromReferential nor
							// Modification equals 1; a Consultation right with either flag at 1
							// matches none of the three cases, so the defaults stay.
							if (mainConceptFunction.RightType == RightType.Consultation && mainConceptFunction.AddFromReferential != 1 && mainConceptFunction.Modification != 1)
							{
								farmGroupRightType = RightType.Consultation;
								farmGroupResourceKind = FarmGroupResourceKind.Farm;
							}
							else if ((mainConceptFunction.AddFromReferential == 1 && mainConceptFunction.RightType == RightType.Modification) || mainConceptFunction.RightType == RightType.Modification)
							{
								farmGroupRightType = RightType.Modification;
								farmGroupResourceKind = FarmGroupResourceKind.Farm;
							}
							else if (mainConceptFunction.RightType == RightType.None)
							{
								farmGroupRightType = RightType.None;
								farmGroupResourceKind = FarmGroupResourceKind.Company;
							}
						}
						//'3° possibilité liaison au niveau direct de l'ensemble de fermes
						else if (mainConceptFunction.RightLinkLevel == RightLinkLevel.FarmGroup && mainConceptFunction.FarmGroupLinkedRightsId != null)
						{
							// Only a positive linked id is looked up; a zero or negative id leaves
							// the placeholder with RightType.None, which ends in no right at
							// Company level.
							if (mainConceptFunction.FarmGroupLinkedRightsId != null && mainConceptFunction.FarmGroupLinkedRightsId > 0)
							{
								// The direct cast throws InvalidCastException if the linked id
								// resolves to a function that is not a FunctionPV.
								farmGroupFunction = (FunctionPV)functionManagerClient.GetFunction(
									Convert.ToString(
										mainConceptFunction.FarmGroupLinkedRightsId,
										System.Globalization.CultureInfo.InvariantCulture
									)
								);
							}

							if (farmGroupFunction == null)
							{
								farmGroupFunction = new FunctionPV();
								farmGroupFunction.RightType = RightType.None;
							}

							// Here the linked farm-group function alone decides the right; the
							// main function's own right type is not consulted.
							if (farmGroupFunction.RightType == RightType.Consultation && farmGroupFunction.AddFromReferential != 1 && farmGroupFunction.Modification != 1)
							{
								farmGroupRightType = RightType.Consultation;
								farmGroupResourceKind = FarmGroupResourceKind.Farm;
							}
							else if ((farmGroupFunction.AddFromReferential == 1 && farmGroupFunction.RightType == RightType.Modification) || farmGroupFunction.RightType == RightType.Modification)
							{
								farmGroupRightType = RightType.Modification;
								farmGroupResourceKind = FarmGroupResourceKind.Farm;
							}
							else if (farmGroupFunction.RightType == RightType.None)
							{
								farmGroupRightType = RightType.None;
								farmGroupResourceKind = FarmGroupResourceKind.Company;
							}
						}
						//'4è possibilité liaison au niveau entreprise
						else if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Company)
						{
							farmGroupRightType = RightType.Consultation;
							// The Company level resets the header to the farm label, undoing the
							// farmGroupLabel set on entering this branch.
							headerLabelTmp = headerLabel;
							farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
						}
						else
						{
							// A Domain level reaching this point has a null DomainLinkedRightsId,
							// because the non-null case was handled above; it still selects the
							// Farm resource kind, as does a positive FarmGroupLinkedRightsId at
							// any other level.
							farmGroupRightType = RightType.Consultation;
							if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Domain || (mainConceptFunction.FarmGroupLinkedRightsId != null && mainConceptFunction.FarmGroupLinkedRightsId > 0))
								farmGroupResourceKind = FarmGroupResourceKind.Farm;
						}
					}
					//'cas où module FARMGROUP non accessible
					if (functionModuleFarmGroup.RightType != RightType.Consultation)
					{
						//'attribution du premier cas au DomainLinkedRights != None concernant module FARM
						if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunction.DomainLinkedRightsId != null)
						{
							if (mainConceptFunction.DomainLinkedRightsId > 0)
							{
								domainFunction = (FunctionPV)functionManagerClient.GetFunction(
									Convert.ToString(
										mainConceptFunction.DomainLinkedRightsId,
										System.Globalization.CultureInfo.InvariantCulture
									)
								);
							}

							if (domainFunction == null)
							{
								domainFunction = new FunctionPV();
								domainFunction.RightType = RightType.None;
							}

							// Both the main function and its domain-linked function must carry a
							// right; a missing or zero-id domain function is the None placeholder,
							// which forces the else branch.
							if (mainConceptFunction.RightType != RightType.None && domainFunction.RightType != RightType.None)
							{
								// Consultation requires both functions in consultation with
								// Modification exactly 0; for example, main Consultation/0 with
								// domain Modification gives Modification on the Farm kind.
								if (mainConceptFunction.RightType == RightType.Consultation && mainConceptFunction.Modification == 0 && domainFunction.RightType == RightType.Consultation && domainFunction.Modification == 0)
								{
									farmGroupRightType = RightType.Consultation;
									farmGroupResourceKind = FarmGroupResourceKind.Farm;
								}
								else
								{
									farmGroupRightType = RightType.Modification;
									farmGroupResourceKind = FarmGroupResourceKind.Farm;
								}
							}
							else
							{
								farmGroupRightType = RightType.None;
								// When the main function is in consultation but the domain
								// function has no right, the kind is still Farm; otherwise it is
								// Company.
								if (mainConceptFunction.RightType == RightType.Consultation)
									farmGroupResourceKind = FarmGroupResourceKind.Farm;
								else
									farmGroupResourceKind = FarmGroupResourceKind.Company;
							}
						}
						//'3° possibilité liaison au niveau direct de l'ensemble de fermes
						else if (mainConceptFunction.RightLinkLevel == RightLinkLevel.FarmGroup && mainConceptFunction.FarmGroupLinkedRightsId != null)
						{
							if (mainConceptFunction.FarmGroupLinkedRightsId > 0)
							{
								farmGroupFunction = (FunctionPV)functionManagerClient.GetFunction(
									Convert.ToString(
										mainConceptFunction.FarmGroupLinkedRightsId,
										System.Globalization.CultureInfo.InvariantCulture
									)
								);
							}

							if (farmGroupFunction == null)
							{
								farmGroupFunction = new FunctionPV();
								farmGroupFunction.RightType = RightType.None;
							}

							// Unlike the branch where functionModuleFarmGroup is in consultation,
							// the linked farm-group function and the main function must both have
							// a right here, and both must be plain consultations to stay at
							// Consultation.
							if (farmGroupFunction.RightType != RightType.None && mainConceptFunction.RightType != RightType.None)
							{
								if (farmGroupFunction.RightType == RightType.Consultation && farmGroupFunction.AddFromReferential != 1 && farmGroupFunction.Modification != 1 &&
									mainConceptFunction.RightType == RightType.Consultation && mainConceptFunction.AddFromReferential != 1 && mainConceptFunction.Modification != 1)
								{
									farmGroupRightType = RightType.Consultation;
									farmGroupResourceKind = FarmGroupResourceKind.Farm;
								}
								else
								{
									farmGroupRightType = RightType.Modification;
									farmGroupResourceKind = FarmGroupResourceKind.Farm;
								}
							}
							else
							{
								farmGroupRightType = RightType.None;
								farmGroupResourceKind = FarmGroupResourceKind.Company;
							}
						}
						else if ((mainConceptFunction.RightLinkLevel == RightLinkLevel.Domain && (mainConceptFunction.CompanyLinkedRightsId == null || mainConceptFunction.CompanyLinkedRightsId > 0)) ||
						   (mainConceptFunction.RightLinkLevel == RightLinkLevel.Ctk && mainConceptFunction.FarmGroupLinkedRightsId != null && mainConceptFunction.FarmGroupLinkedRightsId > 0))
						{
							farmGroupRightType = RightType.None;
							farmGroupResourceKind = FarmGroupResourceKind.Company;
						}
						else if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Company)
						{
							farmGroupRightType = RightType.Consultation;
							headerLabelTmp = headerLabel;
							farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
						}
					}
				}
				//'cas où module FARM non accessible
				else if (functionModuleFarm.RightType == RightType.None)
				{
					// The sub-cases mirror those used when functionModuleFarm is in consultation,
					// but they mostly yield the FarmGroup resource kind instead of Farm, and the
					// header keeps the farm label.
					if (functionModuleFarmGroup.RightType == RightType.Consultation)
					{
						//'2° possibilité -> liaison au niveau domaine des droits
						if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunction.DomainLinkedRightsId != null)
						{
							if (mainConceptFunction.RightType == RightType.Consultation && mainConceptFunction.AddFromReferential != 1 && mainConceptFunction.Modification != 1)
							{
								farmGroupRightType = RightType.Consultation;
								farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
							}
							else if ((mainConceptFunction.AddFromReferential == 1 && mainConceptFunction.RightType == RightType.Modification) || mainConceptFunction.RightType == RightType.Modification)
							{
								farmGroupRightType = RightType.Modification;
								farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
							}
							else if (mainConceptFunction.RightType == RightType.None)
							{
								farmGroupRightType = RightType.None;
								farmGroupResourceKind = FarmGroupResourceKind.Company;
							}
						}
						//'3° possibilité liaison au niveau direct de l'ensemble de fermes
						else if (mainConceptFunction.RightLinkLevel == RightLinkLevel.FarmGroup && mainConceptFunction.FarmGroupLinkedRightsId != null)
						{
							if (mainConceptFunction.FarmGroupLinkedRightsId != null && mainConceptFunction.FarmGroupLinkedRightsId > 0)
							{
								// This lookup goes through FunctionManager.Instance, whereas the
								// other linked-function lookups use functionManagerClient.
								farmGroupFunction = (FunctionPV)FunctionManager.Instance.GetFunction(
									Convert.ToString(
										mainConceptFunction.FarmGroupLinkedRightsId,
										System.Globalization.CultureInfo.InvariantCulture
									)
								);
							}

							if (farmGroupFunction == null)
							{
								farmGroupFunction = new FunctionPV();
								farmGroupFunction.RightType = RightType.None;
							}

							if (farmGroupFunction.RightType == RightType.Consultation && farmGroupFunction.AddFromReferential != 1 && farmGroupFunction.Modification != 1)
							{
								farmGroupRightType = RightType.Consultation;
								farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
							}
							else if ((farmGroupFunction.AddFromReferential == 1 && farmGroupFunction.RightType == RightType.Modification) || farmGroupFunction.RightType == RightType.Modification)
							{
								// This is the only case in this branch that switches the header to
								// farmGroupLabel, and it uses the Farm kind, whereas the other
								// rights in this branch use FarmGroup.
								farmGroupRightType = RightType.Modification;
								headerLabelTmp = farmGroupLabel;
								farmGroupResourceKind = FarmGroupResourceKind.Farm;
							}
							else if (farmGroupFunction.RightType == RightType.None)
							{
								farmGroupRightType = RightType.None;
								farmGroupResourceKind = FarmGroupResourceKind.Company;
							}
						}
						else
						{
							farmGroupRightType = RightType.Consultation;
							farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
						}
					}
					//'cas où module FARMGROUP non accessible ou consultation
					else if (functionModuleFarmGroup.RightType != RightType.Consultation)
					{
						//'attribution du premier cas au DomainLinkedRights != None concernant module FARM
						if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Domain && mainConceptFunction.DomainLinkedRightsId != null)
						{
							if (mainConceptFunction.DomainLinkedRightsId > 0)
							{
								domainFunction = (FunctionPV)functionManagerClient.GetFunction(
									Convert.ToString(
										mainConceptFunction.DomainLinkedRightsId,
										System.Globalization.CultureInfo.InvariantCulture
									)
								);
							}

							if (domainFunction == null)
							{
								domainFunction = new FunctionPV();
								domainFunction.RightType = RightType.None;
							}

							if (mainConceptFunction.RightType != RightType.None && domainFunction.RightType != RightType.None)
							{
								// Same rule as in the consultation branch of functionModuleFarm,
								// but the right applies to the FarmGroup kind; a missing right on
								// either function gives Company, even when the main function is in
								// consultation.
								if (mainConceptFunction.RightType == RightType.Consultation && mainConceptFunction.Modification == 0 && domainFunction.RightType == RightType.Consultation && domainFunction.Modification == 0)
								{
									farmGroupRightType = RightType.Consultation;
									farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
								}
								else
								{
									farmGroupRightType = RightType.Modification;
									farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
								}
							}
							else
							{
								farmGroupRightType = RightType.None;
								farmGroupResourceKind = FarmGroupResourceKind.Company;
							}
						}
						//'3° possibilité liaison au niveau direct de l'ensemble de fermes
						else if (mainConceptFunction.RightLinkLevel == RightLinkLevel.FarmGroup && mainConceptFunction.FarmGroupLinkedRightsId != null)
						{
							if (mainConceptFunction.FarmGroupLinkedRightsId > 0)
							{
								farmGroupFunction = (FunctionPV)functionManagerClient.GetFunction(
									Convert.ToString(
										mainConceptFunction.FarmGroupLinkedRightsId,
										System.Globalization.CultureInfo.InvariantCulture
									)
								);
							}

							if (farmGroupFunction == null)
							{
								farmGroupFunction = new FunctionPV();
								farmGroupFunction.RightType = RightType.None;
							}

							if (farmGroupFunction.RightType != RightType.None && mainConceptFunction.RightType != RightType.None)
							{
								if (farmGroupFunction.RightType == RightType.Consultation && farmGroupFunction.AddFromReferential != 1 && farmGroupFunction.Modification != 1 &&
									mainConceptFunction.RightType == RightType.Consultation && mainConceptFunction.AddFromReferential != 1 && mainConceptFunction.Modification != 1)
								{
									farmGroupRightType = RightType.Consultation;
									farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
								}
								else
								{
									farmGroupRightType = RightType.Modification;
									farmGroupResourceKind = FarmGroupResourceKind.FarmGroup;
								}
							}
							else
							{
								farmGroupRightType = RightType.None;
								farmGroupResourceKind = FarmGroupResourceKind.Company;
							}
						}
						else if (mainConceptFunction.RightLinkLevel == RightLinkLevel.Domain || mainConceptFunction.RightLinkLevel == RightLinkLevel.Company ||
						   (mainConceptFunction.FarmGroupLinkedRightsId != null && mainConceptFunction.FarmGroupLinkedRightsId > 0))
						{
							farmGroupRightType = RightType.None;
							farmGroupResourceKind = FarmGroupResourceKind.Company;
						}
					}
				}
			}

			// The three computed values are copied into a fresh FarmGroupDisplayInfo; callers get
			// no reference to the functions that were read.
			farmGroupDisplayInfo.FarmGroupRightType = farmGroupRightType;
			farmGroupDisplayInfo.FarmGroupHeaderLabel = headerLabelTmp;
			farmGroupDisplayInfo.FarmGroupResourceKind = farmGroupResourceKind;

			return farmGroupDisplayInfo;
		}

		public static bool HasRight(this FunctionManager functionManagerClient, string functionId, RightKind rightKind)
		{
			// A missing or non-FunctionPV function grants only RightKind.Access; for example,
			// asking RightKind.Access for an unloaded id returns true, but asking any other kind
			// returns false.
			FunctionPV functionPV = functionManagerClient.GetFunction(functionId) as FunctionPV;

			if (functionPV != null)
				return FunctionManagerHelper.HasRight(functionPV, rightKind);
			else if (rightKind == RightKind.Access)
				return true;

			return false;
		}

		/// <summary>
		/// Get the country code of the solution licence
		/// </summary>
		public static string GetSolutionCountryCode()
		{
			// Upper-cased with the invariant culture, so the result does not depend on the user's
			// locale.
			return ClientContext.Current.InstalledLicence.Country.ToUpperInvariant();
		}

		/// <summary>
		/// Get the country target of the solution licence
		/// </summary>
		public static TargetCountries GetSolutionTargetCountry()
		{
			return Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<TargetCountries>(GetSolutionCountryCode());
		}

		public static Int32 GetSolutionManagedCountryId(this FunctionManager functionManagerClient)
		{
			// The as-cast yields null both when the function is not loaded and when it has another
			// type, and both cases throw here.
			CountryInfoFunction countryInfoFunction = functionManagerClient.GetFunction("CountrySolution") as CountryInfoFunction;
			if (countryInfoFunction == null)
				throw new InvalidOperationException("CountrySolution function is not loaded.");
			return countryInfoFunction.ManagedCountryId;
		}

		public static UnitSystemKind GetSolutionUnitSystemKind(this FunctionManager functionManagerClient)
		{
			CountryInfoFunction countryInfoFunction = functionManagerClient.GetFunction("CountrySolution") as CountryInfoFunction;
			if (countryInfoFunction == null)
				throw new InvalidOperationException("CountrySolution function is not loaded.");
			return countryInfoFunction.UnitSystemKind;
		}

		public static Currency GetSolutionMainCurrencySymbol(this IFunctionManager functionManagerClient)
		{
			CountryInfoFunction countryInfoFunction = functionManagerClient.GetFunction("CountrySolution") as CountryInfoFunction;
			if (countryInfoFunction == null)
				throw new InvalidOperationException("CountrySolution function is not loaded.");
			return countryInfoFunction.MainCurrency;
		}

		/// <summary>
		/// Définit le type de client de l'instance ClientContext.Current
		/// (dépendant du type de licence installée)
		/// </summary>
		/// <exception cref="InvalidOperationException"></exception>
		public static CustomerKind GetSolutionCustomerKind()
		{
			// Without an installed licence this returns CustomerKind.None rather than throwing;
			// only an unmapped ClientKind throws.
			InstalledLicence installedLicence = ClientContext.Current.InstalledLicence;

			if (installedLicence == null)
				return CustomerKind.None;

			switch (installedLicence.ClientKind)
			{
				//'Standard
				case ClientKind.None:
					//'Entreprise par défaut du module
					if (installedLicence.ProviderLicence == null)
						return CustomerKind.Individual;
					else
						return CustomerKind.Organisme;
				//'Provider
				case ClientKind.Provider: return CustomerKind.Company;
				//'Organization
				case ClientKind.Organization: return CustomerKind.Organisme;
				// A licence of this client kind is treated like a standard licence without a
				// provider licence.
				case ClientKind.Lanlavik: return CustomerKind.Individual;

				default: throw new InvalidOperationException("The client kind of the licence is not managed.");
			}
		}

		public static CommercialModuleKinds GetSolutionCommercialModuleKinds(bool mainLicenceModules, BusinessResult businessResult)
		{
			// The service fills loadRightsFunctionResult through the out parameter; when the
			// caller passes null, the local businessResult simply takes that result and the caller
			// never sees it.
			BusinessResult loadRightsFunctionResult = null;
			AuthorizedCommercialModulesFunction authorizedModulesFunction = ServiceProviderHelper<IComputeRightService>.Instance.LoadAuthorizedModuleFunction(mainLicenceModules, out loadRightsFunctionResult);

			if (businessResult == null)
				businessResult = loadRightsFunctionResult;
			else
				businessResult.Merge(loadRightsFunctionResult);

			// Violations already present in the caller's result also lead to
			// CommercialModuleKinds.None, because the check runs on the merged result.
			return !businessResult.HasViolations() ? authorizedModulesFunction.Modules : CommercialModuleKinds.None;
		}

		/// <summary>
		/// Tests whether the solution has at least one of the requested modules, not all of them,
		/// and returns false when the merged result is not a success.
		/// </summary>
		public static bool SolutionContainsCommercialModules(CommercialModuleKinds commercialModuleKinds, bool searchInMainLicence, BusinessResult businessResult)
		{
			bool containsCommercialModules = false;

			CommercialModuleKinds commercialModulesOfSolution = GetSolutionCommercialModuleKinds(searchInMainLicence, businessResult);
			if (businessResult.IsSuccess)
			{
				// Only defined enum values are tried, skipping None; for example, asking for A|B
				// when the solution has B|C finds B and returns true.
				foreach (CommercialModuleKinds commercialModuleKind in Enum.GetValues(typeof(CommercialModuleKinds)))
				{
					if (commercialModuleKind == CommercialModuleKinds.None)
						continue;
					if ((commercialModuleKinds & commercialModuleKind) == commercialModuleKind
						&& (commercialModulesOfSolution & commercialModuleKind) == commercialModuleKind)
					{
						containsCommercialModules = true;
						break;
					}
				}
			}

			return containsCommercialModules;
		}

		public static bool SolutionContainsActivityKinds(ActivityKinds activityKinds)
		{
			// True when any licence activity's code, converted to ActivityKinds, shares a bit with
			// the requested kinds; an empty activity list gives false.
			return ClientContext.Current.InstalledLicence.Activities.Any(activity => (activity.Code.GetValueOfEnum<ActivityKinds>() & activityKinds) != 0);
		}

		public static ActivityCollection GetSolutionActivityKinds()
		{
			// Unlike SolutionContainsActivityKinds, this treats an empty or null activity list as
			// an error and throws InvalidOperationException.
			ActivityCollection activityCollection = ClientContext.Current.InstalledLicence.Activities;
			if (activityCollection == null || activityCollection.Count == 0)
				throw new InvalidOperationException("The licence has no activity.");

			return activityCollection;
		}

		/// <summary>
		/// Renvoie le code de toute les activites de la licence avec la syntaxe attendue
		/// dans les requetes 'IN' en SQL
		/// </summary>
		/// <returns></returns>
		public static string GetSolutionActivityCodes()
		{
			// Because GetSolutionActivityKinds throws on an empty list, the join always runs;
			// codes A and B give 'A','B'. The codes are placed between quotes as they are, with no
			// escaping.
			string codes = string.Empty;
			ActivityCollection codeActivites = GetSolutionActivityKinds();
			if (codeActivites.Any())
				codes = "'" + String.Join("','", codeActivites.Select(item => item.Code)) + "'";

			return codes;
		}

		public static ThirdUserKind GetUserThirdUserKind(this FunctionManager functionManagerClient)
		{
			// Throws InvalidOperationException when "UserInfos" is missing or is not a
			// UserInfoFunction; the two getters below behave the same way.
			UserInfoFunction userInfoFunction = functionManagerClient.GetFunction("UserInfos") as UserInfoFunction;
			if (userInfoFunction == null)
				throw new InvalidOperationException("UserInfos function is not loaded.");
			return userInfoFunction.ThirdUserKind;
		}

		public static MoralThirdKind GetUserAttachedMoralThirdKind(this FunctionManager functionManagerClient)
		{
			UserInfoFunction userInfoFunction = functionManagerClient.GetFunction("UserInfos") as UserInfoFunction;
			if (userInfoFunction == null)
				throw new InvalidOperationException("UserInfos function is not loaded.");
			return userInfoFunction.CurrentUserAttachedMoralThirdKind;
		}

		public static UserKind GetUserKind(this FunctionManager functionManagerClient)
		{
			UserInfoFunction userInfoFunction = functionManagerClient.GetFunction("UserInfos") as UserInfoFunction;
			if (userInfoFunction == null)
				throw new InvalidOperationException("UserInfos function is not loaded.");
			return userInfoFunction.UserKind;
		}

		/// <summary>
		/// Reports a missing "UserInfos" as a loading error in br and returns UserKind.None instead
		/// of throwing.
		/// </summary>
		public static UserKind GetUserKind(this FunctionManager functionManagerClient, out BusinessResult br)
		{
			br = new BusinessResult();
			UserInfoFunction userInfoFunction = functionManagerClient.GetFunction("UserInfos") as UserInfoFunction;
			if (userInfoFunction == null)
			{
				br.AddError(BusinessErrorKindsPV.EntityRef.LoadingError,
							"UserInfos function is not loaded");
				return UserKind.None;
			}
			return userInfoFunction.UserKind;
		}

		public static bool GetIsUserAdmin(this FunctionManager functionManagerClient)
		{
			return (functionManagerClient.GetFunction("UserInfos") as UserInfoFunction).IsUserAdmin;
		}

		/// <summary>
		/// Value starts as false and stays false when "UserInfos" is missing, so callers must check
		/// the result's errors to tell a non-admin from an unloaded function.
		/// </summary>
		public static BusinessResult<bool> IsUserAdmin(this FunctionManager functionManagerClient)
		{
			BusinessResult<bool> result = new BusinessResult<bool>
			{
				Value = false
			};

			UserInfoFunction userInfoFunction = functionManagerClient.GetFunction("UserInfos") as UserInfoFunction;
			if (userInfoFunction == null)
			{
				result.AddError(BusinessErrorKindsPV.EntityRef.LoadingError, "UserInfos function is not loaded");
			}
			else
			{
				result.Value = userInfoFunction.IsUserAdmin;
			}

			return result;
		}

		/// <summary>
		/// Controle la disponibilité d'une fonctionnalité eDonLocale en fonction 
		/// des modules de l'utilisateur.
		/// </summary>
		public static bool GetTaskPVAvailability(this FunctionManager functionManager, Guid taskPVId)
		{
			// The as-cast gives null when the function is missing or has another type, and that
			// null goes to ParameterHelper.CheckNullParameter before the membership test.
			var availableTasksPVFunction = functionManager.GetFunction("AvailableTasksPVFunction") as AvailableTasksPVFunctionPV;

			ParameterHelper.CheckNullParameter(availableTasksPVFunction, "availableTasksPVFunction");

			return availableTasksPVFunction.AvailableTasksPVIds.Contains(taskPVId);
		}

		/// <summary>
		/// Updates the given function in the application's function collection: the right type of an
		/// existing function with the same id is replaced, otherwise the function is added.
		/// </summary>
		/// <param name="functionManager">the function manager</param>
		/// <param name="function">the function to update in the function collection</param>
		public static void UpdateFunction(this FunctionManager functionManager, Function function)
		{
			// Same merge rule as ComputeFunctionsWithSettingMode: an existing instance keeps its
			// other properties, and only RightType is taken from the argument.
			if (functionManager.ContainFunction(function.Id))
			{
				functionManager.GetFunction(function.Id).RightType = function.RightType;
			}
			else
			{
				functionManager.AddFunction(function);
			}
		}

		public static bool IsExternalOrganisme(this FunctionManager functionManager)
		{
			// Because && short-circuits, the user kind, and with it the "UserInfos" function, is
			// read only for Organisme solutions; other solutions never throw here.
			if (GetSolutionCustomerKind() == CustomerKind.Organisme && GetUserKind(functionManager) == UserKind.External)
				return true;
			return false;
		}

		public static bool IsExternalOrganisme(this FunctionManager functionManager, out BusinessResult br)
		{
			br = new BusinessResult();
			// For an Organisme solution, a missing "UserInfos" leaves a loading error in br and
			// UserKind.None, so the method returns false.
			if (GetSolutionCustomerKind() == CustomerKind.Organisme)
			{
				BusinessResult brtmp;
				UserKind userKind = functionManager.GetUserKind(out brtmp);
				br.Merge(brtmp);
				return userKind == UserKind.External;
			}
			return false;
		}

		public static bool IsInternalOrganisme(this FunctionManager functionManager)
		{
			// Reads "UserInfos" only for Organisme solutions, and throws InvalidOperationException
			// if that function is not loaded.
			if (GetSolutionCustomerKind() == CustomerKind.Organisme && GetUserKind(functionManager) == UserKind.Internal)
				return true;
			return false;
		}

		public static bool IsOrganisme()
		{
			return GetSolutionCustomerKind() == CustomerKind.Organisme;
		}

		public static bool IsIndividual()
		{
			return GetSolutionCustomerKind() == CustomerKind.Individual;
		}
	}
}
