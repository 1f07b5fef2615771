/*
 * Decides whether consent can be offered, based on the current user's role and the lookup
 * specifications given at construction.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third.Farm.InputFarm
{
	public class FieldViewConsentHelper
	{
		private readonly List<LookupSpecification> _lookupSpecifications;
		/// <summary>
		/// Matched as a substring anywhere in a subscription code, not only at its end.
		/// </summary>
		private readonly string                    _fieldViewSubscriptionCodeSuffix = "FIELDVIEW-DATA";

		public FieldViewConsentHelper(List<LookupSpecification> lookupSpecifications)
		{
			_lookupSpecifications = lookupSpecifications;
		}
		public bool CanConsent(string identificationCode)
		{
			if (identificationCode.IsNullOrEmpty())
			{
				return false;
			}

			// Only the code's emptiness matters here; the result is true only when the user has
			// one of the two roles and a matching specification exists.
			return
				(FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) || FunctionManagerClientHelper.IsIndividual())
				&& IsThereAFieldFiewSpecification();
		}

		public bool IsThereAFieldFiewSpecification()
		{
			if (_lookupSpecifications.IsNullOrEmpty())
			{
				return false;
			}

			foreach (LookupSpecification lookupSpecification in _lookupSpecifications)
			{
				// Null entries and null codes are skipped; the first match ends the scan.
				if (lookupSpecification?.SubscriptionCode != null && lookupSpecification.SubscriptionCode.Contains(_fieldViewSubscriptionCodeSuffix))
				{
					return true;
				}
			}

			return false;
		}
	}
}
