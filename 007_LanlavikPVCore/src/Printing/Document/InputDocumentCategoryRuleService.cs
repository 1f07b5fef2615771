/*
 * Validates document categories before they are saved: names must be unique within the collection
 * and in the database for their domain, and codes must be three uppercase letters or digits and
 * unique across the current and Lanlavik domains. A separate check compares a category's
 * visibility with its stored value. CheckDocumentCategories chains the three validation checks and
 * merges their violations into one result. The database checks open their own DataAccessSession
 * and look for another row with the same value but a different Id, so that a category's own stored
 * row is excluded.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.Progiciel.Data;
using Microsoft.IdentityModel.Tokens;

namespace Lanlavik.PV.Core.Printing.Document;

using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;

#nullable disable

internal class InputDocumentCategoryRuleService
{
    public BusinessResult CheckDocumentCategories(DocumentCategoryCollection categories)
    {
        var br = new BusinessResult();
        // Each check builds its own result, so a failure in one does not stop the next, and all
        // violations reach the caller together.
        br.Merge(CheckDocumentCategoryUnicity(categories));
        br.Merge(CheckDocumentCategoryCodeFormat(categories));
        br.Merge(CheckDocumentCategoryCodeUnicity(categories));
        return br;
    }

    /// <summary>
    /// Returns true only when a stored visibility row exists for the category in the current domain
    /// and its IsVisible differs from the category's; a category with no row returns false.
    /// Database errors are recorded in businessResult, and when the caller passes null a local
    /// result is used, so the caller does not see those errors.
    /// </summary>
    public bool CheckDocumentCategoryIsVisibleChanged(DocumentCategory documentCategory, Connect connect, BusinessResult businessResult)
    {
        string sql = string.Empty;
        short? pvIsVisible = null;

        ParameterHelper.CheckNullParameter(documentCategory, nameof(documentCategory));
        if (businessResult == null)
        {
            businessResult = new BusinessResult();
        }

        using (DataAccessSession<SqlDataExceptionHandlerDocumentCategory> s = new DataAccessSession<SqlDataExceptionHandlerDocumentCategory>(connect, businessResult))
        {
            sql =
            @$"SELECT
                                                    PV.DocumentCategoryVisibility.IsVisible
                                                FROM
                                                    PV.DocumentCategoryVisibility
                                                WHERE
                                                    PV.DocumentCategoryVisibility.DocumentCategoryId = {SqlParameter.Prefix}DocumentCategoryId
                                                    AND PV.DocumentCategoryVisibility.DomainId = {SqlParameter.Prefix}DomainId;";
            using (var cmd = s.CreateSqlCommand(sql))
            {
                cmd.Parameters.Clear();
                // The domain here is always the current one, whatever the category's IsReferential
                // value.
                cmd.SetParam(SqlParameter.Prefix + "DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam(SqlParameter.Prefix + "DocumentCategoryId", documentCategory.Id);
                using (var r = cmd.ExecuteReader())
                {
                    // If several rows match, the value from the last row read is the one compared.
                    while (r.Read())
                    {
                        pvIsVisible = r.GetValue<short>("IsVisible");
                    }
                }
            }

            // The session is completed only when no error was recorded, after the reader and
            // command have been disposed.
            if (businessResult.IsSuccess)
            {
                s.Complete();
            }
        }

        if (pvIsVisible != null)
        {
            if (pvIsVisible != documentCategory.IsVisible)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// In the collection, two categories clash only when both Name and IsReferential match, so
    /// 'Invoices' with IsReferential 0 and 'Invoices' with 1 both pass this step. Later copies get
    /// an error on their Name property and are left out of the database check, while the first copy
    /// is still checked.
    /// </summary>
    public BusinessResult CheckDocumentCategoryUnicity(DocumentCategoryCollection categories)
    {
        string sql;
        var uniqueCategoryList = new DocumentCategoryCollection();
        var localbr = new BusinessResult();
        // The Lanlavik domain is looked up first, and any error from that lookup is merged into
        // the returned result.
        int lanlavikDomain = PVContextService.GetLanlavikDomain(out var mainBr);
        localbr.Merge(mainBr);
        ParameterHelper.CheckNullParameter(categories, nameof(categories));
        // Vérification de l'unicité des catégories dans la collection
        foreach (DocumentCategory category in categories)
        {
            if (uniqueCategoryList.Find(op => op.Name == category.Name && op.IsReferential == category.IsReferential) == null)
            {
                uniqueCategoryList.Add(category);
            }
            else
            {
                localbr.EntitiesRef[category].PropertiesRef[BusinessInformationsPV.DocumentCategory.NameProperty].Violations.Add(
                   BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, BusinessMessagesPV.DocumentCategory.DocumentCategoryUnicityError, new string[] { category.Name });
            }
        }

        using DataAccessSession<SqlDataExceptionHandlerDocumentCategory> s = new(localbr);
        // Null categories and empty names are skipped here, so no query is made for them.
        foreach (DocumentCategory category in uniqueCategoryList)
        {
            if (category != null && !string.IsNullOrEmpty(category.Name))
            {
                // Si une catégorie possède le même nom dans le même domaine et avec un identifiant différent :
                sql =
                    @$"IF EXISTS (SELECT Id
                                            FROM PV.DocumentCategory
                                            WHERE Name = {SqlParameter.Prefix}Name
                                            AND DomainId = {SqlParameter.Prefix}DomainId
                                            AND Id <> {SqlParameter.Prefix}Id)
                                    SELECT 1
                                ELSE
                                    SELECT 0;";

                using (var cmd = s.CreateSqlCommand(sql))
                {
                    cmd.SetParam(SqlParameter.Prefix + "Name", category.Name);
                    // Referential categories are checked against the Lanlavik domain, and all
                    // others against the current domain.
                    if (category.IsReferential == (int)BooleanReferential.True)
                    {
                        cmd.SetParam(SqlParameter.Prefix + "DomainId", lanlavikDomain);
                    }
                    else
                    {
                        cmd.SetParam(SqlParameter.Prefix + "DomainId", SqlQueryService.GetCurrentDomainId());
                    }

                    // The Id parameter is bound only for categories that already have an Id.
                    if (!category.Id.IsNullOrEmpty())
                    {
                        cmd.SetParam(SqlParameter.Prefix + "Id", category.Id);
                    }

                    // The query yields 1 when a different row already uses the name and 0
                    // otherwise; 1 adds a unicity error keyed to Name.
                    if ((int)cmd.ExecuteScalar().CommandResult > 0)
                    {
                        localbr.AddError(() => category.Name, BusinessErrorKindsPV.FieldRef.Unicity, BusinessMessagesPV.DocumentCategory.DocumentCategoryUnicityError, category.Name);
                    }
                }
            }
        }

        return localbr;
    }

    /// <summary>
    /// Codes must be unique across both the current domain and the Lanlavik domain together. Empty
    /// codes are skipped.
    /// </summary>
    public static BusinessResult CheckDocumentCategoryCodeUnicity(DocumentCategoryCollection categories)
    {
        string sql;
        var uniqueCategoryList = new DocumentCategoryCollection();
        var localbr = new BusinessResult();
        int lanlavikDomain = PVContextService.GetLanlavikDomain(out var mainBr);
        localbr.Merge(mainBr);
        ParameterHelper.CheckNullParameter(categories, nameof(categories));

        // Vérification de l'unicité des catégories dans la collection
        foreach (DocumentCategory category in categories.Where(c => !c.Code.IsNullOrEmpty()))
        {
            // Codes are compared without regard to IsReferential, unlike names.
            if (uniqueCategoryList.Find(op => op.Code == category.Code) == null)
            {
                uniqueCategoryList.Add(category);
            }
            else
            {
                localbr.EntitiesRef[category].PropertiesRef[BusinessInformationsPV.DocumentCategory.CodeProperty].Violations.Add(
                BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, BusinessMessagesPV.DocumentCategory.DocumentCategoryCodeUnicityError, new string[] { category.Code });
                // The first in-collection duplicate ends the check at once: later duplicates are
                // not reported and no database query runs, so at most one such error is returned.
                return localbr;
            }
        }

        using DataAccessSession<SqlDataExceptionHandlerDocumentCategory> s = new(localbr);
        // Only codes that are unique within the collection reach this loop, and each is checked
        // against rows of both domains in one query.
        foreach (DocumentCategory category in uniqueCategoryList)
        {
            if (category != null && !string.IsNullOrEmpty(category.Code))
            {
                // Si une catégorie possède le même code dans le même domaine et avec un identifiant différent :
                sql =
                    @$"IF EXISTS (SELECT Id
                                            FROM PV.DocumentCategory
                                            WHERE Code = {SqlParameter.Prefix}Code
                                            AND Id <> {SqlParameter.Prefix}Id
                                            AND ( DomainId = {SqlParameter.Prefix}DomainId OR DomainId = {SqlParameter.Prefix}LanlavikDomainId)
                                            )
                                    SELECT 1
                                ELSE
                                    SELECT 0;";

                using (var cmd = s.CreateSqlCommand(sql))
                {
                    cmd.SetParam(SqlParameter.Prefix + "Code", category.Code);
                    // Both domain ids are bound for every category, so a code stored in the
                    // Lanlavik domain also blocks the same code in the current domain, and the
                    // reverse.
                    cmd.SetParam(SqlParameter.Prefix + "LanlavikDomainId", lanlavikDomain);
                    cmd.SetParam(SqlParameter.Prefix + "DomainId", SqlQueryService.GetCurrentDomainId());

                    if (!category.Id.IsNullOrEmpty())
                    {
                        cmd.SetParam(SqlParameter.Prefix + "Id", category.Id);
                    }

                    if ((int)cmd.ExecuteScalar().CommandResult > 0)
                    {
                        localbr.AddError(() => category.Code, BusinessErrorKindsPV.FieldRef.Unicity, BusinessMessagesPV.DocumentCategory.DocumentCategoryCodeUnicityError, category.Code);
                    }
                }
            }
        }

        return localbr;
    }

    /// <summary>
    /// A code passes only when it is exactly three characters, each A to Z or 0 to 9; null or empty
    /// codes are skipped. The regex has a 100 ms timeout, after which matching throws instead of
    /// running on.
    /// </summary>
    public static BusinessResult CheckDocumentCategoryCodeFormat(DocumentCategoryCollection categories)
    {
        var br = new BusinessResult();
        var regex = new Regex(@"^[A-Z0-9]{3}$", RegexOptions.None, System.TimeSpan.FromMilliseconds(100));

        foreach (DocumentCategory category in categories)
        {
            if (category.Code.IsNotNullOrEmpty() && !regex.IsMatch(category.Code))
            {
                // Any failing code shorter than three characters gets the too-short message
                // whatever its characters: 'ab' gets too-short, while 'abc' or 'ABCD' get the
                // format message.
                if (category.Code.Length < 3)
                {
                    br.EntitiesRef[category].PropertiesRef[BusinessInformationsPV.DocumentCategory.CodeProperty].Violations.Add(BusinessErrorKindsPV.FieldRef.InputFormat, BusinessViolationLevel.Error, BusinessMessagesPV.DocumentCategory.DocumentCategoryCodeTooShort);
                }
                else
                {
                    br.EntitiesRef[category].PropertiesRef[BusinessInformationsPV.DocumentCategory.CodeProperty].Violations.Add(BusinessErrorKindsPV.FieldRef.InputFormat, BusinessViolationLevel.Error, BusinessMessagesPV.DocumentCategory.DocumentCategoryCodeFormat);
                }
            }
        }

        return br;
    }
}
