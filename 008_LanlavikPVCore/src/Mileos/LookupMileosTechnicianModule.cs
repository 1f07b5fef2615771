/*
 * Drives the technician lookup control through LookupMileosTechnicianDataProvider. Keys resolve to
 * entities and full lists load through the provider, with load violations raised via
 * ThrowBusinessResult. Each entry is shown as last name, first name and society in brackets.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Mileos
{
	public class LookupMileosTechnicianModule : UICustomLookupModule<LookupMileosTechnicianModule, LookupMileosTechnician, Guid, LookupMileosTechnicianFilter>
	{
        protected override LookupMileosTechnician KeyToEntity(Guid key)
		{
            return this.InstanceFor<LookupMileosTechnicianDataProvider>().GetEntity(key);
		}

        protected override IEnumerable<LookupMileosTechnician> LoadEntities()
		{
            BusinessResult businessResult;

            var entities = this.InstanceFor<LookupMileosTechnicianDataProvider>().GetEntities(this.Params.Entity, out businessResult);

            // Any violation aborts the load through ThrowBusinessResult rather than returning
            // possibly partial entities.
            if (businessResult.HasViolations()) ThrowBusinessResult(businessResult);

			return entities;
		}

        protected override string ViewToText(EntityViewBase<LookupMileosTechnician> view)
		{
			return string.Format("{0} {1} [{2}]", view.Entity.LastName, view.Entity.FirstName, view.Entity.Society);
		}
	}
}
