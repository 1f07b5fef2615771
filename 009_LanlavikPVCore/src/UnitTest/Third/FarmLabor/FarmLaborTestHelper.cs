using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.UITestUtils;


namespace Lanlavik.PV.Core.UnitTest.Third.FarmLabor
{
    /// <summary>
    /// Random value helpers for farm worker tests.
    /// </summary>
    public class FarmLaborTestHelper : ThirdTestHelper
    {
        #region Méthodes publiques
        /// <summary>
        /// Retourne un type de salarié aléatoire.
        /// </summary>
        /// <returns>Catégorie de main-d'œuvre.</returns>
        public static FarmLaborKinds GetRandomFarmLaborKind()
        {
          // Any FarmLaborKinds value can come back, including Undefined.
          return UILoadTestHelper.GetRandomEnumValue<FarmLaborKinds>();
        }
        #endregion
    }
}
