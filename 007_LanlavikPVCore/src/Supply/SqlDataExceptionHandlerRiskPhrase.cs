namespace Lanlavik.PV.Core.Supply
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

    /// <summary>
    /// Represent a  Sql Exceptions Handler to manage Supply Phrases SQL errors.
    /// </summary>
    public class SqlDataExceptionHandlerRiskPhrase : SqlDataExceptionHandler<Common.Supply.RiskPhrase>
    {
        /// <summary>
        /// Analyze Sql errors.
        /// </summary>
        /// <param name="err">Sql business error.</param>
        /// <param name="entity">PV parent entity or null if there is no parent entity.</param>
        /// <param name="businessResult">Current business result.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Supply.RiskPhrase entity, BusinessResult businessResult)
        {
            // Only the supply foreign key of the link table is mapped; other constraint names add
            // no violation here.
            if (err.ConstraintName == DatabaseConstraint.Supply_RiskPhrase.FK_Supply_RiskPhrase_Supply_SupplyId)
            {
                // With an entity, the error is attached to that phrase so it can be shown against
                // the item; otherwise it goes on the whole result.
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Message.RiskPhraseFKSupply");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Supply.Message.RiskPhraseFKSupply");
                }
            }
        }
    }
}
