/*
 * Closes SqlDataExceptionHandler over ActionSupportSupplyTfi; the TFI data sessions use it as
 * their handler type.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Tfi;

namespace Lanlavik.PV.Engine.Tfi
{
    public sealed class SqlDataExceptionHandlerActionSupportSupplyTfi : SqlDataExceptionHandler<ActionSupportSupplyTfi>
    {
    }
}
