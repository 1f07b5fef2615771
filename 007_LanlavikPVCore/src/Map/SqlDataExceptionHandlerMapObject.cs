/*
 * Turns SQL foreign key violations raised while saving map objects into business violations that
 * carry resource message keys. The attributes register the handler under the "MapObject" group.
 * Two constraints are recognised, the sheet link and the object business kind link; any other
 * foreign key name adds nothing here. A violation goes to the entity's own violation collection
 * when an entity is given, otherwise to the result's general collection.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Class used to analyse SQLException and transform it into BusinessViolation
    /// </summary>
    [DbExceptionHandlerAnalyserMethodGroup("MapObject"), SqlClientDbExceptionHandlerAnalyserMethodGroup("MapObject")]
    public class SqlDataExceptionHandlerMapObject : SqlDataExceptionHandler<PVMapObject>
    {
        #region Methods

        #region SqlDataExceptionHandler<PVMapObject> Members

        /// <summary>
        /// Analyse a foreign key violation.
        /// </summary>
        /// <param name="err">The foreign key constraint error.</param>
        /// <param name="entity">The object who create the error.</param>
        /// <param name="businessResult">The BusinessResult.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PVMapObject entity, BusinessResult businessResult)
        {
            // The two checks are independent, but a constraint name can equal at most one of them,
            // so one error is added per call.
            if (err.ConstraintName == DatabaseConstraint.MapObject.FK_MapObject_Sheet_SheetId)
            {
                BusinessViolationCollectionBase coll = businessResult.Violations;
                if (entity != null)
                {
                    // Looking the entity up in EntitiesRef attaches the error to that entity
                    // rather than to the whole result.
                    coll = businessResult.EntitiesRef[entity].Violations;
                }

                coll.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.Sheet.Message.MapObjectDalFKSheet");
            }

            // This mirrors the sheet branch; only the constraint and message key differ.
            if (err.ConstraintName == DatabaseConstraint.MapObject.FK_MapObject_ObjectBusinessKind_ObjectBusinessKindId)
            {
                BusinessViolationCollectionBase coll = businessResult.Violations;
                if (entity != null)
                {
                    coll = businessResult.EntitiesRef[entity].Violations;
                }

                coll.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.SheetBusinessKind.Message.MapObjectDalFKObjectBusinessKind");
            }
        }
        #endregion
        #endregion
    }
}
