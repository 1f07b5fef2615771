/*
 * Carries the new start and expiry times for a consent update. Both are optional and marked for
 * UTC validation.
 */
using System;
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Consent
{
    public class ConsentPutWebDto
    {
        [UtcValidatorAttribute]
        public DateTime? StartingDate { get; set; }

        [UtcValidatorAttribute]
        public DateTime? ExpiryDate { get; set; }
    }
}
