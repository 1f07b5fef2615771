/*
 * Holds four print iteration requests: domain calculated fields, effluent-stock calculated fields,
 * effluent stocks and the crop equipment report. Each one answers to a fixed Name.
 * InitCycleWithParameters finds a parent iteration in the report tree, reads its current record to
 * return the data-context id, and seeds CycleIds through an InitCycleFrom… method.
 * NeedIterationData then builds a filter from SelectedIds or CycleIds and from the typed iteration
 * parameters, and places the loaded rows in e.DataSource; requests for other names are passed on
 * through NeedOtherIteration. The effluent-stock calculated fields depend on the current record of
 * an enclosing Effluent_stock iteration, and the equipment report depends on a FarmGroupEquipment
 * ancestor.
 */
using System;
using System.Collections.Generic;
using System.Transactions;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.DataAccess;
using PV.Engine.Entities.Printing.DalFilters;
using PV.Engine.Entities.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    #region DomainCalculatedProperties

    /// <summary>
    /// Résultat avec arbres dynamiques pour l'acces aux items
    /// </summary>
    public class DomainCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        #region Player
        public override string Name
        { 
            get 
            {
                return StaticName;
            }
        }

        public static string StaticName
        { 
            get
            {
                return "Domaine_champs_calcules";
            }
        }

        /// <summary>
        /// Rebuilt from the requesting iteration's field names on each data request and forwarded
        /// to the filter.
        /// </summary>
        public List<String> UsedFields { get; set; }
        #endregion

        #region Event handling

        public override bool NeedIterationData(Object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    // A new list is made on every call, so fields from an earlier iteration never
                    // carry over.
                    UsedFields = new List<String>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }

                    // The cast needs DomainCalculatedPropertiesIterationParameters; a null or
                    // differently typed IterationParameters throws inside the try and goes to the
                    // exception handler.
                    Guid? harvestYearId = ((DomainCalculatedPropertiesIterationParameters)IterationParameters).HarvestYearId ;



                    DomainCalculatedPropertiesPrintingFilter filter = new DomainCalculatedPropertiesPrintingFilter
                    {
                        UsedFields = UsedFields,  
                        HarvestYearId = harvestYearId
                    };

                    BusinessResult returnResult = new BusinessResult();

                    DataAccessDalService dataAccessDal = new DataAccessDalService();

                    // Unlike the static loaders used elsewhere, this loader is an instance method
                    // and is given this request's Connect explicitly.
                    e.DataSource = dataAccessDal.LoadDomainCalculatedProperties(filter, this.Connect, returnResult);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        #endregion
            
        #region Méthodes

        /// <summary>
        /// Only acts when a harvest-year ancestor exists, and its IDT value becomes the
        /// data-context id.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration iterationHarvestYear = GetParentIterationInTree(HarvestYearIterationRequest.StaticName, iteration);

            if (iterationHarvestYear != null)
            {
                // On récupère l'annee de recolte
                // Dans le DC, on ne récupérera que les plots de l'année de réetolse
                idForDataContext = (Guid)iterationHarvestYear.CurrentDataRecord["IDT"];
                InitCycleFromHarvestYearId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Reads the domain id of the given harvest year and returns the number of rows found.
        /// SelectedIds is cleared, but CycleIds is not set by this method.
        /// </summary>
        public Int32 InitCycleFromHarvestYearId(Guid harvestYearId)
        {
            this.SelectedIds = null;
            List<Int32> ids = new List<int>();

            Connect connect = this.Connect;

            try
            {
                string query = @"SELECT
                                            PV.HarvestYear.DomainId     'IDT_DOMAINE'
                                       FROM
                                            PV.HarvestYear
                                       WHERE
                                            PV.HarvestYear.Id = @HarvestYearId ";


                SqlCommand sqlCommand = connect.CreateSqlCommand(query);
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The harvest-year id is wrapped as a nullable Guid parameter even though the
                // argument here is never null.
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                using (SqlDataReader reader = sqlCommand.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // IDT_DOMAINE is read as an integer, matching the List<int> collected
                        // above.
                        ids.Add(SqlQueryService.GetIntFromDataReader(reader, "IDT_DOMAINE"));
                    }
                    reader.Close();
                }

            }
            catch (Exception ex)
            {
                // After a handled failure the count covers only the rows read before the error.
                new IterationExceptionHandler().Analyze(ex, this);
            }

            return ids.Count;
        }

        #endregion
    }

    #endregion

    #region EffluentStockCalculatedProperties

    // Résultat avec arbres dynamiques pour l'acces aux items
    public class EffluentStockCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        public static string StaticName
        {
            get
            {
                return "Effluent_stock_champs_calcules";
            }
        }

        /// <summary>
        /// Filled from the requesting iteration's field names before each load, in the same way as
        /// the domain version.
        /// </summary>
        public List<String> UsedFields { get; set; }

        private Guid? _farmId;
        /// <summary>
        /// Set by InitCycleFromSupplyId from the parent stock record and passed to the filter; it
        /// may be null.
        /// </summary>
        public Guid? FarmId
        {
            get { return _farmId; }
            set { _farmId = value; }
        }

        #region Event handling

        public override bool NeedIterationData(Object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    UsedFields = new List<String>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }


                    // Same parameter cast as above: a wrong or null parameter object throws inside
                    // the try.
                    Guid? harvestYearId = ((EffluentStockCalculatedPropertiesIterationParameters)IterationParameters).HarvestYearId;



                    // CycleIds[0] requires InitCycleFromSupplyId to have run; a null or empty
                    // CycleIds throws here and goes to the handler.
                    EffluentStockCalculatedPropertiesPrintingFilter filter = new EffluentStockCalculatedPropertiesPrintingFilter
                    {
                        UsedFields = UsedFields,
                        SupplyId = CycleIds[0],
                        FarmId = FarmId,
                        HarvestYearId = harvestYearId
                    };


                    BusinessResult returnResult = new BusinessResult();

                    DataAccessDalService dataAccessDal = new DataAccessDalService();

                    e.DataSource = dataAccessDal.LoadEffluentStockCalculatedProperties(filter, this.Connect, returnResult);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        #endregion


        #region Méthodes

        /// <summary>
        /// All three values come from the current record of the enclosing Effluent_stock iteration.
        /// STOCK_EFFLUENT_ID becomes the data-context id and EFFLUENT_ID the supply id. EXPLOIT_ID
        /// is read with an 'as' cast, so a null or non-Guid value yields a null farm instead of
        /// throwing.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Guid? supplyId = null;
            Guid? farmId = null;

            // on recherche l'itération parente de type EffluentStockIterationRequest
            Iteration iterationEffluentStock = GetParentIterationInTree(EffluentStockIterationRequest.StaticName, iteration);

            if (iterationEffluentStock != null)
            {
                // Champs libres pour les stocks d'effluents : on passe l'id de l'élement identique dans le DataContext
                idForDataContext = (Guid)iterationEffluentStock.CurrentDataRecord["STOCK_EFFLUENT_ID"];

                // On récupère l'id de l'effluent
                supplyId = (Guid)iterationEffluentStock.CurrentDataRecord["EFFLUENT_ID"];

                //recup de l'exploitation
                farmId = iterationEffluentStock.CurrentDataRecord["EXPLOIT_ID"] as Guid?;


                // supplyId always has a value at this point, because the unboxing cast above would
                // have thrown otherwise.
                this.InitCycleFromSupplyId(supplyId.Value, farmId);
            }
        }

        /// <summary>
        /// The cycle is always exactly one supply id, so this returns 1. Any previous CycleIds and
        /// SelectedIds are discarded.
        /// </summary>
        public Int32 InitCycleFromSupplyId(Guid supplyId, Guid? farmId)
        {
            this.FarmId = farmId;
            this.SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            ids.Add(supplyId);
            this.CycleIds = ids;
            return ids.Count;
        }

        #endregion
    }
    #endregion

    #region EffluentStock

    public class EffluentStockIterationRequest:IterationRequestBase
    {
        #region Player
        public override string Name
        { 
            get 
            {
                return StaticName;
            }
        }

        public static string StaticName
        { 
            get
            {
                return "Effluent_stock";
            }
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Loads the effluent stocks for the selected or cycle ids, ordered by the iteration's sort
        /// descriptions combined with any sorted columns from the parameters.
        /// </summary>
        public override bool NeedIterationData(Object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    global::PV.Engine.Entities.Printing.DalFilters.EffluentStockPrintingFilter filter;
                    BusinessResult returnResult = new BusinessResult();

                    List<SortedColumn> sortedColumns = null;

                    List<Guid> effluentStockIds = new List<Guid>();

                    // sortedColumns stays null when there are no parameters; otherwise the cast
                    // requires EffluentStockIterationParameters.
                    if (this.IterationParameters != null)
                    {
                        sortedColumns = ((global::PV.Engine.Entities.Printing.IterationParameters.EffluentStockIterationParameters)this.IterationParameters).SortedColumns;
                    }
                    // SelectedIds takes precedence over CycleIds; with neither filled, the filter
                    // gets an empty list.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        effluentStockIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        effluentStockIds = this.CycleIds;
                    }
                    filter = new global::PV.Engine.Entities.Printing.DalFilters.EffluentStockPrintingFilter();
                    filter.EffluentStockIds = effluentStockIds;

                    DataAccessDalService dataAccessDal = new DataAccessDalService();

                    e.DataSource = dataAccessDal.LoadEffluentStock(
                            filter,
                            GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this),
                            null,
                            returnResult);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }
        #endregion

        #region Méthodes

        /// <summary>
        /// Looks for the farm in two ways. The first is a direct Farm ancestor. Failing that, if a
        /// FarmCalculatedProperties ancestor exists, a Farm iteration is looked up anywhere in the
        /// tree. With neither, idForDataContext stays null and the cycle is left unchanged.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // on recherche l'itération parente de type FarmIterationRequest
            Iteration iterationFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (iterationFarm != null)
            {
                // On récupère l'exploitation
                idForDataContext = (Guid)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"];

                // The null-conditional operator passes a null harvest year when
                // IterationParameters is null.
                this.InitCycleFromFarmId(idForDataContext, ((global::PV.Engine.Entities.Printing.IterationParameters.EffluentStockIterationParameters)IterationParameters)?.HarvestYearId);
            }
            else if (GetParentIterationInTree(FarmCalculatedPropertiesIterationRequest.StaticName, iteration) != null)
            {
                // on recherche l'itération de type FarmIterationRequest
                iterationFarm = GetIterationInTree(FarmIterationRequest.StaticName, iteration);

                if (iterationFarm != null)
                {
                    // On récupère l'exploitation
                    idForDataContext = (Guid)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"];

                    this.InitCycleFromFarmId(idForDataContext, ((global::PV.Engine.Entities.Printing.IterationParameters.EffluentStockIterationParameters)IterationParameters)?.HarvestYearId);
                }
            }
        }

        /// <summary>
        /// Returns the number of stocks found for the farm, harvest year and current domain.
        /// CycleIds is replaced only when that number is above zero.
        /// </summary>
        public Int32 InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId)
        {
            this.SelectedIds = null;
            List<Guid> effluentStockIds = new List<Guid>();
            Connect connect = this.Connect;

            try
            {
                // A null @FarmId or @HarvestYearId compares as unknown with '=' under the default
                // ANSI_NULLS setting, so no rows come back and the count is 0.
                string query = @"SELECT
                                        PV.EffluentStock.Id AS EffluentStockId
                                    FROM
                                        PV.EffluentStock
                                    WHERE
                                        PV.EffluentStock.FarmId = @FarmId
                                        AND
                                        PV.EffluentStock.HarvestYearId = @HarvestYearId
                                        AND
                                        PV.EffluentStock.DomainId = @DomainId ; ";

                SqlCommand sqlCommand = connect.CreateSqlCommand(query);
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                using (SqlDataReader reader = sqlCommand.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        effluentStockIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "EffluentStockId"));
                    }
                    // The explicit Close comes just before the using block disposes the reader, so
                    // it changes nothing.
                    reader.Close();
                }

            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this);
            }

            if (effluentStockIds.Count > 0)
            {
                this.CycleIds = effluentStockIds;
            }

            return effluentStockIds.Count;
        }

        /// <summary>
        /// Alias de colonne utilisé pour le tri des colonnes d'impression
        /// </summary>
        public override string AliasFromColumnName(string columnName)
        {
            // Maps a print column name to the data column alias used for sorting, for example
            // "xInputContent" gives "TENEUR_N". Calculated columns and unknown names both yield
            // null.
            if (columnName == "xInputFertilizer")
            {
                return "NOM_EFFLUENT";
            }
            if (columnName == "xInputFarm")
            {
                return "EXPLOIT_NOM";
            }
            if (columnName == "xInputN")
            {
                return null; // Colonne calculée
            }
            if (columnName == "xInputTreatment")
            {
                return "N_ELIM_PAR_TRAIT";
            }
            if (columnName == "xInputContent")
            {
                return "TENEUR_N";
            }
            if (columnName == "xInputCalculatedProduction")
            {
                return null; // Colonne calculée
            }
            if (columnName == "xInputEstimatedProduction")
            {
                return "PRODUCTION_ESTIMEE";
            }
            if (columnName == "xInputPreviousHarvestYearStock")
            {
                return "REPORT_N_MOINS_UN";
            }
            if (columnName == "xInputEndingStock")
            {
                return "STOCK_FIN";
            }
            if (columnName == "xInputImportedQuantity")
            {
                return "QTE_IMPORTEE";
            }
            if (columnName == "xInputExportedQuantity")
            {
                return "QTE_EXPORTEE";
            }
            if (columnName == "xInputManageableQuantity")
            {
                return "QUANTITE_GEREE";
            }
            if (columnName == "xInputUnit")
            {
                return "UNITE_EFFLUENT";
            }

            return null;
        }

        #endregion
    }

    #endregion

    #region EquipmentCropReport

    /// <summary>
    /// Supplies the crop-field equipment report for the equipment currently selected in an
    /// enclosing FarmGroupEquipment iteration.
    /// </summary>
    public class EquipmentReportCropIterationRequest : IterationRequestBase
    {
        #region Properties

        /// <summary>
        /// Holds the last non-empty id passed to InitCycleFromEquipmentId.
        /// </summary>
        private Guid _equipmentId;
        public Guid EquipmentId
        {
            get { return _equipmentId; }
            set { _equipmentId = value; }
        }

        public override string Name
        {
            get
            {
                return StaticName;
            }
        }
        public static string StaticName
        {
            get
            {
                return "Bilan_materiel_culture";
            }
        }

        #endregion

        #region Read request

        /// <summary>
        /// The parent record's ID value becomes both the data-context id and the single cycle id.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration iterationFarmGroupEquipment = GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, iteration);

            if (iterationFarmGroupEquipment != null)
            {
                idForDataContext = (Guid)iterationFarmGroupEquipment.CurrentDataRecord["ID"];
                InitCycleFromEquipmentId(idForDataContext);
            }
        }

        /// <summary>
        /// A null id or Guid.Empty returns 0 and leaves CycleIds and EquipmentId unchanged. A real
        /// id sets both and returns 1. SelectedIds is cleared in every case.
        /// </summary>
        public Int32 InitCycleFromEquipmentId(Guid? equipmentId)
        {
            this.SelectedIds = null;
            List<Guid> results = new List<Guid>();

            if (equipmentId != null && equipmentId != Guid.Empty)
            {
                this.EquipmentId = equipmentId.Value;
                results.Add(equipmentId.Value);
            }

            if (results.Count > 0)
            {
                this.CycleIds = results;
            }

            return results.Count;
        }

        #endregion

        #region Event handling

        public override bool NeedIterationData(Object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    EquipmentReportFilter filter;
                    BusinessResult returnResult = new BusinessResult();

                    List<Guid> equipmentIds = new List<Guid>();
                    // Starts as Guid.Empty, not null, and keeps that value unless the page break
                    // is by parent farm.
                    Guid? farmGroupId = Guid.Empty;
                    List<Guid> farmIds = new List<Guid>();
                    List<SortedColumn> sortedColumns = null;
                    
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        equipmentIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        equipmentIds = this.CycleIds;
                    }
                    // For a ParentFarms page break, the code walks from this iteration to its
                    // FarmGroupEquipment ancestor and then to that ancestor's Farm ancestor,
                    // taking EXPLOIT_IDT as the parent farm. This relies on both ancestors being
                    // present.
                    if (((EquipmentCropReportIterationParameters)this.IterationParameters).PageBreak == (Int32)EquipmentReportPageBreak.ParentFarms)
                    {
                        Iteration iterationFarmGroupEquipment = GetParentIterationInTree(FarmGroupEquipmentIterationRequest.StaticName, e.Iteration);
                        Iteration iterationFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iterationFarmGroupEquipment);
                        farmGroupId = (Guid)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    // Copies the document's default farm selection into a new list, so the filter
                    // does not share the settings' collection.
                    if (ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds.Count > 0)
                    {
                        foreach (Guid farmId in ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds)
                        {
                            farmIds.Add(farmId);
                        }
                    }

                    // The concept is fixed to CropField. Period, dates, harvest year and page
                    // break all come from the same EquipmentCropReportIterationParameters cast.
                    filter = new EquipmentReportFilter
                    {
                        EquipmentConcept = Concept.CropField,
                        EquipmentIds = equipmentIds,
                        PerioKindId = ((EquipmentCropReportIterationParameters)this.IterationParameters).PeriodKindId,
                        StartingDate = ((EquipmentCropReportIterationParameters)this.IterationParameters).StartingDate,
                        EndingDate = ((EquipmentCropReportIterationParameters)this.IterationParameters).EndingDate,
                        HarvestYearId = ((EquipmentCropReportIterationParameters)this.IterationParameters).HarvestYearId,
                        PageBreak = ((EquipmentCropReportIterationParameters)this.IterationParameters).PageBreak,
                        ParentFarmId = farmGroupId,
                        SelectedFarmIds = farmIds
                    };

                    // sortedColumns is never assigned here, so ordering comes only from the
                    // iteration's sort descriptions.
                    e.DataSource = DataAccessDalService.LoadEquipmentReport(
                        filter,
                        GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this),
                        null,
                        returnResult);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        #endregion
    }

    #endregion
}
