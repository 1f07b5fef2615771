using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    ///     Classe permettant de rapatrier les calculs sur l'unité d'épandage nécessaires à certaines sorties Word
    /// </summary>
    public class SpreadingUnitCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        ///     Obtient le nom présent dans le schéma
        /// </summary>
        public static string StaticName => "Plan_epandage_champs_calcules";

        /// <summary>
        ///     Liste des champs utilisés dans cette itérations
        /// </summary>
        public List<string> UsedFields { get; set; }

        /// <summary>
        ///     Mise à jour du cycle à partir du bloc parent
        /// </summary>
        /// <param name="iteration">L'iteration de référence</param>
        /// <param name="idForDataContext">Identifiant de l'iteration parente</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            var parentIteration = GetParentIterationInTree(SpreadingUnitIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                idForDataContext = (Guid?)parentIteration.CurrentDataRecord["PE_IDT"];
                // Value throws if the parent's PE_IDT is null; without a spreading-plan parent,
                // the cycle is left unchanged.
                InitCycleFromSpreadingUnitId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// The cycle always becomes exactly this one unit and the method returns 1; no query is
        /// run.
        /// </summary>
        public int InitCycleFromSpreadingUnitId(Guid spreadingUnitId)
        {
            SelectedIds = null;

            var cycleIds = new List<Guid> { spreadingUnitId };

            CycleIds = cycleIds;

            return cycleIds.Count;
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
                try
                {
                    UsedFields = new List<string>();

                    foreach (var field in e.Iteration.Fields)
                        UsedFields.Add(field.Name);

                    // This cast throws if the parameters are of another type; the exception is
                    // caught below, leaving no data source.
                    var spreadingUnitIds = ((SpreadingUnitCalculatedPropertiesIterationParameters)this.IterationParameters).SelectedSpreadingUnitIds;

                    var inFilter = new SpreadingUnitCalculatedPropertiesPrintingFilter
                    {
                        SpreadingUnitId = CycleIds[0],
                        UsedFields = UsedFields,
                        SelectedSpreadingUnitIds = spreadingUnitIds
                    };

                    // The loader receives a fresh business result, and nothing reads it
                    // afterwards.
                    var outBusinessResult = new BusinessResult();

                    e.DataSource = DataAccessDalService.LoadSpreadingUnitCalculatedProperties(inFilter, Connect, outBusinessResult);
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
    }
}
