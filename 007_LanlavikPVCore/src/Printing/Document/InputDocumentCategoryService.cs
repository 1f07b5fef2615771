/*
 * Loads, adds, updates and deletes document categories together with each category's asynchronous
 * printing schedule, which is stored as a separate AsyncPrintingSettings record linked by category
 * Id. On load, the schedule's begin date, enabled flag and harvest-year concept are copied onto
 * the category's Planification properties. On add and update those properties are written back,
 * and a settings record is created when none exists. Writes are validated first by
 * InputDocumentCategoryRuleService, and the category save is skipped when validation fails. Each
 * public method merges the DAL results into the BusinessResult it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Core.Printing.DocumentCategory;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Printing.Document;

using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;

public class InputDocumentCategoryService : ServiceBase, IInputDocumentCategoryService
{
    /// <summary>
    /// Makes one settings load per category after the category load; a category without settings
    /// keeps the Planification values the DAL gave it.
    /// </summary>
    public BusinessResult<DocumentCategoryCollection> LoadDocumentCategories()
    {
        var categoryList = DocumentCategoryDalService.LoadDocumentCategories(new DocumentCategoryFilter());
        // A failed load gives no collection; its result is returned as it is.
        foreach(var category in categoryList.Value ?? new DocumentCategoryCollection())
        {
            var asyncPrintingSettings = GetAsyncPrintingSettings(category.Id);
            if (asyncPrintingSettings != null)
            {
                if (asyncPrintingSettings.ScheduledTaskSetting != null)
                {
                    category.PlanificationHour = asyncPrintingSettings.ScheduledTaskSetting.BeginDate;
                    category.IsPlanificationActive = !asyncPrintingSettings.ScheduledTaskSetting.IsDisabled;
                }
                if (asyncPrintingSettings.Concepts != null && asyncPrintingSettings.Concepts.Any()) 
                {
                    // Only the first harvest-year concept is used; when there is none,
                    // FirstOrDefault gives the default value of ValueId.
                    category.PlanificationHarvestYearId = asyncPrintingSettings.Concepts.Where(c => c.Concept == Concept.HarvestYear).Select(c => c.ValueId).FirstOrDefault();
                }
            }
        }

        return categoryList;
    }

    public BusinessResult AddDocumentCategories(DocumentCategoryCollection categories)
    {
        var br = new BusinessResult();
        // A null collection returns an empty result without doing anything.
        if (categories != null)
        {
            br = new InputDocumentCategoryRuleService().CheckDocumentCategories(categories);
            // Categories are saved only when validation passed. The schedule loop below checks
            // IsSuccess for each category, so no settings are added after a failed validation or
            // save, or after the first failed settings add.
            if (br.IsSuccess)
            {
                br.Merge(DocumentCategoryDalService.AddDocumentCategories(categories, new DocumentCategoryFilter()));
            }

            foreach (var category in categories)
            {
                // A schedule is created only for active planification with a harvest year set;
                // HasValue guards the read of .Value.
                if (br.IsSuccess && category.IsPlanificationActive && !category.PlanificationHarvestYearId.IsNullOrEmpty() && category.PlanificationHarvestYearId.HasValue)
                {
                    var asyncPrintingSettings = AsyncPrintingSettingsDalService.Add(CreateAsyncPrintingSettings(category.Id, category.PlanificationHour, category.PlanificationHarvestYearId.Value, category.IsPlanificationActive));
                    br.Merge(asyncPrintingSettings);
                }   
            }
        }
        return br;
    }

    /// <summary>
    /// Delete document categories
    /// </summary>
    /// <param name="documentCategoryIds">List of guids representing the document categories to delete</param>
    /// <returns>Result of the deletion</returns>
    public BusinessResult DeleteDocumentCategories(List<Guid> documentCategoryIds)
    {
        var br = new BusinessResult();
        // Schedules are deleted before their categories, with one load and delete per id, and a
        // null list throws when enumerated. The category delete runs even if a schedule delete
        // failed, and both outcomes end up in the result.
        foreach (var categoryId in documentCategoryIds) 
        {
            var asyncPrintingSetting = GetAsyncPrintingSettings(categoryId);
            if(asyncPrintingSetting != null)
            {
                br.Merge(AsyncPrintingSettingsDalService.Delete(asyncPrintingSetting));
            }
        }
        br.Merge(DocumentCategoryDalService.DeleteDocumentCategories(documentCategoryIds, new DocumentCategoryFilter()));
        return br;
    }

    public BusinessResult UpdateDocumentCategories(DocumentCategoryCollection categories)
    {
        var businessResult = new BusinessResult();
        int nbIsVisibleCategoriesChanged = 0;
        if (categories != null)
        {
            // Visibility changes are counted before anything is saved, because the comparison
            // reads the stored values that the category save would overwrite.
            foreach (var category in categories)
            {
                // A null connection is passed, and every check writes into the shared
                // businessResult.
                if(new InputDocumentCategoryRuleService().CheckDocumentCategoryIsVisibleChanged(category, null, businessResult)) 
                {
                    nbIsVisibleCategoriesChanged ++;
                }
            }
            // When the visibility step left violations, validation and the category
            // save are both skipped.
            if (!businessResult.HasViolations())
            {
                businessResult.Merge(new InputDocumentCategoryRuleService().CheckDocumentCategories(categories));
                if (businessResult.IsSuccess)
                {
                    foreach (var category in categories)
                    {
                        // Schedules are updated before the categories are saved, so
                        // IsResetDifferentialNeeded still compares against the stored category; a
                        // failed schedule update stops the save below.
                        businessResult.Merge(UpdatePlanification(category));
                    }
                }
                if (businessResult.IsSuccess)
                {
                    businessResult.Merge(DocumentCategoryDalService.UpdateDocumentCategories(categories, new DocumentCategoryFilter()));
                }
            }
            // If at least one document category visibility has been changed, then reload order
            if (!businessResult.HasViolations() && nbIsVisibleCategoriesChanged > 0) 
            {
                // Order is reloaded only when the whole update left no violations and at least one
                // visibility flag changed; for example, two categories of which one was hidden
                // give a count of 1.
                DocumentCategoryDalService.UpdateCategoriesOrder(null, businessResult);
            }
        }
        return businessResult;
    }

    /// <summary>
    /// Returns null when the load fails; a successful load may still return a null value, which
    /// callers treat as no schedule.
    /// </summary>
    private static AsyncPrintingSettings GetAsyncPrintingSettings(Guid documentCategoryId)
    {
         var br = AsyncPrintingSettingsDalService.Load(documentCategoryId: documentCategoryId);
         if (br.IsSuccess)        
         {
            return br.Value;
         }
            
        return null;
    }

    private static AsyncPrintingSettings CreateAsyncPrintingSettings(Guid documentCategoryId, DateTime beginDate, Guid harvestYearId, bool isPlanificationActive)
    {
        // The new settings Id is also written to the harvest-year concept's
        // AsyncPrintingSettingsId, which links the two before either is saved; beginDate fills
        // both the scheduled task and LaunchTime.
        var newId = Guid.NewGuid();
        var asyncPrintingSettings = new AsyncPrintingSettings()
        {
            Id = newId,
            DocumentCategoryId = documentCategoryId,
            ScheduledTaskSetting = AsyncPrintingSettingsDalService.CreateScheduledTaskSetting(beginDate, isPlanificationActive),
            LaunchTime = beginDate
        };

        // An empty harvest-year id leaves Concepts unset.
        if (!harvestYearId.IsNullOrEmpty())
        {
            var concepts = new AsyncPrintingSettingsConcept()
            {
                AsyncPrintingSettingsId = newId,
                Concept = Concept.HarvestYear,
                ValueId = harvestYearId
            };
            asyncPrintingSettings.Concepts = new List<AsyncPrintingSettingsConcept>() {concepts};
        }

        return asyncPrintingSettings;
    }

    /// <summary>
    /// Does nothing when the category has no harvest year, so an existing schedule is then left as
    /// stored. Otherwise it edits the existing schedule in place and updates it, or adds a new one.
    /// </summary>
    private static BusinessResult UpdatePlanification(DocumentCategory dc)
    {
        var br = new BusinessResult();
        if (dc.PlanificationHarvestYearId != null)
        {
            var asyncPrintingSettings = GetAsyncPrintingSettings(dc.Id);
            if (asyncPrintingSettings != null)
            {
                if (asyncPrintingSettings.Concepts != null && asyncPrintingSettings.Concepts.Any(c => c.Concept == Concept.HarvestYear))
                {
                    // Only the first harvest-year concept is overwritten.
                    asyncPrintingSettings.Concepts.First(c => c.Concept == Concept.HarvestYear).ValueId = (Guid)dc.PlanificationHarvestYearId;
                }
                else
                {
                    // This path runs when Concepts is null as well as when it has no harvest-year
                    // entry, so a null Concepts is initialised first.
                    asyncPrintingSettings.Concepts ??= new List<AsyncPrintingSettingsConcept>();
                    asyncPrintingSettings.Concepts.Add(new AsyncPrintingSettingsConcept() { AsyncPrintingSettingsId = asyncPrintingSettings.Id, Concept = Concept.HarvestYear, ValueId = (Guid)dc.PlanificationHarvestYearId });
                }

                //reset LastSucceedrdExecution, only when harvestyear, documents, code and name were changed
                if (IsResetDifferentialNeeded(dc))
                {
                    // Setting LastSucceededExecution to DateTime.MinValue clears the date of the
                    // last successful run.
                    asyncPrintingSettings.LastSucceededExecution = DateTime.MinValue;
                }

                // Enabled state and begin date are copied from the category on every update, even
                // when no reset was needed.
                asyncPrintingSettings.ScheduledTaskSetting.IsDisabled = !dc.IsPlanificationActive;
                asyncPrintingSettings.ScheduledTaskSetting.BeginDate = dc.PlanificationHour;
                br.Merge(AsyncPrintingSettingsDalService.Update(asyncPrintingSettings));
            }
            else 
            {
                asyncPrintingSettings = CreateAsyncPrintingSettings(dc.Id, dc.PlanificationHour, (Guid)dc.PlanificationHarvestYearId, dc.IsPlanificationActive);
                br.Merge(AsyncPrintingSettingsDalService.Add(asyncPrintingSettings));
            }
        }

        return br;
    }

    /// <summary>
    /// Returns false when the stored category cannot be loaded, so a failed load leaves
    /// LastSucceededExecution unchanged.
    /// </summary>
    private static bool IsResetDifferentialNeeded(DocumentCategory dc)
    {
        var br = DocumentCategoryDalService.LoadDocumentCategoryWithPlanification(dc.Id);
        if (br.IsSuccess && br.Value != null)
        { 
            var loadedDocumentCategory = br.Value;
            if (loadedDocumentCategory != null && (!IsSameDocumentsList(loadedDocumentCategory.Documents, dc.Documents) ||
                                                   loadedDocumentCategory.PlanificationHarvestYearId != dc.PlanificationHarvestYearId||
                                                   loadedDocumentCategory.Code != dc.Code ||
                                                   loadedDocumentCategory.Name != dc.Name))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Lists match when they have the same count and every Id in the first is found in the second,
    /// so order is ignored: [A,B] and [B,A] match.
    /// </summary>
    private static bool IsSameDocumentsList(DocumentCollection documents1, DocumentCollection documents2)
    {
        if (documents1.Count != documents2.Count)
        {
            return false;
        }

        foreach (var doc in documents1) 
        {
            if (!documents2.Any(x => x.Id.IsEqual(doc.Id)))
            {
                return false;
            }
        }

        return true;
    }
}
