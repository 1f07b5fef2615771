namespace Lanlavik.PV.Core.Mobility
{
  /// <summary>
  /// The possible return codes.
  /// </summary>
  public enum CanConvertPCFormatResult
  {
    /// <summary>
    /// First member, so default(CanConvertPCFormatResult) is Undefined, which is distinct from
    /// None.
    /// </summary>
    Undefined,
    None,
    NoConvert,
    Convert,
  };
}
