/*
 * Turns foreign key violations raised while saving a farm labor into business violations. After
 * the base third handling, it compares the constraint name with three known keys and records a
 * message key, on the entity when one is given or on the whole result otherwise.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third;
using Lanlavik.Rights;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;


namespace Lanlavik.PV.Core.Third.FarmLabor
{
    public class SqlDataExceptionHandlerFarmLabor :  SqlDataExceptionHandlerThird<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor>
    {

        #region Methods
        /// <summary>
        /// Each check matches a different constraint name, so at most one of them adds a violation
        /// beyond what the base call added.
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Third.FarmLabor.FarmLabor entity, BusinessResult businessResult)
        {
            base.ForeignKeyAnalysis(err, entity, businessResult);

            //si solution multisite
            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.MultiSite)
            {
                // Checked only in a MultiSite solution; the message key is the fixed prefix with
                // the FarmGroupResourceKind from GetFarmGroupDisplayInfo appended.
                if (err.ConstraintName == DatabaseConstraint.FarmLabor.FK_FarmLabor_FarmGroup_FarmGroupId)
                {
                    FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
                    string errorMessage = "Core.Third.FarmLabor.Message.FarmLaborDalFK" + FunctionManagerServerHelper.GetFarmGroupDisplayInfo(functionManager, "21", businessResult).FarmGroupResourceKind;

                    if (entity != null)
                    {
                        // The violation is attached to the FarmGroupId property under Description,
                        // not to the entity as a whole.
                        businessResult.EntitiesRef[entity].PropertiesRef["Description"].EntityChildRef[entity.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, errorMessage);
                    }
                    else
                    {
                        businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, errorMessage);
                    }                        
                }
            }

            // A Farm_FarmLabor link that points at a missing farm.
            if (err.ConstraintName == DatabaseConstraint.Farm_FarmLabor.FK_Farm_FarmLabor_Farm_FarmId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Third.FarmLabor.Message.FarmFarmLaborDalFKFarm");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Third.FarmLabor.Message.FarmFarmLaborDalFKFarm");
                }
            }

            // A Farm_FarmLabor link that points at a missing farm labor.
            if (err.ConstraintName == DatabaseConstraint.Farm_FarmLabor.FK_Farm_FarmLabor_FarmLabor_FarmLaborId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Third.FarmLabor.Message.FarmFarmLaborDalFKFarmLabor");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Third.FarmLabor.Message.FarmFarmLaborDalFKFarmLabor");
                }
            }

        }

        #endregion Methods
    }         
}
