/*
 * Builds one Edition-kind FunctionPV per report or form, each with a fixed Id and label, and sets
 * its RightType from entries found in parameter.Functions. Every method follows the same path:
 * create a fresh FunctionPV, fill RightKind, Id and Label, start at RightType.None, then raise it
 * to RightType.Read when its condition over FunctionManagerHelper calls holds. No method here
 * grants anything beyond Read, and none keeps state between calls or reads another method's
 * result, so they can be invoked in any order. Conditions mix HasRight checks, which pass
 * RightKind.Edition, with IsRightTypeNone checks, which take only an Id.
 */
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    internal static partial class FunctionsFromComputedRightsCalculator
    {
        /// <summary>
        /// Read requires all three terms: HasRight on "99" for RightKind.Edition, and
        /// IsRightTypeNone returning false for both "178" and "125". Because &amp;&amp;
        /// short-circuits, a failing "99" check means "178" and "125" are never queried.
        /// </summary>
        internal static FunctionPV CalculateFunction10322(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // A new object is built on every call, so a caller changing the returned entry does
            // not affect what later calls return.
            FunctionPV function = new FunctionPV();
            // The entry stores RightKinds.Edition, while the helper queries below pass
            // RightKind.Edition, a differently named type; keep each in its own place when
            // editing.
            function.RightKind = RightKinds.Edition;
            function.Id = "10322";
            function.Label = "Droit\u00A0sur\u00A0l'édition\u00A0Apports réalisés NPK";
            // Starting from None means every path that fails the condition still returns an
            // explicit denial instead of relying on whatever default FunctionPV holds.
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125") == false)
            {

                // Read is the only level this method can grant; no branch sets a higher RightType.
                function.RightType = RightType.Read;
            }
            // The returned entry always has RightKind, Id and Label set; only RightType varies
            // with the input.
            return function;
        }
        /// <summary>
        /// Same condition as 10322, differing only in Id and label; if one of these two NPK rules
        /// changes, the other has to change with it or the two editions will disagree for the same
        /// profile.
        /// </summary>
        internal static FunctionPV CalculateFunction10323(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10323";
            function.Label = "Droit\u00A0sur\u00A0l'édition\u00A0Apports réalisés NPKCaMgS";
            function.RightType = RightType.None;
            // Example: HasRight on "99" true, "178" not None but "125" None gives None; all three
            // passing gives Read.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Needs IsRightTypeNone to return false for both "138" and "186"; no HasRight call is
        /// made, so no RightKind is passed for either entry.
        /// </summary>
        internal static FunctionPV CalculateFunction10332(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10332";
            function.Label = "Droit sur l'édition Indicateurs PAC";
            function.RightType = RightType.None;
            // If "138" is None the result is None without "186" being queried.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "138") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// The Bilan matériel editions 10376 to 10379 share this two-level test: the outer ||
        /// accepts when either "39" or "65" is not None, then the inner check also requires "186"
        /// not None.
        /// </summary>
        internal static FunctionPV CalculateFunction10376(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10376";
            function.Label = "Droit sur l'édition Bilan matériel par parcelle";
            function.RightType = RightType.None;
            // Example: "39" None and "65" not None passes the outer test; with "186" not None the
            // result is Read, with "186" None it stays None. When "39" already passes, "65" is not
            // evaluated at all.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "39") == false || FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "65") == false)
            {
                // Nesting here is equivalent to (A || B) && C; flattening it without parentheses
                // would change the meaning because && binds tighter than ||.
                if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
                {

                    function.RightType = RightType.Read;
                }
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10376; the Bilan matériel group should stay aligned when one member
        /// changes.
        /// </summary>
        internal static FunctionPV CalculateFunction10377(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10377";
            function.Label = "Droit sur l'édition Bilan matériel par culture";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "39") == false || FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "65") == false)
            {
                if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
                {

                    function.RightType = RightType.Read;
                }
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10376 and 10377.
        /// </summary>
        internal static FunctionPV CalculateFunction10378(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10378";
            function.Label = "Droit sur l'édition Bilan matériel par opération";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "39") == false || FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "65") == false)
            {
                if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
                {

                    function.RightType = RightType.Read;
                }
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10376, 10377 and 10378.
        /// </summary>
        internal static FunctionPV CalculateFunction10379(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10379";
            function.Label = "Droit sur l'édition Bilan matériel synthétique";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "39") == false || FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "65") == false)
            {
                if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
                {

                    function.RightType = RightType.Read;
                }
            }
            return function;
        }
        /// <summary>
        /// Same outer test as the other Bilan matériel editions, but the inner check additionally
        /// requires "19" not None, so this exploitation-level edition can be None while 10376 to
        /// 10379 are Read.
        /// </summary>
        internal static FunctionPV CalculateFunction10375(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10375";
            function.Label = "Droit sur l'édition Bilan matériel par exploitation";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "39") == false || FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "65") == false)
            {
                // && short-circuits: if "186" is None, "19" is never queried.
                if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "19") == false)
                {

                    function.RightType = RightType.Read;
                }
            }
            return function;
        }
        /// <summary>
        /// The Bilan main-d'oeuvre editions 10391 to 10394 need "68" and "186" both not None,
        /// written as one flat &amp;&amp; rather than the nested form used for Bilan matériel.
        /// </summary>
        internal static FunctionPV CalculateFunction10391(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10391";
            function.Label = "Droit sur l'édition Bilan main-d'oeuvre par parcelle";
            function.RightType = RightType.None;
            // Example: "68" not None and "186" None gives None; both not None gives Read.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "68") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10391.
        /// </summary>
        internal static FunctionPV CalculateFunction10392(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10392";
            function.Label = "Droit sur l'édition Bilan main-d'oeuvre par culture";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "68") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10391 and 10392.
        /// </summary>
        internal static FunctionPV CalculateFunction10393(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10393";
            function.Label = "Droit sur l'édition Bilan main-d'oeuvre par opération";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "68") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10391, 10392 and 10393.
        /// </summary>
        internal static FunctionPV CalculateFunction10394(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10394";
            function.Label = "Droit sur l'édition Bilan main-d'oeuvre synthétique";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "68") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Exploitation-level variant: adds "19" to the conditions of 10391 to 10394, in the same
        /// way 10375 extends the Bilan matériel group.
        /// </summary>
        internal static FunctionPV CalculateFunction10390(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10390";
            function.Label = "Droit sur l'édition Bilan main-d'oeuvre par exploitation";
            function.RightType = RightType.None;
            // Terms are checked left to right; once one is None, the rest are skipped and the
            // entry stays None.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "68") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "19") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// 10488, 10489 and 10490 depend only on "68" not being None, unlike the Bilan
        /// main-d'oeuvre editions, which also need "186"; a profile where "186" is None can
        /// therefore still read these three while 10391 to 10394 stay None.
        /// </summary>
        internal static FunctionPV CalculateFunction10488(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10488";
            function.Label = "Droit sur la famille d'édition fiche d'exposition au risques";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "68") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10488.
        /// </summary>
        internal static FunctionPV CalculateFunction10489(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10489";
            function.Label = "Droit sur l'édition Fiche individuelle d'exposition aux risques";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "68") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10488 and 10489.
        /// </summary>
        internal static FunctionPV CalculateFunction10490(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10490";
            // The label speaks of a form rather than an edition, yet RightKind is still
            // RightKinds.Edition like every entry here.
            function.Label = "Droit sur la forme Fiche individuelle d'exposition aux risques";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "68") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Only HasRight on "99" for RightKind.Edition is tested, with no IsRightTypeNone term, so
        /// this is the least restrictive of the editions here that call HasRight on "99".
        /// </summary>
        internal static FunctionPV CalculateFunction10343(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10343";
            function.Label = "Droit sur l'édition Bilan des consommations par culture";
            function.RightType = RightType.None;
            // Example: a profile meeting 10337's "99" test but failing its "35" test still gets
            // Read here.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition))
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// 10348, 10349 and 10350 all hinge on the single entry "275" not being None.
        /// </summary>
        internal static FunctionPV CalculateFunction10348(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10348";
            function.Label = "Droit sur l'édition Couverture du sol sur les terres ouvertes";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "275") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10348.
        /// </summary>
        internal static FunctionPV CalculateFunction10349(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10349";
            function.Label = "Droit sur l'édition Utilisation des surfaces - assolement et nombre de cultures";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "275") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10348 and 10349.
        /// </summary>
        internal static FunctionPV CalculateFunction10350(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10350";
            function.Label = "Droit sur l'édition Surfaces de promotion de la biodiversité (SPB)";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "275") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Depends solely on "261" not being None; no other entry affects this edition.
        /// </summary>
        internal static FunctionPV CalculateFunction10452(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10452";
            function.Label = "Droit sur l'édition Plan d'épandage tableau";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "261") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Needs two HasRight checks, "99" and "130" both for RightKind.Edition, plus "186" not
        /// None; evaluation stops at the first failing term.
        /// </summary>
        internal static FunctionPV CalculateFunction10401(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10401";
            function.Label = "Droit sur l'édition Contrôle des apports N";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.Edition) && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Unlike 10401, which calls HasRight on "130", this edition calls IsRightTypeNone on "130"
        /// and adds "178", and it does not look at "99" at all.
        /// </summary>
        internal static FunctionPV CalculateFunction10463(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10463";
            function.Label = "Droit sur l'édition Contrôle des apports N du plan de fumure";
            function.RightType = RightType.None;
            // Example: "130" not None and "178" None gives None; both not None gives Read.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Four conditions: HasRight on "130" and "116" for RightKind.Edition, then "186" and "241"
        /// not None.
        /// </summary>
        internal static FunctionPV CalculateFunction10406(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10406";
            function.Label = "Droit sur l'édition Bilan fourrager";
            function.RightType = RightType.None;
            // Example: all four terms pass gives Read; only "241" being None is enough to leave
            // RightType.None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "116", RightKind.Edition) && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// 10337, 10565, 10338 and 10339 share this rule: HasRight on both "99" and "35" for
        /// RightKind.Edition.
        /// </summary>
        internal static FunctionPV CalculateFunction10337(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10337";
            function.Label = "Droit sur l'édition Bilan des récoltes par client livré";
            function.RightType = RightType.None;
            // If HasRight on "99" is false, "35" is never queried.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.Edition))
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10337, although its Id lies outside the 10337 to 10339 range.
        /// </summary>
        internal static FunctionPV CalculateFunction10565(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10565";
            function.Label = "Droit sur l'édition Bilan des lots récoltés";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.Edition))
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10337 and 10565.
        /// </summary>
        internal static FunctionPV CalculateFunction10338(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10338";
            function.Label = "Droit sur l'édition Bilan des récoltes par parcelle";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.Edition))
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10337, 10565 and 10338.
        /// </summary>
        internal static FunctionPV CalculateFunction10339(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10339";
            function.Label = "Droit sur l'édition Bilan des récoltes par produit récolté";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.Edition))
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// 10413 and 10432 both require HasRight on "99" and "178" not None; 10322 and 10323 use
        /// this same pair and add "125".
        /// </summary>
        internal static FunctionPV CalculateFunction10413(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10413";
            function.Label = "Droit sur l'édition Fiche traçabilité";
            function.RightType = RightType.None;
            // Example: HasRight on "99" true and "178" None gives None, even though 10343 would
            // grant Read for the same profile.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10413.
        /// </summary>
        internal static FunctionPV CalculateFunction10432(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10432";
            function.Label = "Droit sur l'édition Fiche traçabilité pour certification";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// The longest chain here: HasRight on "116" for RightKind.Edition, then "120", "150",
        /// "250" and "241" each not None.
        /// </summary>
        internal static FunctionPV CalculateFunction10399(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10399";
            function.Label = "Droit sur l'édition Aide à la déclaration de flux d'azote";
            function.RightType = RightType.None;
            // Any single term failing leaves RightType.None, and later terms are not queried once
            // one fails; the order only affects which helper calls run, not the outcome.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "116", RightKind.Edition) && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "120") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "150") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "250") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Only "250" is tested, so this edition can be Read even when 10399, which also needs
        /// "250", is None.
        /// </summary>
        internal static FunctionPV CalculateFunction10396(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10396";
            function.Label = "Droit sur l'édition Bordereau de livraison d'effluents";
            function.RightType = RightType.None;
            // Example: "250" not None but "116" failing its HasRight check gives Read here and
            // None for 10399.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "250") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// 10064 and 10063 need HasRight on "4" for RightKind.Edition; 10065 below adds "24".
        /// </summary>
        internal static FunctionPV CalculateFunction10064(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10064";
            function.Label = "Droit sur la forme Assolement par culture";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Edition))
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10064.
        /// </summary>
        internal static FunctionPV CalculateFunction10063(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10063";
            function.Label = "Droit sur la forme Liste des parcelles";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Edition))
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Example: HasRight true for "4" but false for "24" gives Read for 10064 and 10063 yet
        /// None here.
        /// </summary>
        internal static FunctionPV CalculateFunction10065(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10065";
            function.Label = "Droit sur la forme Assolement par îlot";
            function.RightType = RightType.None;
            // If HasRight on "4" is false, "24" is never queried.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "24", RightKind.Edition))
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// This group (10066, 10103, 10104, 10095, 10525 and 10094) calls IsRightTypeNone on "99"
        /// instead of HasRight with RightKind.Edition as 10343 does, so their outcome rests on a
        /// different helper call for the same Id.
        /// </summary>
        internal static FunctionPV CalculateFunction10066(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10066";
            function.Label = "Droit sur la forme Itinéraire technique";
            function.RightType = RightType.None;
            // Example: IsRightTypeNone returning false for "99" is all it takes to grant Read
            // here.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10066.
        /// </summary>
        internal static FunctionPV CalculateFunction10103(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10103";
            function.Label = "Droit sur la forme Interventions par parcelle";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10066 and 10103.
        /// </summary>
        internal static FunctionPV CalculateFunction10104(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10104";
            function.Label = "Droit sur la forme Interventions par Date";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10066; its Id is out of numeric order with the rest of the group.
        /// </summary>
        internal static FunctionPV CalculateFunction10095(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10095";
            function.Label = "Droit sur la forme Bilan par exploitation";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10066, although its Id lies far outside the 10094 to 10104 range.
        /// </summary>
        internal static FunctionPV CalculateFunction10525(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10525";
            function.Label = "Droit sur la forme Bilan des consommations synthétique";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Identical rule to 10066 and its siblings.
        /// </summary>
        internal static FunctionPV CalculateFunction10094(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10094";
            function.Label = "Droit sur la forme Bilan par parcelle";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
        /// <summary>
        /// Adds "178" not None to the "99" test of the group above; with "178" None this form stays
        /// None while 10066 and its siblings can still be Read.
        /// </summary>
        internal static FunctionPV CalculateFunction10069(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Edition;
            function.Id = "10069";
            function.Label = "Droit sur la forme Cahier de fertilisation NPK Total";
            function.RightType = RightType.None;
            // Both terms use IsRightTypeNone; if "99" is None, "178" is not evaluated.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {

                function.RightType = RightType.Read;
            }
            return function;
        }
    }
}
