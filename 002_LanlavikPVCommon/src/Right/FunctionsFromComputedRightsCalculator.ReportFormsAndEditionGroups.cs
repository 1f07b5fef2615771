using IW = Lanlavik.Rights;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Helper de calcul de la valeur d'un FunctionPV déduit du paramétrage des droits
    /// </summary>
    internal static partial class FunctionsFromComputedRightsCalculator
    {
        /// <summary>
        /// Bilan MO par opération par exploitation (10388)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10388(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Every calculation in this class returns only modification or none, never an
            // intermediate right type. Access follows from related functions as follows: 68 and 19
            // must pass HasRight at identity level, and 186 must not be of right type none.
            // HasRight and IsRightTypeNone are distinct checks, so when editing a rule keep the
            // helper each function already uses. The labour-report forms 10388, 10386, 10389 and
            // 10381 share this exact condition and must be changed together.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10388",
                Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre par opération par exploitation",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan MO par parcelle par exploitation (10386)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10386(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as 10388, 10389 and 10381: 68 and 19 at identity level, and 186 not
            // none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10386",
                Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre par parcelle par exploitation",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan MO synthétique par exploitation (10389)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10389(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as the other labour reports: 68 and 19 at identity level, and 186 not
            // none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10389",
                Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre synthétique par exploitation",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan MO par exploitation (10381)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10381(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as the other labour reports: 68 and 19 at identity level, and 186 not
            // none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10381",
                Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre par exploitation",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "19", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan des consommations par culture (10342)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10342(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // The only requirement is that 99 passes HasRight at identity level, with no 186
            // condition, unlike the labour and N-input reports.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10342",
                Label = "Droit sur la forme Bilan des consommations par culture",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.identity)) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Contrôle des apports N (10400)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10400(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // The grouping matters here. Either 68 or 130 held at identity level is enough, but
            // 186 must still not be of right type none in both cases. Moving the parentheses so
            // the 186 test binds only to 130 would grant access through 68 alone.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10400",
                Label = "Droit sur la forme Contrôle des apports N",
                RightType = ((FunctionManagerHelper.HasRight(parameter.Functions, "68", RightKind.identity) || FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.identity)) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Contrôle des apports N du plan de fumure (10462)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10462(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Both 130 and 178 only need to be not of right type none; no identity-level HasRight
            // is required. This matches report group 10174.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10462",
                Label = "Droit sur la forme Contrôle des apports N du plan de fumure",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan fourrager (10407)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10407(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Function 130 and function 116 must both pass HasRight at identity level, and 186
            // must not be none. This is the same pattern as the labour reports but with 130 and
            // 116 in place of 68 and 19.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10407",
                Label = "Droit sur la forme Bilan fourrager",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "116", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan des récoltes par client livré (10334)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10334(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Function 99 and function 35 must both pass HasRight at identity level. The harvest
            // forms 10334, 10335, 10336 and 10564 share this condition.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10334",
                Label = "Droit sur la forme Bilan des récoltes par client livré",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.identity)) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan des récoltes par parcelle (10335)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10335(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as 10334: 99 and 35 at identity level.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10335",
                Label = "Droit sur la forme Bilan des récoltes par parcelle",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.identity)) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan des récoltes par produit récolté (10336)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10336(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as 10334: 99 and 35 at identity level.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10336",
                Label = "Droit sur la forme Bilan des récoltes par produit récolté",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.identity)) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bilan des lots récoltés (10564)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10564(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as 10334: 99 and 35 at identity level.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10564",
                Label = "Droit sur la forme Bilan des lots récoltés",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.identity) && FunctionManagerHelper.HasRight(parameter.Functions, "35", RightKind.identity)) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Fiche étique traçabilité (10412)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10412(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Function 99 must pass HasRight at identity level, and 178 must not be none. Ids
            // 10412 and 10433 carry the same label and the same condition.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10412",
                Label = "Droit sur la forme Fiche traçabilité",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Fiche étique traçabilité (10433)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10433(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as 10412: 99 at identity level, and 178 not none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10433",
                Label = "Droit sur la forme Fiche traçabilité",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Aide à la déclaration de flux d'azote (10398)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10398(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // All four conditions are required. Function 116 must pass HasRight at identity level,
            // and 120, 150 and 250 must each not be of right type none. Losing any single one
            // refuses the form.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10398",
                Label = "Droit sur la forme Aide à la déclaration de flux d'azote",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "116", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "120") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "150") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "250")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Couverture du sol sur les terres ouvertes (10345)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10345(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Only 275 is consulted, and it must not be none. Forms 10345, 10346 and 10347 and
            // category 10351 all follow this single function.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10345",
                Label = "Droit sur la forme Couverture du sol sur les terres ouvertes",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "275")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Utilisation des surfaces - assolement et nombre de cultures (10346)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10346(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as 10345: 275 not none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10346",
                Label = "Droit sur la forme Utilisation des surfaces - assolement et nombre de cultures",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "275")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Surfaces de promotion de la biodiversité (SPB) (10347)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10347(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as 10345: 275 not none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10347",
                Label = "Droit sur la forme Surfaces de promotion de la biodiversité (SPB)",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "275")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Plan d'épandage tableau (10451)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10451(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 261 alone: modification unless 261 is of right type none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10451",
                Label = "Droit sur la forme Plan d'épandage tableau",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "261")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Bordereau de livraison d'effluents (10395)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10395(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 250 alone. Form 10398 also requires 250 not none, among other conditions.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10395",
                Label = "Droit sur la forme Bordereau de livraison d'effluents",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "250")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Itinéraire technique (10172)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10172(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Granted whenever 99 is not none. This is looser than the HasRight identity checks on
            // 99 used by several forms.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10172",
                Label = "Droit sur le groupe d'édition Itinéraire technique",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Parcellaire (10170)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10170(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 4 alone with a not-none test, whereas import 10149 requires creation on 4.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10170",
                Label = "Droit sur le groupe d'édition Parcellaire",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "4")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Fertilisation réalisée (10171)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10171(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 178 alone. Groups 10176 and 10361 use the same test.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10171",
                Label = "Droit sur le groupe d'édition Fertilisation réalisée",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Appro (10173)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10173(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same not-none test on 99 as 10172 and 10175.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10173",
                Label = "Droit sur le groupe d'édition Appro",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Fertilisation prévisionnelle (10174)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10174(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same condition as form 10462: 130 and 178 both not none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10174",
                Label = "Droit sur le groupe d'édition Fertilisation prévisionnelle",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Registre phyto et IFT (10175)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10175(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same not-none test on 99 as 10172 and 10173.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10175",
                Label = "Droit sur le groupe d'édition Registre phyto et IFT",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Cuaderno de campo (10176)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10176(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same not-none test on 178 as 10171.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10176",
                Label = "Droit sur le groupe d'édition Cuaderno de campo",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Déclaration PAC (10341)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10341(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 138 alone. Labels 10414 use the same test, and theme 10309 accepts 138 as
            // one alternative.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10341",
                Label = "Droit sur le groupe d'édition Déclaration PAC",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "138")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Quaderno di campagna (10361)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10361(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same not-none test on 178 as 10171.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10361",
                Label = "Droit sur la catégorie d'édition Quaderno di campagna",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Récolte (10340)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10340(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // For the Récolte group, 99 and 35 only need to be not none. This is looser than the
            // identity-level HasRight required by the harvest forms, so a user may see the group
            // yet be refused those forms.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10340",
                Label = "Droit sur le groupe d'édition Récolte",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "35")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// PER (10351)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10351(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // The PER category follows 275 alone, like its forms.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10351",
                Label = "Droit sur la catégorie d'édition PER",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "275")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur le Theme des ilots (10061)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10061(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 24 with a not-none test, like labels 10415. The imports on 24 instead
            // require RightKind.action.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10061",
                Label = "Droit sur le Theme des ilots",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "24")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur le Theme des outils de pilotage N (10062)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10062(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 212 alone: modification unless 212 is of right type none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10062",
                Label = "Droit sur le Theme des outils de pilotage N",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "212")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur le Theme Culture PAC (10309)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10309(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // This is the only rule here built purely from alternatives. The theme is granted if
            // any one of 205, 138 or 190 is not of right type none, and it is refused only when
            // all three are none. Turning an || into && would narrow access to users who hold all
            // three.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10309",
                Label = "Droit sur le Theme Culture PAC",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "205") || !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "138") || !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "190")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur les étiquettes concernant les cahiers des charges (10442)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10442(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 223 alone: modification unless 223 is of right type none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10442",
                Label = "Droit sur les étiquettes concernant les cahiers des charges",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "223")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur les étiquettes concernant les OAD Phyto (10443)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10443(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Two conditions must hold for modification: function 252 must not be of right type
            // none, and the deployment must be either ConfigurationType.Enterprise or
            // OrganismMobilityMode.inClient. Every other combination yields none, including a user
            // who holds 252 under any other configuration and mobility mode. This is the only
            // calculation here that reads CurrentConfigurationType or CurrentMobilityMode, so it
            // can differ between two users whose function lists are identical.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10443",
                Label = "Droit sur les étiquettes concernant les OAD Phyto",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "252")) ? ((parameter.CurrentConfigurationType == ConfigurationType.Enterprise || parameter.CurrentMobilityMode == OrganismMobilityMode.inClient) ? IW.RightType.modification : IW.RightType.none) : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur les étiquettes concernant la PAC (10414)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10414(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same not-none test on 138 as group 10341.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10414",
                Label = "Droit sur les étiquettes concernant la PAC",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "138")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur les étiquettes concernant les îlots (10415)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10415(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Same not-none test on 24 as theme 10061.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10415",
                Label = "Droit sur les étiquettes concernant les îlots",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "24")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur les étiquettes concernant les analyses de sol (10421)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10421(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Follows 6 alone: modification unless 6 is of right type none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10421",
                Label = "Droit sur les étiquettes concernant les analyses de sol",
                RightType = (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "6")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur l'import des ilots Telepac (SHP) (10144)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10144(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Function 24 is checked at RightKind.action here, whereas the theme and label rules
            // on 24 only require it not to be of right type none. Import therefore needs more than
            // viewing islands. Function 241 must also not be none; 10147 drops this second
            // condition.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10144",
                Label = "Droit sur l'import des ilots Telepac (SHP)",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "24", RightKind.action) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur l'import des ilots (plan uniquement) (10147)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10147(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // This is the same action-level test on 24 as 10144 but without the 241 condition. A
            // user can therefore be allowed this plan-only import while being refused 10144.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10147",
                Label = "Droit sur l'import des ilots (plan uniquement)",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "24", RightKind.action)) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur l'import EDI (DAP) (10149)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10149(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // This rule mixes three different helper checks. Function 4 must satisfy
            // IsRightTypeCreation, which is a stricter test than the not-none tests used
            // elsewhere. Function 99 is checked with RightKind.action rather than identity, and
            // 241 must not be of right type none. Relaxing 4 to a not-none test would change who
            // may run the import.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10149",
                Label = "Droit sur l'import EDI (DAP)",
                RightType = (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4") && FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.action) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241")) ? IW.RightType.modification : IW.RightType.none
            };
        }

        /// <summary>
        /// Droit sur l'export EDI (DAP) (10150)
        /// </summary>
        /// <param name="parameter">Paramètres du calcul de l'identité de la fonction</param>
        internal static FunctionPV CalculateFunction10150(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Export uses 99 at RightKind.identity, while import 10149 requires 99 at
            // RightKind.action plus creation on 4. Export can therefore be granted to users who
            // cannot import. Both require 241 not to be of right type none.
            return new FunctionPV()
            {
                RightKind = RightKinds.identity,
                Id = "10150",
                Label = "Droit sur l'export EDI (DAP)",
                RightType = (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.identity) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241")) ? IW.RightType.modification : IW.RightType.none
            };
        }
    }
}
