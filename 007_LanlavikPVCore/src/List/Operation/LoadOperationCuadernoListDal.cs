/*
 * Loads two lookup lists, renewable energies and water origins, from system tables limited to the
 * current domain. Each public loader gets its SQL text from a private query builder and opens a
 * DataAccessSession on the Connect property and the shared BR. It adds the domain parameter, and
 * an integer table of ids when ids are requested, then reads each Id and Name row into a lookup
 * object. The session is completed only when BR reports success. Both loaders report through the
 * same BR instance, so its state decides the commit for every load run on this object.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common.List.Operation;
using System.Linq.Expressions;
namespace Lanlavik.PV.Core.List.Operation
{
    public class LoadOperationCuadernoListDal
    {


        #region Properties

        // BusinessResult
        private BusinessResult _br = new BusinessResult();
        /// <summary>
        /// Collects the outcome of each load run by this instance. Replacing it changes where later
        /// sessions report errors and which result gates session.Complete.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                return _br;
            }
            set
            {
                _br = value;
            }
        }

        //Connect
        public Connect Connect { get; set; }
        #endregion

        #region LoadRenewableEnergy

        /// <summary>
        /// Retourne la requête de chargement des énergies renouvelables
        /// </summary>
        /// <param name="filter"></param>
        private static string LoadLookupRenewableEnergyQuery(LookupRenewableEnergyFilter filter)
        {
            // Always filters on @DomainId, which the loader supplies through the domain parameter
            // it adds after building this text.
            StringBuilder requeteSql = new StringBuilder();
            requeteSql.AppendLine(@"
            SELECT 
                Id,
                Name
            FROM 
                PV_System.RenewableEnergy LIST
            WHERE 
                LIST.DomainId = @DomainId");

            //Gestion des filtres
            if (filter != null)
            {
                //Chargement avec des id spécifiques
                if (filter?.IdsToLoad?.Count > 0 && filter.LoadingLevel == LoadingLevel.ItemList)
                {
                    // This clause is added only when IdsToLoad has entries and LoadingLevel is
                    // ItemList. With ids but another level, the loader still sends @Ids, yet every
                    // row of the domain is returned.
                    requeteSql.AppendLine("AND LIST.Id IN (SELECT Id FROM @Ids)");
                }
            }

            // The returned text is used as the command for one session only and is never cached.
            return requeteSql.ToString();
        }

        /// <summary>
        /// Méthode de chargement des énergies renouvelables à partir d'un filtre
        ///  </summary>
        /// <param name="filter"></param>
        public List<LookupRenewableEnergy> LoadRenewableEnergys(LookupRenewableEnergyFilter filter)
        {
            // Starts empty, so a query with no matching rows yields an empty list rather than
            // null.
            List<LookupRenewableEnergy> renewableEnergyList = new List<LookupRenewableEnergy>();

            // The session reports SQL failures into BR through the exception handler type, which
            // is why BR is checked before completing.
            using (DataAccessSession<SqlDataExceptionHandler<LookupRenewableEnergy>> session = new DataAccessSession<SqlDataExceptionHandler<LookupRenewableEnergy>>(Connect, BR))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadLookupRenewableEnergyQuery(filter)))
                {
                    //Ajout des paramétres systèmes au dernier indice
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    //Gestion des filtres
                    if (filter?.IdsToLoad?.Count > 0)
                    {
                        // Each id is cast to int to fill the integer table read by the IN
                        // subquery. For example, ids 3 and 7 become the rows 3 and 7 of @Ids.
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad.Select(item => (int)item)));
                    }

                    //Lecture des tuiples
                    using (DataAccessReaderResult drr = cmd.ExecuteReader())
                    {
                        while (drr.Read())
                        {
                            LookupRenewableEnergy _target = new LookupRenewableEnergy();

                            // Id is read as a short, so the column value must fit in that range.
                            _target.Id = drr.GetValue<short>("Id");

                            _target.Name = drr.GetStringValue("Name");

                            renewableEnergyList.Add(_target);
                        }
                    }
                }

                // Complete is reached only when BR holds no failure; otherwise the session is
                // disposed without it.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The list is returned whatever BR says, so callers check BR to tell an empty result
            // from a failed load.
            return renewableEnergyList;
        }
        #endregion
        #region LoadWaterOrigins

        /// <summary>
        /// Retourne la requête de chargement des WaterOrigins
        /// </summary>
        /// <param name="filter"></param>
        private static string LoadLookupWaterOriginQuery(LookupWaterOriginFilter filter)
        {
            // Same shape as the renewable energy query, reading the WaterOrigin table instead.
            StringBuilder requeteSql = new StringBuilder();
            requeteSql.AppendLine(@"
            SELECT 
                Id,
                Name
            FROM 
                PV_System.WaterOrigin LIST
            WHERE 
                LIST.DomainId = @DomainId");

            //Gestion des filtres
            if (filter != null)
            {
                //Chargement avec des id spécifiques
                if (filter?.IdsToLoad?.Count > 0 && filter.LoadingLevel == LoadingLevel.ItemList)
                {
                    // As above, the id restriction applies only at the ItemList loading level,
                    // although @Ids is sent whenever ids are given.
                    requeteSql.AppendLine("AND LIST.Id IN (SELECT Id FROM @Ids)");
                }
            }

            return requeteSql.ToString();
        }

        /// <summary>
        /// Méthode de chargement des WaterOrigins à partir d'un filtre
        ///  </summary>
        /// <param name="filter"></param>
        public List<LookupWaterOrigin> LoadWaterOrigins(LookupWaterOriginFilter filter)
        {
            List<LookupWaterOrigin> waterOriginList = new List<LookupWaterOrigin>();

            using (DataAccessSession<SqlDataExceptionHandler<LookupWaterOrigin>> session = new DataAccessSession<SqlDataExceptionHandler<LookupWaterOrigin>>(Connect, BR))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadLookupWaterOriginQuery(filter)))
                {
                    //Ajout des paramétres systèmes au dernier indice
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    //Gestion des filtres
                    if (filter?.IdsToLoad?.Count > 0)
                    {
                        // The ids are cast to int for the integer table type, in the same way as
                        // the renewable energy loader.
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad.Select(item => (int)item)));
                    }

                    //Lecture des tuiples
                    using (DataAccessReaderResult drr = cmd.ExecuteReader())
                    {
                        while (drr.Read())
                        {
                            LookupWaterOrigin _target = new LookupWaterOrigin();

                            // Id is read as a short, like renewable energies.
                            _target.Id = drr.GetValue<short>("Id");
                            _target.Name = drr.GetStringValue("Name");

                            waterOriginList.Add(_target);
                        }
                    }
                }

                // The session is completed only on success, so a failed read leaves it
                // uncompleted.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Callers need BR to know whether this list is complete.
            return waterOriginList;
        }

        #endregion
    }
}
