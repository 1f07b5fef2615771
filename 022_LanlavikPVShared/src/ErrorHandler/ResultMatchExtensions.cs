namespace Lanlavik.PV.Shared.ErrorHandler;

public static class ResultMatchExtensions
{
    /// <summary>
    /// Match over a <see cref="Result{TValue}"/> when the warnings are not needed: the value on
    /// success, the errors on failure.
    /// </summary>
    public static TOut Match<TValue, TOut>(this Result<TValue> result, Func<TValue, TOut> onSuccess, Func<List<Error>, TOut> onError)
        => result.IsSuccess ? onSuccess(result.Value) : onError(result.Errors);
}
