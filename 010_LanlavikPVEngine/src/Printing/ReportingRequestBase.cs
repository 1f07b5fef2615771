using System;
using System.Collections.Generic;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Microsoft.Data.SqlClient;
using System.Data;
using Lanlavik.Reporting.Data.NativeReport.Description;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Base for one print request: holds the ids selected for each iteration, the document being
    /// printed and the context data used to resume a printing that stopped between blocks.
    /// Subclasses decide the main iteration concept, the selection and the iteration parameters.
    /// </summary>
    public abstract class ReportingRequestBase
    {
        #region Fields
        private Guid _currentDocumentId;
        private List<Guid> _selectedIds;
        private List<Guid> _currentSelectedIds;
        private ReportConceptKinds _currentConceptKind;
        private IterationRequestBase _iterationRequest;
        private Dictionary<string, IterationParametersBase> _iterationParametersDic;
        private DocumentParametersBase _documentParameters;
        private bool _isSelectionInitialized;
        private Connect _connect;
        private PrintingContextData _context;
        private ReportingDataCache _cache;
        private bool _isDataTimeoutNotified;
        private string _dataContextIterationName;
        private ReportConceptKinds _mainIterationConcept;
        private string _mainIterationName;
        private DetailParameters _specificParameters;
        private DocumentKinds _currentDocumentKind;
        private string _currentDocumentCode;
        #endregion

        #region Props
        public PrintingContextData PrintingContextData { 
            get { return _context; }
            set {
                _context = value;
            }
        }
        /// <summary>
        /// Cache of entries as select from DB, to avoid calls
        /// </summary>
        public ReportingDataCache ReportingDataCache {
            get { return _cache; }
            set { _cache = value; }
        }
        public Guid CurrentDocumentId{ 
            get { return _currentDocumentId; }
            set { _currentDocumentId = value; }
        }
        public DocumentKinds CurrentDocumentKind {
            get { return _currentDocumentKind; }
            set { _currentDocumentKind = value; }
        }
        public string CurrentDocumentCode {
            get { return _currentDocumentCode; }
            set { _currentDocumentCode = value; }
        }
        public Dictionary<string, IterationParametersBase> IterationParametersDic{
            get { return _iterationParametersDic; }
            set { _iterationParametersDic = value; }
        }
        public List<Guid> SelectedIds {
            get { return _selectedIds; }
            set { _selectedIds = value; }
        }
        public List<Guid> CurrentSelectedIds
        {
            get { return _currentSelectedIds; }
            set { _currentSelectedIds = value; }
        }
        public ReportConceptKinds CurrentConceptKind {
            get { return _currentConceptKind; }
            set { _currentConceptKind = value; }
        }
        public IterationRequestBase IterationRequest { 
            get { return _iterationRequest; }
            set { _iterationRequest = value; }
        }
        public DocumentParametersBase DocumentParameters { 
            get { return _documentParameters; }
            set { _documentParameters = value; }
        }
        public DetailParameters SpecificParameters { 
            get { return _specificParameters; }
            set { _specificParameters = value; }
        }
        public bool IsSelectionInitialized { 
            get { return _isSelectionInitialized; }
            set { _isSelectionInitialized = value; }
        }
        public ReportConceptKinds MainIterationConcept { 
            get { return _mainIterationConcept; }
            set { _mainIterationConcept = value; }
        }
        public string MainIterationName {
            get { return _mainIterationName; }
            set { _mainIterationName = value; }
        }
        public Connect Connect { 
            get { return _connect; }
            set { _connect = value; }
        }
        public string DataContextIterationName {
            get { return _dataContextIterationName; }
            set { _dataContextIterationName = value; }
        }
        public bool IsDataTimeoutNotified {
            get { return _isDataTimeoutNotified; }
            set { _isDataTimeoutNotified = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// To set rules for a printing operation sur NeedIterationData event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (!IsSelectionInitialized)
                this.InitSelection(DocumentParameters, e.Iteration);
            return true;
        }
        /// <summary>
        /// To set rules for a printing operation sur DataTimeout event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DataTimeout(object sender, DataTimeoutEventArgs e)
        {
			Boolean isIteratedIdToRemove = false;
			try
			{
                // If the Iteration is the one chosen for getting the context back,
                // and if at least one Id has been deleted by the Refiner Behavior
                if (e.Iteration.Name == DataContextIterationName)
                {
                    ReportDataContextBase rdc = new ReportDataContextBase();
                    //We store all IDs sent to BST to let it suppress "out of report area" reports
                    PrintingContextData pcd = PrintingContextData;
                    // Removes duplicates before the count below, so that an id reported twice by
                    // the deletion behavior is counted only once against the number of ids asked
                    // for the block.
                    pcd.IdsToDelete = pcd.IdsToDelete.Select(item => item).Distinct().ToList();

                    //Dans le cas ou le nb d'ids demandés au départ est = Nb Id supprimés 
					//ou Nb Id supprimés = 0 ou "mise a jour de gros dossier du PVM serveur de mars 2016 
					//ou dans le cas où les blocs choisis sont limites, c'est a dire que le jauge precedente est égale aux Ids femes dans le bloc en cours
                    if (pcd.BlocElementToLoadNumber == pcd.IdsToDelete.Count || pcd.IdsToDelete.Count == 0 || pcd.IsDataContextBetweenTwoBlocks || e.Iteration.IterationChilds.Count == 0)
                    {
                        pcd.LastDataTimeoutAction = DataTimeoutAction.Continue;
                        e.Action = DataTimeoutAction.Continue;
                        return;
                    }

                    // Each deleted id is dropped from the next selection. It is also dropped from
                    // the ids ever loaded, but only when it came from the last parent, so the
                    // gauge does not count it. The flag keeps only the result of the last Remove
                    // call.
                    foreach(Guid Id in pcd.IdsToDelete)
                    {
                        pcd.NewSelectedIds.Remove(Id);
                        //On retire l'id pour ne pas compter cet id dans la jauge
                        if (pcd.IdsFromLastParent.Contains(Id))
                            isIteratedIdToRemove = pcd.IdsEverLoaded.Remove(Id);
                    }
                    // Both lists are deduplicated after the removals, because
                    // BlocElementLoadedNumber is taken from the IdsFromLastParent count just
                    // below.
                    pcd.IdsFromLastParent = pcd.IdsFromLastParent.Select(item => item).Distinct().ToList();
                    pcd.IdsEverLoaded = pcd.IdsEverLoaded.Select(item => item).Distinct().ToList();
                    // The deleted ids are cleared so the next timeout starts from an empty list
                    // and does not delete the same ids twice.
                    pcd.IdsToDelete = new List<Guid>();
                    //On recrée un objet de récupération des donsées avec un objet PrintingContextData vidé des Ids Deleted
                    rdc.PrintingContextData = new PrintingContextData()
                                                    {
                                                        NewSelectedIds = pcd.NewSelectedIds,
                                                        IdsFromLastParent = pcd.IdsFromLastParent,
                                                        BlocElementLoadedNumber = pcd.IdsFromLastParent.Count,
                                                        IdsEverLoaded = pcd.IdsEverLoaded,
                                                        CurrentIfmJaugeCount = pcd.CurrentIfmJaugeCount
                                                    };
                    if (isIteratedIdToRemove)
                    {
                        //Dans le cas ou l'iteration en cours était parseable, on garde le RepeatedIterationId
                        rdc.PrintingContextData.RepeatedIterationId = pcd.RepeatedIterationId;

                        //Si toutes les iterations en cours ont été retiré, on va chercher les iterations "d'avant" pour     avancer dans le dossier
                        if(rdc.PrintingContextData.NewSelectedIds.Count == 0)
                        {
                            // If the selection is now empty, the last id ever loaded is put back
                            // so the resumed print has an iteration to start from. This needs
                            // IdsEverLoaded to hold at least one id, otherwise Last() throws.
                            rdc.PrintingContextData.NewSelectedIds.Add(pcd.IdsEverLoaded.Last());
                        }
                    }
                    else
                    {                   
                        // Sinon on l'efface pour ne pas récupérer les données à l'envers
                        rdc.PrintingContextData.RepeatedIterationId = null;
                    }
                    // The value is set on the new context, so the resumed request can see that the
                    // previous pass was stopped by a timeout.
                    rdc.PrintingContextData.LastDataTimeoutAction = DataTimeoutAction.Stop;
                    
                    e.Context = rdc;
                    // Marks this request as having stopped on a timeout, with the resume context
                    // placed in e.Context.
                    IsDataTimeoutNotified = true;
                    e.Action = DataTimeoutAction.Stop;
                }
                else
                {
                    // Only the iteration named in DataContextIterationName can stop the print. Any
                    // other iteration always continues.
                    e.Action = DataTimeoutAction.Continue;
                }
            }
            catch(Exception ex)
            {
                // The original exception type and stack trace are replaced. Only the message is
                // kept in the new exception.
                throw new Exception("DataTimeout Error : " + ex.Message);
            }
        }
        /// <summary>
        /// To set rules for a printing operation sur DataSizeOut event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DataSizeOut(object sender, DataSizeOutEventArgs e)
        {
            // An empty context is returned with Stop, so a size overflow ends the print with an
            // error instead of starting again from the beginning.
            ReportDataContextBase rdc = new ReportDataContextBase();
            //So that the printing is stopped and not restart from the beginning
            BusinessResult br = new BusinessResult();
            // The document id is placed in the error text so the failing document can be found
            // from the business result.
            br.AddError(BusinessErrorKinds.Empty, $"ReportDataSize exceeded on DocumentId = {CurrentDocumentId}");
            e.BusinessResult = br;
            e.Context = rdc;
            e.Action = DataSizeOutAction.Stop;
        }
        /// <summary>
        /// Init the result for data selection
        /// </summary>
        /// <param name="documentParameters"></param>
        /// <param name="iteration"></param>
        /// <returns></returns>
        public List<Guid> InitSelectionBase(DocumentParametersBase documentParameters, Iteration iteration)
        {
            List<Guid> selectedIds = new List<Guid>();
            // The first iteration seen becomes the main iteration. Later calls keep that name.
            if (MainIterationName == null) MainIterationName = iteration.Name;

            if (Connect == null)
            {
                Connect = new Connect();
                // The connection is opened only once per request and is then reused by later
                // selections.
                Connect.Open();
            }
            // This runs before the concept comparisons below, which read MainIterationConcept.
            InitMainIterationConcept(iteration);
            //Lecture du context de contenance de Data s'il a été renseigné
            if (documentParameters.DataContext != null)
                PrintingContextData = documentParameters.DataContext.PrintingContextData;
            else
                PrintingContextData = new PrintingContextData();
            //Dans le cas où l'on repasse par l'init selection on remet les listes d'ids 'a jour et le reocrd du compteur de passage à zéro
            if (PrintingContextData.ReinitContext && iteration.Name == MainIterationName)
            {
                PrintingContextData.BlocElementLoadedNumber = 0;
                PrintingContextData.IdsEverLoaded = PrintingContextData.IdsEverLoaded.Select(item => item).Distinct().ToList();
                // A deep copy is taken so that clearing IdsEverLoaded two lines below does not
                // empty the new selection.
                PrintingContextData.NewSelectedIds = CloneableManager.DeepCopy(PrintingContextData.IdsEverLoaded);
                PrintingContextData.BlocElementToLoadNumber = PrintingContextData.NewSelectedIds.Count;
                PrintingContextData.IdsEverLoaded = new List<Guid>();
                PrintingContextData.IdsToDelete = new List<Guid>();
                PrintingContextData.IdsFromLastParent = new List<Guid>();
                PrintingContextData.IsDataContextBetweenTwoBlocks = false;
                // Cleared so that the iteration parameters are built again further down in this
                // method.
                IterationParametersDic = null;
                // Reset last, after the lists are rebuilt, so the reinitialization runs only once.
                PrintingContextData.ReinitContext = false;
            }
            //On récupére une instance du context
            PrintingContextData pcd = PrintingContextData;
            //On créé la liste des Ids à supprimer à partir des Ids identifés par le behaviour de suppression de BST
            pcd.IdsToDelete = new List<Guid>();
            // Si il y a des Ids a considerer on passe par ce biais 
            if (pcd.NewSelectedIds != null && pcd.NewSelectedIds.Count > 0)
            {
                // A context that carries ids takes priority over the ids set on the request.
                CurrentSelectedIds = pcd.NewSelectedIds;
                pcd.LastDataTimeoutAction = DataTimeoutAction.Continue;
            }
            else// If is the first init we get Ids parameters (if they exists)
            {
                // On a first pass the request's own ids are copied into the context, one by one,
                // so the context list and the request list are separate objects.
                CurrentSelectedIds = _currentSelectedIds;
                pcd.NewSelectedIds = new List<Guid>();
                if (_currentSelectedIds != null)
                    foreach (Guid id in _currentSelectedIds) pcd.NewSelectedIds.Add(id);
            }
            //Dans le cas ou cet iteration (par exemple une exploitation) est au départ d'une requete générique par son ID
            if (MainIterationConcept == CurrentConceptKind && CurrentSelectedIds != null && CurrentSelectedIds.Count > 0)
            {
                SelectedIds = CurrentSelectedIds;
                selectedIds = SelectedIds;
            }
            //Gestion des ids dans le context
            if (MainIterationConcept != CurrentConceptKind && documentParameters.DataContext != null)
            {
                if (documentParameters.DataContext.PrintingContextData.RepeatedIterationId != null)
                {
                    // On a resumed print, a secondary iteration restarts on the single id it was
                    // printing when it stopped.
                    selectedIds = new List<Guid> { (Guid)documentParameters.DataContext.PrintingContextData.RepeatedIterationId };
                }
            }
            if (IterationParametersDic == null)
                InitIterationParametersDic();
            //Retrieval tracking of call of InitSelection
            if (!pcd.ReinitContext) IsSelectionInitialized = true;
            return selectedIds;
        }
        /// <summary>
        /// Init parameters document data context
        /// </summary>
        /// <param name="documentParameters"></param>
        public virtual void InitParameters(DocumentParametersBase documentParameters)
        {
            this.DocumentParameters = documentParameters;
        }
        /// <summary>
        /// To set the concept kind of the main iteration
        /// </summary>
        /// <param name="iteration"></param>
        public abstract void InitMainIterationConcept(Iteration iteration);
        /// <summary>
        /// To init the selection data (ids list)
        /// </summary>
        /// <param name="iteration"></param>
        public abstract void InitSelection(DocumentParametersBase documentParameters, Iteration iteration);
        /// <summary>
        /// To init the documentSetteg, mandatory parameters
        /// </summary>
        public abstract void InitIterationParametersDic();

        #region Methods static

        /// <summary>
        /// Reads the saved sort settings of a data grid. Settings of the current third take
        /// priority over domain defaults. Returns null when the grid name is null or when no row
        /// matches.
        /// </summary>
        public static List<SortedColumn> GetSortedColumns(string dataGridName, Connect connect = null)
        {
            if (dataGridName == null) return null;

            List<SortedColumn> sortedColums = null;
            SortedColumn sortedColumn;

            var businessResult = new BusinessResult();
            Guid thirdId = PVContextService.GetCurrentThird(connect, businessResult);
            bool areThirdSpecificBaseSettings = false;

            // The query runs in the scope and on the connection chosen by DalHelper from the
            // caller's connection. The local connection is released in finally, even if the query
            // throws.
            using (var transactionScope = (TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect))))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    string selectAllFormats =
                                $@"
                                SELECT      PV_System.DataGridColumn.Name, 
                                            PV.Format_DataGridColumn.IsSort, 
                                            PV.Format_DataGridColumn.OrderSort,
                                            PV.Format.ThirdId
                                FROM        PV.Format_DataGridColumn 
                                    INNER JOIN PV.Format ON PV.Format.Id = PV.Format_DataGridColumn.FormatId 
                                    INNER JOIN PV_System.DataGridColumn ON PV_System.DataGridColumn.Id = PV.Format_DataGridColumn.DataGridColumnId 
                                    INNER JOIN PV_System.DataGrid ON PV_System.DataGrid.Id = PV_System.DataGridColumn.DataGridId
                                WHERE     ((PV.Format.DomainId = @DomainId AND PV.Format.ThirdId = @ThirdId) OR (PV.Format.DomainId = @LanlavikDomainId)) 
                                      AND (PV.Format_DataGridColumn.IsSort <> 2) 
                                      AND (PV_System.DataGrid.Name = @DataGridName)    
                                ORDER BY   PV.Format.ThirdId DESC,  PV.Format_DataGridColumn.OrderSort;
                                ";

                    SqlCommand querySelectAllFormats = connectLocal.CreateSqlCommand(selectAllFormats);
                    querySelectAllFormats.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    querySelectAllFormats.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    querySelectAllFormats.Parameters.Add(SqlQueryService.CreateStringParameter("@DataGridName", dataGridName, false));
                    querySelectAllFormats.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));

                    SqlDataReader reader = querySelectAllFormats.ExecuteReader();
                    while (reader.Read())
                    {
                        if (sortedColums == null)
                        {
                            sortedColums = new List<SortedColumn>();
                        }

                        Guid? familyThird = SqlQueryService.GetNullableGuidFromDataReader(reader, "ThirdId");

                        // Once a third-specific row has been seen, later rows with a null ThirdId
                        // are skipped. Domain defaults are therefore used only when the third has
                        // no settings of its own.
                        if (familyThird != null) areThirdSpecificBaseSettings = true;

                        if ((areThirdSpecificBaseSettings && familyThird != null) ||
                            areThirdSpecificBaseSettings == false)
                        {
                            sortedColumn = new SortedColumn();
                            sortedColumn.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            sortedColumn.SortOrder = SqlQueryService.GetIntFromDataReader(reader, "OrderSort");
                            sortedColumn.Direction = (SqlQueryService.GetSmallIntFromDataReader(reader, "IsSort") == 0
                                                          ? Lanlavik.Data.FormatState.SortDirection.Descending
                                                          : Lanlavik.Data.FormatState.SortDirection.Ascending);
                            sortedColums.Add(sortedColumn);
                        }
                    }
                    // The reader is not closed if an exception happens inside the loop.
                    reader.Close();
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return sortedColums;
        }

        /// <summary>
        /// N'est utilisé que pour réintialiser les ProdGroupIds dans le context dans le cas d'une reprise sur un ProductionGroup, ça ne sert a rien dans le cas général
        /// </summary>
        /// <param name="groupingConceptId"></param>
        /// <param name="groupingConceptKind"></param>
        /// <param name="connect"></param>
        public virtual void FilterCurrentSelectedIdsFrom(Guid groupingConceptId, ReportConceptKinds groupingConceptKind, Connect connect)
        {
        }
        /// <summary>
        /// Filtrage speficque des ids 
        /// </summary>
        /// <param name="allReportIds"></param>
        /// <param name="groupingConceptId"></param>
        /// <returns></returns>
        public virtual List<Guid> FilterReportIdsFromSettings(List<Guid> allReportIds, Guid groupingConceptId)
        {
            return allReportIds;
        }
        /// <summary>
        /// Query the database to detect if a report contain an iteration.
        /// This call could be quite long.
        /// Take care : no recursive exploration of the report,
        /// only iteration loaded in the list of elements will be checked
        /// (some sub elements are not loaded)
        /// </summary>
        /// <param name="reportId">The report to analyze</param>
        /// <param name="iterationName">The iteration name to find</param>
        /// <returns>True if the element has been found</returns>
        public static bool ReportContainsIteration(Guid reportId, string iterationName)
        {            
            // Loads the whole report description on every call. Only elements present in
            // AllElements are checked, with no recursion into sub elements.
            NativeReportDescriptionLoader loader = new NativeReportDescriptionLoader(ReportingService.GetReport(reportId));
            foreach (IfmElement element in loader.AllElements)
            {
                IfmVisualElement visualElement = element as IfmVisualElement;
                // Matches a BST object whose application name equals the iteration name. The
                // comparison is exact and case-sensitive.
                if (visualElement != null && 
                    visualElement.ElementType == Reporting.Data.NativeReport.ComponentIfmType.OBJECT_BST && 
                    visualElement.ApplicationName == iterationName)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Query the database to detect if a report contain a field.
        /// This call could be quite long.
        /// Take care : no recursive exploration of the report,
        /// only iteration loaded in the list of elements will be checked
        /// (some sub elements are not loaded)
        /// </summary>
        /// <param name="reportId">The report to analyze</param>
        /// <param name="fieldName">The name of a field to find</param>
        /// <returns>True if the element has been found</returns>
        public static bool ReportContainsField(Guid reportId, string fieldName)
        {
            NativeReportDescriptionLoader loader = new NativeReportDescriptionLoader(ReportingService.GetReport(reportId));
            foreach (IfmElement element in loader.AllElements)
            {
                IfmVisualElement visualElement = element as IfmVisualElement;
                // Matches a data variable whose value name equals the field name. The comparison
                // is exact and case-sensitive.
                if (visualElement != null && visualElement.ElementType == Reporting.Data.NativeReport.ComponentIfmType.OBJECT_DATA_VAR &&
                    visualElement.ElementValueName == fieldName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Renvoi un booléen pour savoir si au moins une des parcelles de la sélection possède la méthode mise en argument
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="farmId"></param>
        /// <returns></returns>
        public short HasFertiPlotWithMethodName(string methodName, Guid farmId)
        {
            List<string> fertiFormulaCodeFromFarm = null;
            //On recupere les methodes de fertilisation d'une exploitation donnée
            if (DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId != null &&
                DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.ContainsKey(farmId))
                fertiFormulaCodeFromFarm = DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId[farmId];
            switch (methodName)
            {
                case "Selection_avec_methode_Nord_France":
                    //Dans le cas ou il n'y a pas de dictionnaire pour les methodes, on ira regarder la valeur dans le document settings associés
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.NF))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasNFFertiPlot;
                case "Selection_avec_methode_Bretagne":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.BRET))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasBRETFertiPlot;
                case "Selection_avec_methode_GREN_Bretagne_Grandes_Cultures":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.GBRET_GC))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasGBRETGCFertiPlot;
                case "Selection_avec_methode_GREN_Bretagne_Prairie":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.GBRET_PRAIRIE))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasGBRETPrairieFertiPlot;
                case "Selection_avec_methode_GREN_Bretagne_LegIndust":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.GBRET_LEGINDUST))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasGBRETLegIndusFertiPlot;
                case "Selection_avec_methode_GREN_Bretagne_Forfaitaire":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.GBRET_FORFAITAIRE))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasGBRETForfaitaireFertiPlot;
                case "Selection_avec_methode_GREN_Bretagne_Derobee":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.GBRET_DEROBEE))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasGBRETDerobeeFertiPlot;
                case "Selection_avec_methode_Haute_Normandie":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.HNORMANDIE))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasHNORMANDIEFertiPlot;
                case "Selection_avec_methode_Cereales_a_pailles":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.CAPSW))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasCAPSWFertiPlot;
                case "Selection_avec_methode_Mais_Sud_Ouest":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.MSW))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasMSWFertiPlot;
                case "Selection_avec_methode_Lorraine":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.LOR))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasLORFertiPlot;
                case "Selection_avec_methode_Mais_Rhone_Alpes":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.MRA))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasMRAFertiPlot;
                case "Selection_avec_methode_Poitou_Charentes":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.PCN))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasPCNFertiPlot;
                case "Selection_avec_methode_Prairie":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        // The grassland method counts as present if any one of the six grassland
                        // codes is in the farm's list.
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.CAUPrairieBret) ||
                            fertiFormulaCodeFromFarm.Contains(FertiMethodCode.CAUPrairieCER) ||
                            fertiFormulaCodeFromFarm.Contains(FertiMethodCode.CAUPrairieGE) ||
                            fertiFormulaCodeFromFarm.Contains(FertiMethodCode.CAUPrairieLor) ||
                            fertiFormulaCodeFromFarm.Contains(FertiMethodCode.CAUPrairieMC) ||
                            fertiFormulaCodeFromFarm.Contains(FertiMethodCode.CAUPrairieNSNPC))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasCAUPrairieFertiPlot;
                case "Selection_avec_methode_Sans_PPF":
                    if (fertiFormulaCodeFromFarm != null)
                    {
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.UnknownMethod))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasPlotWithoutFertiPlot;
                case "Selection_avec_methode_Dose_Forfaitaire":
                    // Unlike the other methods, this one also requires a non-empty dictionary,
                    // although a found farm list already implies it.
                    if (DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId != null &&
                        DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId.Count > 0
                        && fertiFormulaCodeFromFarm != null)
                    {
                        // Three codes count as a flat-rate dose.
                        if (fertiFormulaCodeFromFarm.Contains(FertiMethodCode.Forfaitaire) ||
                            fertiFormulaCodeFromFarm.Contains(FertiMethodCode.Autre_F) ||
                            fertiFormulaCodeFromFarm.Contains(FertiMethodCode.ForfaitaireBRET))
                            return 1;
                        return 0;
                    }
                    return DocumentParameters.UniqueFieldsParameters.HasAutreFFertiPlot;
                default:
                    return 0;
            }
        }
        #endregion

        #endregion
    }
}
