/*
 * Reads and writes companies, each stored as a PV.Company row paired with the PV.Third row that
 * shares its id and domain. Loading builds one SELECT whose WHERE clause grows with the chosen id
 * list and kind, then maps each row through ReadCompany. Adds and updates run in a new transaction
 * on one connection: the third part goes through the inherited ThirdDalService methods first, then
 * WriteCompany sends the company row, with the bitmaps copied from streams into byte arrays.
 * Deletes remove the company rows before the thirds they hang on. SQL errors end up in the shared
 * BusinessResult, which also decides whether each unit of work is completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.ServiceModel.Streaming;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.Company
{
    using Company = Lanlavik.PV.Common.Third.Company.Company;

    /// <summary>
    /// Data access of the companies (PV.Company on PV.Third): their loading, by ids or by the user's default filter,
    /// and their adds, updates and deletes, each third first through <see cref="ThirdDalService"/>.
    /// The first commit gives PV.Company's CompanyId, DomainId and CompanyKindId; the page bitmaps' columns are named here.
    /// </summary>
    public class CompanyDalService : ThirdDalService
    {
        /// <summary>
        /// Shared by the load query and read back by ReadCompany through these aliases; ReadCompany
        /// reads by alias name, so an alias renamed here must be renamed there too.
        /// </summary>
        private const string CompanyColumns = @"PV.Company.CompanyId AS CompanyId, PV.Company.CompanyKindId AS CompanyKindId,
            PV.Company.HeaderPageBitmapName AS HeaderPageBitmapName, PV.Company.HeaderPageBitmap AS HeaderPageBitmap,
            PV.Company.TitlePageBitmapName AS TitlePageBitmapName, PV.Company.TitlePageBitmap AS TitlePageBitmap,
            PV.Third.Name AS Name, PV.Third.Code AS Code, PV.Third.NationalIdentification AS NationalIdentification,
            PV.Third.Address AS Address, PV.Third.AddressComplement AS AddressComplement, PV.Third.PostalCode AS PostalCode,
            PV.Third.CityCode AS CityCode, PV.Third.Telephone AS Telephone, PV.Third.Fax AS Fax,
            PV.Third.EmailAddress AS EmailAddress, PV.Third.UrlAddress AS UrlAddress, PV.Third.Comment AS Comment";

        /// <summary>
        /// The companies of the domain: those given (companyIds, when any), else in a synchronisation those of the
        /// synchronisation's filter, else those of the user's default filter; of the filter's kind when it names one.
        /// </summary>
        public static CompanyCollection LoadCompanies(CompanyFilter companyFilter, List<Guid> companyIds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companyFilter, "companyFilter");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Takes the first non-empty list: explicit companyIds win, then the synchronisation
            // filter's ids, then the default filter's ids, which may be null. For example, with
            // companyIds empty and SyncFilter.CompanyIds = {A}, only company A is selected even if
            // the default filter lists others.
            List<Guid> ids = companyIds != null && companyIds.Count > 0 ? companyIds
                : companyFilter.SyncFilter != null && companyFilter.SyncFilter.CompanyIds != null && companyFilter.SyncFilter.CompanyIds.Count > 0 ? companyFilter.SyncFilter.CompanyIds
                : companyFilter.DefaultFilterSettings?.CompanyIds;
            // The join matches on domain as well as id, so a third of another domain with the same
            // id never pairs with this company.
            string query = "SELECT " + CompanyColumns + @"
                FROM PV.Company
                INNER JOIN PV.Third ON (PV.Third.Id = PV.Company.CompanyId AND PV.Third.DomainId = PV.Company.DomainId)
                WHERE PV.Company.DomainId = @DomainId";
            // An empty or null list adds no id restriction, so every company of the domain is
            // loaded rather than none.
            if (ids != null && ids.Count > 0)
            {
                query += " AND PV.Company.CompanyId IN (SELECT Id FROM @CompanyIds)";
            }
            // CompanyKind.None means any kind; any other value restricts the rows to that kind.
            if (companyFilter.CompanyKind != CompanyKind.None)
            {
                query += " AND PV.Company.CompanyKindId = @CompanyKindId";
            }

            // Created before the query, so a query with no rows gives an empty collection rather
            // than null.
            CompanyCollection companies = new CompanyCollection();
            try
            {
                // Complete is reached only after every row has been read.
                using (DataAccessSession<SqlDataExceptionHandlerCompany> session = new DataAccessSession<SqlDataExceptionHandlerCompany>(null, businessResult))
                using (DataAccessCommand command = session.CreateSqlCommand(query + ";"))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Guarded by the same test as the IN clause, so @CompanyIds is bound exactly
                    // when the query text refers to it.
                    if (ids != null && ids.Count > 0)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", ids));
                    }
                    // Mirrors the kind test above so @CompanyKindId exists only when the clause
                    // uses it.
                    if (companyFilter.CompanyKind != CompanyKind.None)
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CompanyKindId", (int)companyFilter.CompanyKind));
                    }
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            companies.Add(ReadCompany(reader));
                        }
                    }
                    session.Complete();
                }
            }
            catch (SqlException sqlException)
            {
                // A SQL error is reported into businessResult and gives null, as opposed to the
                // empty collection of a query with no rows.
                new SqlDataExceptionHandlerCompany().Analyze(sqlException, businessResult);
                return null;
            }
            return companies;
        }

        /// <summary>Adds companies: all their thirds first, then their company rows, in one transaction.</summary>
        public static StreamResponse AddCompanies(CompanyFilter companyFilter, List<Company> companies, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companies, "companies");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // CompanyId is the id of the third added just before, so the company row takes its
            // identity from its third.
            const string addQuery = @"INSERT INTO PV.Company (CompanyId, DomainId, CompanyKindId, HeaderPageBitmapName, HeaderPageBitmap, TitlePageBitmapName, TitlePageBitmap)
                VALUES (@CompanyId, @DomainId, @CompanyKindId, @HeaderPageBitmapName, @HeaderPageBitmap, @TitlePageBitmapName, @TitlePageBitmap);";

            // RequiresNew keeps this work apart from any ambient transaction; nothing is kept
            // unless Complete is reached, and disposing the scope otherwise rolls back both thirds
            // and company rows.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();
                // Null entries are skipped here and in the second loop alike, so both loops see
                // the same companies. The loop stops at the first third that fails.
                foreach (Company company in companies.Where(item => item != null))
                {
                    AddThird(company, connect, businessResult);
                    if (!businessResult.IsSuccess)
                    {
                        break;
                    }
                }
                // Company rows are written only after every third succeeded, so each insert refers
                // to a third already added in this transaction.
                if (!businessResult.HasViolations())
                {
                    foreach (Company company in companies.Where(item => item != null))
                    {
                        // WriteCompany returns false after reporting the error, which stops the
                        // loop at the first failing company.
                        if (!WriteCompany(addQuery, company, connect, businessResult))
                        {
                            break;
                        }
                    }
                }
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            // The stream is always a new empty one; the outcome travels in Br.
            return new StreamResponse { Stream = new MemoryStream(), Br = businessResult };
        }

        /// <summary>Updates companies: each third (its description), then its company row, in one transaction.</summary>
        public StreamResponse UpdateCompanies(CompanyFilter companyFilter, List<Company> companies, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companies, "companies");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // Matches on id and domain; a company with no row updates nothing and raises no error,
            // so WriteCompany still returns true.
            const string updateQuery = @"UPDATE PV.Company SET CompanyKindId = @CompanyKindId,
                    HeaderPageBitmapName = @HeaderPageBitmapName, HeaderPageBitmap = @HeaderPageBitmap,
                    TitlePageBitmapName = @TitlePageBitmapName, TitlePageBitmap = @TitlePageBitmap
                WHERE CompanyId = @CompanyId AND DomainId = @DomainId;";

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            using (Connect connect = new Connect())
            {
                connect.Open();
                foreach (Company company in companies.Where(item => item != null))
                {
                    // Only the third's description level is updated, before its company row.
                    UpdateThird(company, ThirdInfoLevels.Description, connect, businessResult);
                    // The short-circuit keeps WriteCompany from running once the third update has
                    // recorded violations.
                    if (businessResult.HasViolations() || !WriteCompany(updateQuery, company, connect, businessResult))
                    {
                        break;
                    }
                }
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            return new StreamResponse { Stream = new MemoryStream(), Br = businessResult };
        }

        /// <summary>Deletes companies: their company rows, then their thirds and what hangs on them.</summary>
        public StreamResponse DeleteCompanies(CompanyFilter companyFilter, DocumentIdsParameters documentIdsParameters, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(documentIdsParameters, "documentIdsParameters");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            // A null id list counts as empty, and with no ids nothing is deleted and
            // businessResult comes back unchanged.
            List<Guid> ids = documentIdsParameters.Ids ?? new List<Guid>();
            if (ids.Count > 0)
            {
                using (DataAccessSession<SqlDataExceptionHandlerCompany> session = new DataAccessSession<SqlDataExceptionHandlerCompany>(null, businessResult))
                {
                    // Company rows go first, then the thirds they hang on.
                    using (DataAccessCommand command = session.CreateSqlCommand("DELETE FROM PV.Company WHERE DomainId = @DomainId AND CompanyId IN (SELECT Id FROM @CompanyIds);"))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", ids));
                        command.ExecuteNonQuery();
                    }
                    if (!businessResult.HasViolations())
                    {
                        // Runs on the session's connection, so both deletes belong to the session
                        // that Complete ends below.
                        DeleteThirds(ids, session.Connection, businessResult);
                    }
                    if (!businessResult.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }
            return new StreamResponse { Stream = new MemoryStream(), Br = businessResult };
        }

        /// <summary>
        /// Binds the same seven parameters for both the insert and the update text, so either query
        /// must name exactly these; after a SqlException it reports the company-specific error and
        /// returns false.
        /// </summary>
        private static bool WriteCompany(string query, Company company, Connect connect, BusinessResult businessResult)
        {
            try
            {
                using (SqlCommand command = connect.CreateSqlCommand(query))
                {
                    // A null Description is written as a new CompanyDescription, so the row takes
                    // that object's default kind, names and bitmaps.
                    CompanyDescription description = company.Description ?? new CompanyDescription();
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", company.Id));
                    // The domain always comes from CreateDomainIdParameter, never from the company
                    // itself.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@CompanyKindId", description.CompanyKindId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@HeaderPageBitmapName", description.HeaderPageBitmapName, true));
                    // A null stream becomes a null array through ReadAll.
                    command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@HeaderPageBitmap", ReadAll(description.HeaderPageBitmap)));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@TitlePageBitmapName", description.TitlePageBitmapName, true));
                    command.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@TitlePageBitmap", ReadAll(description.TitlePageBitmap)));
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandlerCompany().Analyze(sqlException, company, businessResult);
                return false;
            }
        }

        /// <summary>
        /// Copies from the stream's current position to its end; a stream already read to its end
        /// gives an empty array, not null. The caller's stream is not disposed here.
        /// </summary>
        private static byte[] ReadAll(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        private static Company ReadCompany(DataAccessReaderResult reader)
        {
            // Description, ThirdDescription and PostalAddress are written through directly, so the
            // Company constructor must create them.
            Company company = new Company();
            company.Id = reader.GetGuidFromDataReader("CompanyId");
            // A NULL kind column becomes 0.
            company.Description.CompanyKindId = Convert.ToInt32(SqlQueryService.GetObjectFromDataReader(reader, "CompanyKindId") ?? 0);
            company.Description.HeaderPageBitmapName = reader.GetStringFromDataReader("HeaderPageBitmapName");
            company.Description.TitlePageBitmapName = reader.GetStringFromDataReader("TitlePageBitmapName");
            // A NULL bitmap column leaves the property unset; a present one is wrapped in a new
            // MemoryStream positioned at its start.
            if (SqlQueryService.GetObjectFromDataReader(reader, "HeaderPageBitmap") is byte[] header)
            {
                company.Description.HeaderPageBitmap = new MemoryStream(header);
            }
            if (SqlQueryService.GetObjectFromDataReader(reader, "TitlePageBitmap") is byte[] title)
            {
                company.Description.TitlePageBitmap = new MemoryStream(title);
            }
            company.ThirdDescription.Name = reader.GetStringFromDataReader("Name");
            company.ThirdDescription.Code = reader.GetStringFromDataReader("Code");
            company.ThirdDescription.NationalIdentification = reader.GetStringFromDataReader("NationalIdentification");
            company.ThirdDescription.Telephone = reader.GetStringFromDataReader("Telephone");
            company.ThirdDescription.Fax = reader.GetStringFromDataReader("Fax");
            // The EmailAddress column fills the Email property.
            company.ThirdDescription.Email = reader.GetStringFromDataReader("EmailAddress");
            company.ThirdDescription.UrlAddress = reader.GetStringFromDataReader("UrlAddress");
            company.ThirdDescription.Comment = reader.GetStringFromDataReader("Comment");
            company.ThirdDescription.PostalAddress.Address = reader.GetStringFromDataReader("Address");
            company.ThirdDescription.PostalAddress.AddressComplement = reader.GetStringFromDataReader("AddressComplement");
            company.ThirdDescription.PostalAddress.PostalCode = reader.GetStringFromDataReader("PostalCode");
            company.ThirdDescription.PostalAddress.CityCode = reader.GetStringFromDataReader("CityCode");
            return company;
        }
    }
}
