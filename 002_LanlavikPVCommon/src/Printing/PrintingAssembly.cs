namespace Lanlavik.PV.Common.Printing
{
    /// <summary>How the documents of a group printing are assembled (PV.GroupPrintingSettings.PrintingAssemblyId; the ids are chosen).</summary>
    public enum PrintingAssembly
    {
        /// <summary>One file for the whole printing.</summary>
        Printing = 1,

        /// <summary>One file a farm.</summary>
        FarmAssembly = 2,

        /// <summary>One file a document.</summary>
        File = 3,

        /// <summary>One file a sheet.</summary>
        GroupBySheet = 4,

        /// <summary>As the document category says.</summary>
        AssemblyUsingDocumentCategory = 5
    }
}
