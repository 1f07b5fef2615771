namespace Lanlavik.PV.Core.Map.Copy
{
    /// <summary>An attribute of the objects of a virtual (external) sheet, offered to the copy's variable mapping by its name.</summary>
    public class ExternalVariable
    {
        public ExternalVariable(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
