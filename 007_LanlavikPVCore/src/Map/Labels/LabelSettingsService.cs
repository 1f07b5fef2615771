/*
 * Exposes the label settings operations as service methods that each return a BusinessResult.
 * Every method opens a DataAccessSession bound to its own result, creates a
 * LabelSettingsDalService on that session's connection, runs one or more data calls, and completes
 * the session only if the result still reports success. The read methods first load the function
 * set through ComputeRightDalService on the same connection and give it to the data service; the
 * save methods do not.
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
    /// Services pour la gestions des paramètres d'étiquette
    /// </summary>
    public class LabelSettingsService : ServiceBase, ILabelSettingsService
    {
        #region Services
        /// <summary>
        /// Charge les variables des étiquettes selon le filtre fourni
        /// </summary>
        public BusinessResult<List<LookupLabelVariable>> LoadLabelVariable(LabelVariableFilter filter)
        {
            // Errors raised in the session or by the data service land in this result, which is
            // returned to the caller whether or not the load succeeded.
            var br = new BusinessResult<List<LookupLabelVariable>>();

            // The session opens the connection that the data service below uses, so both work on
            // the same connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var svc = new LabelSettingsDalService {
                    Connect = session.Connection as Connect,
                    Br = br
                };
                // The function set is loaded before the variables are read, and both calls write
                // into the same br.
                svc.FunctionManager = ComputeRightDalService.GetFunctions(svc.Connect, svc.Br, false);
                br.Value = svc.LoadLabelVariable(filter);
                
                if (br.IsSuccess)
                    session.Complete();
            }

            return br;
        }

        /// <summary>
        /// Charge les attributs de l'étiquette selon le MapSheetSettingsId et ThemeId fourni
        /// </summary>
        public BusinessResult<LabelDescription> LoadDescription(Guid mapSheetSettingsId, Guid themeId)
        {
            var br = new BusinessResult<LabelDescription>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var svc = new LabelSettingsDalService {
                    Connect = session.Connection as Connect,
                    Br = br
                };
                svc.FunctionManager = ComputeRightDalService.GetFunctions(svc.Connect, svc.Br, false);
                br.Value = svc.LoadCurrentDescription(mapSheetSettingsId, themeId);
                if (br.IsSuccess)
                    session.Complete();

                // Returning inside the using still disposes the session, after Complete has or has
                // not been called.
                return br;
            }
        }

        /// <summary>
        /// Sauvegarde les attributs de l'étiquette selon le MapSheetSettingsId et ThemeId fourni
        /// </summary>
        public BusinessResult SaveDescription(Guid mapSheetSettingsId, Guid themeId, LabelDescription description)
        {
            var br = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var svc = new LabelSettingsDalService {
                    Connect = session.Connection as Connect,
                    Br = br
                };

                // Writes the description only; a failure is reported in br and prevents Complete.
                svc.SaveDescription(mapSheetSettingsId, themeId, description);

                if (br.IsSuccess)
                    session.Complete();
            }
            return br;
        }

        /// <summary>
        /// Saves the description and the aspect in one session, so Complete is reached only if
        /// neither write recorded an error in br.
        /// </summary>
        public BusinessResult SaveLabelSettings(Guid mapSheetSettingsId, Guid themeId, LabelSettings labelSetting)
        {
            var br = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var svc = new LabelSettingsDalService {
                    Connect = session.Connection as Connect,
                    Br = br
                };

                svc.SaveDescription(mapSheetSettingsId, themeId, labelSetting.LabelDescription);
                // The aspect is keyed by the settings id alone, while the description also uses
                // the theme.
                svc.UpdateAspect(mapSheetSettingsId, labelSetting.LabelAspect);

                if (br.IsSuccess)
                    session.Complete();
            }
            return br;
        }

        /// <summary>
        /// Reads the label aspect of one map sheet settings row after loading the function set.
        /// </summary>
        public BusinessResult<LabelAspect> LoadLabelAspect(Guid mapSheetSettingsId)
        {
            var br = new BusinessResult<LabelAspect>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var svc = new LabelSettingsDalService {
                    Connect = session.Connection as Connect,
                    Br = br
                };
                svc.FunctionManager = ComputeRightDalService.GetFunctions(svc.Connect, svc.Br, false);
                br.Value = svc.LoadLabelAspect(mapSheetSettingsId);

                if (br.IsSuccess)
                    session.Complete();

                return br;
            }
        }

        #endregion
    }

}
