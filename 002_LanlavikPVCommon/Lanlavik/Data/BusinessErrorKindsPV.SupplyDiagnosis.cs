/*
 * Numeric codes of the supply-diagnosis warnings, 35001 to 35003: negative stock, an action
 * without supply, and an action supply without a dose.
 */
namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Warnings of the supply diagnoses (part 010, Diagnosis/Supply).</summary>
        public static class SupplyDiagnosis
        {
            public const int NegativeSupplyStockWarning = 35001;

            public const int ActionWithoutSupplyWarning = 35002;

            public const int ActionSupplyWithoutDoseWarning = 35003;
        }
    }
}
