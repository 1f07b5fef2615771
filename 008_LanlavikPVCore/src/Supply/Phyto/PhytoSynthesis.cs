/*
 * Builds the read-only synthesis shown for a phyto product: its active-substance composition, and
 * one set of operating conditions merged across the view's selected crops for a single target and
 * treatment kind. The bound properties read CustomOperatingConditionPhyto, which
 * InitializeCustomPhytoUse builds once on first access. For each crop, GetPhytoUseView picks a use
 * through a four-step fallback, and the Get* helpers fold that use into running values passed by
 * ref, keeping the most restrictive value of each kind. The build also sets the shared flags
 * _areCautionsEquals and IsPhytoHomologated, which CautionsNumber and
 * OperatingConditionSynthesisVisibility later read. The lookup providers are created lazily from
 * the view's module, and some preload the entities that the display properties then read from
 * cache.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.List.Crop;
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using System.Text.RegularExpressions;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// The Phyto Form Synthesis
    /// </summary>
    public class PhytoSynthesis : Lanlavik.PV.Core.Supply.SupplySynthesis<Lanlavik.PV.Common.Supply.Phyto.Phyto>, INotifyPropertyChanged
    {
        /// <summary>
        /// Built on the first read of CustomOperatingConditionPhyto and kept for the life of this
        /// object, so later changes to the view's target, crops or treatment kind are not reflected
        /// in the merged values.
        /// </summary>
        private Lanlavik.PV.Common.Supply.Phyto.Phyto _customeperatingConditionPhytoSingleton;
        /// <summary>
        /// Set to true at the start of a full build and cleared by GetCautions once two crops'
        /// cautions differ; the merged Cautions text and CautionsNumber depend on it. It keeps its
        /// default false when the build returns before the crop loop.
        /// </summary>
        private bool _areCautionsEquals;
        /// <summary>
        /// This provider field and the cache fields below are each filled on the first read of
        /// their property and reused afterwards.
        /// </summary>
        private ActiveSubstance.LookupActiveSubstanceDataProvider _lookupActiveSubstanceDataProvider;
        private Common.List.ZNT.ZNTKindCollection _zntKindsCache;
        private LookupUnitDataProvider _lookupUnitDataProvider;
        private LookupCropDataProvider _lookupCropDataProvider;
        private LookupPhytoUseTargetDataProvider _lookupPhytoUseTargetDataProvider;
        private LookupDvpKindDataProvider _lookupDvpKindDataProvider;

        /// <summary>
        /// Starts true so the synthesis stays visible until a build finds a crop with no matching
        /// use.
        /// </summary>
        private bool _isPhytoHomologatedField = true;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PhytoSynthesis"/> class.
        /// </summary>
        /// <param name="phytoView">The phyto view.</param>
        public PhytoSynthesis(Lanlavik.PV.Core.Supply.Phyto.InputPhyto.PhytoView phytoView) : base(phytoView)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Casts SupplyView to PhytoView; an InvalidCastException follows if the base holds another
        /// view type.
        /// </summary>
        PhytoView PhytoView => (PhytoView)SupplyView;

        PhytoUse CustomOperatingConditionPhytoUse
        {
            get
            {
                var phyto = this.CustomOperatingConditionPhyto;
                // The merged phyto holds at most one use, so this is that use, or null when the
                // build returned early with an empty collection.
                return phyto?.PhytoUses?.FirstOrDefault();
            }
        }

        Common.Supply.Phyto.Phyto CustomOperatingConditionPhyto
        {
            get
            {
                // The ??= runs the build only while the field is null, reading the view's target,
                // crops and treatment kind as they are at that moment.
                this._customeperatingConditionPhytoSingleton ??= InitializeCustomPhytoUse(this.PhytoView, this.PhytoView.TargetId, this.PhytoView.CropIds, this.PhytoView.TreatmentKindId);

                return this._customeperatingConditionPhytoSingleton;
            }
        }

        private bool IsPhytoHomologated
        {
            get
            {
                return _isPhytoHomologatedField;
            }

            set
            {
                // Notifies only on an actual change, so a build that leaves the flag as it was
                // raises no event.
                if (this._isPhytoHomologatedField != value)
                {
                    this._isPhytoHomologatedField = value;
                    // The visibility getter reads this flag, so bindings are told to re-read
                    // visibility whenever the build changes it.
                    OnPropertyChanged(nameof(OperatingConditionSynthesisVisibility));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Notification quand une propriétée change
        protected void OnPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // instance if a handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// List of phyto compounds
        /// </summary>
        public IList<Tuple<string, string>> Composition
        {
            get
            {
                // Stays null, rather than an empty list, when compositions are still absent after
                // the load attempt.
                IList<Tuple<string, string>> phytoComposition = null;
                string activeSubstanceName, concentration;
                string unitSymbol = this.PhytoView.SupplyDescription.UnitSymbol;
                // Asks the module to load the view's data at the default info level when
                // compositions are missing; the second check below covers a load that still leaves
                // them null.
                if (this.PhytoView.PhytoCompositions == null)
                {
                    ((InputPhytoModule)this.PhytoView.Module).LoadData(PhytoInfoLevels.Default, null);
                }

                if (this.PhytoView.PhytoCompositions != null)
                {
                    phytoComposition = new List<Tuple<string, string>>();
                    foreach (PhytoCompositionView composition in this.PhytoView.PhytoCompositions)
                    {
                        // Compositions without an active substance id are skipped, so the result
                        // can be shorter than PhytoCompositions.
                        if (composition.ActiveSubstanceId != Guid.Empty)
                        {
                            // On its first use, the provider's getter preloads the names of all
                            // composition substances, so this GetEntity finds an entity that has
                            // already been fetched.
                            activeSubstanceName = this.LookupActiveSubstanceDataProvider.GetEntity(composition.ActiveSubstanceId).Name;
                            // The concentration is formatted with three decimals in the current
                            // culture, and a null value is shown as zero; for example, 12.5 gives
                            // "12.500". The resource pattern then appends the supply's unit
                            // symbol.
                            concentration = string.Format(CultureInfo.CurrentCulture, "{0:0.000}", composition.Concentration ?? 0) + string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.UnitSymbolBaseLabel"), unitSymbol);
                            phytoComposition.Add(new Tuple<string, string>(activeSubstanceName, concentration));
                        }
                    }
                }

                return phytoComposition;
            }
        }

        /// <summary>
        /// Value of OperatingConditionSynthesis Visibility
        /// </summary>
        public Visibility OperatingConditionSynthesisVisibility
        {
            get
            {
                // Collapsed when there is no target, no crop, or when the last build found a crop
                // without a matching use. This getter does not trigger the build, so the flag
                // reflects only a build that has already run.
                if (!this.PhytoView.TargetId.HasValue || !this.PhytoView.CropIds.Any() || !this.IsPhytoHomologated)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Value of OperatingConditionSynthesis Title
        /// </summary>
        public string OperatingConditionSynthesisTitle
        {
            get
            {
                string targetName = null;
                string cropNames = null;

                if (this.PhytoView.TargetId.HasValue)
                {
                    // An unknown target gives a null name, which string.Format renders as empty
                    // text.
                    targetName = this.LookupPhytoUseTargetDataProvider.GetEntity(this.PhytoView.TargetId.Value)?.Name;
                }

                if ((this.PhytoView.CropIds != null) && this.PhytoView.CropIds.Any())
                {
                    // Reads crops from the provider's cache; the LookupCropDataProvider getter
                    // preloads every view crop id when it is first created, which is what makes
                    // them available here. The discarded out value is the business result.
                    var crops = this.LookupCropDataProvider.GetEntitiesInCache(this.PhytoView.CropIds, out _);
                    var cropName = crops.Select(crop => crop.Name);
                    // Crop names are joined with ", ", so two crops A and B give "A, B".
                    cropNames = string.Join(", ", cropName);
                }

                // The resource pattern receives the target name as its first argument and the crop
                // list as its second.
                return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.OperatingConditionSynthesisTitle"), targetName, cropNames);
            }
        }

        /// <summary>
        /// Phyto Dose
        /// </summary>
        public string Dose => this.GetFormattedDose(phytoUse => phytoUse.ApprovedDose);

        /// <summary>
        /// Phyto Minimal Dose
        /// </summary>
        public string MinimalDose => this.GetFormattedDose(phytoUse => phytoUse.MinimalDose);

        /// <summary>
        /// Reformatte la dose
        /// </summary>
        /// <param name="doseSelector">fonction du choix de la dose à reformater</param>
        /// <returns>Dose reformatée</returns>
        private string GetFormattedDose(Func<PhytoUse, decimal?> doseSelector)
        {
            // Dose and MinimalDose both come through here with their own selector, so both are
            // shown over the merged use's single DenominatorUnitId, which comes from the unit of
            // the chosen approved dose.
            var phytouse = this.CustomOperatingConditionPhytoUse;
            // Returns an empty string when no merged use exists, which is the case when the build
            // returned early.
            if (phytouse == null)
            {
                return string.Empty;
            }

            string formattedDose = string.Empty;
            BusinessResult bResult;
            // Requests only the denominator unit, at name-only loading level.
            var unitFilter = new LookupUnitFilter { LoadingLevel = LoadingLevel.NameOnly, IdsToLoad = new HashSet<Guid> { phytouse.DenominatorUnitId } };
            var denominatorUnits = this.LookupUnitDataProvider.GetEntities(unitFilter, out bResult);
            // Passes the business result of the unit load to the view before the symbol is read.
            this.PhytoView.CheckBusinessResult(bResult);
            // The symbol is null when the unit is not returned, and string.Format then leaves the
            // part after the slash empty.
            var unitSymbolDenominatorUnit = denominatorUnits.FirstOrDefault(unit => unit.Id == phytouse.DenominatorUnitId)?.Symbol;

            // The numerator symbol is the view's own unit symbol, not a unit looked up from the
            // merged use.
            var unitSymbolNumeratorUnit = this.PhytoView.UnitSymbol;

            var unitDose = doseSelector(phytouse);
            if (unitDose != null)
            {
                // For example, a dose of 2.5 with numerator symbol "L" and denominator symbol "ha"
                // gives "2.5 L/ha", with the decimal separator of the current culture.
                formattedDose = string.Format(CultureInfo.CurrentCulture, "{0} {1}/{2}", unitDose, unitSymbolNumeratorUnit, unitSymbolDenominatorUnit);
            }
            else
            {
                // The build stores the approved dose through GetValueOrDefault, so a missing
                // approved dose shows as 0 and does not reach this branch; a null minimal dose
                // does land here and shows the localized "No" text.
                formattedDose = ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.No");
            }

            return formattedDose;
        }

        /// <summary>
        /// Phyto D.A.R
        /// </summary>
        public string DAR
        {
            get
            {
                var res = string.Empty;

                // Returns an empty string unless a merged use exists and has a DAR; otherwise the
                // result is the number followed by the localized days word, for example "21" plus
                // that word.
                if (this.CustomOperatingConditionPhytoUse != null)
                {
                    if (this.CustomOperatingConditionPhytoUse.DAR != null)
                    {
                        res = res + string.Format(CultureInfo.CurrentCulture, "{0} {1}", this.CustomOperatingConditionPhytoUse.DAR, ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.Days"));
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Phyto MaxNumber Uses
        /// </summary>
        public int? ApplicationMaxNumber => this.CustomOperatingConditionPhytoUse?.ApplicationMaxNumber;

        /// <summary>
        /// Reentry delay parameter in exterior or protected crop
        /// </summary>
        public string OutdoorReentryDelay
        {
            get
            {
                string res = string.Empty;

                // Reads the merged phyto's description. Its delays are copied from the view only
                // when the build covered every crop; otherwise they keep the values of a newly
                // constructed Phyto. A delay of 48 is shown as "48h".
                if (this.CustomOperatingConditionPhyto.PhytoDescription.OutdoorReentryDelay != null)
                {
                    res = string.Format(CultureInfo.CurrentCulture, "{0}h", this.CustomOperatingConditionPhyto.PhytoDescription.OutdoorReentryDelay);
                }

                return res;
            }
        }

        /// <summary>
        /// Reentry delay parameter in enclosed crop
        /// </summary>
        public string IndoorReentryDelay
        {
            get
            {
                string res = string.Empty;

                // Works the same way as the outdoor delay and has the same dependence on a
                // complete build.
                if (this.CustomOperatingConditionPhyto.PhytoDescription.IndoorReentryDelay != null)
                {
                    res = string.Format(CultureInfo.CurrentCulture, "{0}h", this.CustomOperatingConditionPhyto.PhytoDescription.IndoorReentryDelay);
                }

                return res;
            }
        }

        /// <summary>
        /// WithDrawal Date
        /// </summary>
        public string EndingDate
        {
            get
            {
                string endingDate = null;

                // Returns null, not an empty string, when there is no merged use or no date;
                // otherwise it uses the short date pattern "d" of the current culture.
                if (this.CustomOperatingConditionPhytoUse?.WithdrawalDate != null)
                {
                    endingDate = this.CustomOperatingConditionPhytoUse.WithdrawalDate.Value.ToString("d", CultureInfo.CurrentCulture);
                }

                return endingDate;
            }
        }

        /// <summary>
        /// Z.N.T
        /// </summary>
        public string ZNT
        {
            get
            {
                // A null id is mapped to Guid.Empty before the search, so a missing id can only
                // match a kind whose id is Guid.Empty.
                var aquaKind = this.ZntKinds.FirstOrDefault(kind => kind.Id == (this.CustomOperatingConditionPhytoUse?.ZNTAquaKindId ?? Guid.Empty));
                var residentKind = this.ZntKinds.FirstOrDefault(kind => kind.Id == (this.CustomOperatingConditionPhytoUse?.ZNTResidentKindId ?? Guid.Empty));
                var separator = string.Empty;
                // The " ; " separator is added only when both kinds were found with non-empty ids.
                // With one kind missing, the result is the other kind's name alone; with both
                // missing, it is an empty string.
                if (aquaKind != null && !GuidHelper.IsNullOrEmpty(aquaKind.Id) && residentKind != null && !GuidHelper.IsNullOrEmpty(residentKind.Id))
                {
                    separator = " ; ";
                }

                return aquaKind?.Name + separator + residentKind?.Name;
            }
        }

        /// <summary>
        /// IsSplitPhyto
        /// </summary>
        public string IsSplitPhytoInfo
        {
            get
            {
                // Shows the "Yes" text only for a merged use flagged as split; a missing merged
                // use also gives the "No" text.
                if (this.CustomOperatingConditionPhytoUse != null && this.CustomOperatingConditionPhytoUse.IsSplitPhyto)
                {
                    return ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.IsSplitPhytoYes");
                }

                return ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.IsSplitPhytoNo");
            }
        }

        /// <summary>
        /// ZNTSynthesisRightType
        /// </summary>
        public static RightType ZNTSynthesisRightType
        {
            get
            {
                // Zero when ZNT is not managed in the plot settings or when no function is
                // returned for key "95"; otherwise that function's right type. As a static member,
                // it does not depend on any instance state.
                RightType res = 0;

                if (SettingsManager.GetSettings<PlotSettings>().IsZNTManaged != ZNTManagement.None)
                {
                    if (FunctionManager.Instance.GetFunction("95") != null)
                    {
                        res = FunctionManager.Instance.GetFunction("95").RightType;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// EAMU Number
        /// </summary>
        public string EAMUNumber
        {
            get
            {
                // Null when there is no merged use or when the crops had no common EAMU number,
                // because the build turns an empty result into null.
                return this.CustomOperatingConditionPhytoUse?.EAMUNumber;
            }
        }

        /// <summary>
        /// Cautions
        /// </summary>
        public string Cautions => this.CustomOperatingConditionPhytoUse?.Cautions;

        /// <summary>
        /// Retourne le nombre de mentions pour les produits verrouillés seulement
        /// </summary>
        public int CautionsNumber
        {
            get
            {
                int cautionsNumber = 0;
                // Counted only for locked supplies (IsLocked equal to 1) whose crops all share the
                // same cautions. When the cautions differ, Cautions holds the different-cautions
                // message instead, and the count stays 0.
                if (this.PhytoView.SupplyDescription.IsLocked == (short)1 && this._areCautionsEquals)
                {
                    if (!this.Cautions.IsNullOrEmpty())
                    {
                        // Each "\r\n\r\n" separates two cautions, so "A\r\n\r\nB" splits into 2
                        // parts, and a text without that separator counts as 1. If matching takes
                        // longer than the 100 ms timeout, Regex throws RegexMatchTimeoutException.
                        Regex regex = new Regex("\\r\\n\\r\\n", RegexOptions.None, TimeSpan.FromMilliseconds(100));
                        cautionsNumber = regex.Split(this.Cautions).Count();
                    }
                }

                return cautionsNumber;
            }
        }

        /// <summary>
        /// Indique si le produit est autorisé exceptionnellement ou s'il s'agit d'une AMM standard
        /// </summary>
        public string IsExceptionalAuthorizationLabel
        {
            get
            {
                // Null without a merged use; otherwise the Yes or No text. The flag itself comes
                // from the last crop processed by the build.
                if (this.CustomOperatingConditionPhytoUse == null)
                {
                    return null;
                }

                return this.CustomOperatingConditionPhytoUse.IsExceptionalAuthorization == true ? ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.IsExceptionalAuthorizationYes") : ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.IsExceptionalAuthorizationNo");
            }
        }

        /// <summary>
        /// Permet de récupérer la distance de la zone non traitée
        /// </summary>
        public string DvpLabel
        {
            get
            {
                if (this.CustomOperatingConditionPhytoUse == null)
                {
                    return null;
                }

                // The lifted comparison DVPKindId > 0 is false for null, so a null or zero kind
                // gives the "No" text. Otherwise the kind's name is followed by "m" using the
                // invariant culture, so a kind named 20 is shown as "20m".
                return this.CustomOperatingConditionPhytoUse.DVPKindId > 0 ?
                    string.Format(CultureInfo.InvariantCulture, "{0}m", this.LookupDvpKindDataProvider.GetEntity(this.CustomOperatingConditionPhytoUse.DVPKindId.Value).Name) :
                    ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.No");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds one merged phyto for the target and crops. For every crop it picks a use with
        /// GetPhytoUseView and folds it into running values through the Get* helpers, which update
        /// those values by ref. It returns a phyto with an empty use collection when there are no
        /// uses, no target or no crop. It also returns early, after setting IsPhytoHomologated to
        /// false, as soon as one crop has no matching use.
        /// </summary>
        private Common.Supply.Phyto.Phyto InitializeCustomPhytoUse(PhytoView phytoView, Guid? targetId, IEnumerable<Guid> cropIds, Guid? treatmentKindId)
        {
            // Rejects a null view or null crop ids before anything is built.
            ParameterHelper.CheckNullParameter(phytoView, nameof(phytoView));
            ParameterHelper.CheckNullParameter(cropIds, nameof(cropIds));

            Common.Supply.Phyto.Phyto customPhyto = new Common.Supply.Phyto.Phyto
            {
                SupplyDescription = new Common.Supply.SupplyDescription(),
                PhytoUses = new PhytoUseCollection()
            };

            var phytoUses = phytoView.PhytoUses;
            // This return happens before _areCautionsEquals is set to true and before
            // IsPhytoHomologated is touched, so both keep the values they already had.
            if (phytoUses == null || !phytoUses.Any() || targetId == null || !cropIds.Any())
            {
                return customPhyto;
            }

            //// Variables pour calculer les valeurs maximales des doses, DAR, etc...
            decimal? highestApprovedDose = null;
            int? lowestDAR = null;
            int? lowestApplicationMaxNumber = null;
            Guid approvedDoseDenominatorUnitId = Guid.Empty;
            Guid approvedDoseNumeratorUnitId = Guid.Empty;
            LookupUnit currentApprovedDoseDenominatorUnit = null;
            // The withdrawal date starts from the product's last date for use. When that date is
            // set, the merged date can become earlier than it but never later.
            DateTime? oldestDateForUse = phytoView.PhytoDescription.LastDateForUse;
            ZNTKind highestZNTAquaKind = null;
            ZNTKind highestZNTResidentKind = null;
            string mostRestrictiveCautions = null;
            bool? isSplit = null;
            string eamuNumber = null;
            bool isExceptionalAuthorization = false;
            int dvpKindID = 0;

            //// Je vérifie chaque produit il y a un null je quitte la méthode
            _areCautionsEquals = true;

            // Reset before the loop, so only a crop without a match in this build can turn the
            // flag off.
            this.IsPhytoHomologated = true;

            //// Variables pour calculer la valeur minimale de la dose
            decimal? minimalDose = null;
            Guid minimalDoseDenominatorUnitId = System.Guid.Empty;
            Guid minimalDoseNumeratorUnitId = System.Guid.Empty;
            LookupUnit currentMinimalDoseDenominatorUnit = null;
            foreach (Guid cropId in cropIds)
            {
                PhytoUseView pu = null;

                // Each crop must yield a use. The first crop without one abandons the build and
                // returns the phyto with no use, after which every use-based property falls back
                // to its empty value.
                pu = GetPhytoUseView(phytoUses, cropId, targetId, treatmentKindId);
                if (pu == null)
                {
                    this.IsPhytoHomologated = false;
                    return customPhyto;
                }

                // highestApprovedDose receives what GetLowestApprovedDose keeps, which is the
                // smallest dose after unit conversion. In the same way, lowestDAR receives the
                // largest DAR kept by GetHighestDAR.
                this.GetLowestApprovedDose(pu, ref highestApprovedDose, ref approvedDoseDenominatorUnitId, ref approvedDoseNumeratorUnitId, ref currentApprovedDoseDenominatorUnit);
                this.GetHighestMinimalDose(pu, ref minimalDose, ref minimalDoseDenominatorUnitId, ref minimalDoseNumeratorUnitId, ref currentMinimalDoseDenominatorUnit);
                GetHighestDAR(pu, ref lowestDAR);
                GetLowestApplicationMaxNumber(pu, ref lowestApplicationMaxNumber);
                GetOldestDateForUse(pu, ref oldestDateForUse);
                this.GetHighestZNTsKind(pu, ref highestZNTAquaKind, ref highestZNTResidentKind);
                GetCautions(pu, ref mostRestrictiveCautions);
                GetSplitPhyto(pu, ref isSplit);
                GetEamuNumberPhyto(pu, ref eamuNumber);
                // These two values are overwritten on every pass, so the merged use carries the
                // values of the last crop in cropIds.
                isExceptionalAuthorization = pu.IsExceptionalAuthorization ?? false;
                dvpKindID = pu.DVPKindId ?? 0;
            }

            // A split flag that is still null after the loop, because no crop stated one, is
            // stored as false.
            if (isSplit == null)
            {
                isSplit = false;
            }

            // Cautions holds the shared text when all crops agree and the localized
            // different-cautions message when they do not. An empty EAMU result is stored as null,
            // and the approved dose is stored as 0 when none was recorded.
            PhytoUse phytoUse = new PhytoUse()
            {
                ApprovedDose = highestApprovedDose.GetValueOrDefault(),
                DAR = lowestDAR,
                ApplicationMaxNumber = lowestApplicationMaxNumber,
                WithdrawalDate = oldestDateForUse,
                ZNTAquaKindId = highestZNTAquaKind?.Id,
                ZNTResidentKindId = highestZNTResidentKind?.Id,
                Cautions = (this._areCautionsEquals ? mostRestrictiveCautions : ApplicationResources.Instance.GetString("Core.Supply.Phyto.InputPhytoForm.DifferentCautionsMessage")),
                IsSplitPhyto = (bool)isSplit,
                EAMUNumber = string.IsNullOrEmpty(eamuNumber) ? null : eamuNumber,
                IsExceptionalAuthorization = isExceptionalAuthorization,
                DVPKindId = dvpKindID,
                MinimalDose = minimalDose
            };

            //// Récupération de l'unité de dénominateur correspondante à la dose approuvée
            if (currentApprovedDoseDenominatorUnit != null)
            {
                // The denominator unit of the chosen approved dose is used to display both doses;
                // when no unit was recorded, the id keeps the value it has on a new PhytoUse.
                phytoUse.DenominatorUnitId = currentApprovedDoseDenominatorUnit.Id;
            }

            customPhyto.PhytoUses.Add(phytoUse);

            // The reentry delays are copied straight from the view and are not merged per crop.
            customPhyto.PhytoDescription.IndoorReentryDelay = this.PhytoView.PhytoDescription.IndoorReentryDelay;
            customPhyto.PhytoDescription.OutdoorReentryDelay = this.PhytoView.PhytoDescription.OutdoorReentryDelay;

            return customPhyto;
        }

        /// <summary>
        /// Searches the uses in four steps and stops at the first hit: exact crop and target; exact
        /// crop with a Bystander-kind target; Global-kind support with the exact target; and Global
        /// support with a Bystander target. Every step also requires the treatment kind to match
        /// through GuidHelper.IsEqual. Returns null when all four steps fail.
        /// </summary>
        private static PhytoUseView GetPhytoUseView(ListView<PhytoUseView> phytoUses, Guid cropId, Guid? targetId, Guid? treatmentKindId)
        {
            int i = 0;
            PhytoUseView semiCustomPhytoUse = null;

            // i counts the steps, and the loop ends on a match or after step 3.
            while (semiCustomPhytoUse == null && i < 4)
            {
                switch (i)
                {
                    case 0:
                        semiCustomPhytoUse = phytoUses.FirstOrDefault(p => p.PhytoUseSupportId == cropId && p.PhytoUseTargetId == targetId && GuidHelper.IsEqual(p.TreatmentKindId, treatmentKindId));
                        break;
                    case 1:
                        semiCustomPhytoUse = phytoUses.FirstOrDefault(p => p.PhytoUseSupportId == cropId && p.PhytoUseTargetKind == PhytoUseTargetKinds.Bystander && GuidHelper.IsEqual(p.TreatmentKindId, treatmentKindId));
                        break;
                    case 2:
                        semiCustomPhytoUse = phytoUses.FirstOrDefault(p => p.PhytoUseSupportKind == PhytoUseSupportKinds.Global && p.PhytoUseTargetId == targetId && GuidHelper.IsEqual(p.TreatmentKindId, treatmentKindId));
                        break;
                    case 3:
                        semiCustomPhytoUse = phytoUses.FirstOrDefault(p => p.PhytoUseSupportKind == PhytoUseSupportKinds.Global && p.PhytoUseTargetKind == PhytoUseTargetKinds.Bystander && GuidHelper.IsEqual(p.TreatmentKindId, treatmentKindId));
                        break;
                }

                i++;
            }

            return semiCustomPhytoUse;
        }

        /// <summary>
        /// The first crop's cautions, with null read as empty, become the reference text. Each
        /// later crop is compared with it using a case-sensitive current-culture comparison. Once a
        /// difference is found, the flag stays false and no further comparisons are made.
        /// </summary>
        private void GetCautions(PhytoUseView pu, ref string cautions)
        {
            if (cautions == null)
            {
                cautions = pu.Cautions ?? string.Empty;
            }
            else if (this._areCautionsEquals)
            {
                this._areCautionsEquals = string.Compare(cautions, pu.Cautions ?? string.Empty, false, CultureInfo.CurrentCulture) == 0;
            }
        }

        /// <summary>
        /// The first crop's flag is taken even when it is null, and while the running value is
        /// null, the next crop's value replaces it. A running true turns false only when a crop
        /// explicitly says false. For example, true, null, false gives false, and null, true gives
        /// true.
        /// </summary>
        private static void GetSplitPhyto(PhytoUseView pu, ref bool? isSplit)
        {
            if (isSplit == null)
            {
                isSplit = pu.IsSplitPhyto;
            }
            else
            {
                if (pu.IsSplitPhyto != null && (bool)isSplit)
                {
                    if (pu.IsSplitPhyto == false)
                    {
                        isSplit = false;
                    }
                }
            }
        }

        /// <summary>
        /// For both the aquatic and the resident id, keeps the ZNT kind with the greatest Distance
        /// seen so far; null or empty ids are ignored, and a tie keeps the earlier kind. First
        /// throws InvalidOperationException if an id is absent from ZntKinds.
        /// </summary>
        private void GetHighestZNTsKind(PhytoUseView pu, ref ZNTKind highestZNTAquaKind, ref ZNTKind highestZNTResidentKind)
        {
            //Get highest Aquatic ZNT
            if ((pu.ZNTAquaKindId != null) && (pu.ZNTAquaKindId != Guid.Empty))
            {
                if (highestZNTAquaKind == null || this.ZntKinds.First(znt => znt.Id == pu.ZNTAquaKindId).Distance > highestZNTAquaKind.Distance)
                {
                    highestZNTAquaKind = this.ZntKinds.First(znt => znt.Id == pu.ZNTAquaKindId);
                }
            }

            //Get highest Resident ZNT
            if ((pu.ZNTResidentKindId != null) && (pu.ZNTResidentKindId != Guid.Empty))
            {
                if (highestZNTResidentKind == null || this.ZntKinds.First(znt => znt.Id == pu.ZNTResidentKindId).Distance > highestZNTResidentKind.Distance)
                {
                    highestZNTResidentKind = this.ZntKinds.First(znt => znt.Id == pu.ZNTResidentKindId);
                }
            }
        }

        /// <summary>
        /// Keeps the earliest withdrawal date. While the running value is null, the crop's date is
        /// taken even when it is also null; a non-null value is replaced only by an earlier
        /// non-null date.
        /// </summary>
        private static void GetOldestDateForUse(PhytoUseView pu, ref DateTime? oldestDateForUse)
        {
            if (oldestDateForUse == null || (pu.WithdrawalDate != null && DateTime.Compare((DateTime)pu.WithdrawalDate, (DateTime)oldestDateForUse) < 0))
            {
                oldestDateForUse = pu.WithdrawalDate;
            }
        }

        /// <summary>
        /// Keeps the smallest maximum number of applications. While the running value is null, any
        /// value, including null, is taken. For example, 3 then 2 gives 2, and 2 then null stays 2.
        /// </summary>
        private static void GetLowestApplicationMaxNumber(PhytoUseView pu, ref int? lowestApplicationMaxNumber)
        {
            if ((lowestApplicationMaxNumber == null) || ((pu.ApplicationMaxNumber != null) && (pu.ApplicationMaxNumber < lowestApplicationMaxNumber)))
            {
                lowestApplicationMaxNumber = pu.ApplicationMaxNumber;
            }
        }

        /// <summary>
        /// Keeps the largest DAR under the same null rule; for example, 14 then 21 gives 21.
        /// </summary>
        private static void GetHighestDAR(PhytoUseView pu, ref int? highestDAR)
        {
            if ((highestDAR == null) || ((pu.DAR != null) && (pu.DAR > highestDAR)))
            {
                highestDAR = pu.DAR;
            }
        }

        /// <summary>
        /// Keeps the smallest approved dose. Each dose is divided by its denominator unit's
        /// Conversion, so doses in different units compare on one scale. For example, a recorded
        /// 300 with conversion 100 gives 3, and a new 2 with conversion 1 gives 2; since 2 is less
        /// than 3, the new dose and its units replace the recorded ones. If the first crop has no
        /// dose, the running value stays null and the next crop is treated as the first.
        /// </summary>
        private void GetLowestApprovedDose(PhytoUseView pu, ref decimal? lowestApprovedDose, ref Guid approvedDoseDenominatorUnitId, ref Guid approvedDoseNumeratorUnitId, ref LookupUnit currentApprovedDoseDenominatorUnit)
        {
            BusinessResult bResult = null;

            if (lowestApprovedDose == null)
            {
                lowestApprovedDose = pu.ApprovedDose;
                approvedDoseDenominatorUnitId = pu.DenominatorUnitId;
                approvedDoseNumeratorUnitId = pu.NumeratorUnitId;
                // Both unit ids are requested, although only the denominator unit is read here.
                LookupUnitFilter filter = new LookupUnitFilter { LoadingLevel = LoadingLevel.NameOnly, IdsToLoad = new HashSet<Guid> { approvedDoseDenominatorUnitId, approvedDoseNumeratorUnitId } };
                IEnumerable<LookupUnit> denominatorUnits = this.LookupUnitDataProvider.GetEntities(filter, out bResult);
                // First throws InvalidOperationException if the provider does not return the
                // denominator unit.
                currentApprovedDoseDenominatorUnit = denominatorUnits.First(unit => unit.Id == pu.DenominatorUnitId);
            }
            else
            {
                LookupUnitFilter filter = new LookupUnitFilter { LoadingLevel = LoadingLevel.NameOnly, IdsToLoad = new HashSet<Guid> { pu.DenominatorUnitId, pu.NumeratorUnitId } };
                IEnumerable<LookupUnit> denominatorUnits = this.LookupUnitDataProvider.GetEntities(filter, out bResult);
                //Calcul proportionnel de la dose pour déterminer la plus petite dose approuvée parmi toutes les doses
                LookupUnit denominatorUnit = denominatorUnits.First(unit => unit.Id == pu.DenominatorUnitId);
                decimal? proportionalCurrentDose = pu.ApprovedDose / denominatorUnit.Conversion;
                // A null dose makes its quotient null, the comparison then evaluates to false, and
                // the recorded dose stays.
                decimal? proportionalLowestRecordedDose = lowestApprovedDose / currentApprovedDoseDenominatorUnit.Conversion;
                if (proportionalCurrentDose < proportionalLowestRecordedDose)
                {
                    lowestApprovedDose = pu.ApprovedDose;
                    approvedDoseDenominatorUnitId = pu.DenominatorUnitId;
                    approvedDoseNumeratorUnitId = pu.NumeratorUnitId;
                    currentApprovedDoseDenominatorUnit = denominatorUnit;
                }
            }
        }

        /// <summary>
        /// Mirrors the approved-dose logic but keeps the largest minimal dose. For example, a
        /// recorded 1 with conversion 1 gives 1, and a new 150 with conversion 100 gives 1.5, which
        /// replaces it.
        /// </summary>
        private void GetHighestMinimalDose(PhytoUseView pu, ref decimal? highestMinimalDose, ref Guid minimalDoseDenominatorUnitId, ref Guid minimalDoseNumeratorUnitId, ref LookupUnit currentMinimalDoseDenominatorUnit)
        {
            BusinessResult bResult = null;

            if (highestMinimalDose == null)
            {
                highestMinimalDose = pu.MinimalDose;
                minimalDoseDenominatorUnitId = pu.DenominatorUnitId;
                minimalDoseNumeratorUnitId = pu.NumeratorUnitId;
                LookupUnitFilter filter = new LookupUnitFilter { LoadingLevel = LoadingLevel.NameOnly, IdsToLoad = new HashSet<Guid> { minimalDoseDenominatorUnitId, minimalDoseNumeratorUnitId } };
                IEnumerable<LookupUnit> denominatorUnits = this.LookupUnitDataProvider.GetEntities(filter, out bResult);
                currentMinimalDoseDenominatorUnit = denominatorUnits.First(unit => unit.Id == pu.DenominatorUnitId);
            }
            else
            {
                LookupUnitFilter filter = new LookupUnitFilter { LoadingLevel = LoadingLevel.NameOnly, IdsToLoad = new HashSet<Guid> { pu.DenominatorUnitId, pu.NumeratorUnitId } };
                IEnumerable<LookupUnit> denominatorUnits = this.LookupUnitDataProvider.GetEntities(filter, out bResult);
                //Calcul proportionnel de la dose pour déterminer la plus grande dose minimale parmi toutes les doses
                LookupUnit denominatorUnit = denominatorUnits.First(unit => unit.Id == pu.DenominatorUnitId);
                decimal? proportionalCurrentDose = pu.MinimalDose / denominatorUnit.Conversion;
                decimal? proportionalHighestRecordedDose = highestMinimalDose / currentMinimalDoseDenominatorUnit.Conversion;
                if (proportionalCurrentDose > proportionalHighestRecordedDose)
                {
                    highestMinimalDose = pu.MinimalDose;
                    minimalDoseDenominatorUnitId = pu.DenominatorUnitId;
                    minimalDoseNumeratorUnitId = pu.NumeratorUnitId;
                    currentMinimalDoseDenominatorUnit = denominatorUnit;
                }
            }
        }

        /// <summary>
        /// Keeps a number only when every crop has the same non-empty EAMU number. Any empty or
        /// differing number yields an empty string, and because an empty string is not null, later
        /// crops keep it empty. For example, X, X gives X, while X, Y, X gives an empty string.
        /// </summary>
        private static void GetEamuNumberPhyto(PhytoUseView pu, ref string eamuNumber)
        {
            // Si une AMM n'a pas de numéro EAMU, on le marque vide (aucun numéro commun)
            if (string.IsNullOrEmpty(pu.EAMUNumber))
            {
                eamuNumber = string.Empty;
            }
            // Si le premier numéro EAMU n'est pas nul et si les deux numéros EAMU ne sont pas égaux
            else if (eamuNumber != null && eamuNumber != pu.EAMUNumber)
            {
                eamuNumber = string.Empty;
            }
            else
            {
                eamuNumber = pu.EAMUNumber;
            }
        }
        #endregion

        /// <summary>
        /// The LookupActiveSubstanceDataProvider
        /// </summary>
        public ActiveSubstance.LookupActiveSubstanceDataProvider LookupActiveSubstanceDataProvider
        {
            get
            {
                // On first read, creates the provider from the module and preloads the names of
                // all composition substances in one request. Only the business result of that
                // request is used. This requires PhytoCompositions to be non-null at that moment,
                // and any Guid.Empty ids are included in the set.
                if (this._lookupActiveSubstanceDataProvider == null)
                {
                    this._lookupActiveSubstanceDataProvider = ((IObjectProvider)this.PhytoView.Module).InstanceFor<ActiveSubstance.LookupActiveSubstanceDataProvider>(Lanlavik.PV.Core.Supply.ActiveSubstance.LookupActiveSubstanceDataProvider.Description);
                    var compoundIds = new HashSet<Guid>();
                    foreach (InputPhyto.PhytoCompositionView compound in this.PhytoView.PhytoCompositions)
                    {
                        compoundIds.Add(compound.ActiveSubstanceId);
                    }

                    _ = this._lookupActiveSubstanceDataProvider.GetEntities(new Common.Supply.ActiveSubstance.LookupActiveSubstanceFilter { IdsToLoad = compoundIds, LoadingLevel = LoadingLevel.NameOnly, DataKinds = Common.DataKinds.General }, out BusinessResult bResult);

                    this.PhytoView.CheckBusinessResult(bResult);
                }

                return this._lookupActiveSubstanceDataProvider;
            }
        }

        /// <summary>
        /// The ZNTKindCollection
        /// </summary>
        private ZNTKindCollection ZntKinds
        {
            get
            {
                // The ZNT kinds are loaded once from the service, cached, and their business
                // result is passed to the view.
                if (this._zntKindsCache == null)
                {
                    this._zntKindsCache = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.List.ZNT.IInputZNTKindService>.Instance.LoadZNTKinds(false, out BusinessResult boResult);
                    this.PhytoView.CheckBusinessResult(boResult);
                }

                return this._zntKindsCache;
            }
        }

        /// <summary>
        /// The LookupUnitDataProvider
        /// </summary>
        public LookupUnitDataProvider LookupUnitDataProvider
        {
            get
            {
                // Created once without any preload; each dose lookup queries it with its own
                // filter.
                if (this._lookupUnitDataProvider == null)
                {
                    this._lookupUnitDataProvider = ((IObjectProvider)this.PhytoView.Module).InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                }

                return this._lookupUnitDataProvider;
            }
        }

        /// <summary>
        /// LookupCropDataProvider
        /// </summary>
        public LookupCropDataProvider LookupCropDataProvider
        {
            get
            {
                if (this._lookupCropDataProvider == null)
                {
                    this._lookupCropDataProvider = ((IObjectProvider)this.PhytoView.Module).InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
                    {
                        // On first creation, preloads the view's crops by id so that
                        // OperatingConditionSynthesisTitle can read them from cache. Crops added
                        // to the view afterwards are not preloaded by this getter.
                        if (this.PhytoView.CropIds != null && this.PhytoView.CropIds.Any())
                        {
                            LookupCropFilter filter = new LookupCropFilter
                            {
                                IdsToLoad = new HashSet<Guid>(this.PhytoView.CropIds),
                                LoadingLevel = Common.LoadingLevel.NameOnly,
                                DataKinds = Common.DataKinds.General,
                                CropInfoLevels = LookupCropInfoLevels.Default
                            };
                            this._lookupCropDataProvider.GetEntities(filter, out BusinessResult bResult);
                            this.PhytoView.CheckBusinessResult(bResult);
                        }
                    }
                }

                return this._lookupCropDataProvider;
            }
        }

        /// <summary>
        /// LookupPhytoUseTargetDataProvider
        /// </summary>
        public LookupPhytoUseTargetDataProvider LookupPhytoUseTargetDataProvider
        {
            get
            {
                if (this._lookupPhytoUseTargetDataProvider == null)
                {
                    this._lookupPhytoUseTargetDataProvider = ((IObjectProvider)this.PhytoView.Module).InstanceFor<LookupPhytoUseTargetDataProvider>(Lanlavik.PV.Core.Supply.Phyto.LookupPhytoUseTargetDataProvider.ContextDescription);
                    // Preloads the selected target at Tiny level when one is set, so the title's
                    // GetEntity call finds it.
                    if (this.PhytoView.TargetId != null)
                    {
                        LookupPhytoUseTargetFilter filter = new LookupPhytoUseTargetFilter
                        {
                            IdsToLoad = new HashSet<Guid>() { this.PhytoView.TargetId.Value },
                            LoadingLevel = Common.LoadingLevel.Tiny,
                            DataKinds = Common.DataKinds.General
                        };
                        this._lookupPhytoUseTargetDataProvider.InitEntities(filter, out BusinessResult bResult);
                        this.PhytoView.CheckBusinessResult(bResult);
                    }
                }

                return this._lookupPhytoUseTargetDataProvider;
            }
        }

        public LookupDvpKindDataProvider LookupDvpKindDataProvider
        {
            get
            {
                // Created once without any preload, and queried by DvpLabel for a single kind.
                if (this._lookupDvpKindDataProvider == null)
                {
                    this._lookupDvpKindDataProvider = ((IObjectProvider)this.PhytoView.Module).InstanceFor<LookupDvpKindDataProvider>(LookupDvpKindDataProvider.Description);
                }

                return this._lookupDvpKindDataProvider;
            }
        }
    }
}
