/*
 * Derives extra rights from the rights a user already has: each method builds a new FunctionPV
 * with a fixed Id, Label and RightKind, then sets its RightType, and sometimes Modification, only
 * from queries on parameter.Functions. The methods share no state and none reads another method's
 * result, so they can run in any order. The three Internet-kind methods map the strongest level
 * found on two source rights onto a tiered result. The Computed-kind methods mostly start at None
 * and rise to Creation when a boolean mix of source-right tests holds, where "held" below means
 * IsRightTypeNone returns false.
 */
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Common.Right
{
    internal static partial class FunctionsFromComputedRightsCalculator
    {
        /// <summary>
        /// Tiered mapping over rights 45 and 43, tried from strongest to weakest so the first level
        /// found on either source wins. Creation on either gives Creation with Modification 0.
        /// Otherwise Modification on either gives RightType Creation with Modification 1. Otherwise
        /// Consultation on either gives Consultation, and otherwise None. For example, 45 at
        /// Consultation and 43 at Modification takes the second branch and yields Creation with
        /// Modification 1. In the last two branches Modification keeps whatever FunctionPV
        /// initializes it to.
        /// </summary>
        internal static FunctionPV CalculateFunction10221(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Internet;
            function.Id = "10221";
            function.Label = "Fonctionalité calculée sur la disponibilité des boutons du navigateur";
            // Creation is preset because the first two branches only set Modification and rely on
            // this RightType staying in place.
            function.RightType = Lanlavik.Rights.RightType.Creation;
            if (parameter.Functions.IsRightTypeCreation("45") || parameter.Functions.IsRightTypeCreation("43"))
                function.Modification = 0;
            else if (parameter.Functions.IsRightTypeModification("45") || parameter.Functions.IsRightTypeModification("43"))
                function.Modification = 1;
            else if (parameter.Functions.IsRightTypeConsultation("45") || parameter.Functions.IsRightTypeConsultation("43"))
                function.RightType = Lanlavik.Rights.RightType.Consultation;
            else
                function.RightType = Lanlavik.Rights.RightType.None;
            return function;
        }

        /// <summary>
        /// Same tiered mapping as function 10221, but over rights 111 and 112; for example, 111
        /// None and 112 Creation hits the first branch and gives Creation with Modification 0.
        /// </summary>
        internal static FunctionPV CalculateFunction10222(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Internet;
            function.Id = "10222";
            function.Label = "Fonctionalité calculée sur la disponibilité des boutons du navigateur";
            function.RightType = Lanlavik.Rights.RightType.Creation;
            if (parameter.Functions.IsRightTypeCreation("111") || parameter.Functions.IsRightTypeCreation("112"))
                function.Modification = 0;
            else if (parameter.Functions.IsRightTypeModification("111") || parameter.Functions.IsRightTypeModification("112"))
                function.Modification = 1;
            else if (parameter.Functions.IsRightTypeConsultation("111") || parameter.Functions.IsRightTypeConsultation("112"))
                function.RightType = Lanlavik.Rights.RightType.Consultation;
            else
                function.RightType = Lanlavik.Rights.RightType.None;
            return function;
        }

        /// <summary>
        /// Any one of rights 51, 53, 27, 113 or 150 held is enough. The source level is not carried
        /// over, so a single Consultation right still yields Creation.
        /// </summary>
        internal static FunctionPV CalculateFunction10223(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10223";
            function.Label = "Fonctionalité calculée sur l'affichage du menu appro";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("51")
                || !parameter.Functions.IsRightTypeNone("53")
                || !parameter.Functions.IsRightTypeNone("27")
                || !parameter.Functions.IsRightTypeNone("113")
                || !parameter.Functions.IsRightTypeNone("150"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Same any-of gate as function 10223, over rights 54, 77 and 79.
        /// </summary>
        internal static FunctionPV CalculateFunction10224(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10224";
            function.Label = "Fonctionalité calculée sur l'affichage du menu assolement";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("54")
                || !parameter.Functions.IsRightTypeNone("77")
                || !parameter.Functions.IsRightTypeNone("79"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Tiered mapping like function 10221, over rights 41 and 42; both at None falls through
        /// every branch and yields None.
        /// </summary>
        internal static FunctionPV CalculateFunction10225(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Internet;
            function.Id = "10225";
            function.Label = "droit calculé gérant la navigation";
            function.RightType = Lanlavik.Rights.RightType.Creation;
            if (parameter.Functions.IsRightTypeCreation("41") || parameter.Functions.IsRightTypeCreation("42"))
                function.Modification = 0;
            else if (parameter.Functions.IsRightTypeModification("41") || parameter.Functions.IsRightTypeModification("42"))
                function.Modification = 1;
            else if (parameter.Functions.IsRightTypeConsultation("41") || parameter.Functions.IsRightTypeConsultation("42"))
                function.RightType = Lanlavik.Rights.RightType.Consultation;
            else
                function.RightType = Lanlavik.Rights.RightType.None;
            return function;
        }

        /// <summary>
        /// Creation when right 29 or right 30 is held.
        /// </summary>
        internal static FunctionPV CalculateFunction10226(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10226";
            function.Label = "Fonctionalité calculée pour les matériels dans intervention";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("29")
                || !parameter.Functions.IsRightTypeNone("30"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Both rights 114 and 28 must be exactly Creation through GetRightType, so any weaker
        /// level on either leaves the result at None.
        /// </summary>
        internal static FunctionPV CalculateFunction10227(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10227";
            function.Label = "Fonctionalité calculée pour les préférences générales Carto";
            function.RightType = Lanlavik.Rights.RightType.None;

            if (parameter.Functions.GetRightType("114") == Lanlavik.Rights.RightType.Creation
                && parameter.Functions.GetRightType("28") == Lanlavik.Rights.RightType.Creation)
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Creation when right 22 or right 23 is held.
        /// </summary>
        internal static FunctionPV CalculateFunction10228(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10228";
            function.Label = "Droit calculé sur l'affichage des tiers externes";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("22") || !parameter.Functions.IsRightTypeNone("23"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Either right 19 or right 127 at exactly Creation gives Creation; weaker levels on both
        /// leave None.
        /// </summary>
        internal static FunctionPV CalculateFunction10229(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10229";
            function.Label = "Fonctionalité calculée pour les groupes d'exploitations";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (parameter.Functions.GetRightType("19") == Lanlavik.Rights.RightType.Creation ||
                parameter.Functions.GetRightType("127") == Lanlavik.Rights.RightType.Creation)
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Works in two steps. First the result mirrors right 20, copying its RightType and setting
        /// Modification to 1 only when IsRightTypeModification is true for right 20. Then, when
        /// right 19 is not Creation but right 20 is, the result is forced to Creation. With 19 and
        /// 20 both at Creation, the copied values from the first step stand. No RightType is
        /// preset, so when GetFunction("20") returns null it keeps FunctionPV's initial value
        /// unless the second step applies.
        /// </summary>
        internal static FunctionPV CalculateFunction10230(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10230";
            function.Label = "Fonctionalité calculée pour le multi-exploitation dans la saisie des exploitations";
            if (parameter.Functions.GetFunction("20") != null)
            {
                function.RightType = parameter.Functions.GetFunction("20").RightType;
                function.Modification = parameter.Functions.IsRightTypeModification("20") ? (short)1 : (short)0;
            }
            if (parameter.Functions.GetRightType("19") != Lanlavik.Rights.RightType.Creation &&
                parameter.Functions.GetRightType("20") == Lanlavik.Rights.RightType.Creation)
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
                // Only a CoopStructure user gets Modification 1 here; for any other user kind the
                // Modification copied from right 20 is kept. Example: 19 at Consultation, 20 at
                // Creation and a CoopStructure user give Creation with Modification 1.
                if (parameter.Functions.GetUserThirdUserKind() == Lanlavik.PV.Common.ThirdUserKind.CoopStructure)
                    function.Modification = 1;
            }
            return function;
        }

        /// <summary>
        /// Both rights 10 and 118 must be exactly Creation.
        /// </summary>
        internal static FunctionPV CalculateFunction10232(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10232";
            function.Label = "Fonctionalité calculée pour le bouton du mode paramétreur";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (parameter.Functions.GetRightType("10") == Lanlavik.Rights.RightType.Creation &&
                parameter.Functions.GetRightType("118") == Lanlavik.Rights.RightType.Creation)
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Applies only when the ReferentialSyncId task is available and the PreReferentialSyncId
        /// task is not; in every other case the result stays None.
        /// </summary>
        internal static FunctionPV CalculateFunction10233(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10233";
            function.Label = "Fonctionalité calculée pour le bouton de MAJ du référentiel";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (parameter.Functions.GetTaskPVAvailability(Lanlavik.PV.Common.Task.TaskPVRule.ReferentialSyncId)
                && !parameter.Functions.GetTaskPVAvailability(Lanlavik.PV.Common.Task.TaskPVRule.PreReferentialSyncId))
            {
                // Inside that gate, any held level on right 13 keeps the result at None. Only when
                // right 13 is None is right 119's type copied as is, so the result is whatever
                // GetRightType gives for 119 rather than just Creation or None. Example: 13 None
                // and 119 Consultation give Consultation.
                if (!parameter.Functions.IsRightTypeNone("13"))
                    function.RightType = Lanlavik.Rights.RightType.None;
                else
                    function.RightType = parameter.Functions.GetRightType("119");
            }
            return function;
        }

        /// <summary>
        /// Creation when right 102 or right 120 is held.
        /// </summary>
        internal static FunctionPV CalculateFunction10234(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10234";
            function.Label = "Fonctionalité calculée pour les saisie des effectifs ou saisie des stocks";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("102")
                || !parameter.Functions.IsRightTypeNone("120"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Creation when right 54 or right 100 is held; right 54 also feeds function 10224.
        /// </summary>
        internal static FunctionPV CalculateFunction10235(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10235";
            function.Label = "Droit calculé sur l'affichage des préférences de l'écran de démarrage";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("54")
                || !parameter.Functions.IsRightTypeNone("100"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Rights 99 and 28 must both be held.
        /// </summary>
        internal static FunctionPV CalculateFunction10236(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10236";
            function.Label = "Droit calculé sur les préférences intervs";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("99")
                && !parameter.Functions.IsRightTypeNone("28"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// The only method here whose condition mixes &amp;&amp; and || without full grouping.
        /// </summary>
        internal static FunctionPV CalculateFunction10237(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10237";
            function.Label = "Fonctionalité calculée sur la présence du module fumure ou Affichage des associations avec les listes Fumure";
            function.RightType = Lanlavik.Rights.RightType.None;
            // Because && binds tighter than ||, this reads as ((125 or 206 held) and 241 held) or
            // 13 held. So right 13 alone is enough: 13 at Consultation with 125, 206 and 241 all
            // None gives Creation. With 125 held, 241 None and 13 None, the result is None.
            if ((!parameter.Functions.IsRightTypeNone("125") || !parameter.Functions.IsRightTypeNone("206"))
             && !parameter.Functions.IsRightTypeNone("241") || !parameter.Functions.IsRightTypeNone("13"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Creation when right 138 or right 205 is held.
        /// </summary>
        internal static FunctionPV CalculateFunction10238(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10238";
            function.Label = "Fonctionalité calculée sur la présence du module PAC ou module agriculteur partenaire";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("138")
                || !parameter.Functions.IsRightTypeNone("205"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Rights 28 and 154 must both be held. The same pair forms the second route of function
        /// 10240, so whenever this returns Creation, so does 10240.
        /// </summary>
        internal static FunctionPV CalculateFunction10239(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10239";
            function.Label = "Préférences de synchro technicien";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("28") &&
                !parameter.Functions.IsRightTypeNone("154"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Two routes give Creation. In the first, at least one of 140, 158 or 154 is held and 99
        /// or 4 passes IsRightTypeCreation. In the second, 28 and 154 are both held. Example: 158
        /// at Consultation with 4 at Creation takes the first route. 28 and 154 at Consultation
        /// take the second route even when neither 99 nor 4 is at Creation.
        /// </summary>
        internal static FunctionPV CalculateFunction10240(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10240";
            function.Label = "Fonctionnalité calculée des préférences de synchronisation";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (((!parameter.Functions.IsRightTypeNone("140") ||
              !parameter.Functions.IsRightTypeNone("158") ||
              !parameter.Functions.IsRightTypeNone("154"))
              && (parameter.Functions.IsRightTypeCreation("99") ||
              parameter.Functions.IsRightTypeCreation("4"))) ||
              (!parameter.Functions.IsRightTypeNone("28") && !parameter.Functions.IsRightTypeNone("154")))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Like the first route of function 10240, but right 154 is dropped from the first group,
        /// and right 280 must fail IsRightTypeCreation. Example: 140 held and 99 at Creation give
        /// Creation only while 280 is not at Creation.
        /// </summary>
        internal static FunctionPV CalculateFunction10241(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10241";
            function.Label = "Fonctionnalité calculée des préférences de synchronisation mobilité";
            function.RightType = Lanlavik.Rights.RightType.None;
            if ((!parameter.Functions.IsRightTypeNone("140") ||
                 !parameter.Functions.IsRightTypeNone("158")) &&
               (parameter.Functions.IsRightTypeCreation("99") ||
                parameter.Functions.IsRightTypeCreation("4")) &&
               (!parameter.Functions.IsRightTypeCreation("280")))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Functions 10243, 10244 and 10245 split on rights 150 and 143. This one needs 150 held
        /// and 143 None, 10244 needs the reverse, and 10245 needs both. So at most one of the three
        /// is Creation for a given set of rights, and 10246 is Creation whenever any of them is.
        /// </summary>
        internal static FunctionPV CalculateFunction10243(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10243";
            function.Label = "Fonctionalité calculée pour la visibilité du libellé sur le bouton stock appros (droit !143 & 150)";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("150")
                && parameter.Functions.IsRightTypeNone("143"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Besides 143 held and 150 None, at least one of 41, 42, 43, 45, 111, 112 or 44 must be
        /// held. These are the sources of the tiered functions 10221, 10222 and 10225, plus 44.
        /// Example: 143 and 44 at Consultation with 150 None give Creation; the same with all seven
        /// None gives None.
        /// </summary>
        internal static FunctionPV CalculateFunction10244(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10244";
            function.Label = "Fonctionalité calculée pour la visibilité du libellé sur le bouton stock appros (droit 143 & !150)";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("143") &&
                parameter.Functions.IsRightTypeNone("150"))
            {
                if (
                    !parameter.Functions.IsRightTypeNone("41") ||
                    !parameter.Functions.IsRightTypeNone("42") ||
                    !parameter.Functions.IsRightTypeNone("43") ||
                    !parameter.Functions.IsRightTypeNone("45") ||
                    !parameter.Functions.IsRightTypeNone("111") ||
                    !parameter.Functions.IsRightTypeNone("112") ||
                    !parameter.Functions.IsRightTypeNone("44")
                   )
                {
                    function.RightType = Lanlavik.Rights.RightType.Creation;
                }
            }
            return function;
        }

        /// <summary>
        /// Rights 150 and 143 must both be held.
        /// </summary>
        internal static FunctionPV CalculateFunction10245(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10245";
            function.Label = "Fonctionalité calculée pour la visibilité du libellé sur le bouton stock appros et de la colonne valeur stock fin (prix et stock appro) 143 et 150";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("150")
                && !parameter.Functions.IsRightTypeNone("143"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// Either right 150 or right 143 held is enough.
        /// </summary>
        internal static FunctionPV CalculateFunction10246(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10246";
            function.Label = "Visibilité du Filtre metier sur le bouton stock appros et les boutons factures (doit 143 ou 150)";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("150")
                || !parameter.Functions.IsRightTypeNone("143"))
            {
                function.RightType = Lanlavik.Rights.RightType.Creation;
            }
            return function;
        }

        /// <summary>
        /// All three of rights 35, 143 and 276 must be held.
        /// </summary>
        internal static FunctionPV CalculateFunction10247(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10247";
            function.Label = "Visibilité du bouton de la saisie des prix des produits récoltés";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("35") &&
                !parameter.Functions.IsRightTypeNone("143") &&
                !parameter.Functions.IsRightTypeNone("276"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Rights 21 and 143 must both be held.
        /// </summary>
        internal static FunctionPV CalculateFunction10403(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10403";
            function.Label = "Visibilité du bouton de la saisie des coûts des mains-d'oeuvre";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("21") &&
                !parameter.Functions.IsRightTypeNone("143"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Rights 30 and 143 must both be held, so Consultation on each is enough.
        /// </summary>
        internal static FunctionPV CalculateFunction10404(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10404";
            function.Label = "Visibilité du bouton menu de la saisie des coûts du matériels 143 et 30 au moins en consultation";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("30") &&
                !parameter.Functions.IsRightTypeNone("143"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Rights 131 and 132 must both pass IsRightTypeCreation; a held but weaker level on either
        /// leaves None.
        /// </summary>
        internal static FunctionPV CalculateFunction10248(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10248";
            function.Label = "Droit du bouton ajouter en pied de liste des formes";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (parameter.Functions.IsRightTypeCreation("131") && parameter.Functions.IsRightTypeCreation("132"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Needs 104 and 132 both held and at least one of 178 or 186 held. This is 10250's
        /// condition with 160 dropped from the middle group, so a Creation here always comes with a
        /// Creation from 10250.
        /// </summary>
        internal static FunctionPV CalculateFunction10249(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10249";
            function.Label = "Droit de Saisie des editions et des formes";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("104") &&
                !parameter.Functions.IsRightTypeNone("132")
                && (!parameter.Functions.IsRightTypeNone("178") ||
                    !parameter.Functions.IsRightTypeNone("186"))
                )
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Creation when 104 is held, 132 or 160 is held, and 178 or 186 is held. Example: 104, 160
        /// and 186 at Consultation with 132 and 178 None give Creation.
        /// </summary>
        internal static FunctionPV CalculateFunction10250(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10250";
            function.Label = "Droit de Saisie des editions et des formes";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("104")
                && (!parameter.Functions.IsRightTypeNone("132") ||
                    !parameter.Functions.IsRightTypeNone("160"))
                && (!parameter.Functions.IsRightTypeNone("178") ||
                    !parameter.Functions.IsRightTypeNone("186"))
               )
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Requires 132 and 160 both None, so it is never Creation together with 10250 or 10249.
        /// The tests on 104 and on 178 or 186 match 10250.
        /// </summary>
        internal static FunctionPV CalculateFunction10251(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10251";
            function.Label = "Droit de Saisie de editions";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (parameter.Functions.IsRightTypeNone("132") &&
                parameter.Functions.IsRightTypeNone("160") &&
                !parameter.Functions.IsRightTypeNone("104")
                && (!parameter.Functions.IsRightTypeNone("178") ||
                    !parameter.Functions.IsRightTypeNone("186"))
               )
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        internal static FunctionPV CalculateFunction10252(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10252";
            function.Label = "Droit de Saisie des catégories d'éditions";
            function.RightType = Lanlavik.Rights.RightType.None;
            // tmp receives 10250's outcome without touching function.RightType, which stays None
            // unless the final test passes.
            var tmp = Lanlavik.Rights.RightType.None;
            if (!parameter.Functions.IsRightTypeNone("104")
                && (!parameter.Functions.IsRightTypeNone("132") ||
                    !parameter.Functions.IsRightTypeNone("160"))
                && (!parameter.Functions.IsRightTypeNone("178") ||
                    !parameter.Functions.IsRightTypeNone("186"))
               )
                tmp = Lanlavik.Rights.RightType.Creation;

            // When 160 is held, the middle group of the first test already holds. So this gives
            // Creation exactly when 160 is held and either 104 is None or both 178 and 186 are
            // None. Example: 160 at Consultation with 104 None gives Creation, while 160, 104 and
            // 178 all held give None.
            if (tmp == Lanlavik.Rights.RightType.None && !parameter.Functions.IsRightTypeNone("160"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// Rights 103 and 131 must both pass IsRightTypeCreation.
        /// </summary>
        internal static FunctionPV CalculateFunction10253(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10253";
            function.Label = "Droit d'export des éditions";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (parameter.Functions.IsRightTypeCreation("103") && parameter.Functions.IsRightTypeCreation("131"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }

        /// <summary>
        /// A single test on right 103 passing IsRightTypeCreation; unlike function 10253, right 131
        /// is not checked.
        /// </summary>
        internal static FunctionPV CalculateFunction10254(Lanlavik.PV.Common.Right.FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Computed;
            function.Id = "10254";
            function.Label = "Droit d'import des éditions";
            function.RightType = Lanlavik.Rights.RightType.None;
            if (parameter.Functions.IsRightTypeCreation("103"))
                function.RightType = Lanlavik.Rights.RightType.Creation;
            return function;
        }
    }
}
