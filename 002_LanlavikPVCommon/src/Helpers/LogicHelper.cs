namespace Lanlavik.PV.Common.Helpers
{
    /// <summary>The values of the logical (yes/no) columns the entities hold as short.</summary>
    public static class LogicHelper
    {
        public const short TRUE = 1;

        public const short FALSE = 0;
    }
}
