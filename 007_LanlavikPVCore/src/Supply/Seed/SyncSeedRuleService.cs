/*
 * Builds the text of a synchronisation message about a seed. A message produced by the base rule
 * service takes precedence. Otherwise, the resource text named by the message id is formatted with
 * the seed's name, plus the previous value for a rename. When the seed belongs to a farm group
 * that can be looked up, the text is formatted again with the group name appended in parentheses.
 */
namespace Lanlavik.PV.Core.Supply.Seed
{
    using System;
    using System.Globalization;
    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Common.Supply.Seed;

    /// <summary>
    /// Synchronisation Seed Service.
    /// </summary>
    public class SyncSeedRuleService : SyncSupplyRuleService<Seed, SyncSeedMessageParameters>
    {
        /// <summary>
        /// Gets the synchronize message.
        /// </summary>
        /// <param name="entity">The seed.</param>
        /// <param name="syncMessageParameters">The sync message parameters.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>Message.</returns>
        protected override string GetSyncMessage(Seed entity, SyncSeedMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "seed");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");

            LookupFarmGroup lookupFarmGroup;
            object[] parameters = null;
            string message = base.GetSyncMessage(entity, syncMessageParameters, connect, businessResult);

            // A non-empty message from the base class is returned as is, skipping the
            // seed-specific formatting.
            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }

            // A rename message takes two arguments, the old value and then the new name; every
            // other kind takes just the name.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
            {
                parameters = new object[] { syncMessageParameters.OldValue, entity.SupplyDescription.Name };
            }
            else
            {
                parameters = new object[] { entity.SupplyDescription.Name };
            }

            message = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), parameters);
            // A null or empty Guid means no farm group, so the name-only message stands.
            if ((entity.FarmGroupId != null) && (entity.FarmGroupId != Guid.Empty))
            {   
                    // Add Farm 
                    lookupFarmGroup = LoadThirdService.GetFarmGroup(entity.FarmGroupId.Value, GetLookupCache<LookupFarmGroup>(), connect, businessResult);
                    // If the group is not found, the earlier message is kept. Example: old value
                    // Maize, name Corn and group North give the arguments 'Maize (North)' and
                    // 'Corn (North)' for a rename.
                    if (lookupFarmGroup != null)
                    {
                        if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting)
                        {
                            parameters = new object[] { syncMessageParameters.OldValue + " (" + lookupFarmGroup.Name + ")", entity.SupplyDescription.Name + " (" + lookupFarmGroup.Name + ")" };
                        }
                        else
                        {
                            parameters = new object[] { entity.SupplyDescription.Name + " (" + lookupFarmGroup.Name + ")" };
                        }

                        message = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), parameters);
                    }
            
            }

            return message;
        }
    }
}
