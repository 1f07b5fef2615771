namespace Lanlavik.Data
{
    /// <summary>The names of the properties the business rules set their violations on, by entity.</summary>
    public static class BusinessInformationsPV
    {
        /// <summary>The properties of a document category.</summary>
        public static class DocumentCategory
        {
            public const string NameProperty = "Name";

            public const string CodeProperty = "Code";
        }
    }
}
