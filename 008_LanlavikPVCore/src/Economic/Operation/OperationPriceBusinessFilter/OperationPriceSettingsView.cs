/*
 * View over OperationPriceSettings with no members of its own; all its behaviour comes from
 * EntityViewBase.
 */
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Economic.Operation.OperationPriceBusinessFilter
{
    public class OperationPriceSettingsView : EntityViewBase<OperationPriceSettings>
    {
    }
}
