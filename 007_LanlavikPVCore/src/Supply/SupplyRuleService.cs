/*
 * Holds the business checks and completion steps for supplies of type TSupply, and most of them
 * query SQL Server directly. CheckSupply runs the purchase-unit check and then strips forbidden
 * characters from the description in place. The lock, usage and unit-kind checks each open their
 * own connection or data-access session and report through a BusinessResult.
 * CompleteEntity(supply, referentialId) loads one referential supply under the Universal loading
 * mode and passes it to the protected overload, which copies referential data into the supply.
 * CheckSupplyReferentialUnit compares the unit kinds of a supply and a referential supply, ahead
 * of that completion.
 */
namespace Lanlavik.PV.Core.Supply
{
   using System;
   using System.Collections.Generic;
   using System.Data.Common;
   using System.Linq;
   using System.Transactions;
   using Lanlavik;
   using Lanlavik.Data;
   using Lanlavik.PV.Common;
   using Lanlavik.PV.Common.DalTools;
   using Lanlavik.PV.Common.List.Unit;
   using Lanlavik.PV.Common.Supply;
   using Lanlavik.PV.Common.Sync;
   using Lanlavik.PV.Core.List.Unit;
   using Lanlavik.Progiciel.Data;
   using Lanlavik.ServiceModel;
   using Microsoft.Data.SqlClient;

   /// <summary>
   /// Services métier pour les fournitures, ces méthodes sont appelées avant et après les méthodes des services DAL grâce à SupplyRuleNotifierService
   /// </summary>
   public class SupplyRuleService : SupplyRuleService<Supply>, ISupplyRuleService, IServiceBase
   {
   }

   /// <summary>
   /// Services métier pour les fournitures, ces méthodes sont appelées avant et après les méthodes des services DAL grâce à SupplyRuleNotifierService
   /// </summary>
   /// <typeparam name="TSupply">Type de fourniture utilisé</typeparam>
   public class SupplyRuleService<TSupply> where TSupply : Supply
   {
      /// <summary>
      /// Méthode de vérifications métiers des fournitures avant l'enregistrement
      /// </summary>
      /// <param name="supply">fourniture à enregistrer</param>
      /// <returns>Résultat métier avec les violations métier de la fourniture</returns>
      public BusinessResult CheckSupply(TSupply supply)
      {
         ParameterHelper.CheckNullParameter(supply, "supply");
         
         BusinessResult businessResult = new BusinessResult();

         // Without a description neither step runs and an empty result is returned. The
         // purchase-unit result replaces the empty one rather than being merged into it.
         if (supply.SupplyDescription != null)
         {
            businessResult = this.CheckPurchaseUnitUsed(supply);
            // Runs after the purchase-unit check whatever its outcome, rewriting Name, Comment,
            // Code and CodeII on the passed description.
            CheckForbiddenCharacters(supply.SupplyDescription);
         }

         return businessResult;
      }

      /// <summary>
      /// Doit-on checker le verrou de la fourniture ?
      /// </summary>
      /// <param name="supply">Fourniture à checker</param>
      /// <returns>Résultat métier avec les violations métier de la fourniture</returns>
      public BusinessResult CheckSupplyLockStatus(TSupply supply)
      {
         ParameterHelper.CheckNullParameter(supply, "supply");

         BusinessResult businessResult = new BusinessResult();

         // A supply with no id has no stored row that could be locked, so no query is made.
         if (GuidHelper.IsNullOrEmpty(supply.Id))
         {
            return businessResult;
         }

         string sqlQuery = @" SELECT 
                                                PV.Supply.IsLocked
                                            FROM
                                                PV.Supply
                                            WHERE
                                                PV.Supply.DomainId = @DomainId
                                                AND PV.Supply.Id = @SupplyId;";

         // Uses a fresh connection rather than one supplied by the caller, and no transaction
         // scope is created here.
         using (Connect connect = new Connect())
         {
            using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
            {
               connect.Open();

               try
               {
                  sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supply.Id));
                  sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                  using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                  {
                     // Si la fourniture est verrouillée
                     if (sqlDataReader.Read() && SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsLocked") == 1)
                     {
                        // A lock is reported at Notification level. A missing row, or an IsLocked
                        // value other than 1, leaves the result without violations.
                        businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.MultiUserPotentialError, BusinessViolationLevel.Notification,"Core.Supply.Message.SupplyMultiUserError");
                     }
                  }
               }
               catch (SqlException exception)
               {
                  var sqlDataExceptionHandler = new SqlDataExceptionHandlerSupply();
                  // The SqlException is not rethrown here, unlike in the other checks: the
                  // violations recorded by the handler are returned to the caller.
                  sqlDataExceptionHandler.Analyze(exception, supply, businessResult);
               }
            }
         }

