namespace Lanlavik.Data
{
    /// <summary>The resource keys of the messages the business rules give with their violations, by entity.</summary>
    public static class BusinessMessagesPV
    {
        /// <summary>The messages of the document category rules (the name or code taken, the code's format).</summary>
        public static class DocumentCategory
        {
            /// <summary>Another category of the same kind (referential or not) has the name ({0}).</summary>
            public const string DocumentCategoryUnicityError = "Core.Printing.DocumentCategory.Message.DocumentCategoryUnicityError";

            /// <summary>Another category has the code ({0}).</summary>
            public const string DocumentCategoryCodeUnicityError = "Core.Printing.DocumentCategory.Message.DocumentCategoryCodeUnicityError";

            /// <summary>The code has fewer than 3 characters.</summary>
            public const string DocumentCategoryCodeTooShort = "Core.Printing.DocumentCategory.Message.DocumentCategoryCodeTooShort";

            /// <summary>The code holds characters outside the ones allowed.</summary>
            public const string DocumentCategoryCodeFormat = "Core.Printing.DocumentCategory.Message.DocumentCategoryCodeFormat";
        }
    }
}
