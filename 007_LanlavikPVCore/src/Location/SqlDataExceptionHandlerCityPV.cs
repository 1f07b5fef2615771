/*
 * Turns a SQL foreign-key violation raised for a CityPV into a localizable business error. The
 * constraint name chooses the message key. The error is attached to a property of the entity when
 * one is given, and to the overall result otherwise. A constraint name that matches neither check
 * adds nothing.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Location
{
    public class SqlDataExceptionHandlerCityPV : SqlDataExceptionHandler<CityPV>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, CityPV entity, BusinessResult businessResult)
        {
            // For example, the first branch builds the key "Common.Message.DalFKRegionLevel2City".
            String prefixMessage = "Common.Message.";

            // The two checks are separate ifs rather than else-if, so each check that matches adds
            // its own violation.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.City.FK_City_RegionLevel2_RegionLevel2LocationId)
            {
                String localizableMessage = prefixMessage + "DalFKRegionLevel2City";

                // If entity row is not null analyze the property linked to the Key otherwise analyze the businessResult
                if (entity != null)
                {
                    // EntitiesRef is indexed by the entity and PropertiesRef by the property name,
                    // so the error shows against this row's RegionLevel2LocationCode field.
                    businessResult.EntitiesRef[entity].PropertiesRef["RegionLevel2LocationCode"].Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, localizableMessage);
                }
                else
                {
                    // With no entity there is no row to point at, so the error is recorded on the
                    // result as a whole.
                    businessResult.Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, localizableMessage);
                }
            }

            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.City.FK_City_City_NationalCityId)
            {
                String localizableMessage = prefixMessage + "DalFKCityCity";

                // If entity row is not null analyze the property linked to the Key otherwise analyze the businessResult
                if (entity != null)
                {
                    // The error is reported against NationalCityId, the column named in this
                    // constraint.
                    businessResult.EntitiesRef[entity].PropertiesRef["NationalCityId"].Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, localizableMessage);
                }
                else
                {
                    businessResult.Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, localizableMessage);
                }
            }
        }
    }
}
