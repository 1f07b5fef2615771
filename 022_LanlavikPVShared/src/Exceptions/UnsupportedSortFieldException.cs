namespace Lanlavik.PV.Shared.Exceptions;

/// <summary>
/// Exception accrue lors d'une opération de tri (orderby) si le sort reçu en paramètres n'est pas correct
/// </summary>
public sealed class UnsupportedSortFieldException : Exception
{
    /// <summary>
    /// The field is only placed in the message; no property keeps it separately.
    /// </summary>
    public UnsupportedSortFieldException(string field)
        : base($"Sort field '{field}' is not supported.")
    {
    }
}
