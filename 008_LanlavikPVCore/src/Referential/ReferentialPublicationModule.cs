/*
 * Loads the current referential from the referential service and prepares it for the publication
 * wizard. The last segment of its dotted version is either kept or incremented, and both
 * application version bounds are set to the running application's version. If the load reports
 * violations, the result goes to ThrowBusinessResult and CurrentEntity is left unchanged.
 * IsPublication must be set before InitVersions is called, because it chooses between the two
 * numbering cases.
 */
using System;
using Lanlavik.PV.Common.Referential;
using Lanlavik.Windows.Data;
using System.Windows;
using System.Linq;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.ServiceModel;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Referential
{
    /// <summary>
    /// Module de gestion des publications de référentiel
    /// </summary>
    public class ReferentialPublicationModule : UIItemModule<Common.Referential.Referential, ReferentialView>
    {
        #region Constructeur
        /// <summary>
        /// Constructeur du module
        /// </summary>
        public ReferentialPublicationModule() : base(UIModuleBaseOptions.NotNotifyEditing)
        {
        }
        #endregion

        #region Méthodes
        /// <summary>
        /// Méthode pour initialiser les versions lorsque l'on est en mode publication ou republication
        /// </summary>
        internal void InitVersions()
        {
            BusinessResult<Common.Referential.Referential> referentialResult = ServiceProviderHelper<IReferentialService>.Instance.LoadReferential();

            if (referentialResult.HasViolations())
            {
                ThrowBusinessResult(referentialResult);
                return;
            }

            // Example: "2.3.7" splits into ["2","3","7"]. Convert.ToInt32 throws if the last
            // segment is not numeric.
            string[] referentialVersion = referentialResult.Value.ReferentialVersion.Split('.');
            referentialResult.Value.ReferentialVersion = string.Empty;

            if (IsPublication == true)
            {
                // Parsing and reformatting keeps the same number but drops leading zeros, so "07"
                // becomes "7".
                referentialVersion[referentialVersion.Length - 1] = Convert.ToInt32(referentialVersion[referentialVersion.Length - 1]).ToString();
            }
            else
            {
                // "2.3.7" becomes "2.3.8".
                referentialVersion[referentialVersion.Length - 1] = (Convert.ToInt32(referentialVersion[referentialVersion.Length - 1]) + 1).ToString();
            }

            referentialResult.Value.ReferentialVersion = string.Join(".", referentialVersion);
            referentialResult.Value.ApplicationMinVersion = new Version(ConfigurationDeployment.ApplicationInformations.Version).ToString(3);
            referentialResult.Value.ApplicationMaxVersion = new Version(ConfigurationDeployment.ApplicationInformations.Version).ToString(3);
            CurrentEntity = referentialResult.Value;

        }
        #endregion

        #region Propriétés
        /// <summary>
        /// Flag devant être à faux pour publier une version, et à vrai pour republier
        /// </summary>
        public bool IsPublication { get; set; }
        #endregion
    }
}
