namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;

    /// <summary>
    /// Classe redéfinissant l'itération 'Type_operation'
    /// </summary>
    public class OperationKindIterationRequest : IterationRequestBase
    {
        #region Private Fields
        /// <summary>
        /// Gets or sets the selected opration Ids
        /// </summary>
        private List<int> _selectIds;
        #endregion
        #region Properties        
        /// <summary>
        ///  Overriding of 'Name'
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Type_operation";
            }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Override
        /// </summary>
        /// <param name="iteration"></param>
        /// <param name="idForDataContext"></param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // IdForDataContext retourné.
            idForDataContext = default(Guid?);

            this.InitCycle();
        }

        /// <summary>
        /// Initialise le cycle de la requête à partir de l'iteration grand parent
        /// </summary>
        public void InitCycle()
        {
            // TJRS définir les IDS de sélection à null
            this.SelectedIds = null;
            var operationId = new List<int>();

            Connect connect = Connect;
            try
            {
                // Only operation kinds in the shared domain whose support kind is Plot are read.
                string sqlTxt = " SELECT" +
                                            " PV_System.OperationKind.Id AS TYPE_OPERATION_IDT" +
                                        " FROM" +
                                            " PV_System.OperationKind" +
                                        " WHERE" +
                                            " PV_System.OperationKind.DomainId = @DomainId AND PV_System.OperationKind.SupportKindId = @SupportKindId ; ";
                // DAL
                using (var cmd = connect.CreateSqlCommand(sqlTxt))
                {
                    cmd.Parameters.Clear();
                    // This uses the Lanlavik domain id parameter, not the report's domain parameter
                    // used by the other requests.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SupportKindId", (int)enumSupportKind.Plot));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            operationId.Add(SqlQueryService.GetIntFromDataReader(reader, "TYPE_OPERATION_IDT"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler exep = new IterationExceptionHandler();
                exep.Analyze(ex, this, null);
            }

            // On conserve les types d'opération trouvés pour la sélection
            if (operationId.Count > 0)
            {
                this._selectIds = operationId;
            }
        }

        /// <summary>
        /// Initialise une iteration à partir de données Piloté en fonction de sa requête et déclenche le Get du Lanlavik.Reporting Data
        /// </summary>
        /// <param name="sender">L'objet appelant l'évènement (l'iteration Parent en cours de traitement)</param>
        /// <param name="e">Arguments de l'évènement</param>
        /// <returns>Retourne True si la donnée a été demandée</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    BusinessResult BR = new BusinessResult();
                    List<int> operatiodIds = new List<int>();

                    // Without selected ids, an empty list is passed, and the result of the load
                    // then depends on how the DAL treats an empty list.
                    if (this._selectIds != null && this._selectIds.Count > 0)
                    {
                        operatiodIds = this._selectIds;
                    }
                            // On passe l'enfant au BLL
                            e.DataSource = DataAccessDalService.LoadOperationKind(operatiodIds, null, BR);
                }
                catch (Exception ex)
                {
                    var exep = new IterationExceptionHandler();
                    exep.Analyze(ex, this, null);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }
        #endregion
    }
}
