/*
 * Extension methods that answer access-right questions against a list of FunctionPV entries, each
 * found by its Id through GetFunction. Most list-level overloads first check whether any entry has
 * the Id "THIRDPARTY"; if so they return a fixed answer without looking up the requested function,
 * otherwise they delegate to the single-function overload, which treats a null function as having
 * no right. Right checks combine RightType with the Modification and AddFromReferential flags. The
 * solution and user helpers read typed entries stored under fixed Ids, and most of them throw
 * InvalidOperationException when the entry is absent or of another type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    public static class FunctionManagerHelper
    {
		/// <summary>
		/// A THIRDPARTY entry grants Write whatever functionId is; otherwise an Id missing from the
		/// list yields None through the single-function overload.
		/// </summary>
		public static RightType GetRightType(this List<FunctionPV> functions, string functionId)
		{
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return RightType.Write;

            return functions.GetFunction(functionId).GetRightType();
        }

        /// <summary>
        /// The checks run in order and the first match wins. Write with neither flag set gives
        /// Creation, Write with Modification 1 gives LogicalDeletion, and Read gives Consultation.
        /// Example: Write with AddFromReferential 1 and Modification 0 matches none of them and
        /// returns NoRight.
        /// </summary>
        public static RightKind GetRightKind(this FunctionPV function)
        {
            if (function.IsRightTypeCreation())
                return RightKind.Creation;

            if (function.IsRightTypeModification())
                return RightKind.LogicalDeletion;

            if (function.IsRightTypeConsultation())
                return RightKind.Consultation;

            return RightKind.NoRight;
        }

        public static RightType GetRightType(this FunctionPV function)
		{
            if (function != null)
				return function.RightType;

			return RightType.None;
        }

        public static bool IsRightTypeNone(this List<FunctionPV> functions, string functionId)
        {
            // With a THIRDPARTY entry the list is never treated as having no right.
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return false;

            return functions.GetFunction(functionId).IsRightTypeNone();
        }

        /// <summary>
        /// A null function counts as None, so an Id absent from the list makes the list overload
        /// return true.
        /// </summary>
        public static bool IsRightTypeNone(this FunctionPV function)
        {
            RightType rightType = RightType.None;
            if (function != null)
                rightType = function.RightType;

            return rightType == RightType.None;
        }

        public static bool IsRightTypeConsultation(this List<FunctionPV> functions, string functionId)
        {
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return false;

            return functions.GetFunction(functionId).IsRightTypeConsultation();
        }

        /// <summary>
        /// Consultation here means RightType Read only, whatever the flags; Write functions are
        /// counted for consultation in HasRight through the creation and modification checks
        /// instead.
        /// </summary>
        public static bool IsRightTypeConsultation(this FunctionPV function)
        {
            RightType rightType = RightType.None;
            if (function != null)
                rightType = function.RightType;

            return rightType == RightType.Read;
        }

        public static bool IsRightTypeModification(this List<FunctionPV> functions, string functionId)
        {
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return false;

            return functions.GetFunction(functionId).IsRightTypeModification();
        }

        /// <summary>
        /// Both conditions are required: Modification equal to 1 and RightType Write. A null
        /// function gives false.
        /// </summary>
        public static bool IsRightTypeModification(this FunctionPV function)
        {
            bool ret = false;
            if (function != null)
                ret = (function.Modification == 1 && function.RightType == RightType.Write);

            return ret;
        }

        public static bool IsRightTypeAddFromReferential(this List<FunctionPV> functions, string functionId)
        {
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return true;

            return functions.GetFunction(functionId).IsRightTypeAddFromReferential();
        }

        /// <summary>
        /// This pairs the flag with RightType Read, not Write, so a Write function with
        /// AddFromReferential 1 is neither add-from-referential nor Creation.
        /// </summary>
        public static bool IsRightTypeAddFromReferential(this FunctionPV function)
        {
            bool ret = false;
            if (function != null)
                ret = (function.AddFromReferential == 1 && function.RightType == RightType.Read);

            return ret;
        }

        public static bool IsRightTypeCreation(this List<FunctionPV> functions, string functionId)
        {
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return true;

            return functions.GetFunction(functionId).IsRightTypeCreation();
        }

        /// <summary>
        /// Creation is Write with neither AddFromReferential nor Modification equal to 1, which
        /// makes it exclusive of IsRightTypeModification and IsRightTypeAddFromReferential for the
        /// same function.
        /// </summary>
        public static bool IsRightTypeCreation(this FunctionPV function)
        {
            bool ret = false;
            if (function != null)
                if (function.RightType == RightType.Write)
                    if (function.AddFromReferential != 1)
                        if (function.Modification != 1)
                            ret = true;

            return ret;
        }

        /// <summary>
        /// Computes the right type to switch to. It starts at Write and changes only when the
        /// function exists and its RightKind flags include Consultation: Write then becomes None,
        /// while None or Read become Write. No THIRDPARTY check applies here.
        /// </summary>
        public static RightType GetReverseFunctionRightType(this List<FunctionPV> functions, string functionId)
        {
            RightType rightType = RightType.Write;
            FunctionPV function = functions.GetFunction(functionId);

            if (function != null)
                if ((function.RightKind & RightKind.Consultation) == RightKind.Consultation)
                    switch (function.RightType)
                    {
                        case RightType.None:
                            rightType = RightType.Write;
                            break;
                        case RightType.Read:
                            rightType = RightType.Write;
                            break;
                        case RightType.Write:
                            rightType = RightType.None;
                            break;
                    }

            return rightType;
        }

        public static bool HasRight(this List<FunctionPV> functions, string functionId, RightKind rightKind)
        {
            // With THIRDPARTY every kind is granted. Without it, a missing function satisfies only
            // a NoRight query.
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return true;

            FunctionPV function = functions.GetFunction(functionId);

            return function == null ? rightKind == RightKind.NoRight : function.HasRight(rightKind);
        }

        /// <summary>
        /// A null function, RightKind.All and any kind without a case all yield false.
        /// </summary>
        public static bool HasRight(this FunctionPV function, RightKind rightKind)
        {
            bool ret = false;
            if (function != null)
                switch (rightKind)
                {
                    case RightKind.All:
                        break;
                    case RightKind.NoRight:
                        ret = function.IsRightTypeNone();
                        break;
                    case RightKind.Consultation:
                        // When the function's RightKind flags contain AddFromReferential or
                        // Unknown, Consultation is satisfied by creation, add-from-referential or
                        // read; otherwise modification takes the place of add-from-referential.
                        // Example: Write with Modification 1 passes only the second branch.
                        if ((function.RightKind & RightKind.AddFromReferential) == RightKind.AddFromReferential || (function.RightKind & RightKind.Unknown) == RightKind.Unknown)
                            ret = function.IsRightTypeCreation() || function.IsRightTypeAddFromReferential() || function.IsRightTypeConsultation();
                        else
                            ret = function.IsRightTypeCreation() || function.IsRightTypeModification() || function.IsRightTypeConsultation();
                        break;
                    case RightKind.LogicalDeletion:
                        ret = function.IsRightTypeCreation() || function.IsRightTypeModification();
                        break;
                    case RightKind.AddFromReferential:
                        ret = function.IsRightTypeCreation() || function.IsRightTypeAddFromReferential();
                        break;
                    case RightKind.Creation:
                        ret = function.IsRightTypeCreation();
                        break;
                }

            return ret;
        }

		public static CountryInfoFunction GetSolution(this List<FunctionPV> functions)
		{
			// The as cast makes an entry of another type behave like a missing one, so both cases
			// raise InvalidOperationException.
			CountryInfoFunction countryInfoFunction = functions.GetFunction("CountrySolution") as CountryInfoFunction;
			if (countryInfoFunction == null)
				throw new InvalidOperationException("CountrySolution function is not loaded.");

			return countryInfoFunction;
		}

		public static UnitSystemKind GetSolutionUnitSystemKind(this List<FunctionPV> functions)
		{
            // Unlike GetSolution and GetSolutionManagedCountryId, a THIRDPARTY entry returns
            // Undefined here without needing the CountrySolution entry.
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return UnitSystemKind.Undefined;

            CountryInfoFunction countryInfoFunction = functions.GetFunction("CountrySolution") as CountryInfoFunction;
			if (countryInfoFunction == null)
				throw new InvalidOperationException("CountrySolution function is not loaded.");

			return countryInfoFunction.UnitSystemKind;
		}

		public static int GetSolutionManagedCountryId(this List<FunctionPV> functions)
		{
			CountryInfoFunction countryInfoFunction = functions.GetFunction("CountrySolution") as CountryInfoFunction;
			if (countryInfoFunction == null)
				throw new InvalidOperationException("CountrySolution function is not loaded.");

			return countryInfoFunction.ManagedCountryId;
		}

        public static ThirdUserKind GetUserThirdUserKind(this List<FunctionPV> functions)
        {
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return ThirdUserKind.Undefined;

            UserInfoFunction userInfoFunction = functions.GetFunction("UserInfos") as UserInfoFunction;
            if (userInfoFunction == null)
                throw new InvalidOperationException("UserInfos function is not loaded.");

            return userInfoFunction.ThirdUserKind;
        }

        public static MoralThirdKind GetUserAttachedMoralThirdKind(this List<FunctionPV> functions)
        {
            UserInfoFunction userInfoFunction = functions.GetFunction("UserInfos") as UserInfoFunction;
            if (userInfoFunction == null)
                throw new InvalidOperationException("UserInfos function is not loaded.");

            return userInfoFunction.CurrentUserAttachedMoralThirdKind;
        }

        public static UserKind GetUserKind(this List<FunctionPV> functions)
        {
            UserInfoFunction userInfoFunction = functions.GetFunction("UserInfos") as UserInfoFunction;
            if (userInfoFunction == null)
                throw new InvalidOperationException("UserInfos function is not loaded.");

            return userInfoFunction.UserKind;
        }

        public static bool GetIsUserAdmin(this List<FunctionPV> functions)
        {
            // THIRDPARTY makes the user an administrator; otherwise the flag is read from the
            // UserInfoFunction stored under UserInfos.
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return true;

            return (functions.GetFunction("UserInfos") as UserInfoFunction).IsUserAdmin;
        }

        public static bool GetTaskPVAvailability(this List<FunctionPV> functions, Guid taskPVId)
        {
            // THIRDPARTY makes every task unavailable; otherwise availability is whether taskPVId
            // is in AvailableTasksPVIds.
            if (functions.Any(item => item.Id == "THIRDPARTY"))
                return false;

            AvailableTasksPVFunctionPV availableTasksPVFunction = functions.GetFunction("AvailableTasksPVFunction") as AvailableTasksPVFunctionPV;
            ParameterHelper.CheckNullParameter(availableTasksPVFunction, "availableTasksPVFunction");

            return availableTasksPVFunction.AvailableTasksPVIds.Contains(taskPVId);
        }

        public static FunctionPV GetFunction(this List<FunctionPV> functions, string functionId)
        {
            // Returns the first entry whose Id equals functionId by ordinal, case-sensitive string
            // comparison, or null when none does; later duplicates are ignored.
            return functions.FirstOrDefault(function => function.Id == functionId);
        }

        public static FunctionPV CloneFunction(this List<FunctionPV> functions, string functionId)
        {
            FunctionPV function = functions.GetFunction(functionId);

            // An absent Id is replaced by a new FunctionPV with that Id and RightType None, so the
            // caller receives Clone's result either way; the new entry is not added to the list.
            if (function == null)
                function = new FunctionPV()
                {
                    Id = functionId,
                    RightType = RightType.None
                };

            return function.Clone();
        }
    }
}
