/*
 * Computes printing rights for a fixed set of report editions from the rights already held in
 * parameter.Functions. Each method creates a new FunctionPV, stamps it with RightKind
 * ActionOnPrinting, a fixed Id and a fixed Label, starts it at RightType None, and raises it to
 * CreationModificationDeletion only when its own combination of FunctionManagerHelper checks
 * succeeds. The checks look up other functions by string identifier through IsRightTypeNone,
 * HasRight with VisualisationConsultation, IsRightTypeCreation or GetFunction. The methods keep no
 * shared state and do not call each other, so each result depends only on what those helpers
 * report for parameter.Functions.
 */
namespace Lanlavik.PV.Common.Right
{
    using Lanlavik.Rights;

    internal static partial class FunctionsFromComputedRightsCalculator
    {
        #region Droit du Cahier de terrain

        /// <summary>
        /// Désignation du droit : Droit sur l'édition Bilan par parcelle
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10032(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // A new FunctionPV is built on every call, so each computation returns its own object;
            // this method sets only the five members below.
            var f = new FunctionPV();
            // Every method in this file uses RightKinds.ActionOnPrinting from the RightKinds type,
            // which is not the RightKind type passed to HasRight in other methods here.
            f.RightKind = RightKinds.ActionOnPrinting;
            // Id is held as a string, in the same string form as the identifiers this file passes
            // to FunctionManagerHelper.
            f.Id = "10032";
            // The label string is stored exactly as written and matches the edition named in the
            // summary above.
            f.Label = "Droit sur l'édition Bilan par parcelle";
            // None is set before any check, so every path where the condition fails still returns
            // a fully filled FunctionPV whose right is None.
            f.RightType = RightType.None;
            // The only dependency here is function "99": the right is granted exactly when
            // IsRightTypeNone reports false for "99". No HasRight or IsRightTypeCreation test is
            // made.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99"))
            {
                // CreationModificationDeletion is the only value other than None that any method
                // in this file assigns, so every result here is one of those two.
                f.RightType = RightType.CreationModificationDeletion;
            }

            // The caller receives the object even when RightType is still None.
            return f;
        }



