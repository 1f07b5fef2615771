/*
 * Exposes two printing service operations that both report their outcome through an out business
 * result. One loads document categories through the category data-access service with an empty
 * filter and keeps only the visible ones. The other delegates to the settings service to read the
 * group printing settings at the non-contextual level.
 */
namespace Lanlavik.PV.Core.Printing.Group
{
	using System.ServiceModel;
	using Lanlavik.Data;
	using Lanlavik.Progiciel.Data;

	using Lanlavik.PV.Common.Printing.Document;

	using Contract = Lanlavik.ServiceModel;
	using Lanlavik.PV.Common.Rules;
	using Lanlavik.PV.Core.Printing.Document;
	using Lanlavik.PV.Common.Settings;
	using Settings = Lanlavik.PV.Core.Settings;

	public class InputGroupPrintingService : Contract.ServiceBase, IInputGroupPrintingService
	{
		/// <summary>
		/// LoadDocumentCategories
		/// </summary>
		/// <param name="businessResult"> businessResult</param>
		/// <returns>liste de DocumentCategory</returns>
		public DocumentCategoryCollection LoadDocumentCategories(out BusinessResult businessResult)
		{
			var loadDocumentCategories = new DocumentCategoryCollection();   

			businessResult = new BusinessResult();
			
			var docCategoriesLoadResult = DocumentCategoryDalService.LoadDocumentCategories(new DocumentCategoryFilter(), null);
			if (docCategoriesLoadResult.IsSuccess)
			{ 
                foreach(DocumentCategory docCategory in docCategoriesLoadResult.Value)
                {
                    // Only categories whose IsVisible equals exactly 1 are kept; 0 or any other
                    // value drops the category.
                    if (docCategory.IsVisible == 1)
                    {
                        loadDocumentCategories.Add(docCategory);
                    }
                }
			}
			// The load result is merged even when it failed, so the caller gets its violations
			// together with an empty collection rather than null.
			businessResult.Merge(docCategoriesLoadResult);
			
			return loadDocumentCategories;
		}

		/// <summary>
		/// Charge les réglages de l'impression de dossier
		/// </summary>
		/// <param name="businessResult">Résultat métier</param>
		/// <returns>Groupe de réception</returns>
		public GroupPrintingSettings LoadGroupPrintingSettings(out BusinessResult businessResult)
		{
			return new Settings.SettingsService().LoadGroupPrinting(PVContextLevel.NotContextual, out businessResult);
		}
	}
}
