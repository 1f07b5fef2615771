/*
 * Checks that a soil kind's name and its code are each unused by any other soil kind of the
 * current domain. A duplicate adds a unicity error on the matching property of a new
 * BusinessResult. Each check runs on its own newly opened Connect, so a failure in the first does
 * not stop the second. A caught failure becomes an entity-level error that carries the exception
 * message.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.List.SoilKind;


namespace Lanlavik.PV.Core.List.SoilKind
{
    public class SoilKindRuleService
    {
        /// <summary>
        /// Vérifie l'unicité du code et du nom d'un type de sol.
        /// </summary>
        /// <param name="soilKind">Type de sol à vérifier.</param>
        /// <param name="businessResult">Contient les erreurs trouvées.</param>
        public void CheckSoilKindUnicity(Common.List.SoilKind.SoilKind soilKind, out BusinessResult businessResult)
        {
            // Assigned first, so the out parameter is already set when
            // ParameterHelper.CheckNullParameter runs.
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(soilKind, "soilKind");

            string query;

            using (Connect bsk = new Connect())
            {
                try
                {
                    bsk.Open();

                    // Excluding the soil kind's own Id lets an existing record keep its current
                    // name. The query returns the int 1 or 0, which the cast below relies on.
                    query = @"IF EXISTS (SELECT Name
                                                    FROM PV.SoilKind
                                                    WHERE (PV.SoilKind.Name = @Name
                                                    AND PV.SoilKind.DomainId = @DomainId
                                                    AND PV.SoilKind.Id <> @Id))
                                        SELECT 1
                                    ELSE
                                        SELECT 0";
                    using (SqlCommand cmd = bsk.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", soilKind.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", soilKind.Name));

                        // Any value above 0 means another soil kind of the domain already has this
                        // name; the error goes on the Name property, with the name as its
                        // argument.
                        if ((int)cmd.ExecuteScalar() > 0)
                        {
                            // Le nom existe déjà 
                            businessResult.EntitiesRef[soilKind].PropertiesRef[nameof(Common.List.SoilKind.SoilKind.Name)].Violations.Add(
                                (int)BusinessErrorKindsPV.EntityRef.Unicity,
                                BusinessViolationLevel.Error,
                                "Core.List.SoilKind.Message.SoilKindNameUnicity",
                                soilKind.Name);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here. It is recorded on the entity, not on a
                    // property, and the code check below still runs.
                    businessResult.EntitiesRef[soilKind].Violations.Add(
                        (int)BusinessErrorKindsPV.Undefined,
                        BusinessViolationLevel.Error,
                        "Core.List.SoilKind.Message.SoilKindCheckUnicityError",
                        ex.Message);
                }
            }

            // A second, separate connection is opened, so the code check runs even when the name
            // check failed or found a duplicate.
            using (Connect bsk = new Connect())
            {
                try
                {
                    bsk.Open();

                    // Same shape as the name query but tests Code, so an existing record may keep
                    // its own code.
                    query = @"IF EXISTS (SELECT Code
                                                    FROM PV.SoilKind
                                                    WHERE (PV.SoilKind.Code = @Code
                                                    AND PV.SoilKind.DomainId = @DomainId
                                                    AND PV.SoilKind.Id <> @Id))
                                        SELECT 1
                                    ELSE
                                        SELECT 0";
                    using (SqlCommand cmd = bsk.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", soilKind.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", soilKind.Code));

                        if ((int)cmd.ExecuteScalar() > 0)
                        {
                            // Le code existe déjà 
                            businessResult.EntitiesRef[soilKind].PropertiesRef[nameof(Common.List.SoilKind.SoilKind.Code)].Violations.Add(
                                (int)BusinessErrorKindsPV.EntityRef.Unicity,
                                BusinessViolationLevel.Error,
                                "Core.List.SoilKind.Message.SoilKindCodeUnicityFailed",
                                soilKind.Code);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This block catches any exception and records it on the entity under the same
                    // message key as the name check.
                    businessResult.EntitiesRef[soilKind].Violations.Add(
                        (int)BusinessErrorKindsPV.Undefined,
                        BusinessViolationLevel.Error,
                        "Core.List.SoilKind.Message.SoilKindCheckUnicityError",
                        ex.Message);
                }
            }
        }
    }
}
