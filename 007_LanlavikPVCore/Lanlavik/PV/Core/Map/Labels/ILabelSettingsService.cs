/*
 * Declares the label settings contract, with every outcome wrapped in a BusinessResult. Calls are
 * keyed by a map sheet settings id, and description and label settings are also keyed by a theme
 * id, so reading or writing those needs both ids.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>
    /// Contrat du service LabelSettingsService
    /// </summary>
    public interface ILabelSettingsService
    {
        BusinessResult<List<LookupLabelVariable>> LoadLabelVariable(LabelVariableFilter filter);

        BusinessResult<LabelDescription> LoadDescription(Guid mapSheetSettingsId, Guid themeId);

        BusinessResult SaveDescription(Guid mapSheetSettingsId, Guid themeId, LabelDescription description);

        BusinessResult SaveLabelSettings(Guid mapSheetSettingsId, Guid themeId, LabelSettings labelSetting);

        /// <summary>
        /// Unlike the other calls, takes no theme id.
        /// </summary>
        BusinessResult<LabelAspect> LoadLabelAspect(Guid mapSheetSettingsId);
    }
}
