/*
 * Produces the PAC annual and multi-year criteria for the farm and harvest year in context.
 * InitCycleWithParameters prepares no cycle ids. NeedIterationData locates the
 * FarmCalculatedProperties iteration and then the farm iteration above it, and calls
 * PACAnnualAndPluriannualCriteriaDAL in a fixed sequence, checking dal.BR after each call. The
 * results become three 0/1 short flags plus a maximum percentage from
 * PACAnnualAndPluriannualCriteriaRule, handed over through a data reader.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.DataAccess.PAC;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Iteration - Critères PAC - Annuel/Pluriannuel.
    /// </summary>
    public sealed class PACAnnualAndPluriannualCriteriaIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Name
        /// </summary>
        public override string Name { get { return PACAnnualAndPluriannualCriteriaIterationRequest.StaticName; } }


        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName { get { return "PAC_criteres_annuel_pluriannuel"; } }



        /// <summary>
        /// Méthode appelée au début d'un cycle.
        /// Initialise le cycle à partir des parametres de l'itération comme la date de début,
        /// la campagne, ...
        /// </summary>
        /// <param name="iteration">Itération PAC_criteres_annuel_pluriannuel</param>
        /// <param name="idForDataContext">IDT d'une itération en lecture seule</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // No cycle ids are prepared; the farm and harvest year are resolved only when data is
            // requested.
            idForDataContext = null;
        }

        /// <summary>
        /// Méthode appelée par l'itération pour requêter les données qu'elle contient.
        /// </summary>
        /// <param name="sender">Iteration</param>
        /// <param name="e">NeedIterationDataEventArgs</param>
        /// <returns>Valeur indiquant si des données ont été trouvées</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == PACAnnualAndPluriannualCriteriaIterationRequest.StaticName)
            {
                // Recherche de l'itération parente
                Iteration parent = GetIterationInTree(FarmCalculatedPropertiesIterationRequest.StaticName, e.Iteration);

                // Si c'est OK, on la parcoure pour trouver l'exploitation
                if (parent == null)
                {
                    // False is returned to report that no data was found when the
                    // FarmCalculatedProperties iteration is missing.
                    return false;
                }

                Iteration farmIter = GetIterationInTree(FarmIterationRequest.StaticName, parent);
                if (farmIter == null)
                {
                    return false;
                }

                // The farm id comes from the current farm record, and the harvest year from the
                // iteration parameters, which must be
                // PACAnnualAndPluriannualCriteriaIterationParameters for the cast to succeed.
                Guid farmId = (Guid)farmIter.CurrentDataRecord["EXPLOIT_IDT"];
                Guid harvestYearId = ((PACAnnualAndPluriannualCriteriaIterationParameters)IterationParameters).HarvestYearId;

                PACAnnualAndPluriannualCriteriaDAL dal = new PACAnnualAndPluriannualCriteriaDAL();
                bool hasMonoCultures = dal.HasMonoCultures(farmId, harvestYearId);
                // Each DAL call is followed by a check of dal.BR; the first failure returns false
                // before any data source is set, and later calls are not made.
                if (!dal.BR.IsSuccess)
                {
                    return false;
                }

                bool isSAUFullOrganicConduct = dal.IsSAUFullOrganicConduct(farmId, harvestYearId);
                if (!dal.BR.IsSuccess)
                {
                    return false;
                }

                decimal ha, usedSurface;
                // Two surfaces come back through out parameters; together with ep and riz they
                // feed only the exemption rule below.
                dal.GetArableSurfaceAndUsedAgriSurfaceWithPayment(farmId, harvestYearId, out ha, out usedSurface);
                if (!dal.BR.IsSuccess)
                {
                    return false;
                }

                decimal ep = dal.GetArableSurfaceForSomeCropCategories(farmId, harvestYearId);
                if (!dal.BR.IsSuccess)
                {
                    return false;
                }

                decimal riz = dal.GetUsedAgriSurfaceForRiceAndPasture(farmId, harvestYearId);
                if (!dal.BR.IsSuccess)
                {
                    return false;
                }

                bool isAllHistoryComplete = dal.IsAllHistoryComplete(farmId, harvestYearId);
                if (!dal.BR.IsSuccess)
                {
                    return false;
                }

                // Booleans map to 1 or 0 as short, so true gives 1; the exemption flag is the
                // result of GetIsExempted over the organic-conduct flag and the four surfaces.
                e.DataSource = PACAnnualAndPluriannualCriteriaDAL.CreateDataReaderWithValues(
                    (short)(hasMonoCultures ? 1 : 0),
                    (short)(PACAnnualAndPluriannualCriteriaRule.GetIsExempted(isSAUFullOrganicConduct, ha, usedSurface, ep, riz) ? 1 : 0),
                    (short)(isAllHistoryComplete ? 1 : 0),
                    PACAnnualAndPluriannualCriteriaRule.GetMaxPercent);

                // BR is checked once more after the reader is built, so the return value reflects
                // the whole sequence.
                return dal.BR.IsSuccess;
            }

            // Any other iteration name is forwarded and reported as handled with true.
            NeedOtherIteration(this.Name, sender, e);
            return true;
        }
    }
}
