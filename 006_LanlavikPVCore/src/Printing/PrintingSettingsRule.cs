/*
 * Sets country-based printing defaults: the printing date is shown for every code except exactly
 * "FR", so "fr" and null still show it.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Printing
{
    public static class PrintingSettingsRule
    {
        public static void InitializeDefaultValues( PrintingSettings printingSettings, string countryCode )
        {
            printingSettings.IsPrintingDateDisplayed = countryCode != "FR";
        }
    }
}
