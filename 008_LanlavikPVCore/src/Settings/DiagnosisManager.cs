/*
 * Works out which diagnosis kinds are enabled for a diagnosis context and category, returned as
 * one DiagnosisKind flag set. GetActivatedDiagnoses passes the phytosanitary kinds through the
 * IsDiagnosisActive gate, then adds each kind according to a DiagnosisSettings flag and, for some
 * kinds, a function right from FunctionManager. It then merges in the fertilizing kinds from
 * GetActivatedDiagnosisFertilizing, which adds the spreading-day kinds through
 * AddSpreadingDaysCheckDagnoses. Every check reads SettingsManager and FunctionManager at call
 * time, and the only instance state is a lazily filled service provider.
 */
using Lanlavik.PV.Engine;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Instances hold only the service provider. The diagnosis helpers are static and read settings
    /// through SettingsManager on every call, so a changed setting takes effect on the next
    /// GetActivatedDiagnoses call.
    /// </summary>
    public class DiagnosisManager
    {
        #region Properties

        /// <summary>
        /// Gets or sets the service provider helper.
        /// </summary>
        /// <value>The service provider helper.</value>
        public ServiceProvider ServiceProviderHelper
        {
            // Falls back to ServiceProvider.Instance while the field is null, so assigning null
            // makes the next read return the shared instance again.
            get
            {
                if (_serviceProvider == null)
                {
                    _serviceProvider = ServiceProvider.Instance;
                }
                return _serviceProvider;
            }
            set { _serviceProvider = value; }
        }

        #endregion Properties

        #region GetActivatedDiagnoses

        /// <summary>
        /// Example: with category Both, context Total and only IsDARCheck at 1, the result is DAR
        /// plus the fertilizing kinds that the Total branch always adds, such as StadeMax and
        /// NormalizedTotalNitrogen.
        /// </summary>
        public DiagnosisKind GetActivatedDiagnoses(DiagnosisContext context, DiagnosisCategory diagnosisCategory)
        {
            // Starts empty; with no phyto check enabled and no fertilizing match, the result stays
            // None.
            DiagnosisKind diagnoses = DiagnosisKind.None;

            // Every phyto kind below depends on this gate; when it fails, only the fertilizing
            // kinds can appear in the result.
            if (IsDiagnosisActive(context, diagnosisCategory ))
            {
                                // An integer flag counts as on only when it is exactly 1, so 0, 2
                                // or any other value leaves the kind out. Each kind is toggled in
                                // with XOR, and because it is toggled once from None it ends up
                                // set.
                                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsApplicationMaxNumberCheck == 1)
                {
                    diagnoses = diagnoses ^ DiagnosisKind.ApplicationMaxNumber;
                }
                                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsApprovalDoseCheck == 1)
                {
                    diagnoses = diagnoses ^ DiagnosisKind.ApprovedDose;
                }
                                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsDARCheck == 1)
                {
                    diagnoses = diagnoses ^ DiagnosisKind.DAR;
                }
                                // The mixture, ZNT, specification and minimal-dose kinds also need
                                // a function right, which their helpers check, not just a settings
                                // flag.
                                if (IsMixtureCheckActive())
                {
                    diagnoses = diagnoses ^ DiagnosisKind.Mixtures;
                }
                                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsReentryDelayCheck == 1)
                {
                    diagnoses = diagnoses ^ DiagnosisKind.ReentryDelay;
                }
                                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSupplyAuthorizationCheck == 1)
                {
                    diagnoses = diagnoses ^ DiagnosisKind.SupplyAuthorization;
                }
                                if (IsZNTCheckActive())
                {
                    diagnoses = diagnoses ^ DiagnosisKind.ZNT;
                }
                                if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsActiveSubstanceCheck == 1)
                {
                    diagnoses = diagnoses ^ DiagnosisKind.ActiveSubstance;
                }
                                if (IsSpecificationDiagOk())
                {
                    diagnoses = diagnoses ^ DiagnosisKind.SpecificationDisgnostics;
                }
                if (IsMinimalDoseCheckActive ())
                {
                    diagnoses = diagnoses ^ DiagnosisKind.MinimalDose;
                }
            }
                        // This runs outside the phyto gate, so the fertilizing kinds are merged
                        // even when that gate fails. The XOR merge keeps both sets whole only
                        // while they share no kind.
                        diagnoses = diagnoses ^ GetActivatedDiagnosisFertilizing(context, diagnosisCategory);

            return diagnoses;
        }

        /// <summary>
        /// Determines whether [is diagnosis active in the specified context].
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="diagnosisCategory">The diagnosis category</param>
        /// <returns>
        /// <c>true</c> if [is diagnosis active in the specified context]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsDiagnosisActive(Engine.Diagnosis.DiagnosisContext context, DiagnosisCategory diagnosisCategory)
        {
            // True only for category PhytoSanitary or Both, and then only for context Total, or
            // for Application when IsActionDiagnosisPhytoActive is 1. Any other context gives
            // false.
            return  ((diagnosisCategory == DiagnosisCategory.PhytoSanitary || diagnosisCategory == DiagnosisCategory.Both) &&
                    ( context == DiagnosisContext.Total 
                        || (context == DiagnosisContext.Application && SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsActionDiagnosisPhytoActive==1 ))
                    );
        }

        /// <summary>
        /// Determines whether [is mixture check active].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is mixture check active]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsMixtureCheckActive()
        {
            // Needs the mixture flag at 1 and function 162 to exist with exactly the Read right. A
            // missing function stops the chain before RightType is read.
            return SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsMixtureCheck == 1
                && FunctionManager.Instance.GetFunction("162") != null
                && FunctionManager.Instance.GetFunction("162").RightType == Lanlavik.Rights.RightType.Read;
        }

        /// <summary>
        /// Determines whether [is ZNT check active].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is ZNT check active]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsZNTCheckActive()
        {
            // Needs ZNT management at 1 in PlotSettings as well as the ZNT check flag at 1, and
            // then function 95 with exactly the Read right.
            return SettingsManager.GetSettings<PlotSettings>().IsZNTManaged == 1 && SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsZNTCheck == 1
                                && FunctionManager.Instance.GetFunction("95") != null
                                && FunctionManager.Instance.GetFunction("95").RightType == Lanlavik.Rights.RightType.Read;
        }

        /// <summary>
        /// Determines whether [is specification diag ok].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is specification diag ok]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsSpecificationDiagOk()
        {
            // Checked first; when it is false, the setting flags and rights are never read and the
            // result is false.
            if (CommonRule.IsFahOrDebug())
            {
                               // Either the phyto or the fertilizing specification flag is enough;
                               // the right on function 300 then decides the result.
                               if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSpecificationDiagnosticsChecked ||
                    SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsFertiSpecificationDiagnosticsChecked)
                {
                    if (FunctionManager.Instance.GetFunction("300") != null)
                        return FunctionManager.Instance.GetFunction("300").RightType == Lanlavik.Rights.RightType.Read;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the given diagnosis is active.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the given diagnosis is active; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsMinimalDoseCheckActive()
        {
            // Unlike the other rights checks, any right on function 320 except NoAccess passes
            // here.
            return SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsMinimalDose
                && FunctionManager.Instance.GetFunction("320") != null
                && FunctionManager.Instance.GetFunction("320").RightType != Lanlavik.Rights.RightType.NoAccess;
        }

        /// <summary>
        /// Gets the activated diagnosis fertilizing.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="diagnosisCategory">The diagnosis category.</param>
        /// <returns></returns>
        private static DiagnosisKind GetActivatedDiagnosisFertilizing(Engine.Diagnosis.DiagnosisContext context, DiagnosisCategory diagnosisCategory)
        {
            DiagnosisKind diagnoses = DiagnosisKind.None;

            // Fertilizing kinds apply only for Fertilizing or Both, mirroring the phyto branch.
            if (diagnosisCategory == DiagnosisCategory.Fertilizing || diagnosisCategory == DiagnosisCategory.Both)
            {
                // Same context rule as the phyto gate, except that the Application context uses
                // IsActionFertiDiagnosisActive instead.
                if (context == DiagnosisContext.Total
                    || (context == DiagnosisContext.Application && SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsActionFertiDiagnosisActive == 1))
                {
                    // These five kinds need no settings flag: they are on whenever the category
                    // and context checks pass.
                    diagnoses = diagnoses ^ DiagnosisKind.StadeMax;
                    diagnoses = diagnoses ^ DiagnosisKind.MaxApplicationNumber;
                    diagnoses = diagnoses ^ DiagnosisKind.NormalizedTotalNitrogen;
                    diagnoses = diagnoses ^ DiagnosisKind.SigleApp;
                    diagnoses = diagnoses ^ DiagnosisKind.FertiBiscuitCheck;

                                        // MinimalDoseFerti also needs function 241 to exist with
                                        // exactly the Read right.
                                        if (FunctionManager.Instance.GetFunction("241") != null && FunctionManager.Instance.GetFunction("241").RightType == Lanlavik.Rights.RightType.Read)
                    {
                        diagnoses = diagnoses ^ DiagnosisKind.MinimalDoseFerti;
                    }
                                        // Takes the set built so far and returns it either
                                        // extended or unchanged.
                                        diagnoses = AddSpreadingDaysCheckDagnoses(diagnoses);

                                        // Added with OR, so this kind stays set even if an earlier
                                        // step had already set its bit.
                                        diagnoses = diagnoses | DiagnosisKind.ServiceCultureAvailibility;
                }
            }

            return diagnoses;
        }

        /// <summary>
        /// Used to add divagnoses for spreading day's chesck
        /// </summary>
        /// <param name="diagnoses">Diagnoses</param>
        /// <returns>Returns the new diagnoses</returns>
        private static DiagnosisKind AddSpreadingDaysCheckDagnoses(DiagnosisKind diagnoses )
        {
            // Any one of the four day flags turns on all three kinds below. With none of them
            // checked, the input set is returned as it came in.
            if (SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSaturdayChecked ||
                    SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSundayChecked ||
                    SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsPublicHolidaysChecked||
                SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsEvePublicHolidaysChecked)
            {
                                // OR keeps bits that are already set, so calling this twice on the
                                // same set gives the same result.
                                diagnoses |= DiagnosisKind.ApplicationFertilizingOrIrrigation;

                                diagnoses |= DiagnosisKind.EvePublicHoliday;

                                diagnoses |= DiagnosisKind.PublicHoliday;
            }

            return diagnoses;
        }

        #endregion GetActivatedDiagnoses

        #region Fields

        /// <summary>
        /// Service provider helper
        /// </summary>
        private ServiceProvider _serviceProvider;

        #endregion Fields
    }
}
