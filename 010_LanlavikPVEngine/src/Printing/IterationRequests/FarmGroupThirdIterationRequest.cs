/*
 * Lists the external thirds tied to a farm's group so that a report can loop over them.
 * InitCycleWithParameters takes the farm id from the enclosing farm iteration and passes it to
 * InitCycleFromFarmId. That method runs an SQL query, which can be widened to the group's company
 * and narrowed to chosen third kinds, and stores the ids it finds in CycleIds. NeedIterationData
 * then turns SelectedIds, or CycleIds when there is no selection, into a filter and loads the
 * matching third records as the iteration's data source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Data;
using SqlCommand = Microsoft.Data.SqlClient.SqlCommand;
using SqlDataReader = Microsoft.Data.SqlClient.SqlDataReader;
using Lanlavik.Reporting.Data;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using PV = Lanlavik.PV.Engine;
using Lanlavik.PV.Common.DalTools;
using System.Globalization;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Reporting.Data.Behaviors.Request;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FarmGroupThirdIterationRequest : IterationRequestBase
    {
        #region Propriétés
        public override string Name { get { return StaticName; } }
        /// <summary>
        /// Fixed key compared with e.Iteration.Name in NeedIterationData to decide whether this
        /// request serves an iteration or passes it on.
        /// </summary>
        public static string StaticName { get { return "GroupeDExploitation_Tiers"; } }
        #endregion

        #region Méthodes
        /// <summary>
        /// Méthode nécessaire pour initialiser un cycle à partir des valeurs en paramètres qui dépendent du contexte de la requête
        /// </summary>
        /// <param name="iteration">Itération à mettre à jour avec les propriétés du cycle reconstruit</param>
        /// <param name="idForDataContext">Id de l'élément à utiliser pour le contexte de données</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when no farm iteration encloses this one, and in that case the cycle is
            // not rebuilt.
            idForDataContext = null;
            Iteration farmIteration = IterationRequestBase.GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIteration != null)
            {
                // EXPLOIT_IDT of the farm row being printed serves both as the data context id and
                // as the farm whose group is queried; the cast throws if the column does not hold
                // a Guid.
                idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];

                // The returned count is ignored here; the ids found are kept through CycleIds.
                InitCycleFromFarmId(idForDataContext);
            }
        }
        
        /// <summary>
        /// Méthode d'initialisation du cycle pour les tiers du groupe d'exploitation
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // Clearing the selection makes NeedIterationData use the CycleIds set by this method.
            SelectedIds = null;

            SqlCommand cmd;
            // Liste des id à initialiser
            List<Guid> ids = new List<Guid>();

            Int16 WithCompanyNameCountToo = 0;
            ThirdKinds ThirdKindFilter = 0;
            // With parameters of any other type, both options keep their zero defaults, so the
            // company clause is left out.
            if (IterationParameters is FarmGroupThirdIterationParameters)
            {
                WithCompanyNameCountToo = ((FarmGroupThirdIterationParameters)IterationParameters).WithCompanyExternalThird;
                ThirdKindFilter = ((FarmGroupThirdIterationParameters)IterationParameters).ThirdKinds;
            }

            try
            {
                // The query text is assembled in pieces. The kind joins and the final kind test
                // are added only when a kind filter is set. The company clause is added only when
                // WithCompanyNameCountToo is exactly 1; it also accepts thirds whose CompanyId is
                // the company of the farm's group. Rows are not made distinct, so a third linked
                // to several of the selected kinds comes back once per kind.
                cmd = Connect.CreateSqlCommand(@"SELECT
                                        PV.ExternalThird.ExternalThirdId as ExternalThirdId
                                    FROM
                                        PV.ExternalThird " +
                                    (ThirdKindFilter != ThirdKinds.None ?
                                    @"   INNER JOIN PV.Third ON PV.Third.Id = PV.ExternalThird.ExternalThirdId
                                    INNER JOIN PV.Third_ThirdKind ON ((PV.Third.Id = PV.Third_ThirdKind.ThirdId) AND (PV.Third.DomainId = PV.Third_ThirdKind.DomainId)) "
                                    : "") +
                                    @"   WHERE
                                        PV.ExternalThird.DomainId = @DomainId
                                        AND
                                        (
                                            PV.ExternalThird.FarmGroupId IN (SELECT PV.Farm.FarmGroupId
                                                                             FROM PV.Farm
                                                                             WHERE PV.Farm.FarmId = @FarmId AND PV.Farm.DomainId = @DomainId) " +
                                        (WithCompanyNameCountToo == 1 ? @" OR PV.ExternalThird.CompanyId IN (SELECT PV.FarmGroup.CompanyId
                                                                    FROM
                                                                        PV.Farm
                                                                        LEFT OUTER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.Farm.FarmGroupId
                                                                    WHERE PV.Farm.FarmId = @FarmId AND PV.Farm.DomainId = @DomainId) " : "") +
                                    @" ) " +
                                    (ThirdKindFilter != ThirdKinds.None ? @" AND PV.Third_ThirdKind.ThirdKindId IN (SELECT Id FROM @ThirdKindIds) " : ""));
                // Clearing first leaves the command with only the parameters added below.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // farmId may be null; it is passed as a nullable Guid parameter rather than being
                // rejected.
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                if (ThirdKindFilter != ThirdKinds.None)
                {
                    // Each of the seven kinds tested below adds its numeric code, parsed from its
                    // StringValueOf text with the invariant culture; for example, Customer |
                    // MilkCollector gives a list of two codes. Convert.ToInt32 throws if a text is
                    // not a number. A filter with none of these seven flags set leaves the list
                    // empty, so the IN test matches no row.
                    List<int> idList = new List<int>();
                    
		            if ((ThirdKindFilter & ThirdKinds.Customer) == ThirdKinds.Customer)
		                idList.Add(Convert.ToInt32(ThirdKinds.Customer.StringValueOf(), CultureInfo.InvariantCulture));
		            if ((ThirdKindFilter & ThirdKinds.LivestockBuyer) == ThirdKinds.LivestockBuyer)
		                idList.Add(Convert.ToInt32(ThirdKinds.LivestockBuyer.StringValueOf(), CultureInfo.InvariantCulture));
                    if ((ThirdKindFilter & ThirdKinds.InputsSupplier) == ThirdKinds.InputsSupplier)
                        idList.Add(Convert.ToInt32(ThirdKinds.InputsSupplier.StringValueOf(), CultureInfo.InvariantCulture));
                    if ((ThirdKindFilter & ThirdKinds.AnimalBreedingSupplier) == ThirdKinds.AnimalBreedingSupplier)
                        idList.Add(Convert.ToInt32(ThirdKinds.AnimalBreedingSupplier.StringValueOf(), CultureInfo.InvariantCulture));
                    if ((ThirdKindFilter & ThirdKinds.Supplier) == ThirdKinds.Supplier)
                        idList.Add(Convert.ToInt32(ThirdKinds.Supplier.StringValueOf(), CultureInfo.InvariantCulture));
                    if ((ThirdKindFilter & ThirdKinds.FodderSupplier) == ThirdKinds.FodderSupplier)
                        idList.Add(Convert.ToInt32(ThirdKinds.FodderSupplier.StringValueOf(), CultureInfo.InvariantCulture));
                    if ((ThirdKindFilter & ThirdKinds.MilkCollector) == ThirdKinds.MilkCollector)
                        idList.Add(Convert.ToInt32(ThirdKinds.MilkCollector.StringValueOf(), CultureInfo.InvariantCulture));

                    // Sent as a table parameter, which the query reads through the Id column of
                    // @ThirdKindIds.
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ThirdKindIds", idList));
                }

                // Lecture des données remplies
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // Lecture des données de cet enregistrement
						ids.Add(reader.GetGuidFromDataReader("ExternalThirdId"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Query or read failures go to the shared handler. If the handler returns, the
                // method continues with the ids read so far. An empty result leaves the previous
                // CycleIds in place and returns 0.
                new IterationExceptionHandler().Analyze(ex, this);
            }

            // Initialisation du cycle
            if (ids.Count > 0)
                CycleIds = ids;

            // Retour là où tout est bon
            return ids.Count;
        }

        /// <summary>
        /// Serves data only for the iteration named after this request and forwards every other
        /// iteration to NeedOtherIteration; it returns true in both cases.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    ExternalThirdPrintingFilter dalFilter;
                    BusinessResult results = new BusinessResult();
                    List<SortedColumn> columns = null;

                    // Initialisation des filtres de l'itération
                    
                    // Détermination des ids sur lesquels le cycle sera initialisé
                    List<Guid> farmGroupFarmIds = new List<Guid>();
                    // A user selection takes precedence over the cycle; when neither is set, the
                    // filter gets an empty id list.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                        farmGroupFarmIds = this.SelectedIds;
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                        farmGroupFarmIds = this.CycleIds;

                    dalFilter = new ExternalThirdPrintingFilter();
                    // The filter carries only the ids. Sorting comes from the iteration's sort
                    // descriptions through GetOrderBy, with columns passed as null.
                    dalFilter.ExternalThirdIds = farmGroupFarmIds;
                   
                    // Initialisation des données
                    e.DataSource = new DataAccessDalService().LoadExternalThird(dalFilter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, results);
                }
                catch (Exception ex)
                {
                    // If the load fails, the handler takes over and this call never assigns
                    // e.DataSource.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
                NeedOtherIteration(Name, sender, e);
            return true;
        }

        #endregion
    }
}
