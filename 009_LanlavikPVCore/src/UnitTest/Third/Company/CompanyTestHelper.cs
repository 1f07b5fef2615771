/*
 * Picks a random company id for generated test data from the lookup reached through a selection
 * property.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Core.UnitTest.Third.Company
{
    public class CompanyTestHelper : ThirdTestHelper
    {
        public static Guid GetRandomCompanyId(InputPropertyDescriptor selectionProperty, object selectionPropertySource, IObjectProvider provider)
        {
            // The lookup is named by the string "LookupCompany" and drawn through the given
            // property, source object and provider.
            LookupCompany randomLookupCompany = GetRandomLookupItem<LookupCompany>("LookupCompany", selectionProperty, selectionPropertySource, provider);
            // Returns Guid.Empty rather than null when nothing is found, so callers must test for
            // Guid.Empty.
            return randomLookupCompany != null ? randomLookupCompany.Id : Guid.Empty;
        }
    }
}
