/*
 * Computes derived display rights for screens, prints, imports and admin features, one FunctionPV
 * per method. The inputs are the rights already present in parameter.Functions and, for the
 * arboriculture right, the caller's activity list. Each method builds a new FunctionPV with
 * RightKind Display and a fixed Id and Label, and ends with RightType either None or Modification.
 * Modification is granted only when every nested condition on source rights, the configuration
 * type, the mobility mode or the admin flag holds. The methods keep no state of their own, so they
 * can be called in any order, but each result depends on parameter.Functions already holding the
 * source rights it queries.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;
using System.Linq;

namespace Lanlavik.PV.Common.Right
{
    internal static partial class FunctionsFromComputedRightsCalculator
    {
        #region Droits sur formes et éditions mainsOeuvre

        /// <summary>
        /// Grants Modification only when C_68 has a Display right and C_186 is not None.
        /// CalculateFunction10550 uses the identical rule, so the form and the print give the same
        /// result for a given Functions list.
        /// </summary>
        internal static FunctionPV CalculateFunction10549(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Starting at None means any failed check leaves the right denied; only the innermost
            // branch upgrades it.
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10549;
            function.Label = "Droit\u00A0sur\u00A0la forme\u00A0Bilan main-d'oeuvre par mois";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_68, RightKind.Display))
            {
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_186))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Same rule as 10549 (Display right on C_68 plus C_186 not None). Changing one condition
        /// without the other makes the form and the print diverge.
        /// </summary>
        internal static FunctionPV CalculateFunction10550(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10550;
            function.Label = "Droit\u00A0sur\u00A0l'édition\u00A0Bilan main-d'oeuvre par mois";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_68, RightKind.Display))
            {
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_186))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Needs a Display right on C_195 and at least one activity whose kind includes the Agro
        /// flag. The activity list is a separate argument from the caller, not part of parameter.
        /// </summary>
        internal static FunctionPV CalculateFunction10557(
          FunctionsFromComputedRightsCalculatorParameter parameter, ActivityCollection activities)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10557;
            function.Label = "Droit sur le complément de données plantation en arboriculture";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_195, RightKind.Display))
            {
                // Each activity's Code is converted to an ActivityKinds value and tested with
                // HasFlag, which is true when all bits of Agro are set, so combined kinds that
                // include Agro also qualify. An empty collection makes Any return false and leaves
                // None; a null collection makes Any throw ArgumentNullException.
                if (activities.Any(activity => (((ActivityKinds)EnumHelper.GetValueOfEnum<PV.Common.ActivityKinds>(activity.Code)).HasFlag(ActivityKinds.Agro))))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        #endregion

        #region Droits sur divers écrans

        /// <summary>
        /// Three nested gates: the user must be an admin, the configuration type must be Customer,
        /// and the mobility mode must differ from WithoutReadOnly. Failing any one of them keeps
        /// None.
        /// </summary>
        internal static FunctionPV CalculateFunction10554(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10554;
            function.Label = "Droit sur le diagnostic Geofolink";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.GetIsUserAdmin(parameter.Functions))
            {
                if (parameter.CurrentConfigurationType == ConfigurationType.Customer)
                {
                    if (parameter.CurrentMobilityMode != OrganismMobilityMode.WithoutReadOnly)
                    {
                        function.RightType = RightType.Modification;
                    }
                }
            }
            return function;
        }

        /// <summary>
        /// Unlike its neighbours, this method does not preset RightType, so both branches below
        /// must assign it. The result is Modification only outside WithoutReadOnly mobility mode
        /// and with a Display right on C_195.
        /// </summary>
        internal static FunctionPV CalculateFunction10560(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10560;
            function.Label = "Droit sur l'export Plantation et Encépagement";

            // The mobility check comes first. Example: mode WithoutReadOnly gives None even when
            // C_195 has a Display right.
            if (parameter.CurrentMobilityMode != OrganismMobilityMode.WithoutReadOnly)
            {
                if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_195, RightKind.Display))
                {
                    function.RightType = RightType.Modification;
                }
                else
                {
                    function.RightType = RightType.None;
                }
            }
            else
            {
                function.RightType = RightType.None;
            }
            return function;
        }

        #endregion

        #region Droits sur les imports

        /// <summary>
        /// The three checks tighten in turn: C_308 needs an Iso19131 right, C_114 must be exactly
        /// Modification, and C_237 merely must not be None.
        /// </summary>
        internal static FunctionPV CalculateFunction10570(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10570;
            function.Label = "Droit sur l'import eLMID";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_308, RightKind.Iso19131))
            {
                // This compares GetRightType to Modification, whereas most checks in this file use
                // IsRightTypeNone. A C_114 right of any other non-None type therefore still denies
                // the import.
                if (FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_114) == RightType.Modification)
                {
                    if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_237))
                    {
                        function.RightType = RightType.Modification;
                    }
                }
            }
            return function;
        }

        /// <summary>
        /// Requires Iso19131 rights on both C_303 and C_181.
        /// </summary>
        internal static FunctionPV CalculateFunction10572(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10572;
            function.Label = "Droit sur l'import Cadastre Rea";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_303, RightKind.Iso19131))
            {
                if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_181, RightKind.Iso19131))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Applies the same two Iso19131 checks as 10572 plus a third on C_4. For the same
        /// Functions list, a grant of 10573 therefore implies 10572 is granted too.
        /// </summary>
        internal static FunctionPV CalculateFunction10573(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10573;
            function.Label = "Droit sur l'import Parcelle Cadastrale et culturale";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_303, RightKind.Iso19131))
            {
                if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_181, RightKind.Iso19131))
                {
                    if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_4, RightKind.Iso19131))
                    {
                        function.RightType = RightType.Modification;
                    }
                }
            }
            return function;
        }

        /// <summary>
        /// Depends on a single source right: Modification whenever C_269 is anything but None.
        /// </summary>
        internal static FunctionPV CalculateFunction10574(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10574;
            function.Label = "Droit sur la catégorie d'édition Canada GAP";
            function.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_269))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        #endregion

        #region Droits sur forme et édition PLVH

        /// <summary>
        /// Modification when C_275 has a Display right; 10581 builds on this condition.
        /// </summary>
        internal static FunctionPV CalculateFunction10580(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10580;
            function.Label = "Droit sur la forme PLVH";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_275, RightKind.Display))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        /// <summary>
        /// Adds a Display right on C_125 to the 10580 condition, so the print can be granted only
        /// where the form is too.
        /// </summary>
        internal static FunctionPV CalculateFunction10581(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10581;
            function.Label = "Droit sur l'édition PLVH";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_275, RightKind.Display))
            {
                if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_125, RightKind.Display))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        #endregion

        #region Edition Bilan conso détaillé

        /// <summary>
        /// Two-stage rule: C_99 and C_143 must both be non-None, and then at least one of C_237,
        /// C_238, C_183, C_239 or C_243 must be non-None.
        /// </summary>
        internal static FunctionPV CalculateFunction10586(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10586;
            function.Label = "Droit sur l'édition Bilan des consommations détaillé";
            function.RightType = RightType.None;
            bool lBilanconsoVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_99);
            bool lListchantierVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_143);
            if (lBilanconsoVisible && lListchantierVisible)
            {
                // All five flags are computed before the OR, so every helper call runs once the
                // first stage passes. Example: C_99 and C_143 non-None with only C_243 non-None
                // gives Modification. C_143 None gives None whatever the other five are.
                bool lPhytoVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_237);
                bool lFertilisationminVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_238);
                bool lFertilisationorgVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_183);
                bool lAutrefertVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_239);
                bool lMeteoVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_243);
                if (lPhytoVisible || lFertilisationminVisible || lFertilisationorgVisible || lAutrefertVisible || lMeteoVisible)
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }
        #endregion

        #region Droits sur avancement des travaux

        /// <summary>
        /// Granted whenever C_99 is not None; 10588 and 10583 use the same single condition.
        /// </summary>
        internal static FunctionPV CalculateFunction10587(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10587;
            function.Label = "Droit sur la famille d'édition Avancement des travaux";
            function.RightType = RightType.None;
            bool lBilanconsoVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_99);
            if (lBilanconsoVisible)
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        /// <summary>
        /// Same C_99 rule as 10587, so the print family and this print are granted together.
        /// </summary>
        internal static FunctionPV CalculateFunction10588(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10588;
            function.Label = "Droit sur l'édition synthétique d'avancement des travaux";
            function.RightType = RightType.None;
            bool lBilanconsoVisible = !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_99);
            if (lBilanconsoVisible)
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }
        #endregion

        #region Droits sur la Traçabilité

        /// <summary>
        /// Both branches assign RightType, with Modification only for a Display right on C_326.
        /// </summary>
        internal static FunctionPV CalculateFunction10585(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = FunctionManagerConstants.C_10585;
            function.Label = "Droit sur la validation de la traçabilité";
            if (FunctionManagerHelper.HasRight(parameter.Functions, FunctionManagerConstants.C_326, RightKind.Display))
            {
                function.RightType = RightType.Modification;
            }
            else
            {
                function.RightType = RightType.None;
            }
            return function;
        }
        #endregion

        #region Droits sur le cadastre de REA
        /// <summary>
        /// Uses an object initializer but the same pattern: None by default, Modification when
        /// C_245 is not None and C_4 is of Creation type. 10584 applies the identical rule.
        /// </summary>
        internal static FunctionPV CalculateFunction10582(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV()
            {
                Id = FunctionManagerConstants.C_10582,
                Label = "Droit sur l'import Parcelles ACORDA (SHP)",
                RightType = RightType.None,
                RightKind = RightKinds.Display
            };
            // Because && short-circuits, IsRightTypeCreation is only called once the C_245 check
            // has passed.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_245) &&
                FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, FunctionManagerConstants.C_4))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }
        #endregion

        #region Droits sur l'ITK ETA

        /// <summary>
        /// Modification when C_99 is not None, the same condition as the work-progress rights
        /// above.
        /// </summary>
        internal static FunctionPV CalculateFunction10583(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV()
            {
                Id = FunctionManagerConstants.C_10583,
                Label = "Droit sur l'itinéraire technique ETA",
                RightType = RightType.None,
                RightKind = RightKinds.Display
            };
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_99))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }
        #endregion

        #region Droits sur le cadastre GELAN
        /// <summary>
        /// Same conditions as 10582 (C_245 not None, C_4 of Creation type), so the two imports are
        /// granted together unless one of them is changed.
        /// </summary>
        internal static FunctionPV CalculateFunction10584(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV()
            {
                Id = FunctionManagerConstants.C_10584,
                Label = "Droit sur l'import GELAN (SHP)",
                RightType = RightType.None,
                RightKind = RightKinds.Display
            };
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_245) &&
                FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, FunctionManagerConstants.C_4))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }
        #endregion

        #region Droits sur le consentement au domaine
        /// <summary>
        /// The Id is the literal "ConsentAdminRight" rather than a FunctionManagerConstants entry.
        /// It is granted to admins only, with no configuration or mobility check, unlike 10554.
        /// </summary>
        internal static FunctionPV CalculateConsentAdminRight(
          FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.Display;
            function.Id = "ConsentAdminRight";
            function.Label = "Droit sur le consentement au domaine";
            function.RightType = RightType.None;
            if (FunctionManagerHelper.GetIsUserAdmin(parameter.Functions))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }
        #endregion
    }
}
