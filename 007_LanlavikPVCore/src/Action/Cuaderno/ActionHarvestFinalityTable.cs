using Lanlavik.PV.Common.Action;
using System.Data;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
    /// <summary>
    /// Builds the table of harvest finalities per action, one row per finality.
    /// </summary>
    public static class ActionHarvestFinalityTable
    {
        /// <summary>
        /// Création d'une <see cref="DataTable"/> correspondant à une collection de validation des <see cref="IHaveFinalities"/>. Celle-ci sert de source de données aux procédures stockées. Le nom des colonnes est le
        /// suivant : "ActionId", "HarvestId", "HarvestFinalityId", "DomainId"
        /// </summary>
        /// <returns>Un nouvelle <see cref="DataTable"/> dont les colonnes representent les colonnes pour la validation des <see cref="IHaveFinalities"/>.</returns>
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                // The invariant locale keeps value handling independent of the server culture.
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("ActionId", typeof(Guid));
                tbl.Columns.Add("HarvestId", typeof(Guid));
                tbl.Columns.Add("HarvestFinalityId", typeof(short));
                tbl.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                // The table is disposed when a column cannot be added, so no half-built table
                // leaks.
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// Insertion des finalités de <paramref name="actionHarvest"/> dans la <see cref="DataTable"/> <paramref name="tbl"/>.
        /// </summary>
        /// <param name="tbl"><see cref="DataTable"/> à compléter contenant les <see cref="IHaveHarvests"/>.</param>
        /// <param name="actionHarvest">L'<see cref="ActionHarvest"/> à utiliser pour renseigner <paramref name="tbl"/>.</param>
        /// <param name="domainId">Domaine Id de l'entité connectée <see cref="DataConnect"/>.</param>
        public static void Insert(DataTable tbl, ActionHarvest actionHarvest, int domainId)
        {
            // A null harvest, null list or empty list adds no row; two finalities on one harvest
            // add two rows sharing ActionId and HarvestId.
            if (actionHarvest?.FinalityIds?.Count > 0)
            {
                foreach (short finalityId in actionHarvest.FinalityIds)
                {
                    DataRow row = tbl.NewRow();
                    row["ActionId"] = actionHarvest.ActionId;
                    row["HarvestId"] = actionHarvest.ProdFactId;
                    row["HarvestFinalityId"] = finalityId;
                    row["DomainId"] = domainId;
                    tbl.Rows.Add(row);
                }
            }
        }
    }
}
