namespace Lanlavik.PV.Core.Action
{
    /// <summary>Keys of the action resources the action services name (the resource files themselves are not in the first
    /// commit): each key is the resource's name, as the other action messages are named.</summary>
    public static class Label
    {
        public static class Message
        {
            public const string ActionSupplyFKSupplyId = "Core.Action.Message.ActionSupplyFKSupplyId";
            public const string ActionSupplyFKTargetId = "Core.Action.Message.ActionSupplyFKTargetId";
            public const string ActionSupplyFKTreatmentKindId = "Core.Action.Message.ActionSupplyFKTreatmentKindId";
            public const string ActionWeatherFKAction = "Core.Action.Message.ActionWeatherFKAction";
        }
    }
}
