/*
 * Sets up the lookup lists used when editing import parameters in this module. InitLookupAsso
 * attaches handlers to the Initialize events of several lookup modules. Each
 * InputBOImportModule_Initialize overload is chosen by its filter type and narrows that lookup's
 * parameters from the current import parameters item, its current concept and its current
 * variable, so what a lookup offers follows the user's selection. InitializeLookup preloads the
 * formats, concepts, launching company labor entries and transport kinds that a parameters
 * collection refers to, using data providers obtained through InstanceFor, and merges each
 * provider's BusinessResult into one returned result. The handlers read CurrentItems at the moment
 * a lookup opens, so their output depends on the selection state at that time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Target.InputTarget;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Import
{
    public partial class InputBOImportModule : PVModule<ImportParameters, ImportParametersView>
    {
        /// <summary>
        /// Each subscription is keyed on the recognition view's BusinessIdProperty, so the handler
        /// runs whenever that particular lookup initializes its parameters.
        /// </summary>
        private void InitLookupAsso()
        {
            LookupCropModule.LookupEvents[CropRecognitionView.BusinessIdProperty].Initialize
                += LookupCrop_Initialize;

            LookupFarmLaborKindModule.LookupEvents[FarmLaborKindRecognitionView.BusinessIdProperty].Initialize
                += LookupFarmLaborKind_Initialize;

            LookupResiduesModule.LookupEvents[ResidueRecognitionView.BusinessIdProperty].Initialize
                += LookupResidues_Initialize;

            LookupUnitModule.LookupEvents[UnitRecognitionView.BusinessIdProperty].Initialize
                += LookupUnit_Initialize;

            LookupDestructionModeModule.LookupEvents[DestructionModeRecognitionView.BusinessIdProperty].Initialize
                += LookupDestructionMode_Initialize;

            LookupTargetModule.LookupEvents[TargetRecognitionView.BusinessIdProperty].Initialize
                += LookupTarget_Initialize;

            LookupOperationModule.LookupEvents[OperationRecognitionView.BusinessIdProperty].Initialize
                += LookupOperation_Initialize;

            LookupSupplyModule.LookupEvents[SupplyRecognitionView.BusinessIdProperty].Initialize
                += LookupSupply_Initialize;

            LookupAnimalCategoryModule.LookupEvents[AnimalCategoryRecognitionView.BusinessIdProperty].Initialize
                += LookupAnimalCategory_Initialize;
        }

        /// <summary>
        /// The outcome depends on whether the event carries filter parameters. Without them, only
        /// the already selected sandbox items are loaded. With them, the lookup post-filters on the
        /// criteria text, and referential data is added only when the user holds one of the two
        /// rights checked below.
        /// </summary>
        private void LookupAnimalCategory_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupAnimalCategoryFilter> e)
        {
            // recalcule l'étendue des catégories d'animaux à chaque ouverture de la fenêtre
            InstanceFor<LookupAnimalCategoryDataProvider>(LookupAnimalCategoryDataProvider.Description).Invalidate();

            // A null FilterParams means there are no search criteria. Loading stops at the
            // selected items, and the method returns before any rights check.
            if (e.FilterParams == null)
            {
                e.Params.DataKinds = DataKinds.Sandbox;
                e.Params.LoadingLevel = LoadingLevel.SelectedItems;

                return;
            }

            // With criteria present, the criteria object's string form becomes the filter value,
            // applied after loading.
            e.Params.LoadingLevel = LoadingLevel.PostFiltered;
            e.Params.FilterValue = e.FilterParams.Criteria.ToString();

            // Either right is enough. For example, a user with the add-from-referential right but
            // no creation right on "116" still gets Sandbox | Referential and may create user data
            // from referential entries.
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "116") ||
                FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "116"))
            {
                e.Params.DataKinds = DataKinds.Sandbox | DataKinds.Referential;
                e.Params.CanCreateUserDataFromReferential = true;
            }
            else
            {
                // Without either right, only sandbox data is listed and creating user data from
                // referential entries is turned off.
                e.Params.DataKinds = DataKinds.Sandbox;
                e.Params.CanCreateUserDataFromReferential = false;
            }
        }

        /// <summary>
        /// Fonction exécuté lors du premier affichage de l'écran et du suivant pour charger les lookups
        /// </summary>
        /// <param name="importParametersCollection">Collection des paramètres d'entrée</param>
        private BusinessResult InitializeLookup(ImportParametersCollection importParametersCollection)
        {
            // Each of the four provider calls merges its own result here. The method never returns
            // early, so a failure in one load does not skip the loads that follow, and the caller
            // receives all messages at once.
            BusinessResult result = new BusinessResult();

            #region chargement des formats
            // The HashSet removes duplicate format ids. Three parameter sets sharing format 7
            // produce the single id {7}, and an empty collection produces an empty set.
            HashSet<int> formatIdsToLoad = new HashSet<int>(importParametersCollection.Select(importParameters => importParameters.FormatId));

            LookupIEFormatFilter lookupIEFormatFilter = new LookupIEFormatFilter
            {
                IdsToLoad = formatIdsToLoad
            };

            // The returned entities are not kept here; only the out BusinessResult is used by this
            // method.
            InstanceFor<LookupIEFormatDataProvider>(LookupIEFormatDataProvider.ContextDescription).GetEntities(lookupIEFormatFilter, out BusinessResult lookupProviderIEFormatResult);

            result.Merge(lookupProviderIEFormatResult);
            #endregion

            #region chargement des concepts
            // The set starts empty and is filled from every parameter set, so a concept shared by
            // several sets is requested once.
            HashSet<int> conceptIdsToLoad = new HashSet<int>();

            // On récupère les concepts
            foreach (ImportParameters item in importParametersCollection.ToList())
            {
                // Parameter sets whose ImportConcepts is null or empty contribute nothing. Null
                // entries inside a non-empty list are filtered out by the Where.
                if (item.ImportConcepts != null && item.ImportConcepts.Any())
                {
                    // Each Concept enum value is cast to its int id. For example, concepts [A, A]
                    // on one item and [A, B] on another end up as the two ids of A and B.
                    conceptIdsToLoad.UnionWith(item.ImportConcepts
                        .Where(importConcept => importConcept != null && !conceptIdsToLoad.Contains((int)importConcept.Concept))
                        .Select(importConcept => (int)importConcept.Concept)
                    );
                }
            }

            // WithRelatedRequiredData is the loading level for the concepts, unlike the
            // SelectedItems level used for the transport kinds below.
            LookupConceptFilter lookupConceptFilter = new LookupConceptFilter
            {
                LoadingLevel = LoadingLevel.WithRelatedRequiredData,
                IdsToLoad = conceptIdsToLoad
            };

            // ligne qui permet de charger les types de paramètre
            InstanceFor<LookupConceptDataProvider>(LookupConceptDataProvider.Description).GetEntities(lookupConceptFilter, out BusinessResult lookupProviderConceptResult);

            result.Merge(lookupProviderConceptResult);
            #endregion

            #region chargement des tier link
            // Only parameter sets whose IESettings has a LaunchingThirdId contribute. Five sets
            // launched by the same third yield one id. IESettings itself is read without a null
            // check, so every item is expected to have settings.
            HashSet<Guid> thirdIdsToLoad = new HashSet<Guid>();
            thirdIdsToLoad.UnionWith(importParametersCollection
                .Where(importParameters => importParameters.IESettings.LaunchingThirdId.HasValue && !thirdIdsToLoad.Contains(importParameters.IESettings.LaunchingThirdId.Value))
                .Select(importParameters => importParameters.IESettings.LaunchingThirdId.Value));

            // UsersOnly is set the same way as in the company labor lookup handler at the end of
            // this file, so the preload and the lookup agree on which entries they consider.
            LookupCompanyLaborFilter lookupCompanyLaborFilter = new LookupCompanyLaborFilter()
            {
                IdsToLoad = thirdIdsToLoad,
                UsersOnly = true
            };

            InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).GetEntities(lookupCompanyLaborFilter, out BusinessResult lookupCompanyLaborDataProviderResult);

            result.Merge(lookupCompanyLaborDataProviderResult);
            #endregion

            #region Chargement des maille
            // This pair of transport kinds is fixed and does not depend on the input collection.
            // It is the same set that WizardExportModule_Initialize applies.
            var selectedKeysTransportKind = new HashSet<int>()
            {
                (int)TransportKind.IEMesh,
                (int)TransportKind.DEMesh
            };

            // SelectedItems with these keys limits the load to exactly these two kinds.
            LookupTransportKindFilter lookupTransportKindFilter = new LookupTransportKindFilter
            {
                LoadingLevel = LoadingLevel.SelectedItems,
                SelectedKeys = selectedKeysTransportKind
            };

            // ligne qui permet de charger les "transportKind"
            InstanceFor<LookupTransportKindDataProvider>(LookupTransportKindDataProvider.ContextDescription).GetEntities(lookupTransportKindFilter, out BusinessResult lookupProviderTransportKindResult);

            result.Merge(lookupProviderTransportKindResult);
            #endregion

            // The combined result holds the messages of all four loads; callers inspect it rather
            // than catching per-load failures.
            return result;
        }

        /// <summary>
        /// Static because it reads no module state. It gives the transport kind lookup the same two
        /// selected keys that InitializeLookup preloads.
        /// </summary>
        private static void WizardExportModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupTransportKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.SelectedItems;
            e.Params.SelectedKeys = new HashSet<int>()
            {
                (int)TransportKind.IEMesh,
                (int)TransportKind.DEMesh
            };
        }

        /// <summary>
        /// With no current item, the format lookup keeps whatever loading level it arrived with.
        /// Otherwise it switches to post-filtering.
        /// </summary>
        private void InputBOImportModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupIEFormatFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null)
                e.Params.LoadingLevel = LoadingLevel.PostFiltered;
        }

        /// <summary>
        /// The concept lookup is limited to selected items only while a parameters item is current.
        /// </summary>
        private void InputBOImportModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupConceptFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null)
                e.Params.LoadingLevel = LoadingLevel.SelectedItems;
        }

        /// <summary>
        /// ConceptId is passed only when a concept other than Concept.None is selected, so the key
        /// list follows the chosen concept. In every other case ConceptId keeps its incoming value.
        /// </summary>
        private void InputBOImportModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupConceptKeyFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                if (this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem != null
                    && this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept != Concept.None)
                {
                    e.Params.ConceptId = this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptId;
                }
            }
        }

        /// <summary>
        /// All four conditions must hold, so the variable lookup is configured only when a concept
        /// is selected within a non-empty concept list of the current item.
        /// </summary>
        private void InputBOImportModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupIEVariableFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ImportConcepts != null
                && this.CurrentItems.CurrentItem.ImportConcepts.Any()
                && this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem != null)
            {
                // IEId is reset before the concept filters are set, so the variable lookup is
                // driven by the concept rather than by a particular import/export id.
                e.Params.IEId = Guid.Empty;
                // The concept id comes from casting the Concept enum here, while the concept key
                // handler above reads the ConceptId property instead.
                e.Params.ConceptId = (int)this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept;
                if (this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables != null)
                {
                    // usedIds gathers the concept variable keys already assigned within the
                    // selected concept. Variables without a key are skipped. When ImportVariables
                    // is null, the else branch gives an empty list, so nothing is excluded.
                    List<EntityKey> usedIds = new List<EntityKey>(this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables
                        .Where(variable => variable.VariableConceptId != null)
                        .Select(variable => variable.VariableConceptId));

                    // When no variable is current, UsedVariableIds is not assigned on this path
                    // and keeps the value it came with.
                    if (this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem != null)
                    {
                        // The key of the variable being edited is removed so that its own value
                        // stays selectable. For example, with variables keyed K1, K2 and K3 and K2
                        // current, UsedVariableIds becomes [K1, K3].
                        e.Params.UsedVariableIds = new List<EntityKey>(usedIds.Where(entityKey => entityKey != this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.VariableConceptId));
                    }
                }
                else
                    e.Params.UsedVariableIds = new List<EntityKey>();
                // ConceptKeyId is copied whether or not the concept has a variables list.
                e.Params.ConceptKeyId = this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptKeyId;
            }
        }

        private void InputBOImportModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // The unit lookup is narrowed only when an item, a concept and a variable are all
            // current. Otherwise the event parameters are left untouched.
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem != null
                && this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem != null)
            {
                // Only the CostPrice concept restricts units to programmed cost usage and maps the
                // variable to an analysis data id. Every other concept falls to the physical units
                // branch.
                if (this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept == Concept.CostPrice && this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem != null)
                {
                    // The switch compares the upper-cased string form of VariablePVId against a
                    // fixed table of ids, each case assigning one AnalysisDataId. A VariablePVId
                    // that matches no case leaves AnalysisDataId as it came, while UnitUsageKinds
                    // is still set to programmed cost.
                    e.Params.UnitUsageKinds = UnitUsageKinds.ProgramimmedCost;
                    // Permet de filtrer l'unité metier pour les seules natures autorisées (non choisies arbitrairement)
                    switch (this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.VariablePVId.ToString().ToUpperInvariant())
                    {
                        case "505E6346-5B9C-42FD-B70F-6CCF8242D397":
                            e.Params.AnalysisDataId = 1;
                            break;
                        case "2090E017-8D8D-4AB0-8A36-980767FAD46A":
                            e.Params.AnalysisDataId = 2;
                            break;
                        case "4881AB91-F98E-4C52-9B01-980019A587D6":
                            e.Params.AnalysisDataId = 3;
                            break;
                        case "F7B6A23B-1537-4E30-9AFE-903E2AE010C9":
                            e.Params.AnalysisDataId = 4;
                            break;
                        case "0DAE780D-7FF6-40F6-B8B1-58C0E1C8D0C8":
                            e.Params.AnalysisDataId = 5;
                            break;
                        case "4D80110A-2705-4202-9D3E-FC9E2912E6D3":
                            e.Params.AnalysisDataId = 8;
                            break;
                        case "A84BF8C6-0BB0-4D03-BF55-0AD529E6E863":
                            e.Params.AnalysisDataId = 9;
                            break;
                        case "D73D76B5-E673-4F42-A83F-C3738137F4FB":
                            e.Params.AnalysisDataId = 10;
                            break;
                        case "F436A747-AC66-4C67-8EB5-83BD2E3EF86C":
                            e.Params.AnalysisDataId = 11;
                            break;
                        case "0D0D6146-B743-42A8-8647-C461569A4169":
                            e.Params.AnalysisDataId = 12;
                            break;
                        case "B7431EF0-6C49-465A-8912-74F1A2128B8D":
                            e.Params.AnalysisDataId = 13;
                            break;
                        case "9BE00521-CD1C-4C7D-966C-23E09AB373D6":
                            e.Params.AnalysisDataId = 14;
                            break;
                        case "9D42196E-55DC-489F-9189-747C5058424B":
                            e.Params.AnalysisDataId = 15;
                            break;
                        case "CDC3E702-FD32-4B62-8DFE-31D3F8F633F1":
                            e.Params.AnalysisDataId = 16;
                            break;
                        case "08D05DEB-4C7D-48DA-84C5-79944C9AE30E":
                            e.Params.AnalysisDataId = 17;
                            break;
                        case "22052A9A-11CE-4E42-87EA-FA250C514398":
                            e.Params.AnalysisDataId = 18;
                            break;
                        case "A5993716-A220-43BE-AD6F-8D960E696965":
                            e.Params.AnalysisDataId = 19;
                            break;
                        case "D8113C17-6913-4991-A64A-70BEC3219E1D":
                            e.Params.AnalysisDataId = 20;
                            break;
                        case "14B3DE7F-857B-467D-B1BE-304FE4E34B10":
                            e.Params.AnalysisDataId = 21;
                            break;
                        case "85A51ABD-0BF7-4396-8B07-69D1BB831CFF":
                            e.Params.AnalysisDataId = 23;
                            break;
                        case "E2D4AB96-877C-4C17-A3FF-6F0F14905B7A":
                            e.Params.AnalysisDataId = 25;
                            break;
                        case "6F5AA0AF-9280-4EAB-9CD3-F8492E4E8614":
                            e.Params.AnalysisDataId = 26;
                            break;
                        case "1E8003E0-00E2-4E40-BB79-6944F08008B9":
                            e.Params.AnalysisDataId = 27;
                            break;
                        case "9AA349E0-F125-43CF-988E-5D0C2C4E4881":
                            e.Params.AnalysisDataId = 28;
                            break;
                        case "DFB56F96-0328-41EF-AC38-61A75520D608":
                            e.Params.AnalysisDataId = 29;
                            break;
                        case "A5CF669E-3C52-4AFC-BA86-7AB6968BD176":
                            e.Params.AnalysisDataId = 30;
                            break;
                        case "5354E1E3-3713-4BD9-9AD0-0EF3DECB1D9E":
                            e.Params.AnalysisDataId = 31;
                            break;
                        case "923D0424-078B-4887-874D-797C413D68CE":
                            e.Params.AnalysisDataId = 32;
                            break;
                        case "7768CD9C-087E-4B96-B701-6062E272A401":
                            e.Params.AnalysisDataId = 33;
                            break;
                        case "E944F5E6-A5D9-4807-B7CD-7B6E7EACEBFB":
                            e.Params.AnalysisDataId = 34;
                            break;
                        case "5570B462-B4B7-4383-811F-86985338282A":
                            e.Params.AnalysisDataId = 35;
                            break;
                        case "E6F1FA5C-1FAB-480E-8849-880659EC3EB5":
                            e.Params.AnalysisDataId = 36;
                            break;
                        case "58BAE7E4-691E-491F-8BB2-8D7A5C81D1ED":
                            e.Params.AnalysisDataId = 37;
                            break;
                        case "E200C9F4-F057-443F-A624-916D3D66CFD2":
                            e.Params.AnalysisDataId = 38;
                            break;
                        case "8B7757D0-B67D-4272-83C5-94316B6E761D":
                            e.Params.AnalysisDataId = 39;
                            break;
                        case "CE16ECA0-0353-4694-A630-9A2BEB85C2B1":
                            e.Params.AnalysisDataId = 40;
                            break;
                    }
                }
                else
                {
                    // Any concept other than CostPrice lists physical units and sets no analysis
                    // data id.
                    e.Params.UnitUsageKinds = UnitUsageKinds.Physical;
                }
                // After the usage kind is chosen, the allowed unit kinds can be narrowed further,
                // but only when the current variable is linked to a concept variable key.
                if (this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.VariableConceptId != null)
                {
                    // The variable definition is fetched by that key so its type and unit kinds
                    // can be checked.
                    LookupIEVariable lookupIEV = InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.Description)
                            .GetEntity(this.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.VariableConceptId);

                    // Only a decimal variable constrains UnitKinds. A missing entity, or any other
                    // type, leaves UnitKinds as received.
                    if (lookupIEV != null && lookupIEV.TypeKind == VariableTypeKind.Decimal)
                    {
                        e.Params.UnitKinds = lookupIEV.UnitKinds;
                    }
                }
            }
        }

        /// <summary>
        /// Quand on charge le Lookup, il faut mettre à l'état users only la propriété UserOnly
        /// Ainsi, seules les données mise à jour par l'utilisateur s'affiche dans le lookup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputBOImportModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupCompanyLaborFilter> e)
        {
            // The flag is assigned unconditionally, overriding any value the event arrived with,
            // and matches the UsersOnly filter used for the launching third preload in
            // InitializeLookup.
            e.Params.UsersOnly = true;
        }
    }
}
