/*
 * Declares four company operations: loading, adding, updating and deleting. Each takes one
 * parameter object and returns a StreamResponse, with no BusinessResult beside it. Deletion takes
 * DocumentIdsParameters rather than company objects.
 */
using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;
using System.IO;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
    /// Contrat du service InputCompanyStreamingService
    /// </summary>
    public interface IInputCompanyStreamingService
    {
        StreamResponse LoadCompanies(RequestCompanyParameters requestCompanyParameters);

        StreamResponse AddCompany(CompanyStreamParameters companyStreamParameters);

        StreamResponse UpdateCompany(CompanyStreamParameters companyStreamParameters);

        StreamResponse DeleteCompanies(DocumentIdsParameters documentIdsParameters);
    }
}
