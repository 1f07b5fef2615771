namespace Lanlavik.PV.Shared;

/// <summary>
/// An <see cref="ApiBusinessResult"/> carrying the value of the answer in "result".
/// </summary>
public class ApiBusinessResult<T> : ApiBusinessResult
{
    public T? Result { get; set; }
}
