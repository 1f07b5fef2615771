using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using System.Data;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Rule for the Document Category.
    /// </summary>
    public class InputDocumentCategoryRule
    {

        /// <summary>
        /// Check if mandatory fields are valued in document Category.
        /// </summary>
        /// <param name="category">The document category to check</param>
        /// <returns>business result data</returns>
        public BusinessResult CheckDocumentCategoryRequiredFields( Lanlavik.PV.Common.Printing.Document.DocumentCategory category)
        {
            ParameterHelper.CheckNullParameter( category, "documentCategory" );

            var businessResult = new BusinessResult();

            //Name
            if ( string.IsNullOrEmpty( category.Name ) )
            {
                businessResult.AddError( () => category.Name, BusinessErrorKindsPV.FieldRef.Required, "Core.Printing.DocumentCategory.Message.DataNameRequired" );
            }

            //Order
            if( category.Order == 0 )
            {
                businessResult.AddError( () => category.Order, BusinessErrorKindsPV.FieldRef.Required, "Core.Printing.DocumentCategory.Message.DataDocumentCategoryOrderRequired" );
            }

            return businessResult;
        }

        /// <summary>
        /// Initialize the default values of the entity Document Category.
        /// </summary>
        /// <param name="newCategory">Document Category</param>
        /// <param name="order">Order</param>
        public void InitializeDefaultValues(Lanlavik.PV.Common.Printing.Document.DocumentCategory newCategory, int order, DefaultFilterSettings dfs)
        {
            // A null category is ignored, but a null dfs throws.
            if(newCategory != null)
            {
                newCategory.Id = Guid.NewGuid();
                newCategory.Name = "";
                newCategory.IsVisible = 1;
                newCategory.Order = order;
                newCategory.IsReferential = 0;
                newCategory.Documents = new PV.Common.Printing.Document.DocumentCollection();
                // This parses "01:00" with the current culture; today's date is kept and the time
                // is 01:00, the earliest hour CheckPlanificationTime accepts.
                newCategory.PlanificationHour = Convert.ToDateTime( "01:00" );
                newCategory.PlanificationHarvestYearId = dfs.HarvestYearId;
            }
        }

        /// <summary>
        /// Is the planification time as the correct format
        /// </summary>
        /// <param name="planif">the planification time</param>
        /// <returns>business result data</returns>
        public static BusinessResult CheckPlanificationTime(string planif)
        {
            var businessResult = new BusinessResult();
            DateTime date;
            if( !DateTime.TryParse( planif, out date ) )
            {
                businessResult.AddError( () => planif, BusinessErrorKinds.FieldRef.InputFormat, "Core.Printing.DocumentCategory.Message.PlanificationTimeIncorrectFormat" );
            }
            else
            {
                // The accepted window runs from 01:00 to 06:00 inclusive, e.g. 06:00 passes while
                // 06:01 and 00:59 fail.
                if( date.Hour < 1 || date.Hour > 6 || ( date.Hour == 6 && date.Minute > 0 ) )
                {
                    businessResult.AddError( () => planif, BusinessErrorKinds.FieldRef.InputFormat, "Core.Printing.DocumentCategory.Message.PlanificationTimeIncorrectFormat" );
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Checks the planification harvest year
        /// </summary>
        /// <param name="category">the document category</param>
        /// <returns>business result data</returns>
        public static BusinessResult CheckPlanificationHarvestYear( Lanlavik.PV.Common.Printing.Document.DocumentCategory category )
        {
            var businessResult = new BusinessResult();
            // A harvest year is needed only when planning is active.
            if( category.IsPlanificationActive && category.PlanificationHarvestYearId.IsNullOrEmpty() )
            {
                businessResult.AddError( () => category.PlanificationHarvestYearId, BusinessErrorKinds.FieldRef.Required, "Core.Printing.DocumentCategory.Message.PlanificationHarvestYearRequired" );
            }
            return businessResult;
        }
    }
}
