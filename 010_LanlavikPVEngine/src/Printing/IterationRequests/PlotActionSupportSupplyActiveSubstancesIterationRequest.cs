/*
 * Finds the active substances of a supply used in a plot action and feeds them to the report
 * iteration named by StaticName. InitCycleWithParameters reads the supply id, lock flag and
 * national supply id from the enclosing supply iteration. Failing that, it reads them from a
 * supply iteration found with GetIterationInTree, and passes them to InitCycleFromSupplyId. That
 * method stores the three values in properties, queries PV.PhytoComposition for the matching
 * ActiveSubstanceId values and puts them in CycleIds. NeedIterationData then builds an
 * ActiveSubstancesFilter from those ids and the stored supply values, and loads the rows through
 * DataAccessDalService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// The PlotActionSupportSupplyActiveSubstancesIterationRequest class
    /// </summary>
    public class PlotActionSupportSupplyActiveSubstancesIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Parametres statiques
        /// </summary>
        public static string StaticName { get { return "Parcelle_interventions_appro_substances_actives"; } }

        /// <summary>
        /// Gets or sets the supply id.
        /// </summary>
        /// <value>The supply id.</value>
        /// Id du support en base de données IE: ApE_IDAPPRO
        public Guid? SupplyId { get; set; }
        
        /// <summary>
        /// Gets or sets the national supply id.
        /// </summary>
        /// <value>The national supply id.</value>
        /// Id du support national en base de données IE: ApL_IDAPPRO
        public Guid? NationalSupplyId { get; set; }

        /// <summary>
        /// Lock flag of the supply, read from PINTERVAPPRO_VERROU. A value of 1 makes the query use
        /// the national supply id when one is present, and always selects the domain parameter from
        /// CreateLanlavikDomainIdParameter.
        /// </summary>
        public int? IsLocked { get; set; }

        #region constructors

        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Reporting.Data.ReportDescription.Iteration parentIteration = null;

            // annule l'appro ref enregistrée en dernier
            Guid? supplyID = null;
            Guid? nationalSupplyID = null;
            int? isLocked = null;

            // on recupere d'abord le support parent
            parentIteration = GetParentIterationInTree(PlotActionSupportSupplyIterationRequest.StaticName, iteration);

            // The enclosing supply iteration takes precedence, and the return stops the second
            // lookup from overwriting its values. The as casts turn a missing or differently typed
            // value into null instead of throwing.
            if (parentIteration != null)
            {
                supplyID = parentIteration.CurrentDataRecord["PINTERVAPPRO_IDAPPRO"] as Guid?;
                isLocked = parentIteration.CurrentDataRecord["PINTERVAPPRO_VERROU"] as int?;
                nationalSupplyID = parentIteration.CurrentDataRecord["PINTERVAPPRO_ID_APPRO_REF"] as Guid?;
                InitCycleFromSupplyId(supplyID, isLocked, nationalSupplyID);
                return;
            }

            // ensuite le support en élement de l'iteration
            parentIteration = GetIterationInTree(PlotActionSupportSupplyIterationRequest.StaticName, iteration);
            
            // If neither lookup finds a supply iteration, no query runs, and the properties and
            // CycleIds keep their earlier values.
            if (parentIteration != null)
            {
                supplyID = parentIteration.CurrentDataRecord["PINTERVAPPRO_IDAPPRO"] as Guid?;
                isLocked = parentIteration.CurrentDataRecord["PINTERVAPPRO_VERROU"] as int?;
                nationalSupplyID = parentIteration.CurrentDataRecord["PINTERVAPPRO_ID_APPRO_REF"] as Guid?;
                InitCycleFromSupplyId(supplyID, isLocked, nationalSupplyID);
                return;
            }
        }

        /// <summary>
        /// Inits the cycle from supply id.
        /// </summary>
        /// <param name="supplyId">The supply id.</param>
        /// <param name="isLocked">The lock state.</param>
        /// <param name="nationalSupplyId">The national supply id.</param>
        /// <returns></returns>
        public int InitCycleFromSupplyId(Guid? supplyId, int? isLocked, Guid? nationalSupplyId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back to the CycleIds found here.
            SelectedIds = null;
            List<Guid> suppliesIds = new List<Guid>(); // uniquement pour le compte de ce qui a été trouvé
            SqlCommand command;

            // These values are kept for NeedIterationData, which passes them on in its filter
            // after the query below has used them.
            SupplyId = supplyId;
            NationalSupplyId = nationalSupplyId;
            IsLocked = isLocked;

            try
            {
                // met a jour la liste des support trouvés
                string sql = @"SELECT
                                        PV.PhytoComposition.ActiveSubstanceId                                                                                                                    
                                    FROM
                                        PV.PhytoComposition
                                    WHERE
                                        PV.PhytoComposition.DomainId = @DomainId ";

                // The PhytoId condition has three cases. If supplyId is set, isLocked is 1 and
                // nationalSupplyId is set, it filters on @NationalSupplyId. If supplyId is set in
                // any other case (for example isLocked 0 or null), it filters on @SupplyId. If
                // supplyId is null or empty, it matches rows whose PhytoId IS NULL and adds no
                // Guid parameter.
                if (!GuidHelper.IsNullOrEmpty(supplyId))
                {
                    if (isLocked == 1 && !GuidHelper.IsNullOrEmpty(nationalSupplyId))
                    {
                        sql += " AND PV.PhytoComposition.PhytoId = @NationalSupplyId ";
                    }
                    else
                    {
                        sql += " AND PV.PhytoComposition.PhytoId = @SupplyId ";
                    }
                }
                else
                {
                    sql += " AND PV.PhytoComposition.PhytoId IS NULL ";
                }

                sql += " ; ";

                command = Connect.CreateSqlCommand(sql);
                command.Parameters.Clear();
                // The domain parameter depends only on the lock flag. A locked supply without a
                // national id is therefore filtered on PhytoId = @SupplyId within the domain from
                // CreateLanlavikDomainIdParameter.
                if (isLocked == 1)
                {
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                }

                // These branches mirror the ones that built the SQL text, so each placeholder gets
                // exactly one parameter of the same name.
                if (!GuidHelper.IsNullOrEmpty(supplyId))
                {
                    if (isLocked == 1 && !GuidHelper.IsNullOrEmpty(nationalSupplyId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@NationalSupplyId", nationalSupplyId.Value));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId.Value));
                    }
                }

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        suppliesIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "ActiveSubstanceId"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception, not only a SQL error, goes to the handler; the method then
                // returns the count of ids read before the failure.
                new IterationExceptionHandler().Analyze(ex, this);
            }


            // With no substances found, CycleIds keeps whatever it held before, while SupplyId,
            // NationalSupplyId and IsLocked already hold the new values.
            if (suppliesIds.Count > 0)
            {
                CycleIds = suppliesIds;
            }

            return suppliesIds.Count;
        }
        #endregion

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    BusinessResult res = new BusinessResult();
                    List<Guid> cycleIds = new List<Guid>();
                    List<SortedColumn> columns = null;

                    // SelectedIds is used when it has items, then CycleIds. If both are null or
                    // empty, the filter gets an empty list.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                        cycleIds = this.SelectedIds;
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                        cycleIds = this.CycleIds;

                    ActiveSubstancesFilter filter = new ActiveSubstancesFilter();
                    filter.ActiveSubstanceIds = cycleIds;
                    filter.SupplyId = SupplyId;
                    filter.NationalSupplyId = NationalSupplyId;
                    filter.IsLocked = IsLocked;

                    e.DataSource = new DataAccessDalService().LoadActiveSubstances(filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, res);
                }
                catch (Exception ex)
                {
                    // Any exception is handled and true is returned, and e.DataSource is not
                    // assigned when the load throws.
                    new IterationExceptionHandler().Analyze(ex, this);
                    return true;
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            // Every path that completes, including a handled exception, returns true.
            return true;
        }
    }
}
