/*
 * Binds the shared support entry view logic to equipment entries without adding anything.
 */
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Action.InputAction
{
    public class ActionSupportEquipmentView : ActionSupportProdFactView<ActionSupportEquipment, ActionSupportEquipmentView>
    {
    }
}
