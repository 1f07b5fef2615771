namespace Lanlavik.PV.Common.Right
{
    /// <summary>The loading levels a load of rights tests on RightFilter.LoadingLevel: WithIds, only the rights of
    /// RightFilter.Ids (the ids list level).</summary>
    public static class LoadingLevels
    {
        public const LoadingLevel WithIds = LoadingLevel.IdsList;
    }
}
