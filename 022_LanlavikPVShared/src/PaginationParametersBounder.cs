namespace Lanlavik.PV.Shared;

/// <summary>
/// Bounds the page and limit a caller asks for: a limit of 0 or less takes the default, a limit
/// above the maximum takes the maximum, a page below 1 takes the default page.
/// </summary>
public sealed class PaginationParametersBounder(int defaultPage, int defaultLimit, int maxLimit)
{
    public int DefaultPage { get; } = defaultPage;

    public int DefaultLimit { get; } = defaultLimit;

    public int MaxLimit { get; } = maxLimit;

    public PaginationParameter ToPaginationParameter(int limit, int page, string sort)
    {
        var boundedLimit = limit <= 0 ? DefaultLimit : Math.Min(limit, MaxLimit);
        var boundedPage = page < 1 ? DefaultPage : page;
        return new PaginationParameter(boundedPage, boundedLimit, sort);
    }
}
