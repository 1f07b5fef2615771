using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.List.Claim
{
    /// <summary>
    /// Classe de traitements des règles pour les revendications.
    /// </summary>
    public static class ClaimRuleService
    {

        /// <summary>
        /// Méthode permettant de vérifier les règles sur les revendications.
        /// </summary>
        /// <param name="claims">Claims to check.</param>
        /// <param name="businessResult">Result of business rules check.</param>
        public static void CheckClaims(ClaimCollection claims, BusinessResult businessResult)
        {
            // - Check input null parameters.
            ParameterHelper.CheckNullParameter(claims, "claims");

            // - If no result has been given.
            if (businessResult == null)
            {
                // - Create it.
                businessResult = new BusinessResult();
            }


            // - Check if claims are unique.
            CheckClaimsUnicity(claims, businessResult);
        }

        /// <summary>
        /// Vérifie si les claims sont unicité.
        /// </summary>
        /// <param name="claims">Claims to check.</param>
        /// <param name="businessResult">Result of business rules check.</param>
        public static void CheckClaimsUnicity(ClaimCollection claims, BusinessResult businessResult)
        {
            // - Execute query
            string query;

            // - Créer une liste des revendications de noms distincts.
            ClaimCollection duplicatedClaims = new ClaimCollection();

            // - Check input parameters.
            ParameterHelper.CheckNullParameter(claims, "claims");

            // - If no result has been given.
            if (businessResult == null)
            {
                // - Create it.
                businessResult = new BusinessResult();
            }

            // Each claim is kept only if no earlier claim in the same batch has exactly the same
            // name. Later copies get a unicity error and are left out of the database check. The
            // comparison is case sensitive and does not trim, so "Rouge" and "Rouge " both pass
            // this step.
            foreach (Common.List.Claim.Claim claim in claims)
            {
                // - If the claim is no in the same kind list.
                if (duplicatedClaims.Find(rs => rs.Name.Equals(claim.Name)) == null)
                {
                    // - Add.
                    duplicatedClaims.Add(claim);
                }
                // - Case the revendication given is même le nom. 
                else
                {
                    // The lambda names the Name field the error is attached to, and the claim name
                    // is passed as the message argument.
                    businessResult.AddError(() => claim.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.List.Claim.Message.ClaimUnicityError", new[] { claim.Name });
                }
            }

            // RequiresNew runs this check in its own transaction, apart from any ambient one. A
            // failure here therefore cannot roll back the caller's work.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session =
            new DataAccessSession<SqlDataExceptionHandler<object>>(null, System.Transactions.TransactionScopeOption.RequiresNew,
                                                                   businessResult))
            {

                foreach (Common.List.Claim.Claim claim in duplicatedClaims)
                {
                    // A null claim or a claim with an empty name is skipped, so it never reaches
                    // the database check.
                    if (claim != null && !string.IsNullOrEmpty(claim.Name))
                    {
                        // Vérification de l'utilisation du nom dans la BDD
                        query = "IF EXISTS (SELECT Id\r\n" +
                                "                                            FROM PV.Claim\r\n" +
                                "                                            WHERE Name = @Name\r\n" +
                                "                                            AND DomainId = @DomainId\r\n" +
                                "                                            AND Id <> @ClaimId)\r\n" +
                                "                                    SELECT 1\r\n" +
                                "                                ELSE\r\n" +
                                "                                    SELECT 0;";
                        // The query returns 1 when another row of the same estate already uses the
                        // name. Excluding the claim's own Id lets an update keep its current name
                        // without clashing with itself.
                        using (Data.SqlClient.DataAccessCommand queryCommand = session.CreateSqlCommand(query))
                        {
                            try
                            {
                                queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ClaimId", claim.Id));
                                // The name is trimmed for the database check only, while the
                                // in-batch comparison above uses the untrimmed value.
                                queryCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", claim.Name.Trim(), false));
                                queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                // Because of the IF EXISTS form, the query always yields one row,
                                // either 0 or 1.
                                if (queryCommand.ExecuteScalar().CommandResultAsInt.Value > 0)
                                {
                                    businessResult.AddError(() => claim.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.List.Claim.Message.ClaimUnicityError", new[] { claim.Name });
                                }

                            }
                            catch (Microsoft.Data.SqlClient.SqlException e)
                            {
                                new SqlDataExceptionHandler<Common.List.Claim.Claim>().Analyze(e, claim, businessResult);
                                // The error is recorded in businessResult first and then rethrown,
                                // so the caller receives both the recorded error and the
                                // exception.
                                throw;
                            }
                        }
                    }
                }// foreach

                // The session commits only when no violation has been recorded. This includes
                // in-batch duplicates and any violations already present in the result that was
                // passed in.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Méthode permettant de vérifier si une revendication est utilisée.
        /// </summary>
        /// <param name="claim">claim en cours de vérification</param>
        /// <param name="businessResult">Result of business rules check.</param>
        public static void CheckClaimUsed(Common.List.Claim.Claim claim, BusinessResult businessResult)
        {
            // - Query.
            string query;

            // - If no result has been given.
            if (businessResult == null)
            {
                // - Create it.
                businessResult = new BusinessResult();
            }

            // - Check input parameters.
            ParameterHelper.CheckNullParameter(claim, "claim");

            // A claim with an empty name returns without touching the database and records no
            // error.
            if (string.IsNullOrEmpty(claim.Name))
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session =
                new DataAccessSession<SqlDataExceptionHandler<object>>(null, System.Transactions.TransactionScopeOption.RequiresNew,
                                                                       businessResult))
            {
                // A claim counts as used when any PlantedGrape row of the same estate refers to
                // it.
                query = "IF EXISTS (SELECT ClaimId\r\n" +
                        "                                                FROM PV.PlantedGrape\r\n" +
                        "                                                WHERE ClaimId = @ClaimId\r\n" +
                        "                                                AND DomainId = @DomainId)\r\n" +
                        "                                SELECT 1\r\n" +
                        "                            ELSE\r\n" +
                        "                                SELECT 0;";

                using (Data.SqlClient.DataAccessCommand queryCommand = session.CreateSqlCommand(query))
                {
                    try
                    {
                        queryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ClaimId", claim.Id));
                        queryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // When a usage is found, a UsingError is recorded against the claim name.
                        if (queryCommand.ExecuteScalar().CommandResultAsInt.Value > 0)
                        {
                            businessResult.AddError(() => claim.Name, BusinessErrorKindsPV.EntityRef.UsingError, "Core.List.Claim.Message.ClaimUsed", new[] { claim.Name });
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException e)
                    {
                        new SqlDataExceptionHandler<Common.List.Claim.Claim>().Analyze(e, claim, businessResult);
                        // The handler records the error before the exception is rethrown to the
                        // caller.
                        throw;
                    }
                }

                // This condition is the reverse of the ones in the other methods: the session
                // completes only when violations exist.
                if (businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
        }
    }
}
