using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Naming
{
    /// <summary>
    ///     Represents the Service that defines the method to use the Naming in Input.
    /// </summary>
    public class InputNamingService : ServiceBase, IInputNamingService
    {
        /// <summary>
        ///     Add the specified list of <see cref="Lanlavik.PV.Common.List.Naming.Naming" /> in database.
        /// </summary>
        /// <param name="namings">
        ///     An <see cref="IEnumerable{T}" /> where T is <see cref="Common.List.Naming.Naming" />
        ///     that contains the Naming to add.
        /// </param>
        /// <returns>
        ///     A <see cref="BusinessResult" />
        ///     which contains violation(s) here :
        ///     - Code1 : Unicity of Name not respected
        /// 
        /// </returns>
        public BusinessResult Add(IEnumerable<Common.List.Naming.Naming> namings)
        {
            BusinessResult br = new BusinessResult();

            NamingDalService namingDalService = new NamingDalService();
            NamingRuleService namingRuleService = new NamingRuleService();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                namingDalService.Br = br;
                namingDalService.Connect = session.Connection as Connect;

                namingRuleService.Br = br;
                namingRuleService.Connect = session.Connection as Connect;

                // Uniqueness is checked on the same connection before inserting; any duplicate
                // name blocks the whole batch.
                namingRuleService.CheckNamings(namings);

                // If there is business violation into the BusinessResult : return br;
                if (br.HasViolations())
                {
                    // Returning without Complete disposes the session and nothing is written.
                    return br;
                }

                namingDalService.Add(namings);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        ///     Load the list of <see cref="Lanlavik.PV.Common.List.Naming.Naming" /> in database.
        /// </summary>
        /// <returns>
        ///     A <see cref="BusinessResult{T}" />
        ///     where T is a <see cref="List{Naming}" />
        ///     that represents the loaded List of Naming.
        /// </returns>
        public BusinessResult<List<Common.List.Naming.Naming>> Load(NamingFilter namingFilter)
        {
            BusinessResult<List<Common.List.Naming.Naming>> br = new BusinessResult<List<Common.List.Naming.Naming>>();
            // Starts with an empty list so callers get a non-null value even if the session fails
            // before the load.
            br.Value = new List<Common.List.Naming.Naming>();

            NamingDalService namingDalService = new NamingDalService();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                namingDalService.Br = br;
                namingDalService.Connect = session.Connection as Connect;

                br.Value = namingDalService.Load(namingFilter);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        ///     Update the list of <see cref="Lanlavik.PV.Common.List.Naming.Naming" /> in database.
        /// </summary>
        /// <param name="namings">
        ///     An <see cref="IEnumerable{T}" /> where T is <see cref="Common.List.Naming.Naming" />
        ///     that contains the Naming to update.
        /// </param>
        public BusinessResult Update(IEnumerable<Common.List.Naming.Naming> namings)
        {
            BusinessResult br = new BusinessResult();

            NamingDalService namingDalService = new NamingDalService();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                namingDalService.Br = br;
                namingDalService.Connect = session.Connection as Connect;

                namingDalService.Update(namings);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        ///     Delete the specified list of <see cref="Lanlavik.PV.Common.List.Naming.Naming" /> in database. All parcels'
        ///     varieties of these namings must have been unselected before the call. Else (in case on any parcel is still using
        ///     at least one of the given names) they will be just disabled for input.
        /// </summary>
        /// <param name="deleteNamings">A <see cref="List{T}" /> where T is <see cref="Guid" /> that contains Ids of the namings to delete.</param>
        public BusinessResult Delete(List<Guid> deleteNamings)
        {
            BusinessResult br = new BusinessResult();
            BusinessResult localBr = new BusinessResult();

            // A set, so an id repeated in the input is hidden only once.
            var hideIds = new HashSet<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                NamingRuleService namingRuleService = new NamingRuleService() { Br = br, Connect = session.Connection as Connect };

                // find if any of the given names may not be deleted, and put it in a list
                List<Guid> usedNamingsIds = namingRuleService.GetNamingUsedIds(deleteNamings);   

                foreach(Guid deleteNamingId in deleteNamings)
                {
                    Common.List.Naming.Naming namingToDelete = new Common.List.Naming.Naming();
                    namingToDelete.Id = deleteNamingId;

                    // plant(s) use(s) this naming, put it in the list to hide
                    if (usedNamingsIds.Contains(deleteNamingId))
                    {
                        hideIds.Add(deleteNamingId);
                        // Alerts go to a separate result merged only after the session, so they
                        // are returned to the caller without stopping the commit.
                        localBr.EntitiesRef[namingToDelete].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Alert);
                    }
                }

                NamingDalService namingDalService = new NamingDalService()
                {
                    Br = br, 
                    Connect = session.Connection as Connect
                };

                // hide the namings still in use
                namingDalService.Hide(hideIds);

                // Names that may be deleted   because they don't exist in PlantedGrapes
                List<Guid> deletedEntityIds = deleteNamings.Except(hideIds).ToList();

                // Skips the delete command when every requested naming was hidden.
                if (deletedEntityIds.Count > 0)
                {
                    namingDalService.Delete(deletedEntityIds);
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Merged after the session is disposed, so use alerts never influence whether the
            // transaction commits.
            br.Merge(localBr);

            return br;
        }
    }
}
