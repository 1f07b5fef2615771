/*
 * Holds one lazily built ObjectDescription per list footer notifier, each typed by its own footer
 * event-args class. Unlike the data-change descriptions, every entry here is created with
 * ObjectScope.View. Every getter tests its static field for null, builds the description on the
 * first read and returns the cached instance after that. The file also declares four sealed footer
 * event-args classes, for operations, motivations, soil kinds and units. Each derives from
 * FooterNotifierEventArgs and adds a CancelAdd flag, and the operation and unit classes also carry
 * kind values and a sender id.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.List.Crop;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Classe qui contient les descriptions pour les différents notifiers
    /// relatifs aux Footers des listes de l'espace métier
    /// </summary>
    public static class ListFooterNotifierDescriptions
    {
        #region AnimalCategory

        /// <summary>
        /// Null until the getter below first runs; from then on it holds the one View-scoped
        /// description that every read returns.
        /// </summary>
        static ObjectDescription<UINotifier<AnimalCategoryFooterNotifierEventArgs>> _animalCategoryFooterNotifierDescription;
        /// <summary>
        /// Notifier du footer de la liste des Catégories de Sortie
        /// </summary>
        public static ObjectDescription<UINotifier<AnimalCategoryFooterNotifierEventArgs>> AnimalCategoryFooterNotifierDescription
        {
            get
            {

                // On the first read, build with ObjectScope.View and cache the result, so repeated
                // reads share one object rather than creating new descriptions.
                if (_animalCategoryFooterNotifierDescription == null)
                    _animalCategoryFooterNotifierDescription = new ObjectDescription<UINotifier<AnimalCategoryFooterNotifierEventArgs>>(ObjectScope.View);
                return _animalCategoryFooterNotifierDescription;
            }
        }
        #endregion

        #region Operation

        /// <summary>
        /// Cache for the operation footer description, whose args type is declared at the end of
        /// this file.
        /// </summary>
        static ObjectDescription<UINotifier<OperationFooterNotifierEventArgs>> _operationFooterNotifierDescription;
        /// <summary>
        /// Notifier du footer de la liste des Operations
        /// </summary>
        public static ObjectDescription<UINotifier<OperationFooterNotifierEventArgs>> OperationFooterNotifierDescription
        {
            get
            {

                // Same build-once step as above, using the View scope like every footer entry in
                // this class.
                if (_operationFooterNotifierDescription == null)
                    _operationFooterNotifierDescription = new ObjectDescription<UINotifier<OperationFooterNotifierEventArgs>>(ObjectScope.View);
                return _operationFooterNotifierDescription;
            }
        }
        #endregion

        #region Target

        /// <summary>
        /// Cache for the target footer description, which is a separate object from the
        /// Session-scoped target data-change description.
        /// </summary>
        static ObjectDescription<UINotifier<TargetFooterNotifierEventArgs>> _targetFooterNotifierDescription;
        /// <summary>
        /// Notifier du footer de la liste des Objectifs de Rendement
        /// </summary>
        public static ObjectDescription<UINotifier<TargetFooterNotifierEventArgs>> TargetFooterNotifierDescription
        {
            get
            {
                if (_targetFooterNotifierDescription == null)
                    _targetFooterNotifierDescription = new ObjectDescription<UINotifier<TargetFooterNotifierEventArgs>>(ObjectScope.View);
                return _targetFooterNotifierDescription;
            }
        }

        #endregion

        #region Motivation

        /// <summary>
        /// Cache for the motivation footer description; its args class, declared below, adds only a
        /// CancelAdd flag.
        /// </summary>
        static ObjectDescription<UINotifier<MotivationFooterNotifierEventArgs>> _motivationFooterNotifierDescription;
        /// <summary>
        /// Notifier du footer de la liste des Motivations
        /// </summary>
        public static ObjectDescription<UINotifier<MotivationFooterNotifierEventArgs>> MotivationFooterNotifierDescription
        {
            get
            {

                if (_motivationFooterNotifierDescription == null)
                    _motivationFooterNotifierDescription = new ObjectDescription<UINotifier<MotivationFooterNotifierEventArgs>>(ObjectScope.View);

                return _motivationFooterNotifierDescription;
            }
        }
        #endregion

        #region Year

        /// <summary>
        /// This field and the available-harvest-year field below are separate, so the two
        /// harvest-year descriptions are distinct objects with different event-args types.
        /// </summary>
        static ObjectDescription<UINotifier<HarvestYearFooterNotifierEventArgs>> _harvestYearFooterNotifierDescription;
        /// <summary>
        /// Description du notifier du footer contenant les années de récolte.
        /// </summary>
        public static ObjectDescription<UINotifier<HarvestYearFooterNotifierEventArgs>> HarvestYearFooterNotifierDescription
        {
            get
            {
                if (_harvestYearFooterNotifierDescription == null)
                {
                    _harvestYearFooterNotifierDescription = new ObjectDescription<UINotifier<HarvestYearFooterNotifierEventArgs>>(ObjectScope.View);
                }
                return _harvestYearFooterNotifierDescription;
            }
        }
        #endregion

        #region AvailableHarvestYear

        /// <summary>
        /// Cache for the description whose args type is
        /// AvailableHarvestYearFooterNotifierEventArgs.
        /// </summary>
        static ObjectDescription<UINotifier<AvailableHarvestYearFooterNotifierEventArgs>> _availableHarvestYearFooterNotifierDescription;
        /// <summary>
        /// Description du notifier du footer contenant les années de récolte disponibles.
        /// </summary>
        public static ObjectDescription<UINotifier<AvailableHarvestYearFooterNotifierEventArgs>> AvailableHarvestYearFooterNotifierDescription
        {
            get
            {
                if (_availableHarvestYearFooterNotifierDescription == null)
                {
                    _availableHarvestYearFooterNotifierDescription = new ObjectDescription<UINotifier<AvailableHarvestYearFooterNotifierEventArgs>>(ObjectScope.View);
                }
                return _availableHarvestYearFooterNotifierDescription;
            }
        }
        #endregion

        #region BurryingMode

        /// <summary>
        /// The burying mode and burying delay entries each keep their own field and args type, so
        /// the two are never the same description.
        /// </summary>
        static ObjectDescription<UINotifier<BurryingModeFooterNotifierEventArgs>> _burryingModeFooterNotifierDescription;
        /// <summary>
        /// Description du notifier du footer contenant les type d'enfouissement.
        /// </summary>
        public static ObjectDescription<UINotifier<BurryingModeFooterNotifierEventArgs>> BurryingModeFooterNotifierDescription
        {
            get
            {
                if (_burryingModeFooterNotifierDescription == null)
                {
                    _burryingModeFooterNotifierDescription = new ObjectDescription<UINotifier<BurryingModeFooterNotifierEventArgs>>(ObjectScope.View);
                }
                return _burryingModeFooterNotifierDescription;
            }
        }
        #endregion

        #region BurryingDelay

        /// <summary>
        /// Cache for the burying delay footer description.
        /// </summary>
        static ObjectDescription<UINotifier<BurryingDelayFooterNotifierEventArgs>> _burryingDelayFooterNotifierDescription;
        /// <summary>
        /// Description du notifier du footer contenant les délais d'enfouissement.
        /// </summary>
        public static ObjectDescription<UINotifier<BurryingDelayFooterNotifierEventArgs>> BurryingDelayFooterNotifierDescription
        {
            get
            {
                if (_burryingDelayFooterNotifierDescription == null)
                {
                    _burryingDelayFooterNotifierDescription = new ObjectDescription<UINotifier<BurryingDelayFooterNotifierEventArgs>>(ObjectScope.View);
                }
                return _burryingDelayFooterNotifierDescription;
            }
        }
        #endregion

        #region Crop

        /// <summary>
        /// Cache for the crop footer description, separate from the Session-scoped crop data-change
        /// description.
        /// </summary>
        static ObjectDescription<UINotifier<CropFooterNotifierEventArgs>> _cropFooterNotifierDescription;
        /// <summary>
        /// Description du notifier du footer contenant les cultures.
        /// </summary>
        public static ObjectDescription<UINotifier<CropFooterNotifierEventArgs>> CropFooterNotifierDescription
        {
            get
            {
                if (_cropFooterNotifierDescription == null)
                {
                    _cropFooterNotifierDescription = new ObjectDescription<UINotifier<CropFooterNotifierEventArgs>>(ObjectScope.View);
                }
                return _cropFooterNotifierDescription;
            }
        }
        #endregion

        #region Variety

        /// <summary>
        /// Cache for the variety footer description, which also differs from its data-change
        /// counterpart in scope and args type.
        /// </summary>
        static ObjectDescription<UINotifier<VarietyFooterNotifierEventArgs>> _varietyFooterNotifierDescription;
        /// <summary>
        /// Description du notifier du footer contenant les variétés.
        /// </summary>
        public static ObjectDescription<UINotifier<VarietyFooterNotifierEventArgs>> VarietyFooterNotifierDescription
        {
            get
            {
                if (_varietyFooterNotifierDescription == null)
                {
                    _varietyFooterNotifierDescription = new ObjectDescription<UINotifier<VarietyFooterNotifierEventArgs>>(ObjectScope.View);
                }
                return _varietyFooterNotifierDescription;
            }
        }
        #endregion

        #region Unit

        /// <summary>
        /// Cache for the unit footer description; its args carry SenderId and SupplyUnitKind
        /// alongside CancelAdd.
        /// </summary>
        static ObjectDescription<UINotifier<UnitFooterNotifierEventArgs>> _unitFooterNotifierDescription;
        /// <summary>
        /// Description du notifier du footer contenant les unités.
        /// </summary>
        public static ObjectDescription<UINotifier<UnitFooterNotifierEventArgs>> UnitFooterNotifierDescription
        {
            get
            {
                if (_unitFooterNotifierDescription == null)
                {
                    _unitFooterNotifierDescription = new ObjectDescription<UINotifier<UnitFooterNotifierEventArgs>>(ObjectScope.View);
                }
                return _unitFooterNotifierDescription;
            }
        }
        #endregion

        #region SoilKind

        /// <summary>
        /// Cache for the soil kind footer description; its args class is declared at the end of
        /// this file.
        /// </summary>
        static ObjectDescription<UINotifier<SoilKindFooterNotifierEventArgs>> _soilKindFooterNotifierDescription;
        /// <summary>
        /// Notifier du footer de la liste des Types de sol
        /// </summary>
        public static ObjectDescription<UINotifier<SoilKindFooterNotifierEventArgs>> SoilKindFooterNotifierDescription
        {
            get
            {

                if (_soilKindFooterNotifierDescription == null)
                    _soilKindFooterNotifierDescription = new ObjectDescription<UINotifier<SoilKindFooterNotifierEventArgs>>(ObjectScope.View);
                return _soilKindFooterNotifierDescription;
            }
        }
        #endregion Sol

        #region ReportKind

        /// <summary>
        /// The field is named for report kind while the property and args type say ReportFooter;
        /// both refer to this one description.
        /// </summary>
        static ObjectDescription<UINotifier<ReportFooterNotifierEventArgs>> _reportKindFooterNotifierDescription;
        /// <summary>
        /// Description du notifier du footer du report
        /// </summary>
        public static ObjectDescription<UINotifier<ReportFooterNotifierEventArgs>> ReportFooterNotifierDescription
        {
            get
            {
                if (_reportKindFooterNotifierDescription == null)
                {
                    _reportKindFooterNotifierDescription = new ObjectDescription<UINotifier<ReportFooterNotifierEventArgs>>(ObjectScope.View);
                }
                return _reportKindFooterNotifierDescription;
            }
           
        }
        #endregion

        #region Rootstock

        /// <summary>
        /// Cache for the rootstock footer description, built with the same null check and View
        /// scope.
        /// </summary>
        static ObjectDescription<UINotifier<RootstockFooterNotifierEventArgs>> _rootstockFooterNotifierDescription;
        /// <summary>
        /// Notifier du footer de la liste des Porte-Greffe
        /// </summary>
        public static ObjectDescription<UINotifier<RootstockFooterNotifierEventArgs>> RootstockFooterNotifierDescription
        {
            get
            {

                if (_rootstockFooterNotifierDescription == null)
                    _rootstockFooterNotifierDescription = new ObjectDescription<UINotifier<RootstockFooterNotifierEventArgs>>(ObjectScope.View);
                return _rootstockFooterNotifierDescription;
            }
        }
        #endregion Portes Greffes


        #region Claim

        /// <summary>
        /// Cache for the claim footer description.
        /// </summary>
        static ObjectDescription<UINotifier<ClaimFooterNotifierEventArgs>> _claimFooterNotifierDescription;
        /// <summary>
        /// Notifier du footer de la liste des Revendications
        /// </summary>
        public static ObjectDescription<UINotifier<ClaimFooterNotifierEventArgs>> ClaimFooterNotifierDescription
        {
            get
            {

                if (_claimFooterNotifierDescription == null)
                    _claimFooterNotifierDescription = new ObjectDescription<UINotifier<ClaimFooterNotifierEventArgs>>(ObjectScope.View);
                return _claimFooterNotifierDescription;
            }
        }
        #endregion Revendications


        #region Naming

        /// <summary>
        /// Cache for the naming footer description, the last lazily built entry in this class.
        /// </summary>
        static ObjectDescription<UINotifier<NamingFooterNotifierEventArgs>> _namingFooterNotifierDescription;
        /// <summary>
        /// Notifier du footer de la liste des Nominations
        /// </summary>
        public static ObjectDescription<UINotifier<NamingFooterNotifierEventArgs>> NamingFooterNotifierDescription
        {
            get
            {

                if (_namingFooterNotifierDescription == null)
                    _namingFooterNotifierDescription = new ObjectDescription<UINotifier<NamingFooterNotifierEventArgs>>(ObjectScope.View);
                return _namingFooterNotifierDescription;
            }
        }
        #endregion
    }

    /// <summary>
    /// Operation footer args: a CancelAdd flag plus operation kinds and support kinds, stored as
    /// given with no validation.
    /// </summary>
    public sealed class OperationFooterNotifierEventArgs : Lanlavik.PV.Common.FooterNotifierEventArgs
    {
        /// <summary>
        /// Starts false; this class only stores the value and never reads it itself.
        /// </summary>
        bool _cancelAdd=false;

        public bool CancelAdd
        {
            get { return _cancelAdd; }
            set { _cancelAdd = value; }
        }

        /// <summary>
        /// Auto-properties keep their type's default until a caller assigns them.
        /// </summary>
        public Lanlavik.PV.Common.List.Operation.OperationKinds OperationKinds { get; set; }
        public Lanlavik.PV.Common.Action.Support.SupportKinds SupportKinds { get; set; }
    }

    /// <summary>
    /// Carries only a CancelAdd flag on top of the base footer args.
    /// </summary>
    public sealed class MotivationFooterNotifierEventArgs : Lanlavik.PV.Common.FooterNotifierEventArgs
    {
        #region public properties

        /// <summary>
        /// Starts false, so a notification counts as not cancelled unless a receiver sets it.
        /// </summary>
        bool _cancelAdd = false;
        /// <summary>
        /// Annuler l'ajout d'élément
        /// </summary>
        public bool CancelAdd
        {
            get { return _cancelAdd; }
            set { _cancelAdd = value; }
        }

        #endregion
    }

    /// <summary>
    /// Same shape as the motivation args: a single CancelAdd flag that starts false.
    /// </summary>
    public sealed class SoilKindFooterNotifierEventArgs : Lanlavik.PV.Common.FooterNotifierEventArgs
    {
        #region public properties

        bool _cancelAdd = false;
        /// <summary>
        /// Annuler l'ajout d'élément
        /// </summary>
        public bool CancelAdd
        {
            get { return _cancelAdd; }
            set { _cancelAdd = value; }
        }

        #endregion
    }

    /// <summary>
    /// Uses auto-properties instead of backing fields: CancelAdd starts false and SenderId starts
    /// at 0 until assigned.
    /// </summary>
    public sealed class UnitFooterNotifierEventArgs : Lanlavik.PV.Common.FooterNotifierEventArgs
    {
        public bool CancelAdd { get; set; }
        public int SenderId { get; set; }
        public Lanlavik.PV.Common.Supply.SupplyUnitKind SupplyUnitKind { get; set; }
    }
}
