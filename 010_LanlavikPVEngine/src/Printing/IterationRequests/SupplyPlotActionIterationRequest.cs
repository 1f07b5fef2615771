/*
 * Finds the supplies linked to actions on crop plots so that a report iteration can walk through
 * them. InitCycleWithParameters looks for a farm, crop or farm-calculated-properties iteration
 * among the iteration's ancestors. It then calls InitCycleFromFarmId or InitCycleFromCropId, which
 * run a SQL query and store the distinct SupplyId values in CycleIds. Both methods clear
 * SelectedIds so that the stored cycle is the one used afterwards. NeedIterationData then builds a
 * SupplyPlotActionPrintingFilter from SelectedIds or CycleIds and from IterationParameters, and
 * loads the data source. ActionStatusesToListInt turns the status flags from the parameters into
 * the status ids sent to SQL.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Action;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Classe représentant la requête de base
    /// permettant de sélectionner les approvisionnements
    /// associés aux action parcelle culturale
    /// </summary>
    public class SupplyPlotActionIterationRequest : IterationRequestBase
    {
        #region IIterationRequest Membres

        /// <summary>
        /// Nom de la requête
        /// </summary>
        public override string Name
        {
            // Returns the shared static name, so an instance and the type report the same key.
            get { return SupplyPlotActionIterationRequest.StaticName; }
        }

        /// <summary>
        /// Nom de la requête
        /// </summary>
        public static string StaticName
        {
            // NeedIterationData compares this string with e.Iteration.Name, so the report
            // iteration must carry exactly this name for this request to serve it.
            get { return "Appros_parcelle_culturale"; }
        }

        /// <summary>
        /// Récupération du DataProvider pour l'itération
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the iteration bearing this request's name is loaded here. Any other iteration
            // is handed to NeedOtherIteration together with this request's name.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    SupplyPlotActionPrintingFilter filter;
                    // The loader receives sqlMessages to collect its messages; nothing in this
                    // method reads them afterwards.
                    BusinessResult sqlMessages = new BusinessResult();

                    List<Guid> supplyIds = new List<Guid>();
                    // sortedColumns is passed to GetOrderBy as null; the ordering comes from the
                    // iteration's SortDescriptions.
                    List<SortedColumn> sortedColumns = null;
                    PeriodKind periodKindId;
                    List<int> actionStatusIds;
                    DateTime? startingDate = null;
                    DateTime? endingDate = null;

                    // The names of every field the iteration declares are passed on as UsedFields
                    // in the filter.
                    List<string> usedFields = new List<string>();
                    foreach (Field field in e.Iteration.Fields)
                        usedFields.Add(field.Name);

                    // Explicitly selected ids win over the cycle ids. The InitCycleFrom methods
                    // set SelectedIds to null, so after they run CycleIds is used. When both lists
                    // are null or empty, an empty list is sent.
                    if (this.SelectedIds != null
                        && this.SelectedIds.Count > 0)
                    {
                        supplyIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null
                        && this.CycleIds.Count > 0)
                    {
                        supplyIds = this.CycleIds;
                    }

                    // These as-casts expect IterationParameters to be a
                    // SupplyPlotActionIterationParameters. If it is null or of another type, the
                    // member access throws, and the catch below passes the exception to
                    // IterationExceptionHandler.
                    periodKindId = (PeriodKind)(this.IterationParameters as SupplyPlotActionIterationParameters).PeriodKindId;
                    // For example, a None status becomes the list COMPLETED, ONGOING; see
                    // ActionStatusesToListInt.
                    actionStatusIds = SupplyPlotActionIterationRequest.ActionStatusesToListInt((this.IterationParameters as SupplyPlotActionIterationParameters).ActionStatus);

                    // Start and end dates are only read in Period mode. For every other period
                    // kind they stay null in the filter.
                    if (periodKindId == PeriodKind.Period)
                    {
                        startingDate = (this.IterationParameters as SupplyPlotActionIterationParameters).StartingDate;
                        endingDate = (this.IterationParameters as SupplyPlotActionIterationParameters).EndingDate;
                    }

                    filter = new SupplyPlotActionPrintingFilter()
                             {
                                 HarvestId = (this.IterationParameters as SupplyPlotActionIterationParameters).HarvestYearId,
                                 SupplyIds = supplyIds,
                                 SelectedPlotIds = (this.IterationParameters as SupplyPlotActionIterationParameters).SelectedPlotIds,
                                 PeriodKindId = periodKindId,
                                 ActionStatuses = actionStatusIds,
                                 StartingDate = startingDate,
                                 EndingDate = endingDate,
                                 SelectedFarmNumber = (this.IterationParameters as SupplyPlotActionIterationParameters).SelectedFarmNumber,
                                 IsGroupedByFarm = (this.IterationParameters as SupplyPlotActionIterationParameters).IsGroupedByFarm,
                                 UsedFields = usedFields
                             };

                    // The data source is assigned only when the load succeeds. If any step above
                    // throws, e.DataSource is left as it was.
                    e.DataSource = SupplyPlotActionDalService.Load(filter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, sqlMessages);
                }
                catch (Exception ex)
                {
                    // Failures are handed to the handler together with this request, and the
                    // method still returns true.
                    IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(ex, this);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }
            // The result is true in every case: matched, delegated or failed.
            return true;
        }

        /// <summary>
        /// Treats ActionStatuses as bit flags and returns the matching status ids. None is the "all
        /// actions" case and gives COMPLETED then ONGOING. Any other value adds PLANNED, COMPLETED
        /// and ONGOING, in that order, for each of them whose bits are all set. For example,
        /// PLANNED|ONGOING gives [PLANNED, ONGOING]. A value that is not None but contains none of
        /// the three flags gives an empty list.
        /// </summary>
        private static List<int> ActionStatusesToListInt(ActionStatuses actionStatuses)
        {
            List<int> actionStatusIds = new List<int>();

            // Cas de toutes les actions
            if (actionStatuses == ActionStatuses.None)
            {
                actionStatusIds.Add((int)ActionStatuses.COMPLETED);
                actionStatusIds.Add((int)ActionStatuses.ONGOING);
            }
            else
            {
                // Cas ou il faut inclure les actions planifiées
                if (((int)actionStatuses & (int)ActionStatuses.PLANNED) == (int)ActionStatuses.PLANNED)
                {
                    // The test (value & flag) == flag holds only when every bit of the flag is
                    // present in the value.
                    actionStatusIds.Add((int)ActionStatuses.PLANNED);
                }
                if (((int)actionStatuses & (int)ActionStatuses.COMPLETED) == (int)ActionStatuses.COMPLETED)
                {
                    actionStatusIds.Add((int)ActionStatuses.COMPLETED);
                }
                if (((int)actionStatuses & (int)ActionStatuses.ONGOING) == (int)ActionStatuses.ONGOING)
                {
                    actionStatusIds.Add((int)ActionStatuses.ONGOING);
                }

            }

            // The ids are the integer enum values, which the SQL queries compare with
            // PV.Action.ActionStatusId.
            return actionStatusIds;
        }
        #endregion

        #region methods

        /// <summary>
        /// Méthode permettant d'initialiser le cycle
        /// des actions à partir des paramètres sélectionnés
        /// dans l'interface
        /// </summary>
        /// <param name="iteration">Iteration en cours de traitement</param>
        /// <param name="idForDataContext">Id pour récupérer le contexte data</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // When no suitable ancestor is found, idForDataContext stays null and the cycle is not
            // touched.
            idForDataContext = null;
            // The branches are tried in order: farm parent, then crop parent, then a
            // farm-calculated-properties parent. Each branch returns as soon as it has initialised
            // the cycle.
            Iteration searchIteration;

            // Calcul du cycle à partir des données récupérées pour l'itération
            // parent de type exploitation agricole //
            searchIteration = IterationRequestBase.GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (searchIteration != null)
            {
                // The unboxing cast requires EXPLOIT_IDT to hold a Guid; a null or DBNull value
                // throws here.
                idForDataContext = (Guid)searchIteration.CurrentDataRecord["EXPLOIT_IDT"];
                this.InitCycleFromFarmId(idForDataContext);
                // The farm id also becomes the data-context id, so the caller receives the same
                // value that was used to build the cycle.
                return;
            }

            // Calcul du cycle à partir des données récupérées pour l'itération
            // parent de type culture //
            Iteration cropIteration = IterationRequestBase.GetParentIterationInTree(CropIterationRequest.StaticName, iteration);
            if (cropIteration != null)
            {
                // Under a crop, the data context is the crop id taken from the IDT column of the
                // crop record.
                idForDataContext = (Guid)cropIteration.CurrentDataRecord["IDT"];

                // The farm is looked up with GetIterationInTree, not only among ancestors, because
                // the crop iteration is the one that was found as a parent.
                searchIteration = IterationRequestBase.GetIterationInTree(FarmIterationRequest.StaticName, iteration);
                Guid? farmId = null;
                if (searchIteration != null)
                {
                    // Casting to Guid? accepts a null value, in which case farmId stays null and
                    // the crop query drops its farm condition.
                    farmId = (Guid?)searchIteration.CurrentDataRecord["EXPLOIT_IDT"];
                }

                this.InitCycleFromCropId(idForDataContext, farmId);
                return;
            }

            // Under a farm-calculated-properties iteration, the farm id is read from the farm
            // iteration found in the tree, as in the first branch.
            if (IterationRequestBase.GetParentIterationInTree(FarmCalculatedPropertiesIterationRequest.StaticName, iteration) != null)
            {
                searchIteration = IterationRequestBase.GetIterationInTree(FarmIterationRequest.StaticName, iteration);
                if (searchIteration != null)
                {
                    idForDataContext = (Guid)searchIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    this.InitCycleFromFarmId(idForDataContext);
                    return;
                }
            }
        }

        /// <summary>
        /// Méthode permettant d'initialiser le cycle
        /// pour le calcul du Liste des actions parcelle culturale à partir d'une exploitation agricole
        /// </summary>
        /// <param name="farmId">Identifiant techinque de l'exploitation agricole</param>
        /// <returns>Nombre de ligne dans le cycle</returns>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // Without parameters, selectedPlotIds stays null and the query then covers every plot.
            List<Guid> selectedPlotIds = null;
            // On vide le cycle sinon c'est les ids du cycle qui servent dans la requete
            this.SelectedIds = null;

            // Liste des identifiants techniques des actions retournées par la requête
            List<Guid> supplyIds = new List<Guid>();

            // The values below are the defaults used when IterationParameters is null: Campaign
            // period, no dates and empty harvest year ids.
            SqlCommand command;
            // Paramètres de la requête
            ActionStatuses actionStatuses;
            List<int> actionStatusIds = new List<int>();
            // With Campaign, no period condition is added, so actions of any date match.
            PeriodKind periodKindId = PeriodKind.Campaign;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            Guid harvestYearId = Guid.Empty;
            Int32 harvestYearValue = 0;
            Guid nextHarvestYearId = Guid.Empty;

            // Initialisation des paramètres du cycle //
            if (((SupplyPlotActionIterationParameters)this.IterationParameters) != null)
            {
                selectedPlotIds = (this.IterationParameters as SupplyPlotActionIterationParameters).SelectedPlotIds;
                harvestYearId = (this.IterationParameters as SupplyPlotActionIterationParameters).HarvestYearId;
                harvestYearValue = (this.IterationParameters as SupplyPlotActionIterationParameters).HarvestYearValue;
                nextHarvestYearId = (this.IterationParameters as SupplyPlotActionIterationParameters).NextHarvestYearId;
                periodKindId = (PeriodKind)(this.IterationParameters as SupplyPlotActionIterationParameters).PeriodKindId;

                actionStatuses = (this.IterationParameters as SupplyPlotActionIterationParameters).ActionStatus;
                // The user's status flags are converted as in NeedIterationData. In the default
                // branch the list is COMPLETED, ONGOING.
                actionStatusIds = SupplyPlotActionIterationRequest.ActionStatusesToListInt(actionStatuses);

                // Dates are read only in Period mode; in other modes they stay null.
                if (periodKindId == PeriodKind.Period)
                {
                    startingDate = (this.IterationParameters as SupplyPlotActionIterationParameters).StartingDate;
                    endingDate = (this.IterationParameters as SupplyPlotActionIterationParameters).EndingDate;
                }
            }
            else
            {
                // si l'on a pas choisi d'action on prend par default toutes les  actions (celle ci et les complétées)
                actionStatusIds.Add((int)ActionStatuses.COMPLETED);
                actionStatusIds.Add((int)ActionStatuses.ONGOING);
            }

            // The query runs on the connection the request exposes through Connect.
            Connect dbConnection = this.Connect;
            try
            {
                // The base query gets each distinct SupplyId of an action through its
                // ActionSupport and Plot. Because later conditions test PV.Plot columns, actions
                // with no matching plot drop out whenever those conditions are added.
                string commandText
                    = "SELECT DISTINCT \r\n" +
                                     "PV.ActionSupply.SupplyId\r\n" +
                             "FROM         \r\n" +
                                     "PV.ActionSupply\r\n" +
                                     "INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupply.ActionId AND PV.Action.DomainId = PV.ActionSupply.DomainId)\r\n" +
                                     "INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)\r\n" +
                                     "LEFT OUTER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) ";
                // The harvest-year mode applies only in Period mode, with both dates null and a
                // harvest year id set. The same test is repeated for the join, the WHERE
                // condition, the YEAR filter and the parameters, and all of them must stay in
                // step. A parameter named in the text but not added makes SQL Server reject the
                // command.
                if (periodKindId == PeriodKind.Period && startingDate == null && endingDate == null && !GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    commandText += " INNER JOIN PV.HarvestYear ON (PV.HarvestYear.Id = PV.Action.HarvestYearId AND PV.HarvestYear.DomainId = PV.Action.DomainId) ";
                }

                // @ActionStatusIds is always referenced, so it is always added below.
                commandText += "\r\n" +
                                     "WHERE\r\n" +
                                     "PV.ActionSupply.DomainId = @DomainId\r\n" +
                                     "AND\r\n" +
                                     "PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";

                // In harvest-year mode, actions must belong to the selected harvest year.
                if (periodKindId == PeriodKind.Period && startingDate == null && endingDate == null && !GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    commandText += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                }

                // Plot filtering only happens when at least one plot is selected; the parameter is
                // added under the same test.
                if (selectedPlotIds != null && selectedPlotIds.Count > 0)
                {
                    commandText += "  AND PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds) ";
                }

                // A null or empty farm id means no farm condition. @FarmId is still added as a
                // parameter in every case.
                if (farmId != null
                    && farmId != Guid.Empty)
                {
                    commandText += " AND PV.Plot.FarmId = @FarmId ";
                }

                // In Period mode there are two ways to filter. In harvest-year mode, kept actions
                // also start in the calendar year given by HarvestYearValue. Otherwise the action
                // must lie inside the date range: it starts on or after StartingDate and ends on
                // or before EndingDate.
                if (periodKindId == PeriodKind.Period)
                {
                    if (startingDate == null && endingDate == null && !GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        commandText += " AND YEAR(PV.Action.StartingDate) = @HarvestYearValue ";
                    }
                    else
                    {
                        commandText
                        += " AND PV.Action.StartingDate >= @StartingDate\r\n" +
                           "AND PV.Action.EndingDate <= @EndingDate ";
                    }
                }

                // In harvest-year mode with a next harvest year set, a second SELECT adds supplies
                // of actions that belong to the next harvest year but start in the calendar year
                // HarvestYearValue. This part uses neither the plot selection nor the current
                // harvest year id. UNION removes duplicate supply ids across both parts.
                if (periodKindId == PeriodKind.Period && startingDate == null && endingDate == null && !GuidHelper.IsNullOrEmpty(nextHarvestYearId))
                {
                    commandText
                    += " UNION\r\n" +
                        " SELECT\r\n" +
                           "DISTINCT\r\n" +
                             "PV.ActionSupply.SupplyId\r\n" +
                        " FROM\r\n" +
                             "PV.ActionSupply\r\n" +
                             "INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupply.ActionId AND PV.Action.DomainId = PV.ActionSupply.DomainId)\r\n" +
                             "INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)\r\n" +
                             "LEFT OUTER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)\r\n" +
                             "INNER JOIN PV.HarvestYear ON (PV.HarvestYear.Id = PV.Action.HarvestYearId AND PV.HarvestYear.DomainId = PV.Action.DomainId)\r\n" +
                        " WHERE\r\n" +
                             "PV.ActionSupply.DomainId = @DomainId\r\n" +
                             "AND\r\n" +
                             "PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)\r\n" +
                             "AND\r\n" +
                             "PV.Action.HarvestYearId = @NextHarvestYearId\r\n" +
                             "AND\r\n" +
                             "PV.Plot.FarmId = @FarmId\r\n" +
                             "AND\r\n" +
                             "YEAR(PV.Action.StartingDate) = @HarvestYearValue ";
                }

                // The text is complete here, so the command is created only after every optional
                // clause has been appended.
                command = (SqlCommand)dbConnection.CreateSqlCommand(commandText);

                // Parameters are cleared first, so the command holds only those added below.
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", actionStatusIds));
                // @FarmId is added even when farmId is null.
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                if (selectedPlotIds != null && selectedPlotIds.Count > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", selectedPlotIds));
                }

                if (periodKindId == PeriodKind.Period && startingDate == null && endingDate == null && !GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestYearValue", harvestYearValue));
                }

                // @NextHarvestYearId is added whenever that id is set, even when the UNION part
                // was not appended.
                if (!GuidHelper.IsNullOrEmpty(nextHarvestYearId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@NextHarvestYearId", nextHarvestYearId));
                }

                // Both date parameters are added in Period mode, including harvest-year mode,
                // where the text does not use them.
                if (periodKindId == PeriodKind.Period)
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }

                // Each row adds one SupplyId; duplicates are already removed by DISTINCT and
                // UNION.
                using (SqlDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        supplyIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "SupplyId"));
                    }
                    dr.Close();
                }
            }
            catch (Exception info)
            {
                // Errors are passed to IterationExceptionHandler and execution continues. Ids read
                // before a failure are kept and count toward the result.
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(info, this);
            }

            // Initialisation du cycle du traitement de l'itération
            if (supplyIds.Count > 0)
            {
                // CycleIds is replaced only when at least one supply was found. A query that
                // returns nothing leaves any earlier cycle in place.
                this.CycleIds = supplyIds;
            }

            // The return value is the number of supplies found. When it is positive, it is also
            // the size of the new cycle.
            return supplyIds.Count;
        }

        /// <summary>
        /// Méthode permettant d'initialiser le cycle
        /// pour le calcul du Liste des actions parcelle culturale à partir d'une culture
        /// </summary>
        /// <param name="cropId">Identifiant techinque de la culture</param>
        /// <param name="farmId">Identifiant techinque de l'exploitation agricole</param>
        /// <returns>Nombre de ligne dans le cycle</returns>
        public int InitCycleFromCropId(Guid? cropId, Guid? farmId)
        {
            // Parameters come from InitializeParameters; unlike the farm query, this query uses no
            // harvest year filter.
            List<Guid> selectedPlotIds = null;
            // On vide le cycle sinon c'est les ids du cycle qui servent dans la requete
            this.SelectedIds = null;

            // Liste des identifiants techniques des actions retournées par la requête
            List<Guid> supplyIds = new List<Guid>();

            SqlCommand command;

            // Paramètres de la requête
            ActionStatuses actionStatuses;
            // InitializeParameters assigns every out value, including defaults when
            // IterationParameters is null.
            List<int> actionStatusIds;
            PeriodKind periodKindId = PeriodKind.Campaign;
            DateTime? startingDate = null;
            DateTime? endingDate = null;

            // Initialisation des paramètres du cycle
            this.InitializeParameters(out selectedPlotIds, out periodKindId, out actionStatuses, out actionStatusIds, out startingDate, out endingDate);

            Connect dbConnection = this.Connect;
            try
            {
                // Here the plot selection is part of the base text and @SelectedPlotIds is always
                // added. Only actions on the selected plots can match, and an empty plot table
                // yields no rows.
                string commandText
                    = "SELECT DISTINCT \r\n" +
                                    "PV.ActionSupply.SupplyId\r\n" +
                            "FROM         \r\n" +
                                    "PV.ActionSupply\r\n" +
                                    "INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupply.ActionId AND PV.Action.DomainId = PV.ActionSupply.DomainId)\r\n" +
                                    "INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)\r\n" +
                                    "LEFT OUTER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)\r\n" +
                            "WHERE\r\n" +
                                    "PV.ActionSupply.DomainId = @DomainId\r\n" +
                                    "AND\r\n" +
                                    "PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)\r\n" +
                                    "AND\r\n" +
                                    "PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds) ";

                // Si l'id de la culture est renseigné on ajoute la condition dans la requête
                if (cropId != null
                    && cropId != Guid.Empty)
                {
                    // A crop id restricts the query to plots of that crop.
                    commandText += " AND PV.Plot.CropId = @CropId ";
                }
                // Sinon on verifie qu'il est null
                else
                {
                    // A null or empty crop id selects plots that have no crop, not every plot.
                    commandText += " AND PV.Plot.CropId IS NULL ";
                }

                // Si l'exploitation est renseignée on ajoute de la condition sur la requête
                if (farmId != null
                    && farmId != Guid.Empty)
                {
                    // The farm condition and its parameter are added under the same test, so an
                    // empty farm id leaves both out.
                    commandText += " AND PV.Plot.FarmId = @FarmId ";
                }

                // Si l'on doit calculer la plage de date de la campagne alors on ajoute la condition
                if (periodKindId == PeriodKind.Period)
                {
                    // Period mode keeps actions that lie entirely inside the date range; this
                    // query has no harvest-year variant.
                    commandText
                    += " AND PV.Action.StartingDate >= @StartingDate\r\n" +
                       "AND PV.Action.EndingDate <= @EndingDate ";
                }

                command = (SqlCommand)dbConnection.CreateSqlCommand(commandText);
                command.Parameters.Clear();

                // Ajout des paramètres de la commande SQL
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", actionStatusIds));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", selectedPlotIds));

                // Si l'id de la culture est renseigné on ajoute le paramètre
                if (cropId != null
                    && cropId != Guid.Empty)
                {
                    // @CropId is only added when the text references it. In the IS NULL case, no
                    // crop parameter is needed.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", cropId));
                }

                // Si l'id de l'exploitation est renseignée on ajoute le paramètre
                if (farmId != null
                    && farmId != Guid.Empty)
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                }

                // Si l'on doit calculer la plage de date de la campagne alors on ajoute les paramètres
                if (periodKindId == PeriodKind.Period)
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }

                // Each distinct SupplyId read is appended to the list that becomes the cycle.
                using (SqlDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        supplyIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "SupplyId"));
                    }
                }
            }
            catch (Exception info)
            {
                // As in the farm query, a failure is handed to the handler and the count of ids
                // read so far is returned.
                IterationExceptionHandler iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(info, this);
            }

            // Initialisation du cycle du traitement de l'itération
            if (supplyIds.Count > 0)
            {
                // An empty result does not overwrite the previous CycleIds.
                this.CycleIds = supplyIds;
            }

            // Returns how many supplies matched for this crop and farm.
            return supplyIds.Count;
        }

        /// <summary>
        /// Méthode permettant de récupérer les paramètres de la requête
        /// Initialisation des paramètres par défaut
        /// selectedPlotIds : null
        /// actionStatuses : ActionStatuses.None en Action.COMPLETED et Action.ONGOING
        /// PeriodKind : PeriodKind.Campaign
        /// StartingDate : null
        /// EndingDate : null
        /// </summary>
        public void InitializeParameters(out List<Guid> selectedPlotIds, out PeriodKind periodKindId, out ActionStatuses actionStatuses, out List<int> actionStatusIds, out DateTime? startingDate, out DateTime? endingDate)
        {
            // Every out value is set to a default first, so callers get consistent values even
            // when IterationParameters is null.
            selectedPlotIds = null;
            actionStatuses = ActionStatuses.None;
            actionStatusIds = new List<int>();
            periodKindId = PeriodKind.Campaign;
            startingDate = null;
            endingDate = null;

            // si l'on a pas choisi d'action on prend par default toutes les  actions (celle ci et les complétées)
            actionStatusIds.Add((int)ActionStatuses.COMPLETED);
            // The default status list (COMPLETED, ONGOING) is kept only when there are no
            // parameters; otherwise it is rebuilt from the selected flags.
            actionStatusIds.Add((int)ActionStatuses.ONGOING);

            // Initialisation des paramètres du cycle
            if (((SupplyPlotActionIterationParameters)this.IterationParameters) != null)
            {
                // The direct cast throws InvalidCastException for parameters of another type,
                // before any out value is overwritten.
                selectedPlotIds = (this.IterationParameters as SupplyPlotActionIterationParameters).SelectedPlotIds;
                periodKindId = (PeriodKind)(this.IterationParameters as SupplyPlotActionIterationParameters).PeriodKindId;
                actionStatuses = (this.IterationParameters as SupplyPlotActionIterationParameters).ActionStatus;

                // With no status, the completed and ongoing actions are kept, as above.
                actionStatusIds = ActionStatusesToListInt(actionStatuses);

                // Condition des paramètres de la plage
                if (periodKindId == PeriodKind.Period)
                {
                    // Dates are read only in Period mode; for Campaign they stay null and callers
                    // add no date condition.
                    startingDate = (this.IterationParameters as SupplyPlotActionIterationParameters).StartingDate;
                    endingDate = (this.IterationParameters as SupplyPlotActionIterationParameters).EndingDate;
                }
            }
        }
        #endregion
    }
}
