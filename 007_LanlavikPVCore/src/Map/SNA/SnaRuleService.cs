using System;
namespace Lanlavik.PV.Core.Map.SNA
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Map.SNA;
    using Lanlavik.PV.Core.Rules;
    using Lanlavik.PV.Common.Rules;

    /// <summary>
    /// Implémentation des règles applicatives pour la classe Sna.
    /// </summary>
    public static class SnaRuleService
    {
        /// <summary>
        /// Le chargement CheckUnicity permet de charger un bilan et de respecter l'unicité du SNA Node
        /// </summary>
        /// <param name="sna">Zone SNA</param>
        /// <returns>Un bilan avec un code erreur</returns>
        public static BusinessResult<Guid> CheckUnicity(Sna sna)
        {
            // The checker is disposed when the check ends, so it is never reused across calls.
            using (var checker = new SnaUnicityChecker())
            {
                var br = new BusinessResult<Guid>();

                br.Value = checker.Execute(sna);

                // A non-empty value is the Id of another SNA that already holds this
                // identification, so the result carries a blocking unicity violation.
                if (!br.Value.IsNullOrEmpty())
                {
                    // The SNA number goes into the message so the user can see which zone clashes.
                    br.Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Blocking, "Core.Map.SNA.Sna.SnaIdentification", sna.Number);
                }

                return br;
            }
        }
    }
}
