namespace Lanlavik.PV.Common.Map.Copy
{
    /// <summary>An external variable name mapped onto the code of an internal variable (PV.CopyToExternalVariableMapping).</summary>
    public class ExternalVariableMapping
    {
        public ExternalVariableMapping()
        {
        }

        public ExternalVariableMapping(string internalVarCode, string externalVarName)
        {
            InternalVarCode = internalVarCode;
            ExternalVarName = externalVarName;
        }

        public string InternalVarCode { get; set; }

        public string ExternalVarName { get; set; }
    }
}
