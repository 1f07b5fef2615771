using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the work plan: the work provider (ETA) the actions were given to and the protective equipment to wear.
    /// </summary>
    public class WorkPlanDocumentParameters : ActionSelectionDocumentParameters
    {
        /// <summary>
        /// Work provider (ETA) of the work plan.
        /// </summary>
        public Guid? ETAId { get; set; }

        /// <summary>
        /// Name of the work provider.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// First name of the work provider.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Address of the work provider.
        /// </summary>
        public string Adress { get; set; }

        /// <summary>
        /// Address complement of the work provider.
        /// </summary>
        public string AdressComplement { get; set; }

        /// <summary>
        /// Postal code of the work provider.
        /// </summary>
        public string PostalCode { get; set; }

        /// <summary>
        /// City of the work provider.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Telephone of the work provider.
        /// </summary>
        public string Telephone { get; set; }

        /// <summary>
        /// Mobile phone of the work provider.
        /// </summary>
        public string MobilePhone { get; set; }

        /// <summary>
        /// Approval number of the work provider.
        /// </summary>
        public string ApprovalNumber { get; set; }

        /// <summary>
        /// Text listing the personal protective equipment to wear.
        /// </summary>
        public string PersonalProtectiveEquipmentInfo { get; set; }
    }
}
