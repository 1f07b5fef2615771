/*
 * Computes the access right on single forms from rights already computed for other function ids.
 * Each static method builds a new FunctionPV for one form, fills in its kind, id and label, sets
 * it to read-only, and raises it to read-write only when its own checks pass on
 * parameter.Functions. The checks use two FunctionManagerHelper calls: HasRight with
 * RightKind.DETAIL, and IsRightTypeNone, negated. The methods read parameter.Functions without
 * changing it and share no state, so they can run in any order. The rights they look up must
 * already be in that collection when a method is called.
 */
namespace Lanlavik.PV.Common.Right
{
    using Lanlavik.Rights;
    using System.ComponentModel.Design.Serialization;
    using Lanlavik.PV.Common.Right;

    /// <summary>
    ///  Calculation of the rights on forms according to the computed rights
    /// </summary>
    static partial class FunctionsFromComputedRightsCalculator
    {
        /// <summary>
        /// Summary: Droit sur la forme Substance active par parcelle
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10219(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // A new FunctionPV is built on each call, so the record returned belongs to the caller
            // and is never shared between forms or between calls.
            FunctionPV wFunction = new FunctionPV();
            // Every result in this class gets the DETAIL kind, whatever the inputs; only RightType
            // depends on parameter.Functions.
            wFunction.RightKind = RightKinds.DETAIL;
            // The id is the number in the method name, as in every method here; rights in
            // parameter.Functions are looked up by string ids of the same kind.
            wFunction.Id = "10219";
            // The label is a fixed text literal and is not derived from the id.
            wFunction.Label = "Droit sur la forme Substance active par parcelle";
            // Read-only is the floor: nothing in this method lowers it, so the result is R or RW
            // and never a none right type, even when every checked right is missing.
            wFunction.RightType = RightType.R;
            // All three conditions must hold, and && stops at the first false one. Example: 99 and
            // 215 both pass HasRight with DETAIL and 186 is not of right type none, so the form
            // becomes RW; if 215 fails HasRight, IsRightTypeNone on 186 is not called and R is
            // kept.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.DETAIL) && FunctionManagerHelper.HasRight(parameter.Functions, "215", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                 // RW is the only upgrade any method here makes, so there is no level between R
                 // and RW.
                 wFunction.RightType = RightType.RW;
            }
            // The same object is returned on both paths; only its RightType differs.
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Ordre de travail
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10136(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10136";
            wFunction.Label = "Droit sur la forme Ordre de travail";
            wFunction.RightType = RightType.R;
            // Same test as 10219 without the check on 215, so this form can be RW while 10219
            // stays R. Each method holds its own copy of its rule, so changing this condition
            // affects only this form.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.DETAIL) &&!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Identification exploitation Catalogne
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10192(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10192";
            wFunction.Label = "Droit sur la forme Identification exploitation Catalogne";
            wFunction.RightType = RightType.R;
            // Only id 178 decides this form: any right type on 178 other than none gives RW, and
            // none keeps R. No HasRight call is made, so whether 178 holds a DETAIL right is not
            // checked.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Identification des parcelles de l’exploitation Catalogne
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10193(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10193";
            wFunction.Label = "Droit sur la forme Identification des parcelles de l’exploitation Catalogne";
            wFunction.RightType = RightType.R;
            // Same single test on 178 as 10192. Neither method calls the other, so the two forms
            // stay in step only if both are edited together.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Identification exploitation Navarre
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10196(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10196";
            wFunction.Label = "Droit sur la forme Identification exploitation Navarre";
            wFunction.RightType = RightType.R;
            // Again only 178 is checked. The same rule is written out separately in 10192, 10193,
            // 10183, 10133, 10121 and 10122, which differ only in id and label.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Information general explotation Aragon
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10183(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10183";
            wFunction.Label = "Droit sur la forme Information general explotation Aragon";
            wFunction.RightType = RightType.R;
            // Example: if IsRightTypeNone reports 178 as none, the negation is false and R is
            // returned; any other answer gives RW.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Page de titre du cahier d'exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10133(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10133";
            wFunction.Label = "Droit sur la forme Page de titre du cahier d'exploitation";
            wFunction.RightType = RightType.R;
            // Same test on 178; this form's right does not depend on id 99, unlike 10265 and most
            // of the forms after it.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;       
        }

        /// <summary>
        /// Summary: Droit sur la forme Information générale sur l'exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10121(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10121";
            wFunction.Label = "Droit sur la forme Information générale sur l'exploitation";
            wFunction.RightType = RightType.R;
            // 178 alone again. To keep this form read-only, 178 must have a none right type,
            // because no other input can hold it at R.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Main-d’œuvre, Matériels, et Tiers qui travaillent sur l’exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>

        internal static FunctionPV CalculateFunction10122(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10122";
            wFunction.Label = "Droit sur la forme Main-d’œuvre, Matériels, et Tiers qui travaillent sur l’exploitation";
            wFunction.RightType = RightType.R;
            // Same 178-only rule as 10192 through 10121, written out again in this method.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Fiche de travail
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10265(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10265";
            wFunction.Label = "Droit sur la forme Fiche de travail";
            wFunction.RightType = RightType.R;
            // Only id 99 is checked, and through IsRightTypeNone rather than HasRight with DETAIL
            // as in 10219 and 10136. What counts here is that 99 is not of type none, not that it
            // passes HasRight with DETAIL.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme NVZ Field record sheet
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10267(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10267";
            wFunction.Label = "Droit sur la forme NVZ Field record sheet";
            wFunction.RightType = RightType.R;
            // Adds id 239 to the 99 test of 10265; both must be other than none for RW. Example:
            // 99 not none and 239 none gives R. If 99 is none, 239 is not checked at all.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "239"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme lista parcelle v2 Br
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10301(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10301";
            wFunction.Label = "Droit sur la forme Lista parcelle 2";
            wFunction.RightType = RightType.R;
            // Uses both helpers: id 4 must pass HasRight with DETAIL, and id 178 must not be of
            // type none. If 4 fails HasRight, 178 is never looked at and the form stays R.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }


        /// <summary>
        /// Summary: Droit sur la forme Utilizzo parcelle catastali esportabile Ita
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10302(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10302";
            wFunction.Label = "Droit sur la forme Utilizzo parcelle catastali esportabile";
            wFunction.RightType = RightType.R;
            // Like 10301 but with 186 instead of 178 as the none check. So 4 passing HasRight with
            // DETAIL still gives R when 186 is none, whatever the type of 178.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Utilizzo parcelle catastali Ita
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10303(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10303";
            wFunction.Label = "Droit sur la forme Utilizzo parcelle catastali";
            wFunction.RightType = RightType.R;
            // Only HasRight on id 4 with DETAIL is checked. This is the one form in this class
            // whose RW does not need any right to be other than none.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.DETAIL))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Registro dei raccolti
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10304(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10304";
            wFunction.Label = "Droit sur la forme Registro dei raccolti";
            wFunction.RightType = RightType.R;
            // Same 99-only test as 10265; ids 178 and 186 play no part here.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Registro fitosanitario Ita
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10305(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10305";
            wFunction.Label = "Droit sur la forme Registro fitosanitario Ita";
            wFunction.RightType = RightType.R;
            // Three none checks, on 99, 44 and 178, all needed for RW. && evaluates them left to
            // right and stops at the first id of type none. Example: 99 and 44 not none but 178
            // none gives R.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Registro di campagna
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10306(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10306";
            wFunction.Label = "Droit sur la forme Registro di campagna";
            wFunction.RightType = RightType.R;
            // Two none checks, on 99 and 178; the same pair decides 10307, 10308 and 10359.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Registro di concimazioni
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10307(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10307";
            wFunction.Label = "Droit sur la forme Registro di concimazione";
            wFunction.RightType = RightType.R;
            // Same 99 and 178 rule as 10306. No HasRight call is made, so whether 99 passes
            // HasRight with DETAIL does not matter here, unlike 10312.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;        
        }

        /// <summary>
        /// Summary: Droit sur la forme Registro interventi
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10308(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10308";
            wFunction.Label = "Droit sur la forme Registro interventi";
            wFunction.RightType = RightType.R;
            // Same pair again: RW needs both 99 and 178 to be other than none, and one none type
            // is enough to keep R.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;  
        }

        /// <summary>
        /// Summary: Droit sur la forme Page de titre - Cahier de campagne (it-IT)
        /// </summary>
        /// <param name="parameter"></param>   
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10359(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10359";
            wFunction.Label = "Droit sur la forme Page de titre - Cahier de campagne (it-IT)";
            wFunction.RightType = RightType.R;
            // Last form using the 99 and 178 pair; the label, including its bracketed part, is a
            // fixed literal stored as written.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction; 
        }

        /// <summary>
        /// Summary: Rendement objectif moyen par culture
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10312(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10312";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0rendement objectif moyen par culture";
            wFunction.RightType = RightType.R;
            // Same condition as 10136: 99 must pass HasRight with DETAIL, and 186 must not be of
            // type none.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Apports réalisés N
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10318(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10318";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Apports réalisés N";
            wFunction.RightType = RightType.R;
            // Three checks: 99 through HasRight with DETAIL, then 178 and 125 through
            // IsRightTypeNone. Example: 99 passes, 178 is not none and 125 is none, which gives R;
            // all three must pass for RW.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Apports réalisés NPK
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10319(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10319";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Apports réalisés NPK";
            wFunction.RightType = RightType.R;
            // Same condition as 10318 and 10320; the three forms differ only in id and label.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;  
        }

        /// <summary>
        /// Summary: Apports réalisés NPKCaMgS
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10320(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();
            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10320";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Apports réalisés NPKCaMgS";
            wFunction.RightType = RightType.R;
            // Same three-way test: if 99 fails HasRight, neither none check is evaluated and R is
            // returned.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Indicateurs PAC
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10331(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10331";
            wFunction.Label = "Droit sur la forme Indicateurs PAC";
            wFunction.RightType = RightType.R;
            // Only none checks, on 138 and 186; this form needs no HasRight check to become RW.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "138") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel par culture
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10368(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10368";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel par culture";
            wFunction.RightType = RightType.R;
            // If either 39 or 65 passes HasRight with DETAIL, the inner test runs. || stops after
            // 39 when it passes, so 65 is then not checked.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                // Together the two ifs mean (39 or 65) and 186 not none. Example: 39 fails, 65
                // passes and 186 is none, so R is kept.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            // wFunction is returned whether or not the inner test ran; when the outer test fails,
            // it stays R.
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel par opération
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10369(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10369";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel par opération";
            wFunction.RightType = RightType.R;
            // Same nested rule as 10368, also used by 10367 and 10370.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel par parcelle
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10367(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10367";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel par parcelle";
            wFunction.RightType = RightType.R;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                // Reached only when 39 or 65 passes HasRight with DETAIL; 186 of type none still
                // keeps R here.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            return wFunction;
        }
        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel synthétique
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10370(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10370";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel synthétique";
            wFunction.RightType = RightType.R;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                // Same 186 check as the other forms in this group; the result is the same as 10368
                // for every input.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel par culture par exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10372(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10372";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel par culture par exploitation";
            wFunction.RightType = RightType.R;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                // The "par exploitation" forms also need 19 to pass HasRight with DETAIL. Example:
                // 39 passes and 19 fails, so IsRightTypeNone on 186 is not called and the form
                // stays R, while 10368 would give RW for the same inputs if 186 is not none.
                if (FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel par opération par exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10373(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10373";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel par opération par exploitation";
            wFunction.RightType = RightType.R;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                // Same three-level rule as 10372: (39 or 65), then 19, then 186 not none, all
                // needed for RW.
                if (FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel par parcelle par exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10371(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10371";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel par parcelle par exploitation";
            wFunction.RightType = RightType.R;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                // 19 is checked only after the outer test on 39 or 65 passes, so when both fail, R
                // is returned without looking at 19 or 186.
                if (FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel synthétique par exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10374(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10374";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel synthétique par exploitation";
            wFunction.RightType = RightType.R;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                // Same rule again. Example: 65 passes, 19 passes and 186 is not none, which gives
                // RW.
                if (FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan matériel par exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10366(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10366";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan matériel par exploitation";
            wFunction.RightType = RightType.R;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "39", RightKind.DETAIL) || FunctionManagerHelper.HasRight(parameter.Functions, "65", RightKind.DETAIL))
            {
                // Same rule as 10371 to 10374, written out again, so editing one copy leaves the
                // others unchanged.
                if (FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    wFunction.RightType = RightType.RW;
                }
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan main-d'oeuvre par culture
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10383(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10383";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre par culture";
            wFunction.RightType = RightType.R;
            // These forms use id 68 in place of the 39-or-65 pair: 68 must pass HasRight with
            // DETAIL, and 186 must not be of type none.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan main-d'oeuvre par opération
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10384(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10384";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre par opération";
            wFunction.RightType = RightType.R;
            // Same 68 and 186 rule as 10383, 10382 and 10385.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan main-d'oeuvre par parcelle
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10382(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10382";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre par parcelle";
            wFunction.RightType = RightType.R;
            // Example: 68 passes HasRight with DETAIL but 186 is none, so the form stays R.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan main-d'oeuvre synthétique
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10385(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10385";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre synthétique";
            wFunction.RightType = RightType.R;
            // Same two-step test; if 68 fails, 186 is not checked.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            return wFunction;
        }

        /// <summary>
        /// Summary: Droit sur la forme Bilan main-d'oeuvre par culture par exploitation
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        internal static FunctionPV CalculateFunction10387(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV wFunction = new FunctionPV();

            wFunction.RightKind = RightKinds.DETAIL;
            wFunction.Id = "10387";
            wFunction.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre par culture par exploitation";
            wFunction.RightType = RightType.R;
            // Adds 19 with DETAIL, as the equipment "par exploitation" forms do, but as one flat
            // && chain instead of nested ifs. Example: 68 and 19 pass but 186 is none, which gives
            // R.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.DETAIL) && FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.DETAIL) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                wFunction.RightType = RightType.RW;
            }
            // As in every method here, the result holds either R or RW, never any other right
            // type.
            return wFunction;
        }
    }
}
