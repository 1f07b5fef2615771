/*
 * Business-side consent record, identified by contract, concept, domain and concept instance, with
 * optional start and expiry times.
 */
using System;
namespace Lanlavik.PV.Consent
{
    public class Consent
    {
        public Guid ContractId { get; set; }
        public string ConceptId { get; set; }
        public int DomainId { get; set; }
        public string ConceptInstanceId { get; set; }
        public DateTime? StartingTime { get; set; }
        public DateTime? ExpiryTime { get; set; }

        /// <summary>
        /// True only when ExpiryTime is set and dated before today's local date; a null expiry or
        /// one dated today gives false.
        /// </summary>
        public bool IsExpiryTimeSuperiorThanActualDate()
        {
            if (ExpiryTime != null)
            {
                if(ExpiryTime.Value.Date < DateTime.Now.Date)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
