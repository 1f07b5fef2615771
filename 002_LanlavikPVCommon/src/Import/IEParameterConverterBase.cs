namespace Lanlavik.PV.Common.Import
{
    /// <summary>Base of the parameters of an import/export file converter: the folder it reads or writes, the client's domain
    /// name and the name of the import/export the file belongs to (the converter views show and edit them).</summary>
    public abstract class IEParameterConverterBase
    {
        public string DirectoryName { get; set; }

        public string DomainClientName { get; set; }

        public string IEName { get; set; }
    }
}
