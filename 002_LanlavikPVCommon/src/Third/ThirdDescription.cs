using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>Description shared by all third parties.</summary>
    public class ThirdDescription
    {
        public string Name { get; set; }

        public string FirstName { get; set; }

        public string Email { get; set; }

        /// <summary>The user of the application the third is; null when none.</summary>
        public Guid? UserId { get; set; }

        public PostalAddress PostalAddress { get; set; } = new PostalAddress();

        public ThirdKind ThirdKind { get; set; } = new ThirdKind();

        public Guid? ImageId { get; set; }

        /// <summary>1 when the third has rights on all the farms of its group.</summary>
        public short HasAllFarmGroupRights { get; set; }

        public string Code { get; set; }

        public string Comment { get; set; }

        public string Telephone { get; set; }

        public string MobilePhone { get; set; }

        public string Fax { get; set; }

        public string UrlAddress { get; set; }

        /// <summary>National identification (SIRET in France).</summary>
        public string NationalIdentification { get; set; }

        /// <summary>Name of the third's image.</summary>
        public string Image { get; set; }

        public JuridicalStatusKinds JuridicalStatusId { get; set; }

        /// <summary>Aspect the third is drawn with on the maps; null when none.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }
    }
}
