using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
    /// <summary>
    /// Classe pour l'initialisation du plateau de fertilisation
    /// </summary>
    public class InitFertiPreviousInput
    {
        #region Variables locales

        /// <summary>
        /// Objet BusinessResult courant
        /// </summary>
        private BusinessResult _currentBr;
        /// <summary>
        /// Service de gestion des listes des fertilisations
        /// </summary>
        private readonly FertiListDataHelperService _fertiListDataHelperService;

        /// <summary>
        /// Table de correspondance des altérnances avec leurs années de récolte
        /// </summary>
        private Dictionary<Guid, int> _harvestYears;
        /// <summary>
        /// Année de récolte de la V0
        /// </summary>
        private int _currentHarvestYear;

        #endregion

        /// <summary>
        /// Constructeur à partir du service de gestion de la logique des listes des fertilisations
        /// </summary>
        /// <param name="fertiListDataHelperService">Service de gestion de la logique des listes des fertilisations</param>
        public InitFertiPreviousInput(FertiListDataHelperService fertiListDataHelperService)
        {
            _fertiListDataHelperService = fertiListDataHelperService;
        }

        /// <summary>
        /// Charger les données de initialisation pour les entrées des N-1 à N-5
        /// </summary>
        /// <param name="plotIds">Liste des identifiants des parcelles</param>
        public BusinessResult GetData(List<Guid> plotIds)
        {
            _currentBr = new BusinessResult();
            // Chargement des années de récolte des parcelles
            if (plotIds.IsNotNullOrEmpty())
            {
                // With no plot ids, the table is not reloaded and keeps whatever a previous call
                // left in it.
                _harvestYears = FertiDalService.GetDefaultData<int>("HarvestYear", plotIds, _currentBr);
            }
            // A failed load stops here, so no history years are requested.
            if (!_currentBr.IsSuccess)
            {
                return _currentBr;
            }
            if (_harvestYears.IsNotNullOrEmpty())
            {
                // Récupérer l'année de récolte de la V0
                _currentHarvestYear = _harvestYears.First().Value;
            }
            else
            {
                return _currentBr;
            }
            // Chargement manquants sur les années de recolte
            GetComplementHarvestYearIds();

            return _currentBr;
        }

        /// <summary>
        /// Recherche des années de récolte innexistantes dans le dictionnaire
        /// </summary>
        private void GetComplementHarvestYearIds()
        {
            // Only years N-5 to N-2 are requested. The current year and N-1 are expected to be in
            // the table already from the plot load.
            BusinessResult<Dictionary<int, Guid>> result = HarvestYearDalService.GetHarvestYears(new List<int>
            {
                    _currentHarvestYear - 5,
                    _currentHarvestYear - 4,
                    _currentHarvestYear - 3,
                    _currentHarvestYear - 2
            }, false, null);
            _currentBr.Merge(result);
            if (_currentBr.IsSuccess)
            {
                // Assigner à la table de correspondance la liste des années de récolte avec leurs alternances
                _harvestYears = _harvestYears.Union(result.Value.ToDictionary(s => s.Value, s => s.Key))
                                             .ToDictionary(s => s.Key, s => s.Value);
            }
        }

        /// <summary>
        /// Initialise les propriétés des plateaux de fertilisation sélectionnés relatifs à l'historique sur 5 ans
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation à initialiser</param>
        /// <param name="initFertiPlotParams">Objet qui contient les informations et les paramètres permettant l'initialisation des FertiPlot courants</param>
        public BusinessResult Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams)
        {
            _currentBr = new BusinessResult();
            // Initialisation des FertiPlotDescription
            // N
            InitForN(fertiPlot, initFertiPlotParams);
            // S
            InitForS(fertiPlot, initFertiPlotParams);
            // PreviousInputDescription
            InitPreviousInputDescription(fertiPlot, initFertiPlotParams);

            return _currentBr;
        }

        #region Private / Internal Methods

        /// <summary>
        /// Initialise les données sur la description du potentiel organique N
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation</param>
        /// <param name="initParams">Objet qui contient les informations et les paramètres permettant l'initialisation des plateaux en cours</param>
        private void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // N defaults are set only when nitrogen is among the elements to initialise.
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.Ikn))
            {
                return;
            }

            // Le plateau de la culture
            string mainFormulaCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;

            // Problématique de la création de la structure "PreviousInputFertilizer" :
            // Si erreur lors du chargement des données liées a l'historique 
            // On reset la structure "PreviousInputDescription" on terminant le programme
            fertiPlot.PreviousInputDescription.PreviousInputFertilizers = new PreviousInputFertilizerCollection(1);

            // Both values are cleared first. They are only set again below when the formula and
            // the earlier plan allow it.
            fertiPlot.FertiPlotDescription.GBRETPenultimateOrgIntakeSystemId = null;
            fertiPlot.FertiPlotDescription.PreviousYearsMeadowFarmingModeId = null;

            // "Pourquoi cette ligne de code" :
            // Dans le cas de fertilisation unique sur le plateau Azote contrairement à la fertilisation unique sur les autres plateaux,
            // Une fonction comporte un code engendrant la perte de la fréquence d'apport organique sur le plat Azote.
            // Afin de palier à cette anomalie, la fréquence d'apport organique sera réinitialisé pour le plateau azote dans le cas de fertilisation unique.
            if (initParams.ServiceLevel == ServiceLevel.SimulationFertilisationUnique
                || (mainFormulaCode != FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE && mainFormulaCode != FertiMainFormulaCode.F_X_GBRET_LEGINDUST
                    && mainFormulaCode != FertiMainFormulaCode.F_X_GBRET_GC && mainFormulaCode != FertiMainFormulaCode.F_X_GBRET_PRAIRIE))
            {
                // Guid.Empty marks the frequencies as unset. For the four GBRET formulas outside
                // single fertilisation, they are recomputed right below instead.
                fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = Guid.Empty;
                fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId = Guid.Empty;
            }

            // Dans le cas où le code de formule principale de la fertilisation courante et celle de la fertilisation précedente sont identiques
            // on récupère le mode d’exploitation "Mode d’exploitation des 3 dernières années"       
            if (mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE
                && initParams.PreviousFertiPlot != null && initParams.PreviousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
            {
                // The meadow farming mode is carried over only when both the current and the
                // earlier plan use the meadow formula. Otherwise it stays cleared.
                fertiPlot.FertiPlotDescription.PreviousYearsMeadowFarmingModeId = initParams.PreviousFertiPlot.FertiPlotDescription.PreviousYearsMeadowFarmingModeId;
            }

            FertiHelperService fertiHelper = new FertiHelperService(_fertiListDataHelperService);
            if ((mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE
                || mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST
                || mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC))
            {
                // In simulations the earlier plan belongs to the same run, so its own BRET
                // frequency is converted. Otherwise the current plan's BRET frequency is
                // converted.
                if (initParams.PreviousFertiPlot != null && (initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationTest) || initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationFertilisationUnique)))
                {
                    // Dans le cas où la fertilisation antécédente fait partie de la simulation
                    fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = fertiHelper.NFBretOrganicIntakeFreqEquivalence(initParams.PreviousFertiPlot, initParams.PreviousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId);
                }
                else
                {
                    fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = fertiHelper.NFBretOrganicIntakeFreqEquivalence(fertiPlot, fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId);
                }
            }
            else
            {
                // For other formulas, the helper derives the frequencies from the earlier plan.
                // The earlier plan may be null here.
                fertiHelper.InitOrganicIntakeFreq(initParams.PreviousFertiPlot, fertiPlot, mainFormulaCode);
            }

            if (mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
            {
                if (initParams.PreviousFertiPlot != null)
                {
                    // The penultimate organic intake system is carried over only for this formula
                    // and only when an earlier plan exists. Otherwise it stays null.
                    fertiPlot.FertiPlotDescription.GBRETPenultimateOrgIntakeSystemId = initParams.PreviousFertiPlot.FertiPlotDescription.GBRETPenultimateOrgIntakeSystemId;
                }
            }
        }

        /// <summary>
        /// Initialise les données sur la description du potentiel organique S
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation</param>
        /// <param name="initParams">Objet qui contient les informations et les paramètres permettant l'initialisation des plateaux en cours</param>
        private static void InitForS(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.Iks))
            {
                return;
            }

            // The sulphur flag starts at 0 and is replaced by the recorded intakes of the previous
            // plot when they exist.
            fertiPlot.FertiPlotDescription.HasPreviousSulfurIntakes = (short)0;
        }

        /// <summary>
        /// Initialise les données de l'historique
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation</param>
        /// <param name="initParams">Objet qui contient les informations et les paramètres permettant l'initialisation des FertiPlot courants</param>
        private void InitPreviousInputDescription(FertiPlot fertiPlot, InitFertiPlotParams initParams)
        {
            // Initialisation des FertiPlot de l'historique
            // PreviousInputDescription des plateaux
            if (initParams.ElementsToInitialize == FertiElements.None)
            {
                // With no element to initialise, the plot's history is left exactly as it was.
                return;
            }

            Connect connect = null;
            // Passing a null connection makes the helper open a local one. The finally block
            // releases it through the same pair of values.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            PreviousInputDescription previousInputDescription = fertiPlot.PreviousInputDescription;

            try
            {
                // Le Guid de la méthode de la fertilisation courante 
                string methodCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode;

                // Problématique de la création de la structure "PreviousInputFertilizer" :
                // Si erreur lors du chargement des données liées a l'historique 
                // On reset la structure "PreviousInputFertilizer" on terminant le programme
                if (initParams.ServiceLevel == ServiceLevel.SimulationFertilisationUnique
                    || (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikn) && initParams.ElementsToInitialize.HasFlag(FertiElements.Ikp)
                        && initParams.ElementsToInitialize.HasFlag(FertiElements.Ikk) && initParams.ElementsToInitialize.HasFlag(FertiElements.Ikmg)
                        && initParams.ElementsToInitialize.HasFlag(FertiElements.Iks) && initParams.ElementsToInitialize.HasFlag(FertiElements.Ikca)))
                {
                    // Réinitialise 
                    previousInputDescription = new PreviousInputDescription
                    {
                        PreviousInputFertilizers = new PreviousInputFertilizerCollection(1)
                    };
                }

                // Initialisation du PreviousInputDescription par le PreviousInputDescription du PreviousFertiPlot
                InitPreviousInputDescriptionByPreviousFertiPlot(fertiPlot, initParams, previousInputDescription);

                // Avec une parcelle historique
                if (!fertiPlot.FertiPlotDescription.PreviousPlotId.IsNullOrEmpty())
                {
                    // Apports organiques
                    if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikn) || initParams.ElementsToInitialize.HasFlag(FertiElements.Ikca))
                    {
                        // This runs after the rows were carried over from the earlier plan. Each
                        // fertilizer found in the field work therefore updates the shifted row
                        // with the same FertilizerId instead of adding a duplicate.
                        InitializePreviousOrganicIntakes(fertiPlot, previousInputDescription, methodCode, connectLocal, _currentBr);
                    }

                    if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikn))
                    {
                        // Date et dose injecté
                        FertiDalService.InitializePreviousIntakesDateAndInjectedDose(fertiPlot, previousInputDescription, connectLocal);
                    }

                    // Apports miniraux PKMg
                    InitializePreviousMineralIntakes(fertiPlot, initParams, previousInputDescription, connectLocal);

                    // Apports minéraux CaO
                    if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikca))
                    {
                        // This runs after the shift from the earlier plan, so recorded CaO intakes
                        // only fill years the earlier plan left empty or at zero.
                        InitializePreviousMineralIntakes(fertiPlot.FertiPlotDescription.PlotId, previousInputDescription, connectLocal);
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Suppression des lignes non utilisées
            RemoveUnusedInputs(previousInputDescription, fertiPlot.FertiPlotDescription);

            // The result is only attached to the plot after the connection is released. If an
            // exception escapes the try block, this line is not reached.
            fertiPlot.PreviousInputDescription = previousInputDescription;
        }

        /// <summary>
        /// Supprimer les lignes de PreviousInputFertilizers non utilisées selon les formules de calcul requises
        /// </summary>
        /// <param name="previousInputDescription">Description des entrées fertiliser du plateau courant</param>
        /// <param name="fertiPlotDescription">Description du plateau de fertilisation courant</param>
        internal static void RemoveUnusedInputs(PreviousInputDescription previousInputDescription, FertiPlotDescription fertiPlotDescription)
        {
            // Ante-penultimate doses count if either the N or the CaO main formula uses them.
            bool isAntePenultimateDoseAvailable = FertiDataAvailableHelper.IsAntePenultimateDoseAvailable(fertiPlotDescription.FertiPlotNResult.MainFormulaCode) ||
                                                  FertiDataAvailableHelper.IsAntePenultimateDoseAvailable(fertiPlotDescription.FertiPlotCaOResult.MainFormulaCode);

            bool isPreviousOrganicSupplyNumberAvailable = FertiDataAvailableHelper.IsPreviousOrganicSupplyNumberAvailable(fertiPlotDescription.FertiPlotNResult.MethodCode);

            bool isCaODoseAvailable = FertiDataAvailableHelper.IsCaODoseAvailable(fertiPlotDescription.FertiPlotCaOResult.MainFormulaCode);

            // A history row is dropped only when it carries nothing the current formulas read.
            // Previous and penultimate doses always count. The ante-penultimate dose counts only
            // if the N or CaO main formula uses it. Supply numbers count only if the N method uses
            // them. Minus3 to Minus5 doses count only if the CaO formula uses them. For example, a
            // row with only Minus4Dose = 12 is kept when CaO doses are available and removed
            // otherwise.
            previousInputDescription.PreviousInputFertilizers.RemoveAll(pif =>
                    !pif.PreviousDose.HasValue &&
                    !pif.PenultimateDose.HasValue &&
                    (!isAntePenultimateDoseAvailable || !pif.AntePenultimateDose.HasValue) &&
                    (!isPreviousOrganicSupplyNumberAvailable || (!pif.PreviousOrganicSupplyNumber.HasValue &&
                    !pif.PenultimateOrganicSupplyNumber.HasValue &&
                    !pif.AntePenultimateOrganicSupplyNumber.HasValue)) &&
                    (!isCaODoseAvailable || (!pif.Minus3Dose.HasValue &&
                    !pif.Minus4Dose.HasValue &&
                    !pif.Minus5Dose.HasValue)));
        }

        /// <summary>
        /// Initialise le PreviousInputDescription par le PreviousInputDescription du PreviousFertiPlot
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation</param>
        /// <param name="initParams">Objet qui contient les informations et les paramètres permettant l'initialisation des FertiPlot courants</param>
        /// <param name="previousInputDescription">Description des entrées fertiliser du plateau courant</param>
        private void InitPreviousInputDescriptionByPreviousFertiPlot(FertiPlot fertiPlot, InitFertiPlotParams initParams, PreviousInputDescription previousInputDescription)
        {
            // Without an earlier plan or its history, nothing is carried over and only the
            // recorded field work is used.
            if (initParams.PreviousFertiPlot?.PreviousInputDescription == null)
            {
                return;
            }

            // Avec l'élément Azote à initialiser
            if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikn) || initParams.ElementsToInitialize.HasFlag(FertiElements.Ikca))
            {
                // PreviousInputFertilizers
                if (!initParams.PreviousFertiPlot.PreviousInputDescription.PreviousInputFertilizers.IsNullOrEmpty())
                {
                    // Rows from the earlier plan are added first. The field work read afterwards
                    // is matched against them by fertilizer.
                    _currentBr.Merge(InitializePreviousOrganicIntakes(fertiPlot, initParams, previousInputDescription, fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode));
                }
            }

            // Avec l'élément Phosphore à initialiser
            if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikp))
            {
                // The earlier plan's previous-year dose becomes this plan's penultimate-year dose.
                // The previous-year dose itself is filled later from recorded intakes.
                previousInputDescription.PenultimateMineralIntakeDoseP = initParams.PreviousFertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseP;
            }

            // Avec l'élément Potasse à initialiser
            if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikk))
            {
                previousInputDescription.PenultimateMineralIntakeDoseK = initParams.PreviousFertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseK;
            }

            // Avec l'élément Magnésie à initialiser
            if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikmg))
            {
                previousInputDescription.PenultimateMineralIntakeDoseMG = initParams.PreviousFertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseMG;
            }

            // CaO des années précédentes
            if (initParams.ElementsToInitialize.HasFlag(FertiElements.Ikca))
            {
                // The CaO history moves back one year. The earlier plan's previous dose becomes
                // this plan's penultimate dose, and so on down to Minus5. The earlier plan's
                // Minus5 value is not carried over.
                previousInputDescription.PenultimateMineralIntakeDoseCa = initParams.PreviousFertiPlot.PreviousInputDescription.PreviousMineralIntakeDoseCa;
                previousInputDescription.Minus3MineralIntakeDoseCa = initParams.PreviousFertiPlot.PreviousInputDescription.PenultimateMineralIntakeDoseCa;
                previousInputDescription.Minus4MineralIntakeDoseCa = initParams.PreviousFertiPlot.PreviousInputDescription.Minus3MineralIntakeDoseCa;
                previousInputDescription.Minus5MineralIntakeDoseCa = initParams.PreviousFertiPlot.PreviousInputDescription.Minus4MineralIntakeDoseCa;
            }
        }

        /// <summary>
        /// Initialise les apports organiques
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation courant</param>
        /// <param name="initParams">Objet qui contient les informations et les paramètres permettant l'initialisation des FertiPlots</param>
        /// <param name="previousInputDescription">Structure représentant les entrées de l'historique d'un plateau de fertilisation</param>
        /// <param name="fertiMethodCode">Code de la méthode calcul</param>
        /// <returns></returns>
        internal BusinessResult InitializePreviousOrganicIntakes(FertiPlot fertiPlot, InitFertiPlotParams initParams, PreviousInputDescription previousInputDescription, string fertiMethodCode)
        {
            BusinessResult businessResult = new BusinessResult();
            // The farm group is read once and compared with every loaded fertilizer below. If the
            // lookup fails, no history row is copied.
            Guid farmGroupId = FarmDalService.GetFarmGroupId(fertiPlot.FertiPlotDescription.FarmId, (Connect)null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }
            // The Ids go into a HashSet, so a fertilizer listed twice is loaded once. The loop
            // below still walks every row, duplicates included.
            IEnumerable<Guid> fertilizerIds = initParams.PreviousFertiPlot.PreviousInputDescription.PreviousInputFertilizers.Select(pif => pif.FertilizerId);
            BusinessResult<FertilizerCollection> fertilizerResult = new InputFertilizerService().LoadFertilizers(new FertilizerFilter
            {
                Ids = new HashSet<Guid>(fertilizerIds),
                FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.FarmPrioritizedByGroupId,
                FertilizerInfoLevels = FertilizerInfoLevels.Global,
                // attention pas de remplacement d'un fertilisant par un substitut pour ce plateau d'historique
                LoadingLevel = LoadingLevel.Simple
            });
            // If the fertilizers cannot be loaded, no history row is copied.
            businessResult.Merge(fertilizerResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            foreach (PreviousInputFertilizer fertilizer in initParams.PreviousFertiPlot.PreviousInputDescription.PreviousInputFertilizers)
            {
                Fertilizer fertilizerHistoFound = fertilizerResult.Value.FirstOrDefault(f => f.Id == fertilizer.FertilizerId);

                // Fertilizers that could not be loaded are dropped from the carried history.
                if (fertilizerHistoFound == null)
                {
                    continue;
                }

                // on a pas trouvé de fertilisant associé à un groupe d'exploitation différent de celui de la parcelle
                if (fertilizerHistoFound.Description.FarmGroupId != null && fertilizerHistoFound.Description.FarmGroupId != farmGroupId)
                {
                    continue;
                }

                // Le décalage des Doses N-1 et N-2 vers N-2 et N-3
                PreviousInputFertilizer previousInputFertilizer = new PreviousInputFertilizer
                {
                    PreviousInputFertilizerId = Guid.NewGuid(),
                    FertilizerId = fertilizer.FertilizerId,
                    // Initialisation de la dose N-1    
                    PenultimateDose = fertilizer.PreviousDose,
                    // Initialisation de la dose N-2
                    Minus3Dose = fertilizer.PenultimateDose,
                    // Initialisation de la dose N-3
                    Minus4Dose = fertilizer.Minus3Dose,
                    // Initialisation de la dose N-4
                    Minus5Dose = fertilizer.Minus4Dose
                };
                // Initialisation de la dose N-2
                if (fertilizer.AntePenultimateDose.HasValue)
                {
                    previousInputFertilizer.AntePenultimateDose = fertilizer.AntePenultimateDose;
                }
                else
                {
                    // When the earlier plan has no ante-penultimate dose, the old penultimate dose
                    // is used instead. That same value also goes into Minus3Dose above, so it can
                    // appear in both fields.
                    previousInputFertilizer.AntePenultimateDose = fertilizer.PenultimateDose;
                }

                // Each result is merged, so a missing list default is reported without stopping
                // the copy of other rows.
                businessResult.Merge(InitializeOrganicIntakeFreq(fertiPlot, fertiMethodCode, previousInputFertilizer, fertilizer, initParams));
                businessResult.Merge(InitializeNumberOfYearsOfOrgaIntakesId(previousInputFertilizer, fertilizer, fertiMethodCode));
                InitializePreviousOrganicSupplyNumber(fertiMethodCode, previousInputFertilizer, fertilizer);
                // The injected flag is never carried over. Every copied row starts as not
                // injected.
                previousInputFertilizer.PreviousDoseInjected = (short)0;
                previousInputDescription.PreviousInputFertilizers.Add(previousInputFertilizer);
            }

            return businessResult;
        }

        /// <summary>
        /// Initialiser les données du nombre d'apports
        /// </summary>
        /// <param name="fertiMethodCode">Code de la méthode calcul</param>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        /// <param name="fertilizer">Entrée fertiliser de l'historique</param>
        internal static void InitializePreviousOrganicSupplyNumber(string fertiMethodCode, PreviousInputFertilizer previousInputFertilizer, PreviousInputFertilizer fertilizer)
        {
            // Supply numbers move back one year: the previous number becomes the penultimate
            // number. The previous number is set later from the count of recorded actions. Null
            // source values leave the target untouched.
            if (FertiDataAvailableHelper.IsPreviousOrganicSupplyNumberAvailable(fertiMethodCode))
            {
                if (fertilizer.PreviousOrganicSupplyNumber.HasValue)
                {
                    // Initialisation de PreviousOrganicSupplyNumber par son PreviousOrganicSupplyNumber
                    previousInputFertilizer.PenultimateOrganicSupplyNumber = fertilizer.PreviousOrganicSupplyNumber;
                }
                if (fertilizer.PenultimateOrganicSupplyNumber.HasValue)
                {
                    // Initialisation de AntePenultimateOrganicSupplyNumber par son PenultimateOrganicSupplyNumber
                    previousInputFertilizer.AntePenultimateOrganicSupplyNumber = fertilizer.PenultimateOrganicSupplyNumber;
                }
            }
        }

        /// <summary>
        /// Initialiser les fréquence d'apports selon la méthode de calcul
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation courant</param>
        /// <param name="fertiMethodCode">Code de la méthode calcul</param>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        /// <param name="fertilizer">Entrée fertiliser de l'historique</param>
        /// <param name="initParams">Information et paramètre de l'initialisation</param>
        private BusinessResult InitializeOrganicIntakeFreq(FertiPlot fertiPlot, string fertiMethodCode, PreviousInputFertilizer previousInputFertilizer, PreviousInputFertilizer fertilizer, InitFertiPlotParams initParams)
        {
            BusinessResult businessResult = new BusinessResult();
            // Only the first method family that matches sets a frequency. A method matching
            // several families gets only the BRET one here.
            if (FertiDataAvailableHelper.IsBRETOrganicIntakeFreqAvailable(fertiMethodCode))
            {
                InitializeOrganicIntakeFreqIdForBRET(previousInputFertilizer, fertilizer, businessResult);
            }
            else if (FertiDataAvailableHelper.IsGBRETOrganicIntakeFreqAvailable(fertiMethodCode))
            {
                InitializeOrganicIntakeFreqIdForGBRET(fertiPlot, previousInputFertilizer, fertilizer, initParams);
            }
            else if (FertiDataAvailableHelper.IsGBRETGCOrganicIntakeFreqAvailable(fertiMethodCode))
            {
                InitializeOrganicIntakeFreqForGBRETGC(fertiPlot, previousInputFertilizer, fertilizer, initParams);
            }

            return businessResult;
        }

        /// <summary>
        /// Initialiser la fréquence d'apports pour la méthode de calcul BRET
        /// </summary>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        /// <param name="fertilizer">Entrée fertiliser de l'historique</param>
        /// <param name="businessResult">Objet pour la gestion d'erreurs</param>
        private void InitializeOrganicIntakeFreqIdForBRET(PreviousInputFertilizer previousInputFertilizer, PreviousInputFertilizer fertilizer, BusinessResult businessResult)
        {
            // The earlier row's BRET frequency is kept when set. Otherwise the list default is
            // used, and any lookup error goes into the caller's result.
            if (!fertilizer.BRETOrganicIntakeFreqId.IsNullOrEmpty())
            {
                previousInputFertilizer.BRETOrganicIntakeFreqId = fertilizer.BRETOrganicIntakeFreqId;
                return;
            }

            // The default frequency lookup reports its errors into the result passed in.
            previousInputFertilizer.BRETOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.OrganicIntakeFrequency, businessResult);
        }

        /// <summary>
        /// Initialiser la fréquence d'apports pour la méthode de calcul GBRET
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation courant</param>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        /// <param name="fertilizer">Entrée fertiliser de l'historique</param>
        /// <param name="initParams">Information et paramètre de l'initialisation</param>
        private void InitializeOrganicIntakeFreqIdForGBRET(FertiPlot fertiPlot, PreviousInputFertilizer previousInputFertilizer, PreviousInputFertilizer fertilizer, InitFertiPlotParams initParams)
        {
            // Order of preference: the row's own GBRET frequency, then a conversion from its BRET
            // frequency, then a conversion from its GBRETGC frequency. With none of them, the
            // field is left unset.
            if (!fertilizer.GBRETOrganicIntakeFreqId.IsNullOrEmpty())
            {
                previousInputFertilizer.GBRETOrganicIntakeFreqId = fertilizer.GBRETOrganicIntakeFreqId;
                return;
            }
            if (!fertilizer.BRETOrganicIntakeFreqId.IsNullOrEmpty())
            {
                FertiHelperService fertiHelper = new FertiHelperService(_fertiListDataHelperService);
                // In simulations the conversion is evaluated against the earlier plan, because
                // that plan belongs to the same simulation. Otherwise it is evaluated against the
                // current plan.
                if (initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationTest) || initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationFertilisationUnique))
                {
                    // Dans le cas où la fertilisation antécédente fait partie de la simulation
                    previousInputFertilizer.GBRETOrganicIntakeFreqId = fertiHelper.GBRETFromBretOrganicIntakeFreqEquivalence(initParams.PreviousFertiPlot, fertilizer.BRETOrganicIntakeFreqId);
                    return;
                }
                previousInputFertilizer.GBRETOrganicIntakeFreqId = fertiHelper.GBRETFromBretOrganicIntakeFreqEquivalence(fertiPlot, fertilizer.BRETOrganicIntakeFreqId);
                return;
            }
            if (fertilizer.GBRETGCOrganicIntakeFreq.HasValue)
            {
                FertiHelperService fertiHelper = new FertiHelperService(_fertiListDataHelperService);
                if (initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationTest) || initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationFertilisationUnique))
                {
                    // Dans le cas où la fertilisation antécédente fait partie de la simulation
                    previousInputFertilizer.GBRETOrganicIntakeFreqId = fertiHelper.GBRETFromGRETGCOrganicIntakeFreqEquivalence(initParams.PreviousFertiPlot, fertilizer.GBRETGCOrganicIntakeFreq);
                    return;
                }
                previousInputFertilizer.GBRETOrganicIntakeFreqId = fertiHelper.GBRETFromGRETGCOrganicIntakeFreqEquivalence(fertiPlot, fertilizer.GBRETGCOrganicIntakeFreq);
            }
        }

        /// <summary>
        /// Initialiser la fréquence d'apports pour la méthode de calcul GBRETGC
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation courant</param>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        /// <param name="fertilizer">Entrée fertiliser de l'historique</param>
        /// <param name="initParams">Information et paramètre de l'initialisation</param>
        private void InitializeOrganicIntakeFreqForGBRETGC(FertiPlot fertiPlot, PreviousInputFertilizer previousInputFertilizer, PreviousInputFertilizer fertilizer, InitFertiPlotParams initParams)
        {
            // Order of preference: the row's own GBRETGC frequency, then a conversion from BRET,
            // then a conversion from GBRET. With none of them, the field is left unset.
            if (fertilizer.GBRETGCOrganicIntakeFreq != null)
            {
                previousInputFertilizer.GBRETGCOrganicIntakeFreq = fertilizer.GBRETGCOrganicIntakeFreq;
                return;
            }
            if (!fertilizer.BRETOrganicIntakeFreqId.IsNullOrEmpty())
            {
                FertiHelperService fertiHelper = new FertiHelperService(_fertiListDataHelperService);
                if (initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationTest) || initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationFertilisationUnique))
                {
                    // Dans le cas où la fertilisation antécédente fait partie de la simulation
                    previousInputFertilizer.GBRETGCOrganicIntakeFreq = fertiHelper.GBRETGCFromBretOrganicIntakeFreqEquivalence(initParams.PreviousFertiPlot, fertilizer.BRETOrganicIntakeFreqId);
                    return;
                }
                previousInputFertilizer.GBRETGCOrganicIntakeFreq = fertiHelper.GBRETGCFromBretOrganicIntakeFreqEquivalence(fertiPlot, fertilizer.BRETOrganicIntakeFreqId);
                return;
            }
            if (!fertilizer.GBRETOrganicIntakeFreqId.IsNullOrEmpty())
            {
                FertiHelperService fertiHelper = new FertiHelperService(_fertiListDataHelperService);
                if (initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationTest) || initParams.ServiceLevel.HasFlag(ServiceLevel.SimulationFertilisationUnique))
                {
                    // Dans le cas où la fertilisation antécédente fait partie de la simulation
                    previousInputFertilizer.GBRETGCOrganicIntakeFreq = fertiHelper.GBRETGCFromGRETOrganicIntakeFreqEquivalence(initParams.PreviousFertiPlot, fertilizer.GBRETOrganicIntakeFreqId);
                    return;
                }
                previousInputFertilizer.GBRETGCOrganicIntakeFreq = fertiHelper.GBRETGCFromGRETOrganicIntakeFreqEquivalence(fertiPlot, fertilizer.GBRETOrganicIntakeFreqId);
            }
        }

        /// <summary>
        /// Initialiser l'identifiant du nombre d'années d'apport organique 
        /// </summary>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        /// <param name="fertilizer">Entrée fertiliser de l'historique</param>
        /// <param name="fertiMethodCode">Code de la méthode calcul</param>
        private BusinessResult InitializeNumberOfYearsOfOrgaIntakesId(PreviousInputFertilizer previousInputFertilizer, PreviousInputFertilizer fertilizer, string fertiMethodCode)
        {
            BusinessResult businessResult = new BusinessResult();
            // The number of years is filled only for methods that use it. It comes from the
            // earlier row or, failing that, from the list default.
            if (FertiDataAvailableHelper.IsNumberOfYearsOfOrgaIntakesAvailable(fertiMethodCode))
            {
                if (!fertilizer.NumberOfYearsOfOrgaIntakesId.IsNullOrEmpty())
                {
                    previousInputFertilizer.NumberOfYearsOfOrgaIntakesId = fertilizer.NumberOfYearsOfOrgaIntakesId;
                }
                else
                {
                    previousInputFertilizer.NumberOfYearsOfOrgaIntakesId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.NumberOfYearsOrganicFert, businessResult);
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Initialiser la dose de CaO
        /// </summary>
        /// <param name="plotId">Identifiant de la parcelle courante</param>
        /// <param name="mineralIntakeDoseCa">Dose CaO du Plateau courant</param>
        /// <param name="connect">Connexion à la base de données locale</param>
        private static int? InitializeMineralIntakes(Guid? plotId, int? mineralIntakeDoseCa, Connect connect)
        {
            // A positive stored CaO dose is kept. Only a null, zero or negative dose is looked up
            // again from the recorded intakes.
            if (mineralIntakeDoseCa.HasValue && mineralIntakeDoseCa.Value > 0)
            {
                return mineralIntakeDoseCa;
            }

            if (!plotId.HasValue)
            {
                return null;
            }

            // Only the CaO element is requested for the given plot.
            var mineralIntakes = FertiDalService.GetMineralIntakes(plotId.Value, FertiElements.Ikca, connect, 0, null, false);
            if (mineralIntakes.ContainsKey(FertiElements.Ikca))
            {
                mineralIntakeDoseCa = mineralIntakes[FertiElements.Ikca];
            }

            // If nothing is recorded for CaO, the incoming value is returned unchanged. That value
            // may be zero, negative or null.
            return mineralIntakeDoseCa;
        }

        /// <summary>
        /// Initialise les données sur les apports minéraux
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation</param>
        /// <param name="initParams">Information et paramètre de l'initialisation</param>
        /// <param name="previousInputDescription">Description des entrées fertiliser du plateau courant</param>
        /// <param name="connect">Connexion à la base de données locale</param>
        private static void InitializePreviousMineralIntakes(FertiPlot fertiPlot, InitFertiPlotParams initParams, PreviousInputDescription previousInputDescription, Connect connect)
        {
            // The N main formula code, not the method code, is passed to the intake lookup.
            string fertiMethodCode = fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
            var mineralIntakes = FertiDalService.GetMineralIntakes(fertiPlot.FertiPlotDescription.PreviousPlotId.Value,
                initParams.ElementsToInitialize, connect, 0,
                fertiMethodCode, initParams.HasFarmStarAndNForGRENGCOrHNormandieNOColza);

            if (mineralIntakes.ContainsKey(FertiElements.Ikn))
            {
                previousInputDescription.PreviousMineralIntakeDoseN = mineralIntakes[FertiElements.Ikn];
            }

            if (mineralIntakes.ContainsKey(FertiElements.Ikp))
            {
                previousInputDescription.PreviousMineralIntakeDoseP = mineralIntakes[FertiElements.Ikp];
            }

            if (mineralIntakes.ContainsKey(FertiElements.Ikk))
            {
                previousInputDescription.PreviousMineralIntakeDoseK = mineralIntakes[FertiElements.Ikk];
            }

            if (mineralIntakes.ContainsKey(FertiElements.Ikmg))
            {
                previousInputDescription.PreviousMineralIntakeDoseMG = mineralIntakes[FertiElements.Ikmg];
            }

            if (mineralIntakes.ContainsKey(FertiElements.Iks))
            {
                // The sulphur entry must hold a value when present; it is narrowed to a short
                // flag.
                fertiPlot.FertiPlotDescription.HasPreviousSulfurIntakes = (short)mineralIntakes[FertiElements.Iks].Value;
            }

            if (mineralIntakes.ContainsKey(FertiElements.Ikca))
            {
                previousInputDescription.PreviousMineralIntakeDoseCa = mineralIntakes[FertiElements.Ikca];
            }
        }

        /// <summary>
        /// Initialise les données sur les apports minéraux
        /// </summary>
        /// <param name="currentPlotId">Identifiant de la parcelle courante</param>
        /// <param name="previousInputDescription">Description des entrées fertiliser du plateau courant</param>
        /// <param name="connectLocal">Connexion à la base de données locale</param>
        internal static void InitializePreviousMineralIntakes(Guid currentPlotId, PreviousInputDescription previousInputDescription, Connect connectLocal)
        {
            // The returned dictionary is keyed by year offset. Offsets 2 to 5 are read directly
            // below, so each must be present. A failed lookup leaves every CaO dose as it was.
            BusinessResult<Dictionary<int, Guid?>> resultGetParcelles = BellatroFertiEngineService.GetPreviousPlotIds(5, currentPlotId, connectLocal);
            if (!resultGetParcelles.IsSuccess)
            {
                return;
            }

            // Avec une parcelle historique N-2
            Guid? previousPlotId = resultGetParcelles.Value[2];
            // Each year only fills a gap. A dose already copied from the earlier plan and greater
            // than zero wins over the recorded intakes.
            previousInputDescription.PenultimateMineralIntakeDoseCa = InitializeMineralIntakes(previousPlotId, previousInputDescription.PenultimateMineralIntakeDoseCa, connectLocal);

            // Avec une parcelle historique N-3
            previousPlotId = resultGetParcelles.Value[3];
            previousInputDescription.Minus3MineralIntakeDoseCa = InitializeMineralIntakes(previousPlotId, previousInputDescription.Minus3MineralIntakeDoseCa, connectLocal);

            // Avec une parcelle historique N-4
            previousPlotId = resultGetParcelles.Value[4];
            previousInputDescription.Minus4MineralIntakeDoseCa = InitializeMineralIntakes(previousPlotId, previousInputDescription.Minus4MineralIntakeDoseCa, connectLocal);

            // Avec une parcelle historique N-5
            previousPlotId = resultGetParcelles.Value[5];
            previousInputDescription.Minus5MineralIntakeDoseCa = InitializeMineralIntakes(previousPlotId, previousInputDescription.Minus5MineralIntakeDoseCa, connectLocal);
        }

        /// <summary>
        /// Initialiser la liste des apports organiques pour la parcelle courante
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation</param>
        /// <param name="previousInputDescription">Description des entrées fertiliser du plateau courant</param>
        /// <param name="fertiMethodCode">Code de la méthode calcul</param>
        /// <param name="connect">Connexion à la base de données locale</param>
        /// <param name="businessResult">Objet pour la gestion d'erreurs</param>
        internal void InitializePreviousOrganicIntakes(FertiPlot fertiPlot, PreviousInputDescription previousInputDescription, string fertiMethodCode, Connect connect, BusinessResult businessResult)
        {
            string query = @"  
SELECT  PV.Supply.Id AS FertilizerId, 
        CAST(SUM(PV.ActionSupport_Supply.Quantity) * 10000 / (PV.Plot.Surface * PV.Unit.Conversion) AS DECIMAL(18, 7)) AS Dose";
            if (FertiDataAvailableHelper.IsPreviousOrganicSupplyNumberAvailable(fertiMethodCode))
            {
                // The count column is added only for methods that use supply numbers. The reader
                // below asks for it under the same condition.
                query += @",
        COUNT(*) AS ActionCount";
            }
            query += @"
FROM PV.ActionSupport_Supply
    INNER JOIN PV.ActionSupport ON ((PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId) AND (PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId) AND (PV.ActionSupport.DomainId = PV.ActionSupport_Supply.DomainId))
    INNER JOIN PV.Action ON ((PV.ActionSupport.ActionId = PV.Action.Id) AND (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId))
    INNER JOIN PV.Plot ON ((PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId) AND (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId))
    INNER JOIN PV.Supply ON ((PV.ActionSupport_Supply.SupplyId = PV.Supply.Id) AND (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId))
    INNER JOIN PV.Unit ON PV.Supply.UnitId = PV.Unit.Id
    /* Récupération de l'exploitation de la parcelle pour récupérer son groupe d'exploitation */
	INNER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Plot.DomainId AND PV.Farm.FarmId = PV.Plot.FarmId)
	/* Récupération uniquement des fertilisants du domaine ou du groupe d'exploitation de la parcelle */
	INNER JOIN PV.Fertilizer ON (PV.Fertilizer.DomainId = PV.Supply.DomainId 
		AND PV.Fertilizer.FertilizerId = PV.Supply.Id
		AND (PV.Fertilizer.FarmGroupId IS NULL OR PV.Fertilizer.FarmGroupId = PV.Farm.FarmGroupId))
WHERE PV.ActionSupport_Supply.DomainId = @DomainId
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindIds)
    AND PV.Plot.MainPlotId = @PlotId
GROUP BY PV.Supply.Id, PV.Plot.Surface, PV.Unit.Conversion;";
            using (SqlCommand command = connect.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The achieved status is passed as its stored integer value, parsed invariantly.
                // Only completed actions count as past intakes.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(ActionStatuses.Achieved), CultureInfo.InvariantCulture)));
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", FertiHelperService.OrganicSupplyKindIds));
                // The caller runs this only when a previous plot id is set, so Value is read
                // directly.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", fertiPlot.FertiPlotDescription.PreviousPlotId.Value));
                using (SqlDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        InitPreviousInputFertilizer(dataReader, fertiPlot, previousInputDescription, fertiMethodCode, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Initialiser le PreviousInputFertilizer du plateau courant
        /// </summary>
        /// <param name="dataReader">Le data reader SQL</param>
        /// <param name="fertiPlot">Plateau de fertilisation courant</param>
        /// <param name="previousInputDescription">Description des entrées fertiliser du plateau courant</param>
        /// <param name="fertiMethodCode">Code de la méthode calcul</param>
        /// <param name="businessResult">Objet pour la gestion d'erreurs</param>
        private void InitPreviousInputFertilizer(SqlDataReader dataReader, FertiPlot fertiPlot, PreviousInputDescription previousInputDescription, string fertiMethodCode, BusinessResult businessResult)
        {
            decimal? spreadingdose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Dose");
            // A null or negative dose adds no row. A zero dose is still kept.
            if (spreadingdose == null || spreadingdose < 0)
            {
                return;
            }
            var fertilizerId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertilizerId");
            bool isexisting = true;
            // A row with the same fertilizer, built from the earlier plan, is updated rather than
            // duplicated. It is only added to the list at the end when it is new.
            PreviousInputFertilizer previousInputFertilizer = previousInputDescription.PreviousInputFertilizers.FirstOrDefault(item => item.FertilizerId == fertilizerId);
            if (previousInputFertilizer == null)
            {
                previousInputFertilizer = new PreviousInputFertilizer
                {
                    PreviousInputFertilizerId = Guid.NewGuid()
                };
                isexisting = false;
            }
            previousInputFertilizer.FertilizerId = fertilizerId;
            previousInputFertilizer.PreviousDose = spreadingdose;
            if (FertiDataAvailableHelper.IsPreviousOrganicSupplyNumberAvailable(fertiMethodCode))
            {
                int actionCount = SqlQueryService.GetIntFromDataReader(dataReader, "ActionCount");
                // A count of zero is stored as no value rather than 0.
                previousInputFertilizer.PreviousOrganicSupplyNumber = actionCount > 0 ? (int?)actionCount : null;
            }
            else
            {
                previousInputFertilizer.PreviousOrganicSupplyNumber = null;
            }

            previousInputFertilizer.PreviousDoseInjected = (short)0;

            // Unlike the earlier-plan path, these checks are independent. A method matching
            // several families gets every matching frequency.
            if (FertiDataAvailableHelper.IsBRETOrganicIntakeFreqAvailable(fertiMethodCode))
            {
                InitBRETOrganicIntakeFreqIdFromNF(fertiPlot, businessResult, previousInputFertilizer);
            }

            if (FertiDataAvailableHelper.IsGBRETOrganicIntakeFreqAvailable(fertiMethodCode))
            {
                InitGBRETOrganicIntakeFreqIdFromNF(fertiPlot, previousInputFertilizer);
            }

            if (FertiDataAvailableHelper.IsGBRETGCOrganicIntakeFreqAvailable(fertiMethodCode))
            {
                InitGBRETGCOrganicIntakeFreqFromNF(fertiPlot, previousInputFertilizer);
            }

            // The default number of years applies only when neither the earlier plan nor a
            // previous row supplied one.
            if (FertiDataAvailableHelper.IsNumberOfYearsOfOrgaIntakesAvailable(fertiMethodCode) && previousInputFertilizer.NumberOfYearsOfOrgaIntakesId.IsNullOrEmpty())
            {
                previousInputFertilizer.NumberOfYearsOfOrgaIntakesId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.NumberOfYearsOrganicFert, businessResult);
            }

            if (!isexisting)
            {
                previousInputDescription.PreviousInputFertilizers.Add(previousInputFertilizer);
            }
        }

        /// <summary>
        /// Initialiser le champs BRETOrganicIntakeFreqId à partir du BRETOrganicIntakeFreqId du plateau courant
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation courant</param>
        /// <param name="businessResult">Objet pour la gestion d'erreurs</param>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        private void InitBRETOrganicIntakeFreqIdFromNF(FertiPlot fertiPlot, BusinessResult businessResult, PreviousInputFertilizer previousInputFertilizer)
        {
            // An existing BRET frequency is never overwritten. Otherwise the plot's own value is
            // used, then the list default.
            if (previousInputFertilizer.BRETOrganicIntakeFreqId.IsNullOrEmpty())
            {
                if (!fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId.IsNullOrEmpty())
                {
                    previousInputFertilizer.BRETOrganicIntakeFreqId = fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId.Value;
                }
                else
                {
                    previousInputFertilizer.BRETOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.OrganicIntakeFrequency, businessResult);
                }
            }
        }

        /// <summary>
        /// Initialiser le champs GBRETOrganicIntakeFreqId à partir de NFOrganicIntakeFreqId
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation courant</param>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        private void InitGBRETOrganicIntakeFreqIdFromNF(FertiPlot fertiPlot, PreviousInputFertilizer previousInputFertilizer)
        {
            // This runs only when the row has no GBRET frequency and the plot has an NF frequency.
            // A row carried from the earlier plan keeps its converted value.
            if (previousInputFertilizer.GBRETOrganicIntakeFreqId.IsNullOrEmpty() && !fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId.IsNullOrEmpty())
            {
                FertiHelperService fertiHelper = new FertiHelperService(_fertiListDataHelperService);
                previousInputFertilizer.GBRETOrganicIntakeFreqId = fertiHelper.GBRETFromNFOrganicIntakeFreqEquivalence(fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId);
            }
        }

        /// <summary>
        /// Initialiser le champs GBRETGCOrganicIntakeFreq à partir de NFOrganicIntakeFreqId
        /// </summary>
        /// <param name="fertiPlot">Plateau de fertilisation courant</param>
        /// <param name="previousInputFertilizer">Entrée fertiliser du plateau courant</param>
        private void InitGBRETGCOrganicIntakeFreqFromNF(FertiPlot fertiPlot, PreviousInputFertilizer previousInputFertilizer)
        {
            // This fills GBRETGC only when it is still empty and the plot has an NF frequency to
            // convert from.
            if (previousInputFertilizer.GBRETGCOrganicIntakeFreq == null && !fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId.IsNullOrEmpty())
            {
                FertiHelperService fertiHelper = new FertiHelperService(_fertiListDataHelperService);
                previousInputFertilizer.GBRETGCOrganicIntakeFreq = fertiHelper.GBRETGCFromNFOrganicIntakeFreqEquivalence(fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId);
            }
        }

        #endregion
    }
}
