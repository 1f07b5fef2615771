namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Constructeur de requête pour les tiers
    /// </summary>
    public class ActionThirdQueryBuilder : ActionDependencyQueryBuilder
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ActionThirdQueryBuilder()
        {
            // Names the table that the shared dependency query reads the contractor rows from.
            TableName = "PV.ActionSupport_Third";
        }
    }
}
