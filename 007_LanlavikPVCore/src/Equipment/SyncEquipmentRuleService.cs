/*
 * Builds a localized synchronization message for one equipment entity. GetSyncMessage checks its
 * inputs, looks up a format template by the message id, and loads the equipment's farm group and
 * company lookups when their ids are set. The message id also picks one of three formatting
 * branches. Any other id gives a null result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Equipment;

namespace Lanlavik.PV.Core.Equipment
{
    #region Class SyncEquipmentMessageParameters

    /// <summary>
    /// Classe : Classe des paramètres du message de synchro métier Equipment.<br></br>
    /// Date de création : 25/10/2016<br></br>
    /// </summary>
    public class SyncEquipmentMessageParameters : SyncMessageParameters
    {
    }

    #endregion

    #region Class SyncEquipmentRuleService
    /// <summary>
    /// Classe : Classe de synchro métier Equipment.<br></br>
    /// Date de création : 25/10/2016<br></br>
    /// </summary>
    public class SyncEquipmentRuleService : SyncRuleService<PV.Common.Equipment.Equipment, SyncEquipmentMessageParameters>
    {
        #region Protected Methods

        /// <summary>
        /// Récupère le message de synchronisation pour l'entité pasée en paramêtre.
        /// </summary>
        /// <param name="entity">Entité source</param>
        /// <param name="syncMessageParameters">Paramètres supplémentaires</param>
        /// <param name="connect">Paramètres de connexion</param>
        /// <param name="businessResult">Résultat des règles du métier</param>
        /// <returns>Message de synchronisation</returns>
        protected override string GetSyncMessage(PV.Common.Equipment.Equipment entity, SyncEquipmentMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "equipment");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            // MessageId is both the resource key for the template and the selector of the
            // formatting branch below, so it has to be present before either use.
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            Common.Third.Farm.LookupFarmGroup farmGroup = null;
            Common.Third.Company.LookupCompany company = null;

            string result;
            string sMessageKey = null;
            string sNameWithParenthesis = null;
            string sName = null;
            string sMessage = null;

            sMessageKey = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

            // Each lookup is fetched only when its id is neither null nor empty, through the base
            // class lookup caches. Both are loaded before branching, whatever the message id, so
            // the generic branch below can read their names.
            if (!GuidHelper.IsNullOrEmpty(entity.FarmGroupId)) farmGroup = LoadThirdService.GetFarmGroup(entity.FarmGroupId.Value, base.GetLookupCache<Common.Third.Farm.LookupFarmGroup>(), connect, businessResult);
            if (!GuidHelper.IsNullOrEmpty(entity.CompanyId)) company = LoadThirdService.GetCompany(entity.CompanyId.Value, base.GetLookupCache<Common.Third.Company.LookupCompany>(), connect, businessResult);

            //--------------------------
            // MessageId = Core.Equipment.Message.ShortEquipmentSyncMessage
            //--------------------------
            if (syncMessageParameters.MessageId == "Core.Equipment.Message.ShortEquipmentSyncMessage")
            {
                // The template gets a single argument, {0}, which is the equipment name.
                sMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, sMessageKey, entity.Name);
            }
            //--------------------------
            // MessageId = Core.Equipment.Message.UnicityEquipmentSyncMessage
            //--------------------------
            else if (syncMessageParameters.MessageId == "Core.Equipment.Message.UnicityEquipmentSyncMessage")
            {
                sNameWithParenthesis = entity.Name;
                // This drops the last two characters of the name, so "ABCDE" becomes "ABC". The
                // name must hold at least two characters here, or string.Remove throws.
                sName = sNameWithParenthesis.Remove(sNameWithParenthesis.Length - 2, 2);
                // The arguments are {0} the shortened name, {1} the literal " --> " and {2} the
                // full name.
                sMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, sMessageKey, sName, " --> ", sNameWithParenthesis);
            }
            //--------------------------
            // MessageId = Core.Equipment.Message.GenericEquipmentSyncMessage
            //--------------------------
            else if (syncMessageParameters.MessageId == "Core.Equipment.Message.GenericEquipmentSyncMessage")
            {
                // When both ids are set, the farm group name wins over the company name. When
                // neither is set, sMessage stays null.
                if (!GuidHelper.IsNullOrEmpty(entity.FarmGroupId)) sMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, sMessageKey, farmGroup.Name, entity.Name);
                else if (!GuidHelper.IsNullOrEmpty(entity.CompanyId)) sMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, sMessageKey, company.Name, entity.Name);
            }
            // The result is null when MessageId matches none of the three known ids.
            result = sMessage;
            return result;
        }
        #endregion
    }
    #endregion
}
