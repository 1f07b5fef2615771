namespace Lanlavik.PV.Common
{
    /// <summary>Type of the values of a variable (PV.Variable.VariableTypeKindId); the number chosen here.</summary>
    public enum VariableTypeKind
    {
        Decimal = 2
    }
}
