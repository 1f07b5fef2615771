/*
 * Derives edit rights from domain ownership: IsCurrentDomain compares the view's DomainId with the
 * client context's, and CategoryOverrideRightType maps a match to Write, otherwise Read.
 */
using Lanlavik.PV.Common.Entities;
using Lanlavik.Rights;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Map.InputSheetCategory
{
    public partial class SheetCategoryView
    {
        private RightType _categoryOverrideRightType;

        public RightType CategoryOverrideRightType
        {
            get
            {
                // Recomputed on every read, so the stored field follows the current DomainId.
                if (this.IsCurrentDomain == 0)
                {
                    _categoryOverrideRightType = RightType.Write;
                }
                else
                {
                    _categoryOverrideRightType = RightType.Read;
                }

                return _categoryOverrideRightType;
            }
        }

        public int IsCurrentDomain
        {
            get
            {
                // Inverted flag: 0 means the DomainIds match, 1 means they differ.
                if (this.DomainId == ClientContext.Current.DomainId)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

    }
}
