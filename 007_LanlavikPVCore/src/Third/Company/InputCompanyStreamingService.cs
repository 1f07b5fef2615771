/*
 * Exposes company load, add, update and delete as operations that each return a StreamResponse
 * carrying a stream and a BusinessResult. Add and update deserialize companies from the request
 * stream, run the unicity checks from CompanyRuleService, and call CompanyDalService only when no
 * violations were recorded; update also runs the kind-usage checks in between. Each method builds
 * its response inside try/finally and hands it over by clearing the local reference, so the
 * response is disposed only when an exception escapes before it is returned.
 */
using System;
using Lanlavik.Data;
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
    /// Service LoadCompany
    /// </summary> 
    public class InputCompanyStreamingService : ServiceBase, IInputCompanyStreamingService, IServiceBase
    {
        /// <summary>
        /// Load companies
        /// </summary>        
        /// <returns>A stream response holding the loaded companies</returns>
        public StreamResponse LoadCompanies(RequestCompanyParameters requestCompanyParameters)
        {
            // The loading level is fixed to Standard, while the info level, kind and aspect come
            // from the request.
            CompanyFilter filter = new CompanyFilter() { LoadingLevel = LoadingLevel.Standard };
            filter.CompanyInfoLevel = requestCompanyParameters.InfoLevel;
            filter.CompanyKind = requestCompanyParameters.CompanyKind;
            filter.LoadAspect = requestCompanyParameters.LoadAspect;

            BusinessResult<CompanyCollection> brCompanies = new BusinessResult<CompanyCollection>();

            StreamResponse response = null;

            StreamResponse streamRes = null;
            try
            {
                streamRes = new StreamResponse();
                streamRes.Br = new BusinessResult();
                // The DAL writes its violations into the response result, and the loaded
                // collection itself is wrapped as the response stream.
                brCompanies.Value = CompanyDalService.LoadCompanies(filter, null, streamRes.Br);

                streamRes.Stream = new CompanyStream(brCompanies.Value);
                streamRes.Br.Merge(brCompanies);
                // Moving the response into a separate variable and clearing streamRes means the
                // finally block disposes it only if an exception was thrown before this point.
                response = streamRes;
                streamRes = null;
            }
            finally
            {
                if (streamRes != null)
                    streamRes.Dispose();
            }

            return response;
        }

        /// <summary>
        /// Add companies
        /// </summary>
        public StreamResponse AddCompany(CompanyStreamParameters companyStreamParameters)
        {
            StreamResponse response = null;
            StreamResponse streamRes = null;
            try
            {
                streamRes = new StreamResponse();
                // The returned stream is an empty MemoryStream, so the outcome is reported only
                // through the response result.
                streamRes.Stream = new MemoryStream();
                streamRes.Br = new BusinessResult();

                BusinessResult br = new BusinessResult();
                CompanyCollection companies = CompanySerializer.Deserialize(companyStreamParameters.Stream);

                CompanyRuleService companyRuleService = new CompanyRuleService();
                // Unicity is checked into a separate result, which is merged into the response;
                // the decision to insert reads that separate result.
                companyRuleService.CheckUnicity(companies, br);
                streamRes.Br.Merge(br);

                if (!br.HasViolations())
                {
                    // The DAL response is disposed once its result is merged, so only its
                    // violations, not its stream, reach the caller.
                    using (StreamResponse addCompaniesResponse = CompanyDalService.AddCompanies(new CompanyFilter(), companies, new BusinessResult()))
                    {
                        streamRes.Br.Merge(addCompaniesResponse.Br);
                    }
                }
                response = streamRes;
                streamRes = null;
            }
            finally
            {
                if (streamRes != null)
                    streamRes.Dispose();
            }

            return response;

        }

        /// <summary>
        /// Update companies
        /// </summary>
        public StreamResponse UpdateCompany(CompanyStreamParameters companyStreamParameters)
        {
            StreamResponse response = null;
            StreamResponse streamRes = null;
            try
            {
                streamRes = new StreamResponse();
                streamRes.Stream = new MemoryStream();
                streamRes.Br = new BusinessResult();

                CompanyCollection companies = CompanySerializer.Deserialize(companyStreamParameters.Stream);

                CompanyRuleService companyRuleService = new CompanyRuleService();

                // Unlike AddCompany, violations go straight into the response result, so the later
                // HasViolations tests see both unicity and kind-usage outcomes.
                companyRuleService.CheckUnicity(companies, streamRes.Br);

                // Kind-usage checks run only when unicity passed, and the update runs only when
                // both passed.
                if (!streamRes.Br.HasViolations())
                    new CompanyRuleService().CheckCompanies(companies, streamRes.Br);
                if (!streamRes.Br.HasViolations())
                {
                    CompanyDalService companyDalService = new CompanyDalService();
                    // The update filter uses the Memory company info level.
                    companyDalService.UpdateCompanies(new CompanyFilter() { CompanyInfoLevel = Common.Third.Company.CompanyInfoLevels.Memory }, companies, streamRes.Br);
                }
                response = streamRes;
                streamRes = null;
            }
            finally
            {
                if (streamRes != null)
                    streamRes.Dispose();
            }

            return response;
        }

        /// <summary>
        /// Delete companies
        /// </summary>
        public StreamResponse DeleteCompanies(DocumentIdsParameters documentIdsParameters)
        {
            StreamResponse response = null;
            StreamResponse streamRes = null;
            try
            {
                BusinessResult businessResult = new BusinessResult();
                // With no ids, the DAL is not called and an empty response is returned.
                if (documentIdsParameters.Ids.Count > 0)
                {
                    // On this path the DAL creates the response, so no empty stream is allocated
                    // here.
                    streamRes = new CompanyDalService().DeleteCompanies(new CompanyFilter(), documentIdsParameters, businessResult);
                    streamRes.Br.Merge(businessResult); //Pour assurer le retour à minima des violations de validation issues de la couche métier (ex: Core/Third/Company.cs Rule.Load())
                }
                else
                {
                    streamRes = new StreamResponse();
                    streamRes.Stream = new MemoryStream();
                    streamRes.Br = new BusinessResult();

                }
                response = streamRes;
                streamRes = null;
            }
            finally
            {
                if (streamRes != null)
                    streamRes.Dispose();
            }
            return response;
        }
    }
}