         return businessResult;
      }

      /// <summary>
      /// Vérification du verrou d'utilisation de la fourniture
      /// </summary>
      /// <param name="supplyId">Fourniture à checker</param>
      /// <returns>Résultat métier avec les violations métier de la fourniture</returns>
      public BusinessResult<bool> CheckSupplyUsed(Guid supplyId)
      {
         ParameterHelper.CheckNullParameter(supplyId, "supplyId");

         var businessResult = new BusinessResult<bool> { Value = false };
         // The session is given businessResult and is completed below only when the result is
         // successful.
         using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
         {
            // The doubled braces survive interpolation as {0}, which String.Format then fills with
            // a table name. For ActionSupply this gives EXISTS (SELECT TOP 1 1 FROM
            // PV.ActionSupply WHERE SupplyId = @SupplyId AND DomainId = @DomainId).
            string queryTemplate = "EXISTS (SELECT TOP 1 1\n" +
               $"    FROM PV.{{0}} \n" +
               $"    WHERE SupplyId = @SupplyId AND DomainId = @DomainId)";
            // The four EXISTS tests are joined with OR. The script selects 1 as soon as any of
            // ActionSupply, ItemSupplyEntry, TransferInvoiceItem or HarvestInvoiceLineDestination
            // references the supply in the domain, and 0 otherwise.
            string sqlQuery =
               "\nIF (\n" +
               $"    {String.Format(queryTemplate, "ActionSupply")}\n" +
               $"    OR {String.Format(queryTemplate, "ItemSupplyEntry")}\n" +
               $"    OR {String.Format(queryTemplate, "TransferInvoiceItem")}\n" +
               $"    OR {String.Format(queryTemplate, "HarvestInvoiceLineDestination")}\n" +
               ")\n    SELECT 1\n" +
               "ELSE\n    SELECT 0;";
            using (var command = dataAccessSession.CreateSqlCommand(sqlQuery))
            {
               try
               {
                  command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                  command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                  // The scalar is 1 or 0, so Value becomes true only when at least one reference
                  // exists.
                  businessResult.Value = command.ExecuteScalar().CommandResultAsInt > 0;
               }
               catch (SqlException exception)
               {
                  var sqlDataExceptionHandler = new SqlDataExceptionHandlerSupply();
                  sqlDataExceptionHandler.Analyze(exception, businessResult);
                  // After the handler records violations the exception is rethrown, so the caller
                  // receives the exception and the session is left without Complete.
                  throw;
               }
            }

            if (businessResult.IsSuccess)
            {
               // Value stays false when the supply is unused; the session is completed either way
               // as long as no violation was recorded.
               dataAccessSession.Complete();
            }
         }
         return businessResult;
      }

      /// <summary>
      /// Vérifier si le type d'unité de la fourniture a changé
      /// </summary>
      /// <param name="supply">Fourniture à vérifier</param>
      /// <returns>Résultat métier avec les violations métier de la fourniture</returns>
      public BusinessResult<bool> CheckUnitKindChanged(TSupply supply)
      {
         ParameterHelper.CheckNullParameter(supply, "supply");
         ParameterHelper.CheckNullParameter(supply.SupplyDescription, "supply.SupplyDescription");

         BusinessResult<bool> businessResult = new BusinessResult<bool> { Value = false };

         // Returns 1 only when the stored supply exists in the domain and its unit's UnitKindCode
         // differs from that of the unit now in the description. An unknown stored supply yields
         // 0, and so does an @UnitId with no unit row, because the subquery is NULL and <> is then
         // not true.
         string sqlQuery = @"IF EXISTS(SELECT  PV.Supply.Id
                                             FROM PV.Supply
                                             INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId 
                                             WHERE PV.Supply.Id = @SupplyId
                                             AND PV.Supply.DomainId = @DomainId 
                                             AND PV.Unit.UnitKindCode <> (SELECT PV.Unit.UnitKindCode FROM PV.Unit WHERE PV.Unit.Id = @UnitId))
                                    SELECT 1
                                ELSE
                                    SELECT 0;";

         // RequiresNew runs this read in its own transaction, separate from any ambient
         // transaction the caller holds.
         using (TransactionScope newTransactionScope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
         {
            using (Connect connect = new Connect())
            {
               using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
               {
                  connect.Open();

                  try
                  {
                     command.Parameters.Clear();
                     command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                     command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supply.Id));
                     command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", supply.SupplyDescription.UnitId));

                     // The direct int cast relies on the script always selecting either 1 or 0.
                     if ((int)command.ExecuteScalar() > 0)
                     {
                        businessResult.Value = true;
                     }
                  }
                  catch (SqlException ex)
                  {
                     var sqlDataExceptionHandler = new SqlDataExceptionHandlerSupply();
                     sqlDataExceptionHandler.Analyze(ex, supply, businessResult);
                     // Violations are recorded before rethrowing, so the scope below is disposed
                     // without being completed.
                     throw;
                  }
               }

               // A SqlException is rethrown above, so reaching this point means the query ran; the
               // scope is completed only when no violation exists.
               if (!businessResult.HasViolations())
               {
                  newTransactionScope.Complete();
               }
            }
         }

         return businessResult;
      }

      /// <summary>
      /// Verifier si l'unité d'achat fournie est autorisée au verrouillage
      /// </summary>
      /// <param name="supply">Fourniture à vérifier</param>
      /// <returns>Résultat métier avec les violations métier de la fourniture</returns>
      public BusinessResult CheckPurchaseUnitUsed(TSupply supply)
      {
         ParameterHelper.CheckNullParameter(supply, "supply");
         ParameterHelper.CheckNullParameter(supply.SupplyDescription, "supply.SupplyDescription");

         BusinessResult businessResult = new BusinessResult();

         // Selects 1 when the stored supply in the domain has a purchase unit and at least one
         // ItemSupplyEntry row for it has PurchaseUnit = 1.
         string sqlQuery = @"IF EXISTS ( SELECT PV.Supply.Id
                                                FROM PV.Supply
                                                INNER JOIN PV.ItemSupplyEntry ON PV.ItemSupplyEntry.SupplyId = PV.Supply.Id
                                                WHERE PV.Supply.Id = @SupplyId
                                                AND PV.Supply.PurchaseUnitId IS NOT NULL
                                                AND PV.ItemSupplyEntry.PurchaseUnit = 1
                                                AND PV.Supply.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";

         using (Connect connect = new Connect())
         {
            // Si pas d'unité d'achat, regarder si la fourniture est utilisée dans des actions
            if (GuidHelper.IsNullOrEmpty(supply.SupplyDescription.PurchaseUnitId))
            {
               // The query runs only when the incoming description has no purchase unit. When a
               // purchase unit is set, the connection is never opened and the result is returned
               // empty.
               using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
               {
                  connect.Open();

                  try
                  {
                     // Ajout des paramètres
                     command.Parameters.Clear();
                     command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supply.Id));
                     command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                     if ((int)command.ExecuteScalar() > 0)
                     {
                        // The error is attached to PurchaseUnitId through the expression. Removing
                        // a purchase unit that entries still use is therefore reported on that
                        // property.
                        businessResult.AddError(() => supply.SupplyDescription.PurchaseUnitId, BusinessErrorKindsPV.EntityRef.UsingError, "Core.Supply.Message.PurchaseUnitSupplyUsedError");
                     }
                  }
                  catch (SqlException exception)
                  {
                     var sqlDataExceptionHandler = new SqlDataExceptionHandlerSupply();
                     sqlDataExceptionHandler.Analyze(exception, supply, businessResult);
                     // The SqlException propagates after the handler has written its violations
                     // into businessResult.
                     throw;
                  }
               }
            }
         }

         return businessResult;
      }

      /// <summary>
      /// Verifier que la fourniture et le référentiel ont la même unité
      /// </summary>
      /// <param name="supply">Fourniture</param>
      /// <param name="referentialId">Id du référentiel</param>
      /// <returns>Répond true si la fourniture et le référentiel ont la même unité</returns>
      public virtual BusinessResult<bool> CheckSupplyReferentialUnit(TSupply supply, Guid referentialId)
      {
         ParameterHelper.CheckNullParameter(supply, "supply");

         BusinessResult<bool> businessResult = new BusinessResult<bool>();

         // Both kinds start as SingleUnit and keep that value when a query returns no code, so two
         // missing codes compare equal. For example, an unknown referential id together with a
         // supply whose unit kind is SingleUnit gives true.
         UnitKinds referentialUnitKind = UnitKinds.SingleUnit;
         UnitKinds unitKind = UnitKinds.SingleUnit;

         string referentialUnitKindString = string.Empty;
         string unitKindString = string.Empty;
         
         // With an empty referential id no query runs and Value is never assigned.
         if (!GuidHelper.IsNullOrEmpty(referentialId))
         {
            // SELECT du type d'unité du référentiel fourniture en fonction de la fourniture et son unité de base
            string referentialSupplyQuery = @" SELECT PV.Unit.UnitKindCode
                                                        FROM PV.Supply
                                                        INNER JOIN PV.Unit
                                                        ON (PV.Supply.UnitId = PV.Unit.Id)
                                                        WHERE PV.Supply.Id = @ReferentialSupplyId
                                                        AND PV.Supply.DomainId = @DomainId;";

            // SELECT du type d'unité de la fourniture passée en paramètre
            string supplyQuery = @"   SELECT PV.Unit.UnitKindCode 
                                                FROM PV.Unit 
                                                WHERE PV.Unit.Id = @Id 
                                                AND PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId);";

            // The session reports SQL errors into businessResult. Each step checks HasViolations
            // before reading a scalar, so a failed query leaves the SingleUnit default in place.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerSupply>(businessResult))
            {
               using (var command = dataAccessSession.CreateSqlCommand(referentialSupplyQuery))
               {
                  command.SetParam("ReferentialSupplyId", referentialId);
                  // The referential supply is looked up in the Lanlavik domain, because the
                  // DomainId parameter receives the Lanlavik domain id and not the current one.
                  command.SetParam("DomainId", SqlQueryService.GetLanlavikDomainId());

                  using (var result = command.ExecuteScalar())
                  {
                     if (!businessResult.HasViolations())
                     {
                        referentialUnitKindString = result.CommandResultAsString;

                        if (!referentialUnitKindString.IsNullOrEmpty())
                        {
                           referentialUnitKind = referentialUnitKindString.GetValueOfEnum<UnitKinds>();
                        }
                     }
                  }
               }

               // The second query runs only if the first one recorded no violation.
               if (!businessResult.HasViolations())
               {
                  using (var command = dataAccessSession.CreateSqlCommand(supplyQuery))
                  {
                     command.SetParam("Id", supply.SupplyDescription.UnitId);
                     command.SetParam("LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                     // The supply's unit may belong either to the Lanlavik domain or to the
                     // current domain.
                     command.SetParam("DomainId", SqlQueryService.GetCurrentDomainId());
                     using (var result = command.ExecuteScalar())
                     {
                        if (!businessResult.HasViolations())
                        {
                           unitKindString = result.CommandResultAsString;

                           if (!unitKindString.IsNullOrEmpty())
                           {
                              unitKind = unitKindString.GetValueOfEnum<UnitKinds>();
                           }
                        }
                     }
                  }
               }

               if (!businessResult.HasViolations())
               {
                  dataAccessSession.Complete();
               }
            }

            // Equal kinds, whether read or defaulted, set Value to true; when they differ, Value
            // is not assigned.
            if (referentialUnitKind == unitKind)
            {
               businessResult.Value = true;
            }
         }

         return businessResult;
      }

      /// <summary>
      /// Complete l'entité TSupply à partir du referentiel correspondant
      /// </summary>
      /// <param name="supply">Entité TSupply à completer</param>
      /// <param name="lookupSupply">Entité LookupSupply du référentiel servant à completer l'entité TSupply</param>
      /// <param name="referentialId">Id du referentiel fourniture associé</param>
      /// <returns>Complète l'entité TSupply depuis un referentiel</returns>
      protected virtual BusinessResult CompleteEntity(TSupply supply, LookupSupply lookupSupply, Guid referentialId)
      {
         // Fields the supply already holds are kept, and only empty ones take the referential
         // value. Zero counts as empty for IsVisible, PurchaseUnitConversion and SupplyKindId.
         // UnitId, ReferentialSupplyId, ToxicityDescription and the risk and safety phrases are
         // overwritten in every case.
         BusinessResult businessResult = new BusinessResult();

         if (GuidHelper.IsNullOrEmpty(supply.Id))
         {
            // A supply without an id takes the referential supply's id.
            supply.Id = lookupSupply.Id;
         }

         if (StringHelper.IsNullOrEmpty(supply.SupplyDescription.Code))
         {
            supply.SupplyDescription.Code = lookupSupply.Code;
         }

         if (StringHelper.IsNullOrEmpty(supply.SupplyDescription.Name))
         {
            supply.SupplyDescription.Name = lookupSupply.Name;
         }

         // UnitId is replaced without condition, so the supply always ends up with the referential
         // unit. SetReferentialAssociation compares the unit kinds before calling this.
         supply.SupplyDescription.UnitId = lookupSupply.UnitId;
         if (supply.SupplyDescription.IsVisible == 0)
         {
            supply.SupplyDescription.IsVisible = lookupSupply.IsVisible;
         }

         // A referential purchase unit is copied only when the supply has none and the referential
         // one is not empty.
         if (GuidHelper.IsNullOrEmpty(supply.SupplyDescription.PurchaseUnitId) && !GuidHelper.IsNullOrEmpty(lookupSupply.PurchaseUnitId))
         {
            supply.SupplyDescription.PurchaseUnitId = lookupSupply.PurchaseUnitId;
         }

         if (supply.SupplyDescription.PurchaseUnitConversion == 0)
         {
            supply.SupplyDescription.PurchaseUnitConversion = lookupSupply.PurchaseUnitConversion;
         }

         // SupplyKindId
         if (supply.SupplyDescription.SupplyKindId == 0)
         {
            supply.SupplyDescription.SupplyKindId = lookupSupply.SupplyKindId;
         }

         // UnitId
         if (GuidHelper.IsNullOrEmpty(supply.SupplyDescription.UnitId))
         {
            supply.SupplyDescription.UnitId = lookupSupply.UnitId;
         }

         // Storing the referential id links the supply to its referential entry, even when the
         // supply kept its own code and name.
         supply.SupplyDescription.ReferentialSupplyId = referentialId;

         // Completer les données toxicité
         supply.ToxicityDescription = lookupSupply.ToxicityDescription;

         // Completer les données phrases risques et sécurité
         supply.RiskAndSafetyPhrasesDescription.RiskPhrases = lookupSupply.RiskPhrases;
         supply.RiskAndSafetyPhrasesDescription.SafetyPhrases = lookupSupply.SafetyPhrases;

         return businessResult;
      }

      /// <summary>
      /// Completer l'entité de la fourniture (presque en tout la description) en fonction du referentiel
      /// </summary>
      /// <param name="supply">Fourniture à completer</param>
      /// <param name="referentialId">Id du referentiel fourniture servant à completer l'entité de la fourniture</param>
      /// <returns>Répond le résultat métier contenant l'entité completée par le référentiel et éventuellement les violations métier</returns>
      public virtual BusinessResult CompleteEntity(TSupply supply, Guid referentialId)
      {
         BusinessResult<LookupSupplyCollection> loadResult = new BusinessResult<LookupSupplyCollection>();
         var filter = new LookupSupplyFilter();
         BusinessResult businessResult = new BusinessResult();

         // The filter targets exactly the one referential id, across all supply categories, at
         // lookup-data detail.
         filter.IdsToLoad = new System.Collections.Generic.HashSet<Guid> { referentialId };
         filter.DataKinds = DataKinds.Referential;
         filter.LoadingLevel = LoadingLevel.LookupData;
         filter.SupplyCategories = SupplyCategories.All;

         var functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(null, loadResult);
         // The current loading mode is saved and switched to Universal for the load, then restored
         // just before returning.
         var loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
         SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Universal;
         var loadSupplyService = new LoadSupplyService();

         loadResult = loadSupplyService.LoadSupplies(filter, functionManager);
         businessResult.Merge(loadResult);

         // Only the first loaded entry is used. If the id matched nothing, the supply is left
         // unchanged and the result carries only what the load reported.
         if (!loadResult.HasViolations() && loadResult.Value.Count > 0)
         {
            businessResult.Merge(this.CompleteEntity(supply, loadResult.Value[0], referentialId));
         }

         SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;
         return businessResult;
      }

      /// <summary>
      /// Vérifie si l'unité de la fourniture est présente dans la liste des unités
      /// </summary>
      /// <typeparam name="TTypeSupply">Le type de fourniture</typeparam>
      /// <typeparam name="TSyncSupplyMessageParameters">Le type des paramètres de message sync de fourniture</typeparam>
      /// <param name="supplies">Liste des fournitures à vérifier</param>
      /// <returns>Résultat métier avec les violations métier des fournitures</returns>
      public BusinessResult CheckLinkedData<TTypeSupply, TSyncSupplyMessageParameters>(List<TTypeSupply> supplies) 
         where TTypeSupply : Supply
         where TSyncSupplyMessageParameters : SyncSupplyMessageParameters, new()
      {
         BusinessResult businessResult = new BusinessResult();

         // A null or empty list gives an empty result without creating the sync rule service.
         if (supplies.IsNullOrEmpty())
         {
            return businessResult;
         }

         var syncSupplyRuleService = new SyncSupplyRuleService<TTypeSupply, TSyncSupplyMessageParameters>();
         // Supplies without a description have no unit to check, so they are left out before the
         // unit selector is applied.
         List<TTypeSupply> nonHeadSupplies = supplies.Where(item => item.SupplyDescription != null).ToList();
         Func<TTypeSupply, Guid?> unitIdProperty = item => item.SupplyDescription.UnitId;
         TSyncSupplyMessageParameters messageParameters = new TSyncSupplyMessageParameters();
         messageParameters.MessageId = "Core.Supply.Message.DeletedUnitSyncMessage";
         messageParameters.ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted;

         // The arguments name PV.Unit and its Id column as the data each UnitId must match. The
         // message id and error kind set above describe the violation written into businessResult.
         syncSupplyRuleService.CheckExistingData(nonHeadSupplies, unitIdProperty, messageParameters, "PV.Unit", "Id", DataKinds.Description,
                                                 null, businessResult);

         return businessResult;
      }

      /// <summary>
      /// Retirer les caractères interdits.
      /// </summary>
      /// <param name="supplyDescription"> La description de la fourniture. </param>
      private static void CheckForbiddenCharacters(SupplyDescription supplyDescription)
      {
         // The description is modified in place; the method returns nothing and records no
         // violation.
         supplyDescription.Name = CommonRule.RemoveForbiddenCharacters(supplyDescription.Name);
         supplyDescription.Comment = CommonRule.RemoveForbiddenCharacters(supplyDescription.Comment);
         supplyDescription.Code = CommonRule.RemoveForbiddenCharacters(supplyDescription.Code);
         supplyDescription.CodeII = CommonRule.RemoveForbiddenCharacters(supplyDescription.CodeII);
      }
   }
}
