using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Common.DalTools;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// This data block lists the spreading-plan units of a farm and supports sorting through column
    /// aliases.
    /// </summary>
    public class SpreadingUnitIterationRequest : IterationRequestBase
    {
        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public static string StaticName => "Plan_epandage";

        /// <summary>
        ///     Mise à jour du cycle à partir du bloc parent
        /// </summary>
        /// <param name="iteration">L'iteration de référence</param>
        /// <param name="idForDataContext">Identifiant de l'iteration parente</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Only a farm parent sets up the cycle; its EXPLOIT_IDT value is passed on as a
            // nullable id.
            var parentIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                idForDataContext = (Guid?)parentIteration.CurrentDataRecord["EXPLOIT_IDT"];
                InitCycleFromFarmId(idForDataContext);
            }
        }

        /// <summary>
        ///     Méthode déclenchée sur l'évènement d'Isaprint indiquant que l'itération courante a besoin d'être resolue
        /// </summary>
        /// <param name="sender">L'objet qui a declenché l'evènement</param>
        /// <param name="e">Les propriétés de l'évènement</param>
        /// <returns>Vrai, si c'est lancé avec succès</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
                //Lancement des traitements
                try
                {
                    BusinessResult outBusinessResult = new BusinessResult();
                    //Le tri est récupéré dans les paramètres spécifiques de l'itération
                    List<SortedColumn> sortedColumns = null;

                    var cycleIds = new List<Guid>();
                    // The sort columns come from the iteration parameters when they exist;
                    // GetOrderBy also receives the block's own sort descriptions.
                    if (IterationParameters != null)
                    {
                        sortedColumns = ((SpreadingUnitIterationParameters)IterationParameters).SortedColumns;
                    }

                    // Selected ids take priority over the farm's units; if both are empty and
                    // no farm set the cycle, an empty list goes to the loader.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                        cycleIds = SelectedIds;
                    else if (CycleIds != null && CycleIds.Count > 0)
                        cycleIds = CycleIds;
                    // A farm without spreading unit has an empty cycle: it lists none, where the
                    // loader would read no id as every spreading unit.
                    else if (CycleIds != null)
                        return true;

                    var inFilter = new SpreadingUnitPrintingFilter
                    {
                        SpreadingUnitIds = cycleIds
                    };

                    e.DataSource = DataAccessDalService.LoadSpreadingUnit(inFilter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, outBusinessResult);
                }
                catch (Exception dbException)
                {
                    var iterationExceptionHandler = new IterationExceptionHandler();
                    iterationExceptionHandler.Analyze(dbException, this);
                }
            else
                NeedOtherIteration(Name, sender, e);

            return true;
        }

        /// <summary>
        /// A null farm id is sent to the query as is and matches no rows, so the result is 0 and
        /// CycleIds is empty.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            SelectedIds = null;

            var cycleIds = new List<Guid>();

            try
            {
                var dbManager = Connect;
                var selectStatement = @"SELECT
                                        PV.SpreadingUnit.Id AS SpreadingUnitId
                                    FROM
                                        PV.SpreadingUnit
                                    WHERE
                                        PV.SpreadingUnit.FarmId = @FarmId
                                        AND
                                        PV.SpreadingUnit.DomainId = @DomainId ";

                var command = dbManager.CreateSqlCommand(selectStatement);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                using (var dataReader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dataReader.Read())
                        cycleIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "SpreadingUnitId"));
                }
            }
            catch (Exception dbException)
            {
                var iterationExceptionHandler = new IterationExceptionHandler();
                iterationExceptionHandler.Analyze(dbException, this);
            }

            // Set even when nothing was found, so that NeedIterationData lists none for this farm.
            CycleIds = cycleIds;

            return cycleIds.Count;
        }

        /// <summary>
        /// This maps the column names used for sorting to the query aliases. Unknown names fall
        /// back to the base mapping.
        /// </summary>
        public override string AliasFromColumnName(string columnName)
        {
            switch (columnName)
            {
                case "xColumnSpreadingUnitName":
                    return "PE_NOM";
                case "xColumnSpreadingUnitIslet":
                    return "PE_ILOT_REFERENCE";
                case "xColumnSpreadingUnitSurface":
                    return "PE_SURFACE";
            }

            return base.AliasFromColumnName(columnName);
        }
    }
}
