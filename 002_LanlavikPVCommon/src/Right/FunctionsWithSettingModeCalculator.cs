/*
 * Computes preference-screen rights whose result depends on the current setting mode, customer
 * kind and configuration type as well as on the rights in the Functions list.
 * FunctionsWithSettingModeCalculatorParameter carries these four inputs. Each static method of
 * FunctionsWithSettingModeCalculator turns one parameter into a new FunctionPV with RightKind
 * Display and a fixed Id, granting Modification when its conditions hold. Many methods share a
 * domain-client gate on C_118, which passes when C_118 is not Modification, or when it is
 * Modification and the setting mode is Organism. The methods keep no state, so their order does
 * not matter, but the Functions list must already contain the source rights they read.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Input bundle the caller fills before any Calculate method runs. Functions is read by every
    /// method except CalculateFunctionConfigUpdater, while each of the other three properties is
    /// read by only some methods.
    /// </summary>
    internal class FunctionsWithSettingModeCalculatorParameter
    {
        /// <summary>
        /// fonctions PVContext
        /// </summary>
        internal List<FunctionPV> Functions { get; set; }
        /// <summary>
        /// type de client en cours
        /// </summary>
        internal CustomerKind CurrentCustomerKind { get; set; }
        /// <summary>
        /// mode de préférences en cours
        /// </summary>
        internal PVContextLevel SettingMode { get; set; }
        /// <summary>
        /// type de configuration en cours
        /// </summary>
        internal ConfigurationType CurrentConfigurationType { get; set; }
    }

    /// <summary>
    /// Holds only static calculation methods; the private constructor blocks instantiation from
    /// outside the class.
    /// </summary>
    internal class FunctionsWithSettingModeCalculator
    {
        private FunctionsWithSettingModeCalculator() { }

        #region Droit sur les préférences clients

        /// <summary>
        /// Calculer le droit C_ClientSettings en fonction du mode de préférences
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionClientSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            // Returns the bare domain-client gate: Modification when it passes, with no other
            // right consulted.
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_ClientSettings;
            function.Label = "Droit calculé sur les préférences domaines.";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            // C_118 is read once and reused in both halves of the gate.
            RightType lRightDomaineTypeClient = FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118);
            // && binds tighter than ||, so this reads (Modification and Organism mode) or (not
            // Modification). The right is denied only when C_118 is Modification and the setting
            // mode is not Organism. Example: C_118 None passes in any mode, while C_118
            // Modification in a non-Organism mode keeps None.
            if ((lRightDomaineTypeClient == RightType.Modification && parameter.SettingMode == PVContextLevel.Organism || lRightDomaineTypeClient != RightType.Modification))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        /// <summary>
        /// Combines the domain-client gate with a second test: C_212 not None, or C_319 not None
        /// while the configuration type is Customer.
        /// </summary>
        internal static FunctionPV CalculateFunction10262(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_10262;
            function.Label = "Fonctionalité calculée pour les préférences générales section Echange";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            RightType lRightDomaineTypeClient = FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118);
            if ((lRightDomaineTypeClient == RightType.Modification && parameter.SettingMode == PVContextLevel.Organism || lRightDomaineTypeClient != RightType.Modification))
            {
                // Example: C_212 None and C_319 Modification under an Organism configuration give
                // None; the same rights under a Customer configuration give Modification.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_212) ||
                     (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_319) && parameter.CurrentConfigurationType == ConfigurationType.Customer))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Calculer le droit C_Settings_162 (préférences sur les mélanges) en fonction du mode de préférences
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionSettings162(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            // The Id is the literal "C_Settings_162" instead of a constant. Otherwise the method
            // follows the gate-then-one-right pattern, here on C_162.
            FunctionPV function = new FunctionPV();
            function.Id = "C_Settings_162";
            function.Label = "Droit calculé sur les préférences sur les mélanges.";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            RightType lRightDomaineTypeClient = FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118);
            if ((lRightDomaineTypeClient == RightType.Modification && parameter.SettingMode == PVContextLevel.Organism || lRightDomaineTypeClient != RightType.Modification))
            {
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_162))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Calculer le droit C_MinimalDoseAlertSettings (préférences sur les doses minimales) en fonction du mode de préférences
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionMinimalDoseSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_MinimalDoseAlertSettings;
            function.Label = "Droit calculé sur les alertes sur dose minimale.";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            RightType lRightDomaineTypeClient = FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118);
            if ((lRightDomaineTypeClient == RightType.Modification && parameter.SettingMode == PVContextLevel.Organism || lRightDomaineTypeClient != RightType.Modification))
            {
                // After the gate, C_320 must be non-None; both conditions are needed.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_320))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Calcule le droit C_DiagnosisSettings (préférences diagnostic)
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionDiagnosisSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_DiagnosisSettings;
            function.Label = "Droit calculé sur les préférences Diagnostic";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            RightType lRightDomaineTypeClient = FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118);
            if ((lRightDomaineTypeClient == RightType.Modification && parameter.SettingMode == PVContextLevel.Organism || lRightDomaineTypeClient != RightType.Modification))
            {
                // After the gate, C_99 must be non-None.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_99))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Calcule le droit C_ImperialCountryAndClientSettings (préférences pour les pays impériaux)
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionImperialCountryAndClientSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_ImperialCountryAndClientSettings;
            function.Label = "Droit calculé mode paramétreur + unités impériales ";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            // The unit system is read before the gate and used only inside it. Modification needs
            // the gate plus an Imperial solution unit system, with no check on any other right.
            UnitSystemKind lSolutionUnitSystemKind = FunctionManagerHelper.GetSolutionUnitSystemKind(parameter.Functions);
            RightType lRightDomaineTypeClient = FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118);
            if ((lRightDomaineTypeClient == RightType.Modification && parameter.SettingMode == PVContextLevel.Organism || lRightDomaineTypeClient != RightType.Modification))
            {
                if (lSolutionUnitSystemKind == UnitSystemKind.Imperial)
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Calcule le droit C_PLOTSETTING (préférences parcellaire)
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionPlotSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_PLOTSETTING;
            function.Label = "Droit d'affichage de la rubrique Parcellaire";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            RightType lRightDomaineTypeClient = FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118);
            // Here the gate is only one side of an outer OR, so non-None C_99 and C_28 grant the
            // right even when the gate fails. Example: C_118 Modification in a non-Organism mode
            // with C_99 and C_28 both non-None gives Modification.
            if ((lRightDomaineTypeClient == RightType.Modification && parameter.SettingMode == PVContextLevel.Organism || lRightDomaineTypeClient != RightType.Modification)
                || (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_99) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_28)))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        /// <summary>
        /// Calculcule le droit C_UpdatesSettings (préférences de mise à jour)
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionUpdatesSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_UpdatesSettings;
            function.Label = "Droit calculé sur les préférences Mise à jour";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            // The C_118 gate is not used here; instead the referential sync task must be available
            // before anything else is checked.
            if (FunctionManagerHelper.GetTaskPVAvailability(parameter.Functions, TaskPVRule.ReferentialSyncId))
            {
                // Organism customers need the Organism setting mode, Client customers pass in any
                // mode, and any other customer kind is refused.
                if ((parameter.CurrentCustomerKind == CustomerKind.Organism && parameter.SettingMode == PVContextLevel.Organism) || parameter.CurrentCustomerKind == CustomerKind.Client)
                {
                    // C_119 must be exactly Modification; a right of any other non-None type still
                    // leaves None.
                    if (FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_119) == RightType.Modification)
                    {
                        function.RightType = RightType.Modification;
                    }
                }
            }
            return function;
        }

        /// <summary>
        /// Calculcule le droit C_ConfigUpdater (préférences du paramétrage de l'updater Programmable)
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionConfigUpdater(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_ConfigUpdater;
            function.Label = "Droit calculé pour l'affichage du bouton de paramétrage de l'updater";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            // Reads no rights from Functions: only an Organism configuration type combined with a
            // Client customer kind grants the button.
            if ((parameter.CurrentConfigurationType == ConfigurationType.Organism) && (parameter.CurrentCustomerKind == CustomerKind.Client))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        /// <summary>
        /// Calculcule le droit C_GroupPrintingSettings (préférences pour les éditions groupées)
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionGroupPrintingSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_GroupPrintingSettings;
            function.Label = "Droit d'affichage de la rubrique Editions groupées";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            // Entry requires C_19 or C_127 to be exactly Modification.
            if (FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_19) == RightType.Modification
                || FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_127) == RightType.Modification)
            {
                // When C_118 is Modification, both the customer kind and the setting mode must be
                // Organism, which is stricter than the shared gate because the gate ignores
                // customer kind. When C_118 is anything else, the right is granted outright.
                if (FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118) == RightType.Modification)
                {
                    if ((parameter.CurrentCustomerKind == CustomerKind.Organism && parameter.SettingMode == PVContextLevel.Organism))
                    {
                        function.RightType = RightType.Modification;
                    }
                }
                else
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }

        /// <summary>
        /// Calculcule le droit SpeSettings (préférences SPE)
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionSpeSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            // Sets neither Label nor an initial RightType, so when the condition fails the result
            // keeps whatever RightType FunctionPV's constructor gives it.
            FunctionPV function = new FunctionPV();
            function.Id = "SpeSettings";
            function.RightKind = RightKinds.Display;
            // All four terms must hold: Organism setting mode, C_114 and C_184 non-None, and at
            // least one of C_127 or C_19 non-None. && short-circuits, so later helper calls are
            // skipped once a term fails.
            if (parameter.SettingMode == PVContextLevel.Organism &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_114) &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_184) &&
                (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_127) || !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_19)))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        /// <summary>
        /// Same shape as CalculateFunctionSpeSettings, with no Label or preset RightType: Organism
        /// setting mode plus non-None C_114 and C_260.
        /// </summary>
        internal static FunctionPV CalculateFunctionSpreadingPlanSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = "SpreadingSettings";
            function.RightKind = RightKinds.Display;
            if (parameter.SettingMode == PVContextLevel.Organism &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_114) &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_260))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        /// <summary>
        /// Calcul le droit SamlSettings
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionSamlSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.SamlSettings;
            function.RightKind = RightKinds.Display;
            function.RightType = RightType.None;
            // Only the setting mode and C_323 matter; the C_118 gate and the customer kind are not
            // consulted.
            if (parameter.SettingMode == PVContextLevel.Organism && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_323))
            {
                function.RightType = RightType.Modification;
            }
            return function;
        }

        /// <summary>
        /// Calcul le droit C_PlotUserSettings
        /// </summary>
        /// <param name="parameter">Parametre principal de calcul de droit spécial préférence</param>
        /// <returns>Description de la fonction calculée</returns>
        internal static FunctionPV CalculateFunctionPlotUserSettings(FunctionsWithSettingModeCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.Id = FunctionManagerConstants.C_PlotUserSettings;
            function.Label = "Droit calculé de la saisie des préférences assolement.";
            function.RightType = RightType.None;
            function.RightKind = RightKinds.Display;
            RightType lRightDomaineTypeClient = FunctionManagerHelper.GetRightType(parameter.Functions, FunctionManagerConstants.C_118);
            // When the gate passes, the right is granted with no further check. When it fails, a
            // non-None C_6 still grants it. Example: C_118 Modification in a non-Organism mode
            // with C_6 None gives None.
            if ((lRightDomaineTypeClient == RightType.Modification && parameter.SettingMode == PVContextLevel.Organism) || lRightDomaineTypeClient != RightType.Modification)
            {
                function.RightType = RightType.Modification;
            }
            else
            {
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, FunctionManagerConstants.C_6))
                {
                    function.RightType = RightType.Modification;
                }
            }
            return function;
        }
        #endregion
    }
}
