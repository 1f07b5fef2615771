/*
 * Derives computed rights from rights already resolved in parameter.Functions. Each method builds
 * one FunctionPV with a fixed Id and Label, looks up source rights by string Id through
 * FunctionManagerHelper, and returns the result. Most methods start at RightType.None and raise it
 * to FullAccess only when every listed source right passes its check, so their outcome is binary.
 * The two reversed rights take their level straight from GetReverseFunctionRightType.
 * CalculateFunctionCompanyMaster starts instead from a clone of right "16" and can only lower it.
 * Since every check reads parameter.Functions, that collection must hold the source rights before
 * any method here is called.
 */
using Lanlavik.PV.Common;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Classe statique permettant de calculer les droits à partir des fonctionnalités déjà calculée
    /// </summary>
    internal static partial class FunctionsFromComputedRightsCalculator
    {
        /// <summary>
        /// Grants FullAccess only when "99" and "215" both pass HasRight as UserNativeRight and
        /// "186" is not None; any failed check leaves the starting None. The &amp;&amp; chain runs
        /// left to right and stops at the first false, so later lookups are skipped once one fails.
        /// </summary>
        internal static FunctionPV CalculateFunction10287(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            // Every method in this file except CalculateFunctionCompanyMaster tags its result with
            // ComputeRightNative; that method keeps whatever kind its cloned object carries.
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10287";
            functionReturned.Label = "Droit sur la famille Substance active";
            // None is the starting level and the method only ever upgrades it, so the result is
            // either None or FullAccess, never an intermediate level.
            functionReturned.RightType = RightType.None;

            // Example: if "99" and "215" pass but "186" is None, the third test fails and 10287
            // stays None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(parameter.Functions, "215", RightKind.UserNativeRight)
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Requires "130" as UserNativeRight and a non-None "178"; like 10411 it tests "178" where
        /// several neighbouring edition families test "186".
        /// </summary>
        internal static FunctionPV CalculateFunction10288(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10288";
            functionReturned.Label = "Droit sur la famille d'édition Plan de fumure";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.UserNativeRight)
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Same shape as 10287 with "130" in place of "215": "99" and "130" as UserNativeRight,
        /// plus a non-None "186".
        /// </summary>
        internal static FunctionPV CalculateFunction10290(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10290";
            functionReturned.Label = "Droit sur la famille d'édition Comparaison de fertilisation";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.UserNativeRight)
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// The only test is "150" as UserNativeRight. 10445 and 10447 use this exact condition, so
        /// a change meant for all three must be made in each of them.
        /// </summary>
        internal static FunctionPV CalculateFunction10291(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10291";
            functionReturned.Label = "Droit sur la famille d'édition Bilan des achats";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "150", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// 10292 and 10566 share the same two-right condition ("99" and "35" as UserNativeRight),
        /// so for the same input they always return the same level.
        /// </summary>
        internal static FunctionPV CalculateFunction10292(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10292";
            functionReturned.Label = "Droit sur la famille d'édition Bilan des récoltes";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Condition identical to 10292; keep the two in step if either is changed.
        /// </summary>
        internal static FunctionPV CalculateFunction10566(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10566";
            functionReturned.Label = "Droit sur la famille d'édition Bilan des lots récoltés";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Needs "99" as UserNativeRight and a non-None "186"; it is 10287 without the "215"
        /// requirement.
        /// </summary>
        internal static FunctionPV CalculateFunction10311(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10311";
            functionReturned.Label = "Droit sur la famille d'édition Rendement moyen";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.UserNativeRight)
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Uses only IsRightTypeNone, not HasRight, so any level other than None on "138" and "186"
        /// is enough and no particular right kind is demanded.
        /// </summary>
        internal static FunctionPV CalculateFunction10330(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10330";
            functionReturned.Label = "Droit sur la famille d'édition Diagnostic PAC";
            functionReturned.RightType = RightType.None;

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "138")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// The OR admits a user holding either "39" or "65" as UserNativeRight. The nested if then
        /// still demands a non-None "186", giving (39 or 65) and not None(186).
        /// </summary>
        internal static FunctionPV CalculateFunction10365(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10365";
            functionReturned.Label = "Droit sur la famille d'édition Bilan matériel";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.UserNativeRight) ||
                FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.UserNativeRight))
            {
                // Example: "65" present, "39" absent, "186" None → the outer test passes, this one
                // fails, and the result stays None.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    functionReturned.RightType = RightType.FullAccess;
                }
            }

            return functionReturned;
        }

        /// <summary>
        /// Needs "68" as UserNativeRight and a non-None "186".
        /// </summary>
        internal static FunctionPV CalculateFunction10380(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10380";
            functionReturned.Label = "Droit sur la famille d'édition Bilan main-d'oeuvre";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.UserNativeRight)
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Three checks: "130" and "116" as UserNativeRight, plus a non-None "186"; failing any one
        /// leaves None.
        /// </summary>
        internal static FunctionPV CalculateFunction10405(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10405";
            functionReturned.Label = "Droit sur la famille d'édition Bilan fourrager";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(parameter.Functions, "116", RightKind.UserNativeRight)
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Needs "99" as UserNativeRight and a non-None "178", the same pairing as 10288 but with
        /// "99" in place of "130".
        /// </summary>
        internal static FunctionPV CalculateFunction10411(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10411";
            functionReturned.Label = "Droit sur la famille d'édition Fiche traçabilité";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.UserNativeRight)
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// The widest condition in the file: "116" as UserNativeRight and "120", "150" and "250"
        /// all not None. Example: the first three pass but "250" is None → None.
        /// </summary>
        internal static FunctionPV CalculateFunction10397(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10397";
            functionReturned.Label = "Droit sur la famille d'édition Déclaration de flux d'azote";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "116", RightKind.UserNativeRight)
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "120")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "150")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "250"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Only "250" must not be None. 10397 also requires this, so for the same input a user
        /// granted 10397 is always granted 10402 too.
        /// </summary>
        internal static FunctionPV CalculateFunction10402(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10402";
            functionReturned.Label = "Droit sur la famille d'édition Bordereau de livraison d'effluents";
            functionReturned.RightType = RightType.None;

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "250"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// The level here is whatever GetReverseFunctionRightType returns for "13"; this method
        /// adds no condition, so the result is not limited to None or FullAccess.
        /// </summary>
        internal static FunctionPV CalculateFunctionReversed13(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "C_Reversed_13";
            functionReturned.Label = "Droit inverse du droit 13 Lanlavik";
            functionReturned.RightType = FunctionManagerHelper.GetReverseFunctionRightType(parameter.Functions, "13");
            return functionReturned;
        }

        /// <summary>
        /// Starts from CloneFunction for "16", so RightType and RightKind come from that object and
        /// only Id and Label are replaced. The level is then forced to None in two cases; otherwise
        /// right "16"'s level passes through unchanged.
        /// </summary>
        internal static FunctionPV CalculateFunctionCompanyMaster(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = FunctionManagerHelper.CloneFunction(parameter.Functions, "16");
            functionReturned.Id  = "CompanyMaster";
            functionReturned.Label = "Droits d'affichage du maître de la saisie des sociétés";
            // The first case is "15" being None. The second needs both parts at once: a
            // ThirdUserKind.EndUser attached to any MoralThirdKind other than Farm keeps the
            // cloned level. When "15" is None, the user-kind lookups are not evaluated.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "15")
                || (FunctionManagerHelper.GetUserThirdUserKind(parameter.Functions) == ThirdUserKind.EndUser && FunctionManagerHelper.GetUserAttachedMoralThirdKind(parameter.Functions) == MoralThirdKind.Farm))
            {
                functionReturned.RightType = RightType.None;
            }
            return functionReturned;
        }

        /// <summary>
        /// Same construction as CalculateFunctionReversed13, applied to "114". 10435 and 10436 also
        /// read "114" directly, with IsRightTypeNone.
        /// </summary>
        internal static FunctionPV CalculateFunctionReversed114(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "C_Reversed_114";
            functionReturned.Label = "Droit inverse du droit 114";
            functionReturned.RightType = FunctionManagerHelper.GetReverseFunctionRightType(parameter.Functions, "114");
            return functionReturned;
        }

        /// <summary>
        /// The restriction applies only to France customers and to CoPilote customers whose
        /// UserKind is User. For them FullAccess needs "19" or "127" at exactly FullAccess, a
        /// stricter test than not-None. Every other case gets FullAccess with no right checked.
        /// </summary>
        internal static FunctionPV CalculateFunction10231(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10231";
            functionReturned.Label = "Fonctionalité calculée pour la visibilité du maitre dans la saisie des d'exploitations";
            functionReturned.RightType = RightType.None;

            if (parameter.CurrentCustomerKind == CustomerKind.France || (parameter.CurrentCustomerKind == CustomerKind.CoPilote && FunctionManagerHelper.GetUserKind(parameter.Functions) == UserKind.User))
            {
                // Example: a France customer with "19" at a level that is neither None nor
                // FullAccess and "127" None → neither equality holds and the result stays None.
                if (FunctionManagerHelper.GetRightType(parameter.Functions, "19") == RightType.FullAccess
                    || FunctionManagerHelper.GetRightType(parameter.Functions, "127") == RightType.FullAccess)
                {
                    functionReturned.RightType = RightType.FullAccess;
                }
            }
            else
            {
                // Reached by any other customer kind, or by a CoPilote customer whose UserKind is
                // not User; such a customer gets FullAccess whatever "19" and "127" hold.
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Works in two steps: a non-None "1" grants FullAccess, then, for CoPilote customers only,
        /// a None "139" takes it back. The revocation is nested, so when "1" is None the "139" test
        /// never runs.
        /// </summary>
        internal static FunctionPV CalculateFunction10242(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10242";
            functionReturned.Label = "Droit saisie d'utilisateurs pour les partenaires";
            functionReturned.RightType = RightType.None;

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "1"))
            {
                functionReturned.RightType = RightType.FullAccess;
                // Example: "1" granted and "139" None → None for a CoPilote customer, but
                // FullAccess for a France customer with the same rights.
                if (parameter.CurrentCustomerKind == CustomerKind.CoPilote && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "139"))
                {
                    functionReturned.RightType = RightType.None;
                }
            }

            return functionReturned;
        }

        /// <summary>
        /// No Label is assigned, unlike the numbered rights. Needs "185" as UserNativeRight and
        /// IsRightTypeCreation on both "187" and "188". CalculateFunctionUpdatePlotSpe reads the
        /// same two Ids but through HasRight with MenuDeskRight.
        /// </summary>
        internal static FunctionPV CalculateFunctionComputeSpe(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "ComputeSpe";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "185", RightKind.UserNativeRight)
                && FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "187")
                && FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "188"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Mixes right kinds: "260" and "185" are tested as UserNativeRight, while "257" and "258"
        /// are tested as MenuDeskRight. Keep each Id paired with its kind when editing, or the
        /// check no longer tests the same thing. All four must pass.
        /// </summary>
        internal static FunctionPV CalculateFunctionComputeSpreadingPlan(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "ComputeSpreadingPlan";
            functionReturned.RightType = RightType.None;

            // The local only shortens the four lookups below; it is the same collection as
            // parameter.Functions.
            var functions = parameter.Functions;
            if (FunctionManagerHelper.HasRight(functions, "260", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(functions, "185", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(functions, "257", RightKind.MenuDeskRight)
                && FunctionManagerHelper.HasRight(functions, "258", RightKind.MenuDeskRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Same structure as CalculateFunctionComputeSpreadingPlan, with "290" as UserNativeRight
        /// and "288"/"289" as MenuDeskRight. "185" is shared by ComputeSpe, ComputeSpreadingPlan
        /// and ComputeZnt, so failing that one check denies all three.
        /// </summary>
        internal static FunctionPV CalculateFunctionComputeZnt(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "ComputeZnt";
            functionReturned.RightType = RightType.None;

            var functions = parameter.Functions;
            if (FunctionManagerHelper.HasRight(functions, "290", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(functions, "185", RightKind.UserNativeRight)
                && FunctionManagerHelper.HasRight(functions, "288", RightKind.MenuDeskRight)
                && FunctionManagerHelper.HasRight(functions, "289", RightKind.MenuDeskRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Only MenuDeskRight checks on "187" and "188", with no "185" requirement; a user can
        /// therefore hold this right while ComputeSpe stays None.
        /// </summary>
        internal static FunctionPV CalculateFunctionUpdatePlotSpe(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "UpdatePlotSpe";
            functionReturned.RightType = RightType.None;

            var functions = parameter.Functions;
            if (FunctionManagerHelper.HasRight(functions, "187", RightKind.MenuDeskRight)
                && FunctionManagerHelper.HasRight(functions, "188", RightKind.MenuDeskRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// The parentheses group the OR: a Creation level on "48" is required, plus at least one of
        /// "170" or "171" not None. Without them, &amp;&amp; would bind first and a non-None "171"
        /// alone would grant access.
        /// </summary>
        internal static FunctionPV CalculateFunction10429(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10429";
            functionReturned.Label = "Droit sur le back-office des objets secondaires";
            functionReturned.RightType = RightType.None; ;

            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "48")
                && (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "170")
                || !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "171")))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Both "102" and "127" must not be None. 10231 reads "127" too, but there it needs exactly
        /// FullAccess.
        /// </summary>
        internal static FunctionPV CalculateFunction10428(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10428";
            functionReturned.Label = "Droit sur l'import Effectifs animaux";
            functionReturned.RightType = RightType.None;

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "102")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "127"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Needs IsRightTypeCreation on "44" and a non-None "127"; either failing leaves None.
        /// </summary>
        internal static FunctionPV CalculateFunction10430(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10430";
            functionReturned.Label = "Droit sur l'import Phyto (CSV)";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "44")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "127"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// No starting level is assigned here, so when "241" fails IsRightTypeCreation, RightType
        /// keeps whatever a new FunctionPV holds.
        /// </summary>
        internal static FunctionPV CalcultateFunction10416(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10416";
            functionReturned.Label = "Droit sur l'import de codes FarmStar (en France et en SAV uniquement)";

            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "241"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// The only test is "185" not None, which is looser than the HasRight-with-UserNativeRight
        /// test the Compute methods apply to the same Id. As in 10416, no starting None is
        /// assigned.
        /// </summary>
        internal static FunctionPV CalcultateFunction10434(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10434";
            functionReturned.Label = "Droit sur l'import de cause d'exlusion";

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "185"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Tests "99" with IsRightTypeNone, whereas 10287, 10290, 10292, 10311, 10411 and 10566
        /// test it with HasRight as UserNativeRight; any level other than None is enough here.
        /// </summary>
        internal static FunctionPV CalcultateFunction10431(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10431";
            functionReturned.Label = "Droit sur la famille d'édition Itinéraire technique économique";

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Both "261" and "114" must not be None. 10436 has exactly this condition, so the two
        /// always agree for the same input.
        /// </summary>
        internal static FunctionPV CalculateFunction10435(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10435";
            functionReturned.Label = "Droit sur la famille d'édition Plan des unités d'épandage";
            functionReturned.RightType = RightType.None;

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "261")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "114"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Needs only "261", so for the same input every user granted 10435 or 10436 is also
        /// granted 10450, but not the reverse.
        /// </summary>
        internal static FunctionPV CalculateFunction10450(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10450";
            functionReturned.Label = "Droit sur la famille d'édition Plan d'épandage tableau";
            functionReturned.RightType = RightType.None;

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "261"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Condition identical to 10435; the empty lines before it add nothing to the logic.
        /// </summary>
        internal static FunctionPV CalculateFunction10436(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10436";
            functionReturned.Label = "Droit sur l'édition plan des unités d'épandage sans légende";
            functionReturned.RightType = RightType.None;



            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "261")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "114"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// 10438 and 10439 share the condition "99" and "143" not None. 10457, 10458 and 10459 read
        /// "143" through HasRight with UserNativeRight instead.
        /// </summary>
        internal static FunctionPV CalculateFunction10438(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10438";
            functionReturned.Label = "Droit sur la forme Interventions par parcelle avec les données économiques";
            functionReturned.RightType = RightType.None;

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Same condition as 10438; keep the two aligned if either changes.
        /// </summary>
        internal static FunctionPV CalculateFunction10439(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10439";
            functionReturned.Label = "Droit sur la forme Interventions par Date avec les données économiques";
            functionReturned.RightType = RightType.None;

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Same single "150" UserNativeRight test as 10291 and 10447.
        /// </summary>
        internal static FunctionPV CalculateFunction10445(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10445";
            functionReturned.Label = "Droit sur la forme Bilan des achats par fournisseur";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "150", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Same single "150" UserNativeRight test as 10291 and 10445.
        /// </summary>
        internal static FunctionPV CalculateFunction10447(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10447";
            functionReturned.Label = "Droit sur l'édition Bilan des achats par fournisseur";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "150", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// The only method here that sets None in an explicit else instead of before the test; the
        /// result is still either FullAccess or None, decided by "270" as UserNativeRight.
        /// </summary>
        internal static FunctionPV CalculateFunction10461(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10461";
            functionReturned.Label = "Droit sur l'export de masse";

            if (FunctionManagerHelper.HasRight(parameter.Functions, "270", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }
            else
            {
                functionReturned.RightType = RightType.None;
            }

            return functionReturned;
        }

        /// <summary>
        /// Only "212" must not be None. No starting None is assigned, so on failure RightType keeps
        /// the value of a new FunctionPV.
        /// </summary>
        internal static FunctionPV CalculateFunction10464(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10464";
            functionReturned.Label = "Droit sur l'export récapitulatif OAD";

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "212"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// Needs IsRightTypeCreation on "4"; any weaker level leaves None.
        /// </summary>
        internal static FunctionPV CalculateFunction10465(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10465";
            functionReturned.Label = "Droit sur l'import de plan uniquement (DXF)";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4"))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        /// <summary>
        /// 10457, 10458 and 10459 all reduce to "143" as UserNativeRight, so they are granted or
        /// denied together.
        /// </summary>
        internal static FunctionPV CalculateFunction10457(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10457";
            functionReturned.Label = "Droit sur la forme Tableau des variétés";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "143", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        internal static FunctionPV CalculateFunction10459(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10459";
            functionReturned.Label = "Droit sur la forme Fiche par variété";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "143", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }

        internal static FunctionPV CalculateFunction10458(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var functionReturned = new FunctionPV();
            functionReturned.RightKind = RightKinds.ComputeRightNative;
            functionReturned.Id = "10458";
            functionReturned.Label = "Droit sur l'édition Tableau des variétés";
            functionReturned.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "143", RightKind.UserNativeRight))
            {
                functionReturned.RightType = RightType.FullAccess;
            }

            return functionReturned;
        }
    }
}
