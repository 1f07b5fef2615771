using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// A label read from an import file and the product item it is associated with (the BusinessId of each
    /// kind). A row with neither side filled is a label left unmapped.
    /// </summary>
    public abstract class RecognitionBase
    {
        // Codes of the import variables a recognition searches on (the keys of an import's columns).
        public const string COLUMN_CROP_NAMEP = "VAR_CROP_NAMEP";
        public const string COLUMN_CROP_NAMEIP = "VAR_CROP_NAMEIP";
        public const string COLUMN_CROP_NAMEIS = "VAR_CROP_NAMEIS";
        public const string COLUMN_CROP_BOTANICALSPECIES_NAME = "VAR_CROP_BOTANICALSPECIES";
        public const string COLUMN_CROP_CODEPAC = "VAR_CROP_CODEPAC";
        public const string COLUMN_CROP_CODERN = "VAR_CROP_CODERN";
        public const string COLUMN_CROP_CODEOFAG = "VAR_CROP_CODEOFAG";
        public const string COLUMN_EXTERNALTHIRD_NAME = "VAR_EXTERNALTHIRD_NAME";
        public const string COLUMN_EXTERNALTHIRD_FIRSTNAME = "VAR_EXTERNALTHIRD_FIRSTNAME";
        public const string COLUMN_FARMGROUP_ID = "VAR_FARMGROUP_ID";
        public const string COLUMN_FARMGROUP_SIRET = "VAR_FARMGROUP_SIRET";

        /// <summary>The label as it stands in the imported file.</summary>
        public string AssociationLabel { get; set; }

        /// <summary>The association row that ties the label to the item (a new id for a label not yet associated).</summary>
        public Guid AssociationId { get; set; }

        /// <summary>How the label was matched.</summary>
        public RecognitionState State { get; set; }
    }
}
