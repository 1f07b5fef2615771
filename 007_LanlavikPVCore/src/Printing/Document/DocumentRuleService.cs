/*
 * Validates document definitions by checking that a document's code is not already used by another
 * document row in the same domain, and that it has at least one report. CheckDocuments loops over
 * a collection and merges each document's result from the first CheckDocumentCodeUnicity overload
 * into one BusinessResult. Both unicity overloads build a SQL script whose Id filter is appended
 * only when the document has an Id, so a new document is compared against every row while a saved
 * one excludes itself. Problems are recorded as errors on the returned BusinessResult; the second
 * overload also hands back the name of a clashing document.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using System.Linq.Expressions;

namespace Lanlavik.PV.Core.Printing.Document
{
    using Document = Lanlavik.PV.Common.Printing.Document.Document;
    public class DocumentRuleService : Lanlavik.ServiceModel.ServiceBase, IDocumentRuleService
    {
        #region Implementation of IDocumentRuleService
        /// <summary>
        /// Check the document's unicity
        /// </summary>
        /// <param name="documents">liste of documents to check</param>
        public BusinessResult CheckDocuments(DocumentCollection documents)
        {
            // Errors from every document accumulate in this one result, so a caller sees all
            // failing documents, not just the first.
            var res = new BusinessResult();
            foreach (Document document in documents)
            {
                res.Merge(CheckDocumentCodeUnicity(document));
                // This check runs independently of the code check, so a document with a duplicate
                // code and no reports gets two errors.
                if (EnumerableHelper.IsNullOrEmpty(document.Reports))
                    res.AddError<ReportCollection>(() => document.Reports, BusinessErrorKindsPV.FieldRef.Required, "Core.Printing.Document.Message.DataReportRequired");
            }
            return res;
        }
        /// <summary>
        /// Code unicity verifing
        /// </summary>
        /// <param name="document">document instance to check</param>
        /// <returns>
        ///  BusinessResult.Success=TRUE if there is no error in the document instance
        /// </returns>
        public BusinessResult CheckDocumentCodeUnicity(Document document)
        {
            ParameterHelper.CheckNullParameter(document, "document");
            BusinessResult res = new BusinessResult();
            string sScript;
            using (DataAccessSession<SqlDataExceptionHandlerDocument> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerDocument>(res))
            {

                // The script selects 1 when another row in the domain already has the code and 0
                // otherwise, so ExecuteScalar returns a single flag.
                sScript = @"IF EXISTS (SELECT         PV.Document.Code                                                            
                                                            FROM       PV.Document                                      
                                                            WHERE (PV.Document.Code = @Code
                                                            AND PV.Document.DomainId = @DomainId ";
                // A new document has no Id and is compared with every row holding the code; a
                // saved one excludes its own row, so saving document X again with its unchanged
                // code "A" matches nothing and returns 0.
                if (!GuidHelper.IsNullOrEmpty(document.Id))
                {
                    sScript += @"AND PV.Document.Id <> @Id";
                }
                // These closing parentheses end both the WHERE group and the EXISTS subquery, so
                // they must be appended after the optional Id clause.
                sScript += @"))
                                                        SELECT 1
                                                ELSE
                                                    SELECT 0";

                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(sScript))
                {
                    // CurrentUser documents are checked within the current domain and all other
                    // kinds within the Lanlavik domain, so the same code can exist once in each
                    // domain.
                    if (document.DocumentDescription.PrintingDataKind == PrintingDataKind.CurrentUser)
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    else
                        cmd.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                    cmd.SetParam("@Code", document.DocumentDescription.Code);
                    // @Id is bound under the same condition that added its placeholder to the
                    // script, keeping parameters and SQL in step.
                    if (!GuidHelper.IsNullOrEmpty(document.Id))
                        cmd.SetParam("@Id", document.Id);
                    var result = cmd.ExecuteScalar();
                    // A returned 1 means a clash; the code's value is passed along for the error
                    // message.
                    if ((int)result.CommandResult > 0)
                        res.AddError<string>(() => document.DocumentDescription.Code, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Printing.Document.Message.DocumentCodeUnicityError", document.DocumentDescription.Code);
                }


            }
            return res;
        }

        /// <summary>
        /// Same check as the other overload but reads matching rows so it can return the clashing
        /// document's name; unlike that overload it always uses the current domain, whatever the
        /// data kind.
        /// </summary>
        public BusinessResult CheckDocumentCodeUnicity(Document document, out string documentName)
        {
            ParameterHelper.CheckNullParameter(document, "document");
            BusinessResult res = new BusinessResult();
            string sScript;
            // Assigned first so the out value is empty when no clash is found or the query yields
            // nothing.
            documentName = string.Empty;
            using (DataAccessSession<SqlDataExceptionHandlerDocument> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerDocument>(res))
            {
                sScript = @"SELECT PV.Document.Code, PV.Document.Name                                                           
                                                  FROM PV.Document                                      
                                                  WHERE (PV.Document.Code = @Code AND PV.Document.DomainId = @DomainId ";
                if (!GuidHelper.IsNullOrEmpty(document.Id))
                {
                    sScript += @"AND PV.Document.Id <> @Id";
                }
                sScript += @")";

                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(sScript))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@Code", document.DocumentDescription.Code);
                    if (!GuidHelper.IsNullOrEmpty(document.Id))
                        cmd.SetParam("@Id", document.Id);
                    using (DataAccessReaderResult result = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read: one error is added and its Name
                        // returned even if several rows share the code.
                        if (result.Read())
                        {
                            res.AddError<string>(() => document.DocumentDescription.Code, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Printing.Document.Message.DocumentCodeUnicityError", document.DocumentDescription.Code);
                            documentName = result.GetStringValue("Name");
                        }
                    }
                }
            }
            return res;
        }
        #endregion
    }
}
