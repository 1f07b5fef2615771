/*
 * Parameter object for the action data generation helper, adding an info level and counts of
 * plots, supplies, thirds and equipment to the common generation settings.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.TestUtils;
using System;

namespace Lanlavik.PV.Core.Action
{
    public class ActionDataGenerationParameters : DataGenerationParameters<InputActionModule, Common.Action.Action, ActionView>
    {
        public ActionInfoLevels ActionInfoLevels { get; set; }

        public int PlotCount { get; set; }
        public int SupplyCount { get; set; }
        public int ThirdCount { get; set; }
        public int EquipmentCount { get; set; }
    }
}
