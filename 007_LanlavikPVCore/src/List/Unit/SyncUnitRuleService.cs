using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.List.Unit
{
    /// <summary>
    /// Classe contenant l'ensemble des paramètres pour la création des messages
    /// </summary>
    public class SyncUnitMessageParameters : SyncMessageParameters
    {
        /// <summary>
        /// Nom précédent de l'unité *
        /// </summary>
        public string OldName { get; set; }

        /// <summary>
        /// Symbole précédent de l'unité *
        /// </summary>
        public string OldSymbol { get; set; }
    }


    /// <summary>
    /// Service de vérification des règles dans le cadre des traitements de la synchro simple 
    /// </summary>
    public class SyncUnitRuleService : SyncRuleService<Lanlavik.PV.Common.List.Unit.Unit, SyncUnitMessageParameters>
    {
        #region Méthodes implémentées de SyncMessageService
        /// <summary>
        /// Construit le message associé à l'entité et aux paramètres passés (si plusieurs cas de figures)
        /// </summary>
        /// <param name="entity">Entité utilisée pour construire le message</param>
        /// <param name="syncMessageParameters">Paramètres de construction du message</param>
        /// <param name="connect">TransactionScope global de la synchronisation (en entrée/sortie)</param>
        /// <param name="businessResult">BusinessResult de la synchronisation</param>
        /// <returns>Message correspondant à l'entité, aux paramètres et aux traitements passés </returns>
        protected override string GetSyncMessage(Common.List.Unit.Unit entity, SyncUnitMessageParameters syncMessageParameters,
            Connect connect, BusinessResult businessResult)
        {
            string message;

            // The resource text is the message; arguments are inserted only for the renamed case.
            message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            object[] aMessageParameter = null;

            // For a rename, placeholders {0} to {3} receive the old name, old symbol, new name and
            // new symbol; for example "kg" renamed to "Kilogram" fills {0} and {2}.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
            {
                aMessageParameter = new object[] { syncMessageParameters.OldName, syncMessageParameters.OldSymbol, entity.Name, entity.Symbol };

                // Formatting uses the current culture; a resource that has more than four
                // placeholders makes string.Format throw FormatException.
                message = string.Format((IFormatProvider)CultureInfo.CurrentCulture, message, aMessageParameter);
            }


            return message;
        }

        #endregion
    }
}
