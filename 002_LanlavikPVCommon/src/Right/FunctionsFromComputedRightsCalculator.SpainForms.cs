/*
 * Computes the Functional rights of a set of report and register screens, one method per screen
 * id, from the user's rights in parameter.Functions. Each method reads only that collection and
 * writes only the FunctionPV it creates, so the methods keep no state between calls. Conditions
 * combine three FunctionManagerHelper tests: IsRightTypeNone (negated), IsRightTypeCreation, and
 * HasRight with the Functional kind. They are joined with &&, and with || in 10096 and 10087. Four
 * methods take no parameter and grant their screen outright.
 */
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    internal static partial class FunctionsFromComputedRightsCalculator
    {
        /// <summary>
        /// Each method builds a new FunctionPV for one screen. It starts at RightType.None and is
        /// raised to RightType.Right only when the condition holds, so any failed check leaves the
        /// screen denied.
        /// </summary>
        internal static FunctionPV CalculateFunction10098(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // A new instance is created on every call, so callers never share or mutate one
            // another's result.
            FunctionPV function = new FunctionPV();
            // Every method stamps the Functional kind on its result through RightKinds, with an s.
            // The helper calls that take a kind use RightKind, without the s, so keep the two
            // names apart when copying a method.
            function.RightKind = RightKinds.Functional;
            // The Id is a string, and the ids it depends on are string literals too. A typo in any
            // of them cannot be caught by the compiler.
            function.Id = "10098";
            // The label is display text only. No check in this class reads it back, and the Id
            // alone tells the screens apart.
            function.Label = "Droit sur la forme Fertilisation Plan de fumure (Réalisé N)";
            // The deny default must be set before the check. The code only ever raises the value
            // to Right, so without this line a failed check would leave whatever FunctionPV starts
            // with.
            function.RightType = RightType.None;

            // All three ids must be other than None. The && short-circuits, so once one check
            // fails the later ids are not looked up.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
            {
                // Example: "99", "130" and "186" all other than None give Right. If "130" alone is
                // None, the method returns None and "186" is never looked up.
                function.RightType = RightType.Right;
            }

            // The caller always receives a new non-null FunctionPV, granted or not, so it has to
            // read RightType to learn the outcome rather than test for null.
            return function;
        }

        /// <summary>
        /// parameter must not be null. Each condition reads parameter.Functions first, so a null
        /// parameter throws NullReferenceException before any helper runs, and this holds for every
        /// method that takes it.
        /// </summary>
        internal static FunctionPV CalculateFunction10082(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10082";
            function.Label = "Droit sur la forme Balance globale azotée réalisée";
            // HasRight's result is used as it is, while IsRightTypeNone is negated. All three
            // results must then be true for the grant.
            function.RightType = RightType.None;

            // Here "99" and "130" go through HasRight with the Functional kind, while "178" is
            // checked by right type. The two helpers are different tests, so a function can pass
            // one kind of check and still fail the other. Keep each helper as it is when you edit
            // the list of ids.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) && 
                FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: HasRight true on "99" and "130", with "178" other than None, gives
                // Right. If HasRight fails on "99", neither "130" nor "178" is looked up.
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10116(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            // Ids here are string literals. "99", tested below, matches the value of
            // FunctionManagerConstants.C_99.
            function.Id = "10116";
            function.Label = "Droit sur la forme Indicateurs environnementaux des interventions";
            // The Creation test on "99" comes first, so a user without Creation there is refused
            // before "120" or "186" is looked up.
            function.RightType = RightType.None;

            // This condition requires the Creation right type on "99", not just any right other
            // than None. A user who holds "99" only at a lower level is refused this screen even
            // when "120" and "186" are granted.
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99") && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "120") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false)
            {
                // Example: Creation on "99" and "120" granted, with "186" at None, leave None. All
                // three satisfied give Right.
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10117(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10117";
            function.Label = "Droit sur la forme Tableau des parcelles";
            function.RightType = RightType.None;

            // The four parcel and crop screens (10117, 10118, 10119, 10120) all depend only on
            // "143". Changing the rule for one of them does not change the others.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143") == false)
            {
                // Any right type on "143" other than None is enough. The level of that right is
                // not examined.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Identical in shape to 10117, differing only in Id and label, so the parcel table and the
        /// per-parcel sheet are granted or denied together.
        /// </summary>
        internal static FunctionPV CalculateFunction10119(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10119";
            function.Label = "Droit sur la forme Fiche par parcelle";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same "143" rule as 10117, so the per-crop sheet follows the per-parcel sheet for every
        /// user.
        /// </summary>
        internal static FunctionPV CalculateFunction10120(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10120";
            function.Label = "Droit sur la forme Fiche par culture";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Declared after 10120 even though its id is lower. The order of these static methods has
        /// no effect on any result.
        /// </summary>
        internal static FunctionPV CalculateFunction10118(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10118";
            function.Label = "Droit sur la forme Tableau des cultures";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10090(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10090";
            function.Label = "Droit sur la forme Etat des stocks détaillé";
            function.RightType = RightType.None;

            // The detailed and summary stock screens (10090, 10091) share this single check on
            // "150".
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "150") == false)
            {
                // Example: "150" at any type other than None grants both stock screens at once,
                // and "150" at None denies both.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same rule as 10090, written out again rather than shared, so an edit to one leaves the
        /// other as it was.
        /// </summary>
        internal static FunctionPV CalculateFunction10091(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10091";
            function.Label = "Droit sur la forme Etat des stocks synthétique";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "150") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10096(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10096";
            function.Label = "Droit sur la forme Parcelles cadastrales par propriétaire";
            // The nested ifs below amount to ("22" or "23") and "181", each tested as other than
            // None.
            function.RightType = RightType.None;

            if( FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "22") == false ||
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "23") == false)
            {
                if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "181") == false)
                {
                    // Example: "22" at None with "23" and "181" granted gives Right. With "22" and
                    // "23" both at None, "181" is never looked up and the result stays None. When
                    // "22" passes, "23" is skipped.
                    function.RightType = RightType.Right;
                }
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10097(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10097";
            function.Label = "Droit sur la forme Parcelles cadastrales par commune";
            // Anyone granted 10096 is also granted this screen, because this screen checks only
            // the "181" part of that rule.
            function.RightType = RightType.None;

            // The by-commune screen needs only "181". The by-owner screen in 10096 also needs "22"
            // or "23".
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "181") == false)
            {
                // Example: a user who holds "181" but neither "22" nor "23" gets this by-commune
                // screen and is refused the by-owner screen.
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10085(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10085";
            function.Label = "Droit sur la forme Récapitulatif des fertilisants du plan de fumure";
            // The two ids are tested by type only, with no Creation check as in 10141, so any
            // level on "186" and "130" is enough.
            function.RightType = RightType.None;

            // The four fertiliser-summary screens (10085, 10507, 10508, 10427) use this same pair
            // of ids, and both must be other than None. The order of the operands only affects
            // which id is looked up first.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false &&
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") == false)
            {
                // Example: "186" granted and "130" at None leave None, and both granted give
                // Right. With "186" at None, "130" is not looked up.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same "186" and "130" check as 10085, for the per-crop summary of the plan.
        /// </summary>
        internal static FunctionPV CalculateFunction10507(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10507";
            function.Label = "Droit sur la forme Récapitulatif des fertilisants du plan de fumure par culture";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false &&
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same pair again. The labels split plan summaries from realised ones, yet all four
        /// screens are granted to exactly the same users.
        /// </summary>
        internal static FunctionPV CalculateFunction10508(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10508";
            function.Label = "Droit sur la forme Récapitulatif des fertilisants du réalisé par culture";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false &&
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10427(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10427";
            function.Label = "Droit sur la forme Récapitulatif des fertilisants du réalisé";
            // As in every conditional method here, the deny comes first, so None on either "186"
            // or "130" returns None.
            function.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false &&
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10086(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10086";
            function.Label = "Droit sur la forme Rapport de synchronisation Smartphone";
            // Needs "158" where 10087 needs "140".
            function.RightType = RightType.None;

            // Like 10116 and 10141, this requires Creation on "99" rather than just a right other
            // than None, together with a right other than None on "158".
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99") && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "158") == false)
            {
                // Example: Creation on "99" with "158" at None stays None, and Creation on "99"
                // with "158" granted gives Right.
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10087(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10087";
            function.Label = "Droit sur la forme Rapport de synchronisation Bellatro360";
            // Along with 10096, this is one of the two methods that use ||. Lookups run "140"
            // first, then "99", then "4" only if "99" fails the Creation test.
            function.RightType = RightType.None;

            // "140" must be other than None, and then Creation is required on either "99" or "4".
            // Unlike the Smartphone report in 10086, Creation on "4" alone is enough here.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "140") == false)
            {
                // The "== true" comparisons do nothing beyond the plain boolean. Either Creation
                // check opens the screen, and the second is not evaluated once the first passes.
                if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99") == true ||
                    FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4") == true)
            	{
                    // Example: "140" granted, "99" at a type other than Creation and "4" at
                    // Creation give Right. With "140" at None, neither "99" nor "4" is looked up.
                    function.RightType = RightType.Right;
                }
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10129(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10129";
            function.Label = "Droit sur la forme Registre des récoltes commercialisées (page 5 Cuaderno ESP)";
            // Anyone granted this screen is also granted 10130, whose checks are a subset of
            // these.
            function.RightType = RightType.None;

            // This requires rights on "99", "35" and "178", all other than None. The page 6
            // register in 10130 drops the "35" requirement.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "35") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: "99" and "178" granted but "35" at None leave None here, while 10130
                // grants the same user.
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10130(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10130";
            function.Label = "Droit sur la forme Registre de fertilisation (page 6 Cuaderno ESP)";
            function.RightType = RightType.None;

            // Only "99" and "178" are checked here.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: "99" and "178" other than None give Right, whatever "35" holds.
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10141(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            // 10116 also needs Creation on "99" and a right on "120" and on "186", so this screen
            // is never granted to a user who is refused 10116.
            function.Id = "10141";
            function.Label = "Droit sur la forme Indicateurs environnementaux du plan de fumure";
            function.RightType = RightType.None;

            // This is the strictest fertilisation check in the file. It needs Creation on "99"
            // plus a right other than None on each of "186", "130" and "120", so all four must
            // hold.
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99") && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "120") == false)
            {
                // Example: Creation on "99" with "186" and "130" granted but "120" at None still
                // denies. The same user gets 10085, which tests only "186" and "130".
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// This method takes no parameter and always grants the screen, whatever the user's rights.
        /// The same holds for 10078, 10089 and 10102. To make any of them conditional, a parameter
        /// has to be added at the call site.
        /// </summary>
        internal static FunctionPV CalculateFunction10074()
        {
            // No input is read, so the result is the same for every user and every call.
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10074";
            function.Label = "Droit sur la forme Rapport d'import";
            // The value is set straight to Right with no deny default, because nothing can refuse
            // this screen.
            function.RightType = RightType.Right;

            return function;
        }

        internal static FunctionPV CalculateFunction10078()
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10078";
            function.Label = "Droit sur la forme Rapport de synchronisation";
            // Fixed at Right, so no change to a user's rights can hide this synchronisation
            // report.
            function.RightType = RightType.Right;

            return function;
        }

        internal static FunctionPV CalculateFunction10089()
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10089";
            function.Label = "Droit sur la forme Rapport d'export";
            // Fixed at Right as in 10074, with only the Id and label changed.
            function.RightType = RightType.Right;

            return function;
        }

        internal static FunctionPV CalculateFunction10102()
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10102";
            function.Label = "Droit sur la forme Rapport de migration";
            function.RightType = RightType.Right;

            return function;
        }

        internal static FunctionPV CalculateFunction10134(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10134";
            function.Label = "Droit sur la forme Registro de análisis de productos fitosanitarios";
            function.RightType = RightType.None;

            // 10134 and 10135 share this check, with all three ids required other than None.
            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: "99", "44" and "178" all other than None give Right. Any one at None
                // leaves None and skips the ids after it.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same three-id rule as 10134, so both screens open together.
        /// </summary>
        internal static FunctionPV CalculateFunction10135(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10135";
            function.Label = "Droit sur la forme Datos agroambientales Castilla y León";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") == false && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: "44" at None closes both 10134 and 10135, even when "99" and "178" are
                // granted.
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10123(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10123";
            function.Label = "Droit sur la forme Données environnementales des parcelles";
            function.RightType = RightType.None;

            // "4" is tested with HasRight on the Functional kind, and "178" by its right type. The
            // same pair is repeated in 10124, 10191, 10197, 10184, 10185 and 10194. If the rule
            // for one region's screen changes, the others keep the old rule unless they are edited
            // too.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: HasRight true on "4" with "178" at None leaves None. When HasRight on
                // "4" fails, "178" is not looked up.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same "4" and "178" rule as 10123.
        /// </summary>
        internal static FunctionPV CalculateFunction10124(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10124";
            function.Label = "Droit sur la forme Identification des parcelles de l’exploitation";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same rule again; only the Id and the label differ from 10123.
        /// </summary>
        internal static FunctionPV CalculateFunction10191(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10191";
            function.Label = "Droit sur la forme Vignobles avec AOP Castilla y Leon";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10197(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10197";
            function.Label = "Droit sur la forme Identification\u00A0des\u00A0parcelles\u00A0de\u00A0l’exploitation\u00A0Navarre";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same "4" and "178" rule as 10123, shared with 10185 for the other Aragon identification
        /// screen.
        /// </summary>
        internal static FunctionPV CalculateFunction10184(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10184";
            function.Label = "Droit sur la forme Identification des parcelles zone specifique Aragon";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10185(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10185";
            function.Label = "Droit sur la forme Identification des parcelles Aragon";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: "178" at None denies all seven screens that share the "4" and "178"
                // rule, whatever "4" holds.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same rule as 10123. The comment on the label below is about text only, not the check.
        /// </summary>
        internal static FunctionPV CalculateFunction10194(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10194";
            // The double space after "forme" is part of the label, so any code that compares label
            // text has to match it exactly.
            function.Label = "Droit sur la forme  Main-d’œuvre, Matériels, et Tiers qui travaillent sur l’exploitation Catalogne";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10186(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10186";
            function.Label = "Droit sur la forme Registre phyto des parcelles Aragon";
            function.RightType = RightType.None;

            // "99" and "44" are tested with HasRight, while 10134 and 10135 test the same ids with
            // IsRightTypeNone. Screens that look alike can therefore grant differently for the
            // same user.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) && 
                FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: HasRight true on "99" and "44" with "178" other than None gives Right.
                // HasRight false on "44" denies and leaves "178" unread.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same three tests as 10186, so the Aragon registers 10186 to 10189 grant alike.
        /// </summary>
        internal static FunctionPV CalculateFunction10187(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10187";
            function.Label = "Droit sur la forme Registre de traitement des semences Aragon";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) && 
                FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: a user with HasRight on "99" and "44" but "178" at None is refused all
                // seven registers that use this rule.
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10188(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10188";
            // This label reads "Droit sur forme" without "la". The Id, not the label, identifies
            // the screen.
            function.Label = "Droit sur forme Registre de traitement des récoltes,  locaux de stockage et  moyens de transport Aragon";
            // Deny default first, then the same three tests as 10186.
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) && 
                FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same three tests as 10186.
        /// </summary>
        internal static FunctionPV CalculateFunction10189(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10189";
            function.Label = "Droit sur la forme Registre analyse produits phyto Aragon";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) && 
                FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same three tests as 10186, here for the Catalan register; 10198 and 10199 repeat them
        /// for Navarre.
        /// </summary>
        internal static FunctionPV CalculateFunction10195(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10195";
            function.Label = "Droit sur la forme Registre phyto des parcelles Catalogne";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) &&
                FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Functional) &&
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10198(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10198";
            function.Label = "Droit sur la forme Registre phyto des parcelles Navarre";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) && 
                FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                function.RightType = RightType.Right;
            }

            return function;
        }

        internal static FunctionPV CalculateFunction10199(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10199";
            function.Label = "Droit sur la forme Registre de traitement des semences Navarre";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) && 
                FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: HasRight false on "99" denies at once, and neither "44" nor "178" is
                // looked up.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// The sold-harvest registers here and in 10190 keep the HasRight pattern of 10186 but test
        /// "35" in place of "44".
        /// </summary>
        internal static FunctionPV CalculateFunction10200(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10200";
            function.Label = "Droit sur la forme Registre des récoltes commercialisées Navarre";
            function.RightType = RightType.None;

            // "35" is tested with HasRight here and in 10190. The page 5 register in 10129 tests
            // the same id with IsRightTypeNone instead.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) &&
                FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.Functional) &&
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: HasRight true on "99" and "35" with "178" other than None gives Right,
                // and HasRight false on "35" leaves None.
                function.RightType = RightType.Right;
            }

            return function;
        }

        /// <summary>
        /// Same rule as 10200, for the Aragon register of sold harvests.
        /// </summary>
        internal static FunctionPV CalculateFunction10190(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Functional;
            function.Id = "10190";
            function.Label = "Droit sur la forme Registre des récoltes commercialisées Aragon";
            function.RightType = RightType.None;

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Functional) && 
                FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.Functional) && 
                FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") == false)
            {
                // Example: HasRight on "99" and "35" with "178" granted opens both this register
                // and the Navarre one in 10200.
                function.RightType = RightType.Right;
            }

            return function;
        }
    }
}
