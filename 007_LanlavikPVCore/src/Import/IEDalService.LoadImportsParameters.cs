/*
 * Loads the stored definitions of imports and exports and fills in whatever a caller needs to
 * display or run them. A single import is built from its base parameters, its main concepts, their
 * secondary concepts and the variables of each, all inside one new transaction. The list methods
 * fetch every import or export of the current user and enrich each entry with transport settings,
 * planning, recognition lists and role rights. Missing formats and concepts get defaults, and the
 * list is finally sorted by name. Violations from each step are merged into a shared
 * BusinessResult, which decides whether transactions are completed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Right.InstanceRight;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Right.InstanceRight;

namespace Lanlavik.PV.Core.Import
{
    public partial class IEDalService
    {
        private bool _isFarmRightManaged;

        #region Méthode(s) statique(s) public(s)

        /// <summary>
        /// Méthode permettant de charger les paramètres d'un import/export.
        /// </summary>
        /// <param name="importId">Identifiant de l'import/export.</param>
        /// <param name="ieFilter">Filtre d'import/export.</param>
        /// <param name="isBO">Indique si le client est en BO ou non. ATTENTION : si "isBO" est indiqué à 'true', alors le compteur d'utilisation de connecteur ne sera pas incrémenté.</param>
        /// <param name="functionManager">Manager de liste de fonctions.</param>
        /// <returns>Les paramètres d'un import/export.</returns>
        public BusinessResult<ImportParameters> LoadImportParameter(Guid importId, IEFilter ieFilter, bool isBO, FunctionManager functionManager)
        {
            // Builds the full parameters of one import. It starts from the base object returned by
            // CreateIEParameter. It then loads the concepts, the secondary concepts and the
            // variables through the same open connection. The country lookup is the only call here
            // that receives result, so the commit check at the end depends on what that lookup
            // adds.
            BusinessResult<ImportParameters> result = new BusinessResult<ImportParameters>();

            //Vérification des paramètres passés en entrée
            ParameterHelper.CheckNullParameter(importId, "importId");

            //Déclaration de variables permettant de stocker les informations à retourner
            ImportParameters importParameters = new ImportParameters();

            //création de l'objet des Paramètres d'import/export du connecteur
            importParameters = (ImportParameters)CreateIEParameter(importId, null, importParameters, ieFilter).Value;

            //Récupération du Managed country de la solution
            if (ieFilter.FilterInfoLevels != FilterInfoLevels.MonitoringAutomatique)
            {
                // Skipped for automatic monitoring, so in that mode the format keeps whatever
                // country CreateIEParameter gave it.
                importParameters.IEFormat.Country = FunctionManagerServerHelper.GetSolutionManagedCountryId(functionManager, result);
            }

            // RequiresNew makes these reads run in a transaction of their own, apart from any
            // ambient transaction of the caller. When LoadImportsParameters loops over a list,
            // each import is therefore loaded in a separate transaction.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    // Only SqlException is handled here. Any other exception leaves the using
                    // blocks, which dispose the connection and roll back the scope.
                    try
                    {
                        //Ouverture de la connection
                        connect.Open();

                        //Vérification de l'existance des Importies conceptuelles d'import/export
                        if (importParameters == null)
                        {
                            // Guards the concept loading below against a null value from
                            // CreateIEParameter, so the loop always has an object to fill.
                            importParameters = new ImportParameters();
                        }

                        //Création des Importies conceptuelles d'import/export
                        importParameters.ImportConcepts = CreateImportConcept(importId, connect);
                        //verification que l'import contient un concept
                        if (importParameters.ImportConcepts != null)
                        {
                            //Chargement des importVariables
                            for (int i = 0; i < importParameters.ImportConcepts.Count; i++)
                            {
                                // Each main concept receives its own list of secondary concepts,
                                // loaded by import id and concept kind before its variables are
                                // built.
                                importParameters.ImportConcepts[i].ImportSecondaryConcept = CreateImportSecondaryConcept(importId, importParameters.ImportConcepts[i].Concept, connect);

                                // Récupération des concepts secondaires de l'import en cours
                                if (importParameters.ImportConcepts[i].ImportSecondaryConcept != null)
                                {
                                    for (int j = 0; j < importParameters.ImportConcepts[i].ImportSecondaryConcept.Count; j++)
                                    {
                                        // A secondary concept comes back null when it has no
                                        // variables. In that case it is dropped from the list
                                        // instead of being kept empty.
                                        ImportConcept importSecondaryConcept = CreateImportVariables(connect, importId, ieFilter, importParameters.ImportConcepts[i].ImportSecondaryConcept[j], isBO, functionManager);
                                        if (importSecondaryConcept != null)
                                        {
                                            importParameters.ImportConcepts[i].ImportSecondaryConcept[j] = importSecondaryConcept;
                                        }
                                        else
                                        {
                                            // Aucune variable > le concept ne doit pas remonter
                                            importParameters.ImportConcepts[i].ImportSecondaryConcept.Remove(importParameters.ImportConcepts[i].ImportSecondaryConcept[j]);
                                            // After a removal the later items shift down one
                                            // place, so j steps back to revisit the same index.
                                            // For example, with [A, B, C] where B yields null at j
                                            // = 1, the list becomes [A, C], j goes to 0 and then
                                            // back to 1, so C is processed next.
                                            --j;
                                        }
                                    }
                                }

                                // Unlike secondary concepts, a main concept that yields no
                                // variables stays in the list and only gets an empty variable
                                // list.
                                ImportConcept importConcept = CreateImportVariables(connect, importId, ieFilter, importParameters.ImportConcepts[i], isBO, functionManager);
                                if (importConcept != null)
                                {
                                    importParameters.ImportConcepts[i] = importConcept;
                                }
                                else
                                {
                                    importParameters.ImportConcepts[i].ImportVariables = new List<ImportVariable>();
                                }
                            }

                            // Trace-only saving is resolved only outside automatic monitoring,
                            // when default filter settings exist and the function manager holds
                            // function "114" with a defined right type. It is never resolved when
                            // the import has no concept list at all.
                            if (ieFilter.FilterInfoLevels != FilterInfoLevels.MonitoringAutomatique && ieFilter.DefaultFilterSettings != null
                                && functionManager != null && functionManager.GetFunction("114") != null && functionManager.GetFunction("114").RightType != RightType.Undefined)
                            {
                                SetIsSaveOnlyTrace(importParameters, ieFilter.DefaultFilterSettings, connect);
                            }
                        }

                        if (!result.HasViolations())
                        {
                            // Without Complete the scope is rolled back when it is disposed. Any
                            // violation recorded in result therefore cancels the transaction.
                            scope.Complete();
                        }
                    }
                    catch (SqlException sqlExc)
                    {
                        SqlDataExceptionHandlerImportParameters sqlExceptionHandler = new SqlDataExceptionHandlerImportParameters();
                        // The handler turns the SQL error into violations on result. The early
                        // return leaves result.Value unset and the scope uncompleted.
                        sqlExceptionHandler.Analyze(sqlExc, result);
                        return result;
                    }
                }
            }

            // The value is attached only after the scope and connection are disposed, on the path
            // without a SqlException.
            result.Value = importParameters;

            return result;
        }

        /// <summary>
        /// Méthode permettant de charger les paramètres d'un export.
        /// </summary>
        /// <param name="exportId">Identifiant de l'export.</param>
        /// <param name="ieFilter">Filtre d'import/export.</param>
        /// <param name="functionManager">Manager de liste de fonctions.</param>
        /// <returns>Les paramètres d'un export.</returns>
        public static BusinessResult<ExportParameters> LoadExportParameter(Guid exportId, FilterBase ieFilter, FunctionManager functionManager)
        {
            // Builds one export's parameters from CreateIEParameter alone, with no concept,
            // variable or transport loading and no transaction of its own. The filter is used only
            // to decide whether the managed country is set.
            BusinessResult<ExportParameters> result = new BusinessResult<ExportParameters>();

            //Vérification des paramètres passés en entrée
            ParameterHelper.CheckNullParameter(exportId, "importId");

            //Déclaration de variables permettant de stocker les informations à retourner
            ExportParameters exportParameters = null;
            exportParameters = new ExportParameters();

            // The fresh ExportParameters object is passed as the target to fill, and the returned
            // value is cast back to the export type. No filter is passed for exports.
            exportParameters = (ExportParameters)CreateIEParameter(exportId, null, exportParameters, null).Value;
            //Récupération du Managed country de la solution
            if (ieFilter.FilterInfoLevels != FilterInfoLevels.MonitoringAutomatique)
            {
                // The managed country is skipped for automatic monitoring. Any violation from the
                // lookup is recorded on this method's result, which is returned as is.
                exportParameters.IEFormat.Country = FunctionManagerServerHelper.GetSolutionManagedCountryId(functionManager, result);
            }

            result.Value = exportParameters;

            return result;
        }

        /// <summary>
        /// Méthode permettant de charger les paramètres de la liste des imports.
        /// </summary>
        /// <param name="ieFilter">Filtre d'import/export.</param>
        /// <param name="connect">Propriétés de connexion à la base de données.</param>
        /// <param name="functionManager">Manager de liste de fonctions.</param>
        /// <returns>Les paramètres de la liste des imports.</returns>
        public BusinessResult<ImportParametersCollection> LoadImportsParameters(IEFilter ieFilter, Connect connect, FunctionManager functionManager)
        {
            // Holds the list that is enriched in the loop. It is either the same collection as
            // result.Value or a filtered copy of it.
            ImportParametersCollection importsParameters = new ImportParametersCollection();
            BusinessResult<RoleInstanceRightCollection> rights = null;
            // A single filter instance is reused for every import, and its Ids set is replaced on
            // each pass of the loop.
            RightFilter rightFilter = new RightFilter { LoadingLevel = LoadingLevel.BusinessEntities };
            // The sync action is read once, before loading, and decides below whether the
            // per-import enrichment runs at all.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            BusinessResult<ImportParametersCollection> result;
            // connectLocal is disposed in the finally block on every exit path, including the
            // early returns.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);


            try
            {
                // Récupération de tous les imports des l'utilisateur
                result = CreateImportsParameters(ServiceContext.Current.UserId, ieFilter, connectLocal);

                if (!result.IsSuccess)
                {
                    // On failure the result from CreateImportsParameters is returned unchanged,
                    // with no domain filtering or enrichment.
                    return result;
                }

                // Only the Lanlavik domain sees raw-data imports; every other domain gets the list
                // with the RawData category filtered out.
                if (ServiceContext.Current.DomainId == SqlQueryService.GetLanlavikDomainId())
                {
                    importsParameters = result.Value;
                }
                else
                {
                    // Copies into a new list every import whose category is not RawData, so
                    // result.Value itself is left untouched here.
                    List<ImportParameters> featureFlagImports = result.Value.Where(import => import.CategoryId != (int)ImportCategory.RawData).ToList();
                    importsParameters.AddRange(featureFlagImports);
                }

                if (syncAction == SyncAction.LocalToCentralDownload)
                {
                    // In local-to-central download sync the method returns the result from
                    // CreateImportsParameters at once. It skips the per-import loading, the rights
                    // lookup and the name sort.
                    return result;
                }

                for (int i = 0; i < importsParameters.Count; i++)
                {
                    // Each entry is replaced by a fully loaded import with isBO set to true. Only
                    // the Value is kept, so violations reported by that call are not merged into
                    // result.
                    importsParameters[i] = LoadImportParameter(importsParameters[i].Id, ieFilter, true, functionManager).Value;
                    // Ensures that IEAssociations and every recognition list exist before
                    // transports, planning and associations are loaded onto the import.
                    InitializeRecoLists(importsParameters[i]);

                    // Récupération du paramétrage des Transports
                    result.Merge(LoadIESettingsWithoutPlanif(importsParameters[i], connectLocal));

                    // Planning is not loaded for automatic monitoring, while transport settings
                    // are loaded in every mode.
                    if (ieFilter.FilterInfoLevels != FilterInfoLevels.MonitoringAutomatique)
                    {
                        // Récupération du paramétrage des Planifications
                        result.Merge(LoadIEPlanification(importsParameters[i], connectLocal));
                    }

                    // Récupération des associations des concepts
                    if (importsParameters[i].ImportConcepts != null)
                    {
                        for (int j = 0; j < importsParameters[i].ImportConcepts.Count; j++)
                        {
                            // LoadAssociationConcept fills the recognition lists on the same
                            // object and returns it. Each concept index can therefore overwrite
                            // lists loaded for an earlier index.
                            importsParameters[i] = LoadAssociationConcept(importsParameters[i], j);
                        }
                    }

                    // Vérification de l'existance du type de format
                    if (importsParameters[i].IEFormat == null)
                    {
                        // An import without a stored format falls back to a TXT/CSV V1 format
                        // object.
                        importsParameters[i].IEFormat = new IEFormatTxtCsvV1();
                    }

                    // Vérification de l'existance des concepts
                    if (importsParameters[i].ImportConcepts == null || importsParameters[i].ImportConcepts[0] == null)
                    {
                        // When the concept list is null or its first entry is null, the list is
                        // replaced by a single main concept with an empty variable list.
                        importsParameters[i].ImportConcepts = new List<ImportConcept>();
                        ImportConcept importConcept = new ImportConcept();
                        importConcept.IsMain = true;
                        importConcept.ImportVariables = new List<ImportVariable>();
                        importsParameters[i].ImportConcepts.Add(importConcept);
                    }

                    // Récupération des rôles ayant des droits sur cet import
                    if (!importsParameters[i].RoleInstanceRights.IsNullOrEmpty())
                    {
                        // Only the first role right's InstanceRightId is put into the filter, so
                        // one instance right is loaded per import.
                        rightFilter.Ids = new HashSet<Guid>();
                        rightFilter.Ids.Add((importsParameters[i].RoleInstanceRights[0]).InstanceRightId);

                        // Loads the rights with a null connection rather than connectLocal.
                        rights = InstanceRightDalService.LoadInstanceRights(rightFilter, null);
                        result.Merge(rights);

                        //Si chargement rès réussit, affectation du resulat aux IEParameters
                        if (!result.HasViolations())
                        {
                            // result accumulates merges across all imports, so a violation from
                            // any earlier import, transport or planning load also stops this
                            // assignment for every later import.
                            importsParameters[i].RoleInstanceRights = rights.Value;
                        }
                    }
                }

                // Replaces result.Value with a new collection sorted by Name. OrderBy is stable,
                // so imports with equal names keep their loaded order.
                result.Value = new ImportParametersCollection();
                result.Value.AddRange(importsParameters.OrderBy(import => import.Name));
            }
            finally
            {
                if (connectLocal != null)
                {
                    connectLocal.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Méthode permettant de charger les paramètres de la liste des exports.
        /// </summary>
        /// <param name="ieFilter">Filtre d'import/export.</param>
        /// <param name="connect">Propriétés de connexion à la base de données.</param>
        /// <returns>Les paramètres de la liste des exports.</returns>
        public static BusinessResult<List<ExportParameters>> LoadExportsParameters(IEFilter ieFilter, Connect connect)
        {
            // Export counterpart of LoadImportsParameters. Each export is rebuilt, given transport
            // settings and planning, and defaulted, and the list is returned sorted by name. The
            // transaction commits only when result is successful.
            BusinessResult<List<ExportParameters>> result = new BusinessResult<List<ExportParameters>>();

            // The scope option is derived from the connection argument by DalHelper, so it may
            // join a caller's transaction instead of starting a new one.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The local connection is disposed by the using block before the scope completes.
                using (Connect connectLocal = DalHelper.GetConnectLocal(connect))
                {
                    // Récupération de tous les exports des l'utilisateur
                    result = CreateExportsParameters(ServiceContext.Current.UserId, ieFilter, connectLocal);

                    // When CreateExportsParameters fails, no export is enriched and the scope is
                    // left uncompleted.
                    if (result.IsSuccess)
                    {
                        List<ExportParameters> exportsParameters = result.Value;

                        for (int i = 0; i < exportsParameters.Count; i++)
                        {
                            // Each export is rebuilt from its id into a fresh ExportParameters
                            // object through the shared connection. No filter is passed.
                            exportsParameters[i] = (ExportParameters)CreateIEParameter(exportsParameters[i].Id, connectLocal, new ExportParameters(), null).Value;

                            // Récupération du paramétrage des Transports
                            result.Merge(LoadIESettingsWithoutPlanif(exportsParameters[i], connectLocal));

                            // Récupération du paramétrage des Planifications
                            result.Merge(LoadIEPlanification(exportsParameters[i], connectLocal));

                            // Vérification de l'existance du type de format
                            if (exportsParameters[i].IEFormat == null)
                            {
                                // An export without a stored format falls back to a TXT/CSV V1
                                // format object.
                                exportsParameters[i].IEFormat = new IEFormatTxtCsvV1();
                            }

                            // Vérification de l'existance des concepts
                            if (exportsParameters[i].ExportConcepts == null || exportsParameters[i].ExportConcepts[0] == null)
                            {
                                // A null concept list or a null first entry is replaced by one
                                // default ExportConcept.
                                exportsParameters[i].ExportConcepts = new List<ExportConcept>();
                                ExportConcept exportConcept = new ExportConcept();
                                exportsParameters[i].ExportConcepts.Add(exportConcept);
                            }
                        }

                        result.Value = new List<ExportParameters>();
                        // Sorted by Name with a stable sort, into a new list that replaces
                        // result.Value.
                        result.Value.AddRange(exportsParameters.OrderBy(export => export.Name));
                    }
                }

                // Checks IsSuccess, including violations merged from the transport and planning
                // loads. A failure there leaves the scope uncompleted.
                if (result.IsSuccess)
                {
                    scope.Complete();
                }
            }
            return result;
        }
        #endregion

        #region Méthode(s) statique(s) privée(s)

        /// <summary>
        /// Méthode permettant de charger les associations des concepts.
        /// </summary>
        /// <param name="importParameters">Paramètres de l'import</param>
        /// <param name="j">indice du concept à analyser</param>
        private static ImportParameters LoadAssociationConcept(ImportParameters importParameters, int j)
        {
            //Initialisation des listes
            InitializeRecoLists(importParameters);

            //Chargement des associations
            foreach (Concept conceptAsso in GetConceptAsso(importParameters, j))
            {
                // Fills IEAssociations with the recognitions of each concept that GetConceptAsso
                // returns for the concept at index j. Concepts with no case below are ignored.
                // InitializeRecoLists runs first, so lists that are not loaded stay as non-null
                // empty lists.
                switch (conceptAsso)
                {
                    #region Concept
                    case Concept.Operation:
                        {
                            // Each case overwrites the whole list with the stored recognitions for
                            // this import id, so lists loaded by an earlier call are replaced, not
                            // appended to.
                            importParameters.IEAssociations.RecoOperations = LoadAssociations<OperationRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.JuridicalStatus:
                        {
                            importParameters.IEAssociations.RecoJuridicalStatus = LoadAssociations<JuridicalStatusRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.Crop:
                        {
                            importParameters.IEAssociations.RecoCrops = LoadAssociations<CropRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    // Partner and ExternalThird share one list. If both are returned, the one
                    // handled later overwrites the other.
                    case Concept.Partner:
                    case Concept.ExternalThird:
                        {
                            importParameters.IEAssociations.RecoExternalThirds = LoadAssociations<ExternalThirdRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.Unit:
                        {
                            importParameters.IEAssociations.RecoUnits = LoadAssociations<UnitRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.FarmingKind:
                        {
                            importParameters.IEAssociations.RecoFarmingKinds = LoadAssociations<FarmingKindRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.Residue:
                        {
                            importParameters.IEAssociations.RecoResidues = LoadAssociations<ResidueRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.DestructionMode:
                        {
                            importParameters.IEAssociations.RecoDestructionModes = LoadAssociations<DestructionModeRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.Laboratory:
                        {
                            importParameters.IEAssociations.RecoLaboratories = LoadAssociations<LaboratoryRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.Supply:
                        {
                            importParameters.IEAssociations.RecoSupplies = LoadAssociations<SupplyRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.Target:
                        {
                            importParameters.IEAssociations.RecoTargets = LoadAssociations<TargetRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.FarmLaborKind:
                        {
                            importParameters.IEAssociations.RecoFarmLaborKind = LoadAssociations<FarmLaborKindRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                    case Concept.AnimalCategory:
                        {
                            importParameters.IEAssociations.RecoAnimalCategories = LoadAssociations<AnimalCategoryRecognition>(conceptAsso, importParameters.Id).Value;
                            break;
                        }
                        #endregion
                }
            }
            return importParameters;
        }

        /// <summary>
        /// Méthode permettant d'initialiser les listes des associations (si nécessaire)
        /// </summary>
        /// <param name="importParameters">Paramètres de l'import à traiter</param>
        private static void InitializeRecoLists(ImportParameters importParameters)
        {
            #region Initialise les RecoXXX
            // Guarantees that IEAssociations and all thirteen recognition lists are non-null. A
            // list that is null or empty is replaced by a new empty list, and a list with items is
            // kept as is.
            if (importParameters.IEAssociations == null)
            {
                importParameters.IEAssociations = new IEAssociations();
            }

            if (importParameters.IEAssociations.RecoCrops.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoCrops = new List<CropRecognition>();
            }
            if (importParameters.IEAssociations.RecoDestructionModes.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoDestructionModes = new List<DestructionModeRecognition>();
            }
            if (importParameters.IEAssociations.RecoExternalThirds.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoExternalThirds = new List<ExternalThirdRecognition>();
            }
            if (importParameters.IEAssociations.RecoFarmingKinds.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoFarmingKinds = new List<FarmingKindRecognition>();
            }
            if (importParameters.IEAssociations.RecoFarmLaborKind.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoFarmLaborKind = new List<FarmLaborKindRecognition>();
            }
            if (importParameters.IEAssociations.RecoJuridicalStatus.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoJuridicalStatus = new List<JuridicalStatusRecognition>();
            }
            if (importParameters.IEAssociations.RecoLaboratories.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoLaboratories = new List<LaboratoryRecognition>();
            }
            if (importParameters.IEAssociations.RecoOperations.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoOperations = new List<OperationRecognition>();
            }
            if (importParameters.IEAssociations.RecoResidues.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoResidues = new List<ResidueRecognition>();
            }
            if (importParameters.IEAssociations.RecoSupplies.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoSupplies = new List<SupplyRecognition>();
            }
            if (importParameters.IEAssociations.RecoTargets.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoTargets = new List<TargetRecognition>();
            }
            if (importParameters.IEAssociations.RecoUnits.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoUnits = new List<UnitRecognition>();
            }
            if (importParameters.IEAssociations.RecoAnimalCategories.IsNullOrEmpty())
            {
                importParameters.IEAssociations.RecoAnimalCategories = new List<AnimalCategoryRecognition>();
            }
            #endregion
        }
        #endregion

        #region Méthodes internes

        /// <summary>
        /// Méthode permettant de charger les défintiions de Transport d'un IE, mais non les planifications associées
        /// </summary>
        /// <param name="ieParameters">ImportParameters ou ExportParameters</param>
        /// <param name="connect">Informations de connexion à la base</param>
        /// <returns>Résultat métier</returns>
        public static BusinessResult<IEParametersBase> LoadIESettingsWithoutPlanif(IEParametersBase ieParameters, ConnectBase connect)
        {
            // Loads the transport setting of one import or export into a newly created IESettings.
            // Any previous settings object is discarded. Planning is not read here. Only the first
            // row of the query is used.
            BusinessResult<IEParametersBase> result = new BusinessResult<IEParametersBase>();

            //Vérification des paramètres passés en entrée
            ParameterHelper.CheckNullParameter(ieParameters, "ieParameters");

            // The settings and nested transport objects are recreated on every call. When no row
            // matches, the caller gets settings with default id and transport kind.
            ieParameters.IESettings = new IESettings();
            ieParameters.IESettings.FTPTransportParameters = new FTPTransportParameters();
            ieParameters.IESettings.FTPTransportParameters.FileTransportParameters = new FileTransportParameters();


            // The query keeps rows for this IE that have no third party and belong either to the
            // current domain or to the Lanlavik domain with transport kind 2 or 4.
            string sqlQuery = @" SELECT ieSettings.Id,
                                                   ieSettings.DomainId as SettingsDomainId,
                                                   ieSettings.TransportKindId as TransportKindId
                                            FROM PV.IESettings ieSettings
                                            WHERE   ieSettings.IEId = @IEId
                                                AND ieSettings.ThirdId IS NULL
                                                AND (ieSettings.DomainId = @domainId or (ieSettings.DomainId = @LanlavikDomainId AND ieSettings.TransportKindId IN (2, 4))) 
                                            ORDER BY CASE 
					                               WHEN ieSettings.DomainId = @LanlavikDomainId THEN 0
					                               WHEN ieSettings.ThirdId IS NULL THEN 1
					                               ELSE 2
				                                 END DESC";

            // The session reports SQL failures into result. Complete is reached only when result
            // is still successful.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    // Parameters are cleared before they are set, so nothing left on the command
                    // object carries over.
                    dataAccessCommand.ClearParams();
                    dataAccessCommand.SetParam("@IEId", ieParameters.Id);
                    dataAccessCommand.SetParam("@domainId", SqlQueryService.GetCurrentDomainId());
                    dataAccessCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {

                        // Only the first row is read. The sort puts Lanlavik-domain rows last, so a
                        // row of the current domain wins over a shared Lanlavik row for transport
                        // kinds 2 and 4.
                        if (dataAccessReaderResult.Read())
                        {
                            // Si domaine source est Lanlavik (test) et la solution est un "client" (pour les run-2, on met un nouvel id pour ne pas laisser un "id-referentiel")
                            if (dataAccessReaderResult.GetValue<int>("SettingsDomainId") == SqlQueryService.GetLanlavikDomainId() && SqlQueryService.GetLanlavikDomainId() != SqlQueryService.GetCurrentDomainId())
                            {
                                // A setting inherited from the Lanlavik domain by another domain
                                // gets a fresh id, so saving it later creates a row for the
                                // current domain rather than overwriting the shared Lanlavik row.
                                ieParameters.IESettings.SettingsId = Guid.NewGuid();

                            }
                            else
                            {
                                // The stored id is kept when the row belongs to the current
                                // domain, or when the current domain is itself the Lanlavik
                                // domain.
                                ieParameters.IESettings.SettingsId = dataAccessReaderResult.GetGuidValue("Id");
                            }
                            // The transport kind is copied from the row in both branches,
                            // including when the row is an inherited Lanlavik setting.
                            ieParameters.IESettings.TransportKindId = dataAccessReaderResult.GetValue<int>("TransportKindId");
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    // On failure result.Value stays unset, although ieParameters already holds the
                    // fresh IESettings created above.
                    result.Value = ieParameters;
                    dataAccessSession.Complete();
                }
            }

            return result;
        }
        #endregion
    }
}
