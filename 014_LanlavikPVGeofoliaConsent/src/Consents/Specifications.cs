/*
 * Data shapes for consent queries and consent intents. ConsentInput holds one contract and concept
 * with paging values. GetConsentedRequest holds one contract, a list of concept ids and a numeric
 * concept id. ConsentIntent and AddConsentIntentRequestDTO have the same fields except Rule. The
 * DTO's IntentRuleDTO holds lists of farm and crop ids plus a flag, while IntentRule holds a
 * single farm and an optional crop.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.GeofoliaConsent.Consents
{
    public class ConsentInput
    {
        public required Guid ContractId
        {
            get; set;
        }
        public required string ConsentConceptId
        {
            get; set;
        }
        /// <summary>
        /// Page and Limit default to 0 when unset, and no range is enforced here.
        /// </summary>
        public int Page
        {
            get; set;
        }

        public int Limit
        {
            get; set;
        }

    }

    public class GetConsentedRequest
    {
        public required Guid ContractId
        {
            get; set;
        }
        /// <summary>
        /// Despite the singular name this is a list of strings, separate from the int ConceptId
        /// below.
        /// </summary>
        public required List<string> ConsentConceptId
        {
            get; set;
        }
        public required int ConceptId
        {
            get; set;
        }
    }

    public class ConsentIntent
    {
        public Guid ContractId
        {
            get; set;
        }
        public Guid SessionId
        {
            get; set;
        }
        public IntentTarget Target
        {
            get; set;
        }
        public IntentAction Action
        {
            get; set;
        }
        public Guid? Id
        {
            get; set;
        }
        public IntentRule? Rule
        {
            get; set;
        }
        /// <summary>
        /// Not nullable, unlike CreationDate and ExpiryDate, so it is DateTime.MinValue if never
        /// set.
        /// </summary>
        public DateTime TimeStamp
        {
            get; set;
        }
        public DateTime? CreationDate
        {
            get; set;
        }
        public DateTime? ExpiryDate
        {
            get; set;
        }

        /// <summary>
        /// Leaves every property at its default: Guid fields empty, enums at their zero value, and
        /// nullable fields null.
        /// </summary>
        public ConsentIntent() { }


        /// <summary>
        /// Copies each argument to the matching property without any checks.
        /// </summary>
        public ConsentIntent(Guid contractId, Guid sessionId, IntentTarget target, IntentAction action, Guid? id, IntentRule? rule, DateTime timeStamp, DateTime? creationDate, DateTime? expiryDate)
        {
            ContractId = contractId;
            SessionId = sessionId;
            Target = target;
            Action = action;
            Id = id;
            Rule = rule;
            TimeStamp = timeStamp;
            CreationDate = creationDate;
            ExpiryDate = expiryDate;
        }
    }

    public class AddConsentIntentRequestDTO
    {
        public Guid ContractId
        {
            get; set;
        }
        public Guid SessionId
        {
            get; set;
        }
        public IntentTarget Target
        {
            get; set;
        }
        public IntentAction Action
        {
            get; set;
        }
        public Guid? Id
        {
            get; set;
        }
        /// <summary>
        /// Unlike ConsentIntent.Rule, this rule holds lists of farm and crop ids instead of one
        /// pair.
        /// </summary>
        public IntentRuleDTO? Rule
        {
            get; set;
        }
        public DateTime TimeStamp
        {
            get; set;
        }
        public DateTime? CreationDate
        {
            get; set;
        }
        public DateTime? ExpiryDate
        {
            get; set;
        }
    }

    public class IntentRuleDTO
    {
        public List<Guid>? FarmIds
        {
            get; set;
        }
        public List<Guid>? CropIds
        {
            get; set;
        }

        /// <summary>
        /// Defaults to false when not supplied.
        /// </summary>
        public Boolean IncludeFieldsWithoutCrop
        {
            get; set;
        }
    }

    public class IntentRule
    {
        public Guid FarmId
        {
            get; set;
        }
        /// <summary>
        /// Null when the rule names no crop, while FarmId is always a Guid.
        /// </summary>
        public Guid? CropId
        {
            get; set;
        }
        

        /// <summary>
        /// Leaves FarmId as Guid.Empty and CropId null.
        /// </summary>
        public IntentRule() { }

    public IntentRule(Guid farmId, Guid? cropId)
        {
            FarmId = farmId;
            CropId = cropId;
        }
    }
}
