using System.Diagnostics.CodeAnalysis;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.ZDH;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// Class used to analyse SQLException and transform it into BusinessViolation
    /// </summary>
    [DbExceptionHandlerAnalyserMethodGroup("Zdh"), SqlClientDbExceptionHandlerAnalyserMethodGroup("Zdh")]
    public class SqlDataExceptionHandlerZDH : SqlDataExceptionHandler<Common.Map.ZDH.ZDH>
    {
        #region Methods

        #region SqlDataExceptionHandler Members

        /// <summary>
        /// Analyse a foreign key violation.
        /// </summary>
        /// <param name="err">The foreign key constraint error.</param>
        /// <param name="entity">The object who create the error.</param>
        /// <param name="businessResult">The BusinessResult.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Map.ZDH.ZDH entity, BusinessResult businessResult)
        {
            // Only the farm foreign key gets a specific message; other constraint names add
            // nothing here.
            if (err.ConstraintName == DatabaseConstraint.Zdh.FK_Zdh_Farm_FarmId)
            {
                if (entity != null)
                {
                    // With an entity, the error is tied to its FarmId property so it can be shown
                    // on that field.
                    businessResult.AddError(() => entity.FarmId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.ZDH.Message.ZDHDalFKFarm");
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Map.ZDH.Message.ZDHDalFKFarm");
                }
            }
        }
        #endregion
        #endregion
    }
}
