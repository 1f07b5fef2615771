/*
 * Feeds report iterations with data. Each subclass answers NeedIterationData for its own iteration
 * name and passes any other name to NeedOtherIteration. NeedOtherIteration builds the child
 * request and gives it the shared parameter dictionary, connection, reporting request and
 * data-context name. It then runs InitCycle and either replays the child's cached DataTable or
 * lets the child query. InitCycle narrows the cycle ids and updates the shared PrintingContextData
 * counters that follow progress block by block. GetOrderBy writes the ORDER BY text used by the
 * queries, and IterationExceptionHandler turns every failure into a thrown exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Data.Authentication;
using System.Linq;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using System.Text;

namespace Lanlavik.PV.Engine.Printing
{
	/// <summary>
	/// Classe de base de toutes les requêtes de type itération pour la génération des états pour le reporting
	/// </summary>
	public abstract class IterationRequestBase
	{
        private List<Guid> _selectedIds;
        /// <summary>
        /// Ensemble des Ids sélectionnées
        /// </summary>
        public List<Guid> SelectedIds
        {
            get { return _selectedIds; }
            set { _selectedIds = value; }
        }

        /// <summary>
        /// Subclasses may set it in InitCycleWithParameters, and InitCycle can then narrow it to
        /// ids that are selected or already loaded.
        /// </summary>
        private List<Guid> _cycleIds;
        /// <summary>
        /// Ensemble des Ids retournées par la requête.<br/>
        /// En général ça ne concerne que les requêtes dont l'itération est déclarée répétée 
        /// </summary>
        public List<Guid> CycleIds
        {
            get { return _cycleIds; }
            set { _cycleIds = value; }
        }


		/// <summary>
		/// Patron commun de requêtes de reporting
		/// </summary>
		/// <param name="iteration"></param>
		/// <param name="idForDataContext"></param>
		public abstract void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext);

		/// <summary>
		/// Empty here. Each subclass hides it with its own name and overrides Name to return it;
		/// Name is the value compared with Iteration.Name and used as the key in
		/// IterationParametersDic.
		/// </summary>
		public static string StaticName
		{
			get { return string.Empty; }
		}
		public virtual string Name
		{
			get { return StaticName; }
		}

        private IterationParametersBase _iterationParameters;
        /// <summary>
        /// Paramètres de l'Itération
        /// </summary>
        public IterationParametersBase IterationParameters
        {
            get { return _iterationParameters; }
            set { _iterationParameters = value; }
        }

		private IterationRequestBase _childIteration;
		/// <summary>
		/// Itération fille
		/// </summary>
		public IterationRequestBase ChildIteration
		{
			get { return _childIteration; }
			set { _childIteration = value; }
		}

        private string _requestBeforeWhere;

        /// <summary>
        /// Requête sans la clause WHERE
        /// </summary>
        public string RequestBeforeWhere
        {
            get { return _requestBeforeWhere; }
            set { _requestBeforeWhere = value; }
        }

        private Dictionary<string,IterationParametersBase> _iterationParametersDic;

        public Dictionary<string, IterationParametersBase> IterationParametersDic
        {
            get { return _iterationParametersDic; }
            set { _iterationParametersDic = value; }
        }

        private Connect _connect;
        /// <summary>
        /// Connexion à la base
        /// </summary>
        public Connect Connect
        {
            get { return _connect; }
            set { _connect = value; }
        }

        private ReportingRequestBase _reportingRequest;
        /// <summary>
        /// Requête de reporting associé à l'itération
        /// </summary>
        public ReportingRequestBase ReportingRequest
        {
            get { return _reportingRequest; }
            set { _reportingRequest = value; }
        }

        private string _dataContextIterationName;
        /// <summary>
        /// Nom de l'itération dont l'Id sera utilisée pour faire le suivi de la jauge généralement l'itération racine
        /// </summary>
        public string DataContextIterationName
        {
            get { return _dataContextIterationName; }
            set { _dataContextIterationName = value; }
        }

        /// <summary>
        /// When non-null after InitDataCache, NeedOtherIteration feeds the iteration from this
        /// table instead of calling NeedIterationData.
        /// </summary>
        private DataTable _dataTableFromCache;
        /// <summary>
        /// DataTable situé dans le cache et provenant d'une itération précédente
        /// </summary>
        public DataTable DataTableFromCache
        {
            get { return _dataTableFromCache; }
            set { _dataTableFromCache = value; }
        }

		/// <summary>
		/// Patron commun à toutes les itérations
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <returns></returns>
        public virtual bool NeedIterationData(Object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
		{
			return true;
		}

        public static IDataReader ToCommonDataReader(SqlDataReader dataReader, bool hasToCloseDataReader)
        {
            return dataReader;
        }

        public static DataTable SqlDataReaderToDataTable(SqlDataReader dataReader, bool hasToCloseDataReader)
        {
            // Reads every remaining row into memory, so the table can be replayed later with
            // CreateDataReader or kept in the report cache; the locale follows the current
            // culture.
            var dt = new DataTable { Locale = System.Globalization.CultureInfo.CurrentCulture };
            dt.Load(dataReader);
            if (hasToCloseDataReader)
            {
                dataReader.Close();
            }
            return dt;
        }

	    public CommandBehavior InitCommandBehavior()
        {
            // With CloseConnection, closing the reader returned by ExecuteReader also closes its
            // connection, so that reader ends up owning a connection opened by InitConnection.
            return CommandBehavior.CloseConnection;
        }
       

        /// <summary>
        /// Opens a new connection on each call; the caller must close it, either directly or
        /// through a reader run with InitCommandBehavior.
        /// </summary>
        public Connect InitConnection()
        {
            var c = new Connect();
            c.Open();
            return c;
        }

        /// <summary>
        ///  Mise en forme du order by dans les différentes requêtes pour le reporting
        /// </summary>
        /// <param name="sortDescriptions"></param>
        /// <param name="sortedColumns"></param>
        /// <param name="callerIterationBase"></param>
        /// <returns></returns>
        public static string GetOrderBy(SortDescriptionCollection sortDescriptions, List<Lanlavik.Data.FormatState.SortedColumn> sortedColumns = null, IterationRequestBase callerIterationBase = null)
        {
            // Builds the clause in three passes: first the sort descriptions ending in
            // _TRI_OBLIGATOIRE or equal to PARC_MIN_NUM_ORDRE_CADASTRALE, then the caller's sorted
            // columns mapped through AliasFromColumnName, then the other sort descriptions. Each
            // field is written with a space on both sides, so the Contains checks can skip a field
            // that is already present.
            string orderByClause = "";
            string field;
            var sdcWithTriObligToFirst = new SortDescriptionCollection();
            var sdcWithOtherTrisToLast = new SortDescriptionCollection();
            var tempSortedColumns = new List<Lanlavik.Data.FormatState.SortedColumn>();

            // The columns are deep-copied so that removing the islet column below does not alter
            // the caller's list.
            if (sortedColumns != null)
            {
                CloneableManager.DeepCopy(sortedColumns, tempSortedColumns);
            }

            // Only when both inputs are null is the result empty. Every other call ends with ';',
            // which is all that is returned when no field is written.
            if (sortDescriptions == null && sortedColumns == null)
            {
                return orderByClause;
            }

            if (sortDescriptions != null)
            {
                foreach (SortDescription sd in sortDescriptions)
                {
                    // Example: PARC_NOM ascending, then A_TRI_OBLIGATOIRE descending, gives ORDER
                    // BY A_TRI_OBLIGATOIRE DESC , PARC_NOM , PARC_IDT_PRINC , PARC_IDT_TYPECULT ;
                    if (sd.FieldName.EndsWith("_TRI_OBLIGATOIRE") || sd.FieldName == "PARC_MIN_NUM_ORDRE_CADASTRALE")
                    {
                        sdcWithTriObligToFirst.Add(sd);
                    }
                    else
                    {
                        sdcWithOtherTrisToLast.Add(sd);
                    }
                }
            }

            foreach (var sd in sdcWithTriObligToFirst)
            {
                field = sd.FieldName;
                if (field != null && !orderByClause.Contains(" " + field + " "))
                {
                    if (orderByClause.Length == 0)
                    {
                        orderByClause += " ORDER BY ";
                    }
                    else
                    {
                        orderByClause += " , ";
                    }

                    orderByClause += field + " ";
                    if (sd.SortDirection == SortDirection.Descending)
                    {
                        orderByClause += " DESC ";
                    }

                    // PARC_NOM is followed by PARC_IDT_PRINC and PARC_IDT_TYPECULT as tie-breakers
                    // unless they are already present; the same rule is repeated in the other two
                    // passes.
                    if (field == "PARC_NOM")
                    {
                        if (!orderByClause.Contains(" PARC_IDT_PRINC "))
                        {
                            orderByClause += " , PARC_IDT_PRINC ";
                        }

                        if (!orderByClause.Contains(" PARC_IDT_TYPECULT "))
                        {
                            orderByClause += " , PARC_IDT_TYPECULT ";
                        }
                    }
                }
            }

            // The placeholder becomes the islet code column, or the AN code column when the
            // installed licence country is GB. Because this runs before the later passes, their
            // duplicate checks see the real column name. The xPlotIsletColumn entry is dropped
            // from the copy because the islet is already sorted.
            if (orderByClause.Contains("PARC_ILOT_TRI_OBLIGATOIRE"))
            {
                if (ServiceContext.Current.InstalledLicence.Country == "GB")
                {
                    orderByClause = orderByClause.Replace("PARC_ILOT_TRI_OBLIGATOIRE", "PV.Islet.ANCode");
                }
                else
                {
                    orderByClause = orderByClause.Replace("PARC_ILOT_TRI_OBLIGATOIRE", "PV.Islet.Code");
                }

                if (tempSortedColumns != null)
                {
                    tempSortedColumns.RemoveAll(item => item.Name == "xPlotIsletColumn");
                }
            }

            if (tempSortedColumns != null)
            {
                foreach (var sd in tempSortedColumns)
                {
                    field = null;

                    // With no caller, or when the caller's AliasFromColumnName returns null as the
                    // base does, the column is skipped.
                    if (callerIterationBase != null)
                    {
                        field = callerIterationBase.AliasFromColumnName(sd.Name);
                    }

                    if (field != null && !orderByClause.Contains(" " + field + " "))
                    {
                        if (orderByClause.Length == 0)
                        {
                            orderByClause += " ORDER BY ";
                        }
                        else
                        {
                            orderByClause += " , ";
                        }

                        orderByClause += field + " ";

                        if (sd.Direction == Lanlavik.Data.FormatState.SortDirection.DESC)
                        {
                            orderByClause += " DESC ";
                        }

                        if (field == "PARC_NOM")
                        {
                            if (!orderByClause.Contains(" PARC_IDT_PRINC "))
                            {
                                orderByClause += " , PARC_IDT_PRINC ";
                            }

                            if (!orderByClause.Contains(" PARC_IDT_TYPECULT "))
                            {
                                orderByClause += " , PARC_IDT_TYPECULT ";
                            }
                        }
                    }
                }
            }

            foreach (var sd in sdcWithOtherTrisToLast)
            {
                field = sd.FieldName;
                if (field != null && !orderByClause.Contains(" " + field + " "))
                {
                    if (orderByClause.Length == 0)
                    {
                        orderByClause += " ORDER BY ";
                    }
                    else
                    {
                        orderByClause += " , ";
                    }

                    orderByClause += field + " ";
                    if (sd.SortDirection == SortDirection.Descending)
                    {
                        orderByClause += " DESC ";
                    }

                    if (field == "PARC_NOM")
                    {
                        if (!orderByClause.Contains(" PARC_IDT_PRINC "))
                        {
                            orderByClause += " , PARC_IDT_PRINC ";
                        }

                        if (!orderByClause.Contains(" PARC_IDT_TYPECULT "))
                        {
                            orderByClause += " , PARC_IDT_TYPECULT ";
                        }
                    }
                }
            }

            orderByClause += ";";

            return orderByClause;
        }

        /// <summary>
        /// Retour l'alias de la colonne associé à l'identitifant de la colonne (cette fonction est sensée être surchargé pour les itérations dont leur requête contienne ce type de spécificité)
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public virtual string AliasFromColumnName(string columnName)
        {
            return null;
        }

        /// <summary>
        /// Initialiser le cache pour "DataTableFromCache"
        /// </summary>
        /// <param name="iteration"></param>
        public virtual bool InitDataCache(Iteration iteration)
        {
            // The base keeps no cache. NeedOtherIteration reads DataTableFromCache, not this
            // return value.
            return true;
        }

        /// <summary>
        /// Retourne le nom de l'itération fille dans l'arborescence
        /// </summary>
        /// <param name="name"></param>
        /// <param name="iteration"></param>
        public static string GetFirstChildName(string name, Iteration iteration)
        {
            // Walks up from iteration and returns the name of the last iteration visited before
            // the one named name. Example: for root A, child B and grandchild C,
            // GetFirstChildName("A", C) returns "B". It returns null when iteration itself is
            // named name, and the root's name when no iteration on the path matches.
            string result = null;

            while (iteration != null && iteration.Name != name)
            {
                result = iteration.Name;
                iteration = iteration.ParentIteration;
            }

            return result;
        }

        /// <summary>
        /// Retourne l'itération Parent dans l'arborescence
        /// </summary>
        /// <param name="name"></param>
        /// <param name="iteration"></param>
        public static Iteration GetParentIterationInTree(string name, Iteration iteration)
        {
            var result = (Iteration)null;
            if (iteration != null && iteration.ParentIteration.Name == name)
            {
                result = iteration.ParentIteration;
            }

            return result;
        }

        /// <summary>
        /// Retourne l'itération directement dans l'arborescence
        /// </summary>
        /// <param name="name"></param>
        /// <param name="iteration"></param>
        public static Iteration GetIterationInTree(string name, Iteration iteration)
        {
            // Returns iteration itself or its nearest ancestor with that name, or null if none on
            // the path matches.
            while (iteration != null && iteration.Name != name)
            {
                    iteration = iteration.ParentIteration;
            }
            return iteration;
        }

        /// <summary>
        /// Initialiser les éléments en rapport avec l'itération courrante
        /// </summary>
        /// <param name="iteration"></param>
        /// <param name="iterationRequest"></param>
        public static void InitCycle(Iteration iteration, IterationRequestBase iterationRequest)
        {
            Guid? idForDataContext;
            // Runs first so the subclass can set CycleIds and give the progress id before they are
            // used below.
            iterationRequest.InitCycleWithParameters(iteration, out idForDataContext);

            List<Guid> tempCycleIds = new List<Guid>();

            PrintingContextData printingContextData = null;
            // With a non-empty selection in the iteration parameters, only cycle ids that are
            // selected or already in IdsEverLoaded are kept. Others are dropped, and an empty list
            // is stored as it is.
            if (iterationRequest.IterationParameters != null
                && iterationRequest.IterationParameters.SelectedIds != null
                && iterationRequest.IterationParameters.SelectedIds.Count > 0
                && iterationRequest.CycleIds != null)
            {
                if (printingContextData == null)
                {
                    printingContextData = iterationRequest.ReportingRequest.PrintingContextData;
                }

                foreach (Guid id in iterationRequest.CycleIds)
                {
                    if (iterationRequest.IterationParameters.SelectedIds.Contains(id) || printingContextData.IdsEverLoaded.Contains(id))
                    {
                        tempCycleIds.Add(id);
                    }
                }

                iterationRequest.CycleIds = tempCycleIds;
            }

            // When the parent is the data-context iteration, each new id counts one gauge step.
            // The IdsToDelete check stops a repeated id from counting twice, and nothing is
            // counted while IsDataContextBetweenTwoBlocks is set.
            if (iteration.ParentIteration.Name == iterationRequest.DataContextIterationName
                   && idForDataContext.HasValue)
            {
                if (printingContextData == null)
                {
                    printingContextData = iterationRequest.ReportingRequest.PrintingContextData;
                }
                if (!printingContextData.IsDataContextBetweenTwoBlocks)
                {
                    if (!printingContextData.IdsToDelete.Contains(idForDataContext.Value))
                    {
                        printingContextData.CurrentIfmJaugeCount = printingContextData.CurrentIfmJaugeCount + 1;
                    }
                    printingContextData.IdsToDelete.Add(idForDataContext.Value);
                    printingContextData.IdsFromLastParent.Add(idForDataContext.Value);
                    printingContextData.IdsFromLastParent = printingContextData.IdsFromLastParent.Select(item => item).Distinct().ToList();

                    // Distinct makes the count equal the number of different ids since the last
                    // block. Example: with BlocElementToLoadNumber 3 and BlocElementLoadedNumber
                    // 0, the third distinct id moves all three into IdsEverLoaded, clears the list
                    // and marks the gap between blocks.
                    if (printingContextData.IdsFromLastParent.Count == printingContextData.BlocElementToLoadNumber
                        + printingContextData.BlocElementLoadedNumber)
                    {
                        foreach (Guid i in printingContextData.IdsFromLastParent)
                        {
                            printingContextData.IdsEverLoaded.Add(i);
                        }

                        printingContextData.BlocElementLoadedNumber = 0;
                        printingContextData.IdsFromLastParent = new List<Guid>();
                        printingContextData.IsDataContextBetweenTwoBlocks = true;
                    }
                }
            }

            // Entering the data-context iteration itself starts a new block. Its expected size is
            // the number of cycle ids, and the flag is cleared so child ids are counted again.
            if (iteration.Name == iterationRequest.DataContextIterationName
                && iterationRequest.CycleIds != null)
            {
                if (printingContextData == null)
                {
                    printingContextData = iterationRequest.ReportingRequest.PrintingContextData;
                }
                printingContextData.BlocElementToLoadNumber = iterationRequest.CycleIds.Count;
                printingContextData.IsDataContextBetweenTwoBlocks = false;
                printingContextData.RepeatedIterationId = idForDataContext;
            }
        }


        public void NeedOtherIteration(string name, Object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            // The child request is built from name and e.Iteration and receives this request's
            // shared state, so the whole chain uses one parameter dictionary, connection and
            // reporting request.
            ChildIteration = ReportingFactory.GetIterationRequestFromIteration(name, e.Iteration);
            
            IterationParametersBase iterationParameters;
            // TryGetValue leaves iterationParameters null when the child's Name has no entry, and
            // the child then runs without parameters.
            IterationParametersDic.TryGetValue(ChildIteration.Name, out iterationParameters);
            ChildIteration.IterationParameters = iterationParameters;


            ChildIteration.IterationParametersDic = IterationParametersDic;
            ChildIteration.Connect = Connect;
            ChildIteration.ReportingRequest = ReportingRequest;
            ChildIteration.DataContextIterationName = DataContextIterationName;

            // InitCycle must run before InitDataCache, because cache keys such as the supply
            // request's are built from the cycle ids it sets.
            InitCycle(e.Iteration, ChildIteration);

            ChildIteration.InitDataCache(e.Iteration);
            // A cached table is replayed through a new reader. Otherwise the child queries and
            // sets e.DataSource itself, and it may descend again through NeedOtherIteration.
            if (ChildIteration.DataTableFromCache != null)
            {
                e.DataSource = ChildIteration.DataTableFromCache.CreateDataReader();
            }
            else
            {
                ChildIteration.NeedIterationData(sender, e);
            }
        }
  }


    /// <summary>
    /// Analyze never returns normally; every path ends in a throw, so callers leave through the
    /// exception.
    /// </summary>
    public class IterationExceptionHandler
    {
        public bool Analyze(Exception e, IterationRequestBase iteration, BusinessResult businessResult = null)
        {
            var needLogError = true;
            var errorMessage = new StringBuilder();

            // A message that already names the iteration is not given the prefix again.
            if (e.Message.Contains(iteration.Name))
            {
                needLogError = false;
            }


            if (needLogError)
            {

                errorMessage.Append("IterationExceptionHandler : An error occured in " + iteration.Name + " : " + e.Message + Environment.NewLine);
            }

            // Business violations are appended and wrapped in IterationException. Without
            // violations, an exception whose message names the iteration is rethrown unchanged,
            // and any other is wrapped with the prefixed message.
            if (businessResult != null && businessResult.HasViolations())
            {
                foreach (var businessViolation in businessResult.Violations)
                {
                    errorMessage.Append(businessViolation.Message + Environment.NewLine);
                }
            }
            else if(!needLogError)
            {
                throw e;
            }

                throw new Common.Printing.IterationException(errorMessage.ToString(), e);

        }

    }



}
