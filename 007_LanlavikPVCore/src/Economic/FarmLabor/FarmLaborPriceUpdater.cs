using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.FarmLabor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Economic.FarmLabor
{
    /// <summary>
    /// Manager des mises à jour de prix de journée.
    /// </summary>
    class FarmLaborPriceUpdater : IDisposable
    {
        /// <summary>
        /// Résultat d'éxecution.
        /// </summary>
        public BusinessResult BusinessResult { get; set; }

        /// <summary>
        /// Prix à mettre à jour.
        /// </summary>
        public FarmLaborPrice PriceToUpdate { get; set; }

        /// <summary>
        /// Session de communication avec la base de données.
        /// </summary>
        private DataAccessSession<SqlDataExceptionHandler<object>> _session = null;

        /// <summary>
        /// Commande pour la mise à jour d'un prix.
        /// </summary>
        private DataAccessCommand _updatePriceCommand = null;

        /// <summary>
        /// Commande d'insertion de prix.
        /// </summary>
        private DataAccessCommand _insertCommand = null;

        /// <summary>
        /// Commande de suppression de prix.
        /// </summary>
        private DataAccessCommand _deleteCommand = null;

        /// <summary>
        /// Prix en fonction de l'identifiant.
        /// </summary>
        private Dictionary<Guid, ItemFarmLaborPrice> _dicOldFarmLaborPrice = null;


        /// <summary>
        /// Constructeur.
        /// </summary>
        /// <param name="connect">Connection.</param>
        /// <param name="businessResult">Résultat des traitements.</param>
        public FarmLaborPriceUpdater(ConnectBase connect, BusinessResult businessResult)
        {
            BusinessResult = businessResult;
            // The session receives the same BusinessResult that Dispose later checks to decide
            // whether to complete.
            _session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, BusinessResult);
        }



        #region IDisposable

        /// <summary>
        /// Destructeur.
        /// </summary>
        ~FarmLaborPriceUpdater()
        {
            Dispose(false);
        }

        /// <summary>
        /// Cette méthode peut être appelée pour forcer la destruction de manière déterministe des ressources de l'instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Resources are already released, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">Mode disposing.</param>
        private void Dispose(Boolean disposing)
        {
            if (_session != null)
            {
                // The session is completed only on an explicit Dispose when BusinessResult reports
                // success, so the work is committed only when every step succeeded. Otherwise the
                // session is disposed without Complete.
                if (disposing && BusinessResult.IsSuccess)
                {
                    _session.Complete();
                }

                // The session and commands are disposed only on an explicit Dispose. The finalizer
                // path does not touch other managed objects and only drops the references below.
                if (disposing)
                {
                    _session.Dispose();

                    if (_updatePriceCommand != null)
                    {
                        _updatePriceCommand.Dispose();
                    }

                    if (_insertCommand != null)
                    {
                        _insertCommand.Dispose();
                    }

                    if (_deleteCommand != null)
                    {
                        _deleteCommand.Dispose();
                    }
                }

                // Clearing _session makes any further Dispose call a no-op because of the null
                // check above.
                _session = null;
                _updatePriceCommand = null;
                _insertCommand = null;
                _deleteCommand = null;
            }
        }

        #endregion


        /// <summary>
        /// Execution.
        /// </summary>
        public void Execute()
        {
            var oldPrice = FarmLaborPriceDalService.LoadFarmLaborPrices(null, new List<Guid>() { PriceToUpdate.ThirdId }, _session.Connection);
            BusinessResult.Merge(oldPrice);

            // Si il n'y a pas de prix précédent, c'est qu'on ajoute le prix principalement.
            if (!oldPrice.Value.Any())
            {
                return;
            }

            // Only the first loaded entry is used. ToDictionary throws if two stored rates share
            // an Id.
            _dicOldFarmLaborPrice = oldPrice.Value.First().FarmLaborPrices.ToDictionary(item => item.Id);

            // These queries are deferred. Each one runs on Any() and again in the loop, always
            // against the same dictionary. Example: stored {A, B, C} and new {B changed, C, D}
            // gives delete A, update B and insert D. An unchanged C is not written.
            var toAdd = PriceToUpdate.FarmLaborPrices.Where(item => !_dicOldFarmLaborPrice.ContainsKey(item.Id));
            // Comparing with ComparisonType.Database keeps only the rates whose stored values
            // differ.
            var toUpdate = PriceToUpdate.FarmLaborPrices.Where(item => (_dicOldFarmLaborPrice.ContainsKey(item.Id)) && (!item.IsEqual(_dicOldFarmLaborPrice[item.Id], ComparisonType.Database)));
            // The HashSet lets each stored Id be checked against the new list without rescanning
            // it.
            var itemIds = new HashSet<Guid>(PriceToUpdate.FarmLaborPrices.Select(item => item.Id));
            var toRemove = _dicOldFarmLaborPrice.Values.Where(item => !itemIds.Contains(item.Id));

            DeleteItemFarmLaborPrices(toRemove.Select(item => item.Id));
            UpdateItemFarmLaborPrices(toUpdate);
            AddItemFarmLaborPrices(toAdd);
        }


        #region Mise à jour des prix

        /// <summary>
        /// Mise à jour les tarifs.
        /// </summary>		
        /// <param name="itemFarmLaborPrice">Informationss du prix.</param>
        private void UpdateItemFarmLaborPrices(IEnumerable<ItemFarmLaborPrice> itemFarmLaborPrice)
        {
            if (!itemFarmLaborPrice.Any())
            {
                return;
            }
            // The command is built once per updater and reused for every row and every later call.
            InitUpdateCommand();

            foreach (var item in itemFarmLaborPrice)
            {
                // Parameters are cleared each time so that values from the previous row are not
                // carried over.
                _updatePriceCommand.ClearParams();
                _updatePriceCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                _updatePriceCommand.SetParam("@Id", item.Id);
                _updatePriceCommand.SetParam("@Price", item.Price);
                _updatePriceCommand.SetParam("@StartingDate", item.StartingDate);
                _updatePriceCommand.SetParam("@EndingDate", item.EndingDate);
                _updatePriceCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Initialisation de la commande d'update de tarif.
        /// </summary>
        private void InitUpdateCommand()
        {
            if (_updatePriceCommand != null)
            {
                return;
            }

            StringBuilder query = new StringBuilder();

            query.AppendLine("UPDATE PV.ThirdPrice ");
            query.AppendLine("    SET PV.ThirdPrice.StartingDate = @StartingDate");
            query.AppendLine("        ,PV.ThirdPrice.EndingDate = @EndingDate");
            query.AppendLine("        ,PV.ThirdPrice.Price = @Price");
            // DomainId restricts the update to the current domain. An Id that belongs to another
            // domain matches no row.
            query.AppendLine("    WHERE PV.ThirdPrice.DomainId = @DomainId ");
            query.AppendLine("    AND PV.ThirdPrice.Id = @Id;");

            _updatePriceCommand = _session.CreateSqlCommand(query.ToString());
        }

        /// <summary>
        /// Ajout des items des prix de journée
        /// </summary>
        /// <param name="itemFarmLaborPrice">nouveaux tarifs.</param>
        private void AddItemFarmLaborPrices(IEnumerable<ItemFarmLaborPrice> itemFarmLaborPrice)
        {
            if (!itemFarmLaborPrice.Any())
            {
                return;
            }

            InitInsertCommand();

            foreach (var item in itemFarmLaborPrice)
            {
                _insertCommand.ClearParams();
                _insertCommand.SetParam("@Id", item.Id);
                _insertCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                _insertCommand.SetParam("@ThirdId", PriceToUpdate.ThirdId);
                _insertCommand.SetParam("@StartingDate", item.StartingDate);
                _insertCommand.SetParam("@EndingDate", item.EndingDate);
                _insertCommand.SetParam("@Price", item.Price);
                _insertCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Initialisation de l'ajout de prix de journée.
        /// </summary>
        private void InitInsertCommand()
        {
            if (_insertCommand != null)
            {
                return;
            }

            StringBuilder query = new StringBuilder();

            // There is no column list, so the parameter order must match the table's column order:
            // Id, DomainId, ThirdId, StartingDate, EndingDate, Price.
            query.AppendLine("INSERT INTO PV.ThirdPrice");
            query.AppendLine("VALUES");
            query.AppendLine("    (@Id");
            query.AppendLine("    ,@DomainId");
            query.AppendLine("    ,@ThirdId");
            query.AppendLine("    ,@StartingDate");
            query.AppendLine("    ,@EndingDate");
            query.AppendLine("    ,@Price)");

            _insertCommand = _session.CreateSqlCommand(query.ToString());
        }

        #endregion prix

        #region Suppression
        /// <summary>
        /// Suppression des items de prix de journée.
        /// </summary>
        /// <param name="itemFarmLaborPriceIds">Tarifs à supprimer.</param>
        private void DeleteItemFarmLaborPrices(IEnumerable<Guid> itemFarmLaborPriceIds)
        {
            if (!itemFarmLaborPriceIds.Any())
            {
                return;
            }

            InitDeleteCommand();

            _deleteCommand.ClearParams();
            _deleteCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

            // All Ids go in one table-valued parameter, so a single statement deletes every rate,
            // whatever the count.
            DataAccessTableParameterGuid param = new DataAccessTableParameterGuid("@Ids");
            foreach (var item in itemFarmLaborPriceIds)
            {
                param.AddLine(item);
            }

            _deleteCommand.SetParam(param);
            _deleteCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Initialisation de la commande de suppression de prix de journée.
        /// </summary>
        private void InitDeleteCommand()
        {
            if (_deleteCommand != null)
            {
                return;
            }

            StringBuilder query = new StringBuilder();

            query.AppendLine("DELETE PV.ThirdPrice ");
            query.AppendLine("\t\t\t\t\t\t\t\t\t\t\t\t\tFROM PV.ThirdPrice ");
            // The table parameter's rows are read through its Value column.
            query.AppendLine("\t\t\t\t\t\t\t\t\t\t\t\t\tWHERE PV.ThirdPrice.Id IN (Select Value FROM @Ids)");
            query.AppendLine("\t\t\t\t\t\t\t\t\t\t\t\t\tAND PV.ThirdPrice.DomainId = @DomainId;");

            _deleteCommand = _session.CreateSqlCommand(query.ToString());
        }
        #endregion
    }
}