        /// <summary>
        /// Désignation du droit : Droit sur l'édition Assolement par culture
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10026(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10026";
            f.Label = "Droit sur l'édition Assolement par culture";
            f.RightType = RightType.None;
            // Two-stage check. If HasRight on "4" with VisualisationConsultation is false, none of
            // the five inner helper calls is made and RightType stays None.
            if (Lanlavik.PV.Common.Right.FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.VisualisationConsultation))
            {
                // The inner test is an OR over "24", "243", "237", "238" and "183": one of them
                // not reported as None is enough, and evaluation stops at the first hit. Example:
                // "4" passes, "24" is None but "243" is not, so the result is
                // CreationModificationDeletion without "237", "238" or "183" being checked.
                if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "24") || !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "243") ||
                    !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "237") || !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "238") ||
                    !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "183"))
                {
                    // Reached only when both stages pass.
                    f.RightType = RightType.CreationModificationDeletion;
                }
            }

            // With "4" failing, the method returns None whatever the five inner functions hold.
            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Liste des parcelles
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10025(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10025";
            f.Label = "Droit sur l'édition Liste des parcelles";
            f.RightType = RightType.None;
            // This condition is the same as in CalculateFunction10026; changing the rule for one
            // edition leaves the other on the old rule unless both are edited.
            if (Lanlavik.PV.Common.Right.FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.VisualisationConsultation))
            {
                // This five-way OR is the exact negation of the all-None test that
                // CalculateFunction10028 and CalculateFunction10029 apply to the same five
                // identifiers. So, for one parameter, 10025 and 10028 are never both granted.
                if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "24") || !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "243") ||
                    !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "237") || !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "238") ||
                    !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "183"))
                {
                    // Granted only when "4" passes HasRight and at least one of the five functions
                    // is not None.
                    f.RightType = RightType.CreationModificationDeletion;
                }
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Assolement par îlot
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10027(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10027";
            f.Label = "Droit sur l'édition Assolement par îlot";
            f.RightType = RightType.None;
            // Both HasRight checks must pass. Unlike 10025 and 10026, only "24" counts here.
            // Example: "4" passes, HasRight on "24" is false and "243" is not None;
            // CalculateFunction10026 is then granted but this edition is not.
            if (Lanlavik.PV.Common.Right.FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.VisualisationConsultation) && Lanlavik.PV.Common.Right.FunctionManagerHelper.HasRight(parameter.Functions, "24", RightKind.VisualisationConsultation))
            {
                // Both checks succeeded, so the right is raised.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Plan des parcelles
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10023(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10023";
            f.Label = "Droit sur l'édition Plan des parcelles";
            f.RightType = RightType.None;
            // This test uses IsRightTypeNone on "4", where the nearby methods use HasRight with
            // VisualisationConsultation. It also requires "114", and neither may be reported as
            // None.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "4") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "114"))
            {
                // With &&, a None on "4" skips the "114" lookup and the right stays None.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Liste des parcelles (sans îlots)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10028(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10028";
            f.Label = "Droit sur l'édition Liste des parcelles (sans îlots)";
            f.RightType = RightType.None;
            // The condition is one positive test on "54" followed by five negated tests, so "24",
            // "237", "243", "238" and "183" must all be None. Example: "54" is not None and "24"
            // is None, but "183" is not, so the result stays None. The order of the && chain only
            // decides which helper calls are skipped, not the result.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "54") && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "24") &&
                Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "237") && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "243") &&
                Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "238") && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "183"))
            {
                // Granted only for a parameter in which none of the five functions that enable
                // 10025 and 10026 is set.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Assolement par culture (sans îlots)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10029(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // The body repeats CalculateFunction10028 apart from Id and Label.
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10029";
            f.Label = "Droit sur l'édition Assolement par culture (sans îlots)";
            f.RightType = RightType.None;
            // This is the same six-part condition as in CalculateFunction10028, so these two
            // editions are always granted or refused together for a given parameter.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "54") && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "24") &&
                Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "237") && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "243") &&
                Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "238") && Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "183"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Bilan de fin de culture
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10039(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10039";
            f.Label = "Droit sur l'édition Bilan de fin de culture";
            f.RightType = RightType.None;
            // A four-way AND over "99", "130", "186" and "241". It is the condition of
            // CalculateFunction10040 and CalculateFunction10041 plus "241", so a parameter that
            // grants this edition also grants those two.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") &&
                !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241"))
            {
                // Any one of the four reported as None leaves the right at None.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Fertilisation Plan de fumure (Réalisé NPK)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10041(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10041";
            f.Label = "Droit sur l'édition Fertilisation Plan de fumure (Réalisé NPK)";
            f.RightType = RightType.None;
            // Three-way AND over "99", "130" and "186"; CalculateFunction10040 uses exactly the
            // same test.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") &&
                !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                // Raised only when all three functions are not None.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Fertilisation Plan de fumure (Réalisé N)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10040(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10040";
            f.Label = "Droit sur l'édition Fertilisation Plan de fumure (Réalisé N)";
            f.RightType = RightType.None;
            // This is the same condition as in CalculateFunction10041, so the N and NPK variants
            // of this edition move together.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") &&
                !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                // Raised only when "99", "130" and "186" all pass.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Balance globale azotée réalisée
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10038(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10038";
            f.Label = "Droit sur l'édition Balance globale azotée réalisée";
            f.RightType = RightType.None;
            // Two kinds of test are mixed: HasRight with VisualisationConsultation on "99" and
            // "130", and IsRightTypeNone on "178". All three must pass, and a false HasRight on
            // "99" skips both remaining calls.
            if (Lanlavik.PV.Common.Right.FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.VisualisationConsultation) && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") &&
                Lanlavik.PV.Common.Right.FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.VisualisationConsultation))
            {
                // Granted only when both HasRight calls return true and "178" is not None.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Cahier de fertilisation N Efficace
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10036(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10036";
            f.Label = "Droit sur l'édition Cahier de fertilisation N Efficace";
            f.RightType = RightType.None;
            // Three-way AND over "99", "125" and "178". CalculateFunction10037 uses the same test,
            // and CalculateFunction10327 adds "241" to it.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                // Raised only when none of the three is reported as None.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Cahier de fertilisation NPK Efficace
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10037(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10037";
            f.Label = "Droit sur l'édition Cahier de fertilisation NPK Efficace";
            f.RightType = RightType.None;
            // This is identical to the condition of CalculateFunction10036, so the N and NPK
            // versions of this edition are granted together.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                // Raised only when "99", "125" and "178" all pass.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Apports organiques d'avant hiver du réalisé
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10327(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10327";
            f.Label = "Droit sur l'édition Apports organiques d'avant hiver du réalisé";
            f.RightType = RightType.None;
            // This is the condition of CalculateFunction10036 plus "241". Example: "99", "125" and
            // "178" pass but "241" is None; 10036 is granted while this edition stays None.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125") &&
                !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241"))
            {
                // All four functions must be not None to reach this line.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Indicateurs environnementaux du réalisé
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10035(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10035";
            f.Label = "Droit sur l'édition Indicateurs environnementaux du réalisé";
            f.RightType = RightType.None;
            // Three-way AND over "99", "120" and "186". It shares "99" and "186" with
            // CalculateFunction10040 but replaces "130" with "120".
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "120") &&
                !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                // Raised only when all three pass.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Cahier de fertilisation NPK Total
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10043(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10043";
            f.Label = "Droit sur l'édition Cahier de fertilisation NPK Total";
            f.RightType = RightType.None;
            // Two-way AND over "99" and "178". CalculateFunction10042, CalculateFunction10044 and
            // CalculateFunction10052 use the same test, so these four editions are granted or
            // refused together.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                // Raised only when neither "99" nor "178" is reported as None.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Cahier de Page de titre - Cahier de fertilisation
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10044(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10044";
            f.Label = "Droit sur l'édition Cahier de Page de titre - Cahier de fertilisation";
            f.RightType = RightType.None;
            // This is the same "99" and "178" test as in CalculateFunction10043.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Cahier de fertilisation N Total
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10042(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10042";
            f.Label = "Droit sur l'édition Cahier de fertilisation N Total";
            f.RightType = RightType.None;
            // This is the same "99" and "178" test as in CalculateFunction10043, so the N Total
            // and NPK Total editions move together.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre phytosanitaire
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10046(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10046";
            f.Label = "Droit sur l'édition Registre phytosanitaire";
            f.RightType = RightType.None;
            // Three-way AND over "99", "44" and "178". Ten methods in this file repeat exactly
            // this test: 10046, 10047, 10048, 10049, 10050, 10053, 10054, 10424, 10055 and 10056.
            // A rule change meant for all of them has to be made in each.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                // Raised only when "99", "44" and "178" all pass.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre phyto des parcelles
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10047(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10047";
            f.Label = "Droit sur l'édition Registre phyto des parcelles";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test also used by CalculateFunction10046.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre phyto des parcelles suivi en conseil
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10048(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10048";
            f.Label = "Droit sur l'édition Registre phyto des parcelles suivi en conseil";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test; only Id and Label differ from
            // CalculateFunction10047.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre de traitement des locaux de stockage (page 3.4 Cuaderno ESP)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10049(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10049";
            f.Label = "Droit sur l'édition Registre de traitement des locaux de stockage (page 3.4 Cuaderno ESP)";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test used by the other register editions in
            // this region.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre de traitement des moyens de transport (page 3.5 Cuaderno ESP)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10050(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10050";
            f.Label = "Droit sur l'édition Registre de traitement des moyens de transport (page 3.5 Cuaderno ESP)";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test; a None on "99" skips both other
            // lookups.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre de traitement des semences (page 3.2 Cuaderno ESP)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10053(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10053";
            f.Label = "Droit sur l'édition Registre de traitement des semences (page 3.2 Cuaderno ESP)";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre de traitement des récoltes (page 3.3 Cuaderno ESP)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10054(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10054";
            f.Label = "Droit sur l'édition Registre de traitement des récoltes (page 3.3 Cuaderno ESP)";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Page de titre - Registre phytosanitaire et IFT
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10424(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10424";
            f.Label = "Droit sur l'édition Page de titre - Registre phytosanitaire et IFT";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test, so this title page is granted exactly
            // when CalculateFunction10046 is.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registro de análisis de productos fitosanitarios
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10055(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10055";
            f.Label = "Droit sur l'édition Registro de análisis de productos fitosanitarios";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Datos agroambientales Castilla y León
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10056(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10056";
            f.Label = "Droit sur l'édition Datos agroambientales Castilla y León";
            f.RightType = RightType.None;
            // This is the shared "99", "44" and "178" test, the last of the ten methods that use
            // it.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre de fertilisation (page 6 Cuaderno ESP)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10052(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10052";
            f.Label = "Droit sur l'édition Registre de fertilisation (page 6 Cuaderno ESP)";
            f.RightType = RightType.None;
            // This is only the "99" and "178" test, without "44". A parameter with "44" reported
            // as None can therefore still grant this edition while refusing the register editions
            // above.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Registre des récoltes commercialisées (page 5 Cuaderno ESP)
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10051(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10051";
            f.Label = "Droit sur l'édition Registre des récoltes commercialisées (page 5 Cuaderno ESP)";
            f.RightType = RightType.None;
            // This is the CalculateFunction10052 test plus "35". Example: "99" and "178" pass but
            // "35" is None; 10052 is granted and this edition stays None.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "35") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                // Raised only when "99", "35" and "178" all pass.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Bilan des IFT par exploitation
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10058(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10058";
            f.Label = "Droit sur l'édition Bilan des IFT par exploitation";
            f.RightType = RightType.None;
            // Three-way AND over "99", "186" and "241", shared with CalculateFunction10059. It
            // equals the CalculateFunction10039 test without "130".
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241"))
            {
                // Raised only when all three pass.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition IFT par parcelle et par appro
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10059(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10059";
            f.Label = "Droit sur l'édition IFT par parcelle et par appro";
            f.RightType = RightType.None;
            // This is the same condition as in CalculateFunction10058.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241"))
            {
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Fiche de travail
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10045(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10045";
            f.Label = "Droit sur l'édition Fiche de travail";
            f.RightType = RightType.None;
            // Two-way AND over "99" and "186". Any parameter that grants CalculateFunction10058
            // also satisfies this test.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                // Raised only when neither function is reported as None.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }


        /// <summary>
        /// Désignation du droit : Droit sur l'édition Indicateurs environnementaux du plan de fumure
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10060(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10060";
            f.Label = "Droit sur l'édition Indicateurs environnementaux du plan de fumure";
            f.RightType = RightType.None;
            // This is the only method in the first region that tests "99" with IsRightTypeCreation
            // instead of !IsRightTypeNone. It then requires "186", "130" and "120" not to be None.
            // If IsRightTypeCreation returns false for "99", the other three calls are skipped.
            if (Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "120"))
            {
                // Raised only when the creation test and all three not-None tests pass.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }

        #endregion


        #region Droit des Autres travaux

        /// <summary>
        /// Désignation du droit : Droit sur l'édition Rapport de synchronisation Bellatro360
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10016(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10016";
            f.Label = "Droit sur l'édition Rapport de synchronisation Bellatro360";
            f.RightType = RightType.None;
            // The outer gate is "140". If IsRightTypeNone reports it as None, neither creation
            // check runs and the result is None.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "140"))
            {
                // The inner test is an OR of IsRightTypeCreation on "99" or "4". When "99" already
                // passes, "4" is not looked up.
                if (Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99") || Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4"))
                {
                    // Reached only with "140" not None and a creation right on at least one of
                    // "99" and "4".
                    f.RightType = RightType.CreationModificationDeletion;
                }
            }

            return f;
        }



        /// <summary>
        /// Désignation du droit : Droit sur l'édition Rapport de synchronisation Smartphone
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10019(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10019";
            f.Label = "Droit sur l'édition Rapport de synchronisation Smartphone";
            f.RightType = RightType.None;
            // The branch depends on whether GetFunction finds "264" at all, not on its RightType.
            // Its presence picks a looser requirement on "99" below.
            if (Lanlavik.PV.Common.Right.FunctionManagerHelper.GetFunction(parameter.Functions, "264") is not null)
            {
                // With "264" present, HasRight with VisualisationConsultation on "99" is enough,
                // together with "158" not None. If this inner test fails, the else-if is not
                // evaluated, so the result is None even when "99" has a creation right.
                if (Lanlavik.PV.Common.Right.FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.VisualisationConsultation) && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "158"))
                {
                    // Granted through the branch where "264" exists.
                    f.RightType = RightType.CreationModificationDeletion;
                }
            }
            else if (Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99") && !Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "158"))
            {
                // Reached only when GetFunction returned null for "264" and the fallback test
                // passed: IsRightTypeCreation on "99" and "158" not None.
                f.RightType = RightType.CreationModificationDeletion;
            }

            // All three outcomes, the two grants and the default None, return through this line.
            return f;
        }



        /// <summary>
        /// Désignation du droit : Droit sur l'édition Parcelles cadastrales par commune
        /// </summary>
        /// <returns>Droit</returns>
        internal static FunctionPV CalculateFunction10020(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            var f = new FunctionPV();
            f.RightKind = RightKinds.ActionOnPrinting;
            f.Id = "10020";
            f.Label = "Droit sur l'édition Parcelles cadastrales par commune";
            f.RightType = RightType.None;
            // The single dependency is "181": the right is granted exactly when IsRightTypeNone
            // reports false for it.
            if (!Lanlavik.PV.Common.Right.FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "181"))
            {
                // No other function is consulted, so this edition does not depend on "99" or "4"
                // as the other editions do.
                f.RightType = RightType.CreationModificationDeletion;
            }

            return f;
        }

        #endregion
    }
}
