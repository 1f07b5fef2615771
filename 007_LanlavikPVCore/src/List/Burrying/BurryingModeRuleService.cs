/*
 * Validates fertilizer burrying modes before they are saved and returns the findings as
 * BusinessResult violations or warnings. Names must be unique both within the submitted batch and
 * among the current domain's stored modes. A stored mode whose NationalId differs from the
 * submitted one raises a warning. Modes without a NationalId can get a rights-dependent warning.
 * SQL errors from the uniqueness query are turned into violations by
 * SqlDataExceptionHandlerBurryingMode and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.Common;

using Lanlavik.Progiciel;
using Lanlavik.Data;

using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.List;
using BusinessErrorKinds=Lanlavik.Data.BusinessErrorKindsPV;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply.Fertilizer;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Classe de gestion des enfouissements d'engrais.
    /// </summary>
    public class BurryingModeRuleService : ServiceModel.ServiceBase
    {
        ///<summary>
        ///Vérifie s'il faut recalculer les besoins en azote, en fonction de la modification du coefficient de calcul.
        ///</summary>
        ///<param name="burryingMode">Mode d'enfouissement à enregistrer.</param>
        ///<returns>BusinessResult pour information à l'utilisateur.</returns>
        public BusinessResult CheckFertiCalcNeed(BurryingMode burryingMode)
        {
            BusinessResult businessResult = new BusinessResult();

            // The session gets businessResult so its exception handler can record database errors
            // against the same result that this method returns.
            using (DataAccessSession<SqlDataExceptionHandlerBurryingMode> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerBurryingMode>(businessResult))
            {
                // Returns 1 only when the stored row with this Id in the current domain has a
                // NationalId different from the submitted one, meaning the national reference
                // changed; a new mode has no stored row and yields 0.
                string query = @"IF EXISTS (SELECT PV.BurryingMode.Id
                                        FROM PV.BurryingMode
                                        WHERE 
                                            PV.BurryingMode.Id = @Id 
                                            AND PV.BurryingMode.DomainId = @DomainId 
                                            AND PV.BurryingMode.NationalId <> @NationalId) 
                                SELECT 1
                            ELSE
                                SELECT 0";

                using (var dbCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    dbCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dbCommand.SetParam("@Id", burryingMode.Id);
                    dbCommand.SetParam("@NationalId", burryingMode.NationalId);

                    // A null scalar becomes 0 through GetValueOrDefault, so no warning is raised
                    // in that case.
                    int? res = dbCommand.ExecuteScalar().CommandResultAsInt;

                    if (res.GetValueOrDefault() == 1)
                    {
                        // This is a warning, not an error, so callers that test only for
                        // violations can still save.
                        businessResult.AddWarning(BusinessErrorKinds.Sync.FertiRef.FertiCalcForBurryingMode,
                                               "Core.List.Crop.Message.FertiCalcNeededWarning",
                                               burryingMode.Id.ToString());
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Vérifie que les objets passés en paramètres ont une configuration valide.
        /// </summary>
        /// <param name="burryingModes">Liste de modes d'enfouissement d'engrais</param>
        /// <param name="businessResult">Objet de retour contenat les messages et erreurs de validité.</param>
        public void CheckBurryingModes(BurryingModeCollection burryingModes, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(burryingModes, nameof(burryingModes));
            // The new BusinessResult exists only inside this method, so findings are visible to
            // the caller only when the caller passed its own result.
            if (businessResult == null)
                businessResult = new BusinessResult();
            // Uniqueness is the only rule applied here.
            CheckBurryingModeUnicity(burryingModes, businessResult);
        }

        /// <summary>
        /// Vérifie l'unicité du mode d'enfouissement à enregistrer
        /// </summary>
        /// <param name="burryingModes">Collection des modes d'enfouissement à enregistrer.</param>
        /// <param name="businessResult">Objet de retour contenant les violations de règles métiers.</param>
        /// <exception cref="ArgumentNullException"><para><paramref name="burryingModes"/> vaut <c>null</c>.</para></exception>
        public void CheckBurryingModeUnicity(BurryingModeCollection burryingModes, BusinessResult businessResult)
        {
            string query;
            BurryingModeCollection distinctBurryingModes = new BurryingModeCollection();

            ParameterHelper.CheckNullParameter(burryingModes, nameof(burryingModes));

            if (businessResult == null)
                businessResult = new BusinessResult();

            foreach (BurryingMode burryingMode in burryingModes)
            {
                // Duplicates inside the batch are matched with an exact, case-sensitive string
                // comparison. The first occurrence is kept and each later one gets an error. For
                // example, names A, B, A leave A and B for the database check, and the third item
                // is flagged.
                if (distinctBurryingModes.Find(bm => bm.Name == burryingMode.Name) == null)
                    distinctBurryingModes.Add(burryingMode);
                else
                    businessResult.EntitiesRef[burryingMode].PropertiesRef["Name"].Violations.Add(BusinessErrorKinds.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Burrying.Message.BurryingModeUnicityError", new[] { burryingMode.Name });
            }

            // One connection serves every database lookup in the loop below.
            using (var conn = new Lanlavik.Progiciel.Data.Connect())
            {

                foreach (BurryingMode burryingMode in distinctBurryingModes)
                {
                    // Null entries and empty names skip the database check, so they are never
                    // reported as duplicates of stored modes.
                    if (burryingMode != null && string.IsNullOrEmpty(burryingMode.Name) == false)
                    {

                        // Id <> @BurryingModeId leaves out the mode's own row, so an update that
                        // keeps the same name is not flagged against itself.
                        query = @"IF EXISTS (SELECT Id
                                                                FROM PV.BurryingMode
                                                                WHERE Name = @Name
                                                                AND DomainId = @DomainId
                                                                AND Id <> @BurryingModeId)
                                                        SELECT 1
                                                    ELSE
                                                        SELECT 0;";

                        using (SqlCommand command = conn.CreateSqlCommand(query))
                        {
                            conn.Open();
                            try
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@BurryingModeId", burryingMode.Id));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", burryingMode.Name, false));
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                // The query always selects 0 or 1, so the cast to int holds and a
                                // value above 0 means another mode in the domain already has this
                                // name.
                                int count = (int)command.ExecuteScalar();
                                if (count > 0)
                                    businessResult.EntitiesRef[burryingMode].PropertiesRef["Name"].Violations.Add(BusinessErrorKinds.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Burrying.Message.BurryingModeUnicityError", new[] { burryingMode.Name });
                            }
                            catch (SqlException Ex)
                            {
                                SqlDataExceptionHandlerBurryingMode sqlDataExceptionHandlerBurryingMode = new SqlDataExceptionHandlerBurryingMode();
                                // The handler records the SQL error against this burrying mode in
                                // businessResult before the exception is rethrown, so the caller
                                // gets both the violation and the exception.
                                sqlDataExceptionHandlerBurryingMode.Analyze(Ex, burryingMode, businessResult);
                                throw;
                            }
                        }
                    }
                }
            }
        }

        ///<summary>
        ///Permet de calculer l'erreur d'enfouissement d'engrais organique.
        ///</summary>
        ///<param name="burryingMode">Mode d'enfouissement concerné.</param>
        ///<returns>BusinessResult contenant erreur d'enfouissement d'engrais organique.</returns>
        public static BusinessResult CheckEfficiencyCoefficient(BurryingMode burryingMode)
        {
            // The public wrapper only forwards to CheckCoeff10, and each call returns a new result
            // that callers merge into their own.
            return BurryingModeRuleService.CheckCoeff10(burryingMode);
        }

        private static BusinessResult CheckCoeff10(BurryingMode burryingMode)
        {
            // [EvolutionBRH 01-14-2022] Afficher l’avertissement de 10 % N - K2O à un seul endroit
            BusinessResult result = new BusinessResult();
            // The warning is considered only when GuidHelper.IsNullOrEmpty reports that the mode
            // has no NationalId.
            if (GuidHelper.IsNullOrEmpty(burryingMode.NationalId))
            {
                // Errors raised while the function rights are loaded go into the same result that
                // is returned.
                FunctionManager functions = ComputeRightDalService.GetFunctions(null, result, false);
                // The first gate passes when function "125" has any right other than None, or when
                // FertilizerRuleService.CheckPPF(null) is true.
                if (functions.GetFunction("125").RightType != RightType.None || FertilizerRuleService.CheckPPF(null).Value)
                {
                    // Function "241" must also have a right other than None, so the second
                    // condition narrows the first instead of replacing it.
                    if (functions.GetFunction("241").RightType != RightType.None)
                    {
                        // The expression ties the warning to the NationalId property, so it is
                        // shown against that field.
                        result.AddWarning<Guid?>(() => burryingMode.NationalId, BusinessErrorKinds.EntityRef.EntityRefBase, "Core.List.Burrying.Message.MessageAlerteCoeff10");
                    }
                }
            }

            return result;
        }
    }
}
