namespace Lanlavik.PV.Core.Supply
{
   using System;
   using Lanlavik;
   using Lanlavik.Data;
   using Lanlavik.PV.Common;
   using Lanlavik.PV.Common.Lookup;
   using Lanlavik.PV.Common.Supply;
   using Lanlavik.PV.Core.Supply;
   using SupplyCommonEntity = Lanlavik.PV.Common.Supply.Supply;

   /// <summary>
   /// Service utilitaire pour la gestion des fournitures standard
   /// </summary>
   public partial class SupplyHelperService : SupplyHelperService<SupplyCommonEntity>
   {
   }

   /// <summary>
   /// Service utilitaire pour la gestion des fournitures
   /// </summary>
   /// <typeparam name="TSupply">Type de fourniture utilisé</typeparam>
   public abstract class SupplyHelperService<TSupply> where TSupply : SupplyCommonEntity
   {
      /// <summary>
      /// Renvoie le moteur de règles pour le type de fourniture utilisé
      /// </summary>
      /// <returns>Un moteur de règles</returns>
      protected abstract SupplyRuleService<TSupply> MakeRuleService();

      /// <summary>
      /// Détermine la fournitures la plus adaptée dans les fournitures reconnues
      /// </summary>
      /// <param name="supply">Fourniture</param>
      /// <param name="dataKind">Type de donnée à analyser</param>
      /// <returns>Resultat métier avec en valeur l'identifiant de la fourniture</returns>
      public virtual BusinessResult<Guid> GetRecognizedId(TSupply supply, DataKinds dataKind)
      {
         // The base implementation recognises nothing and returns an empty result, so its Value is
         // Guid.Empty; SetReferentialAssociation then reports NotFound unless a derived class
         // overrides this.
         ParameterHelper.CheckNullParameter(supply, "supply");
         return new BusinessResult<Guid>();
      }

      /// <summary>
      /// Essai d'associer une fourniture à partir de sa description
      /// </summary>
      /// <param name="supply">Fourniture</param>
      /// <returns>
      /// Business résult contenant
      /// - SetReferentialAssociationResult
      /// - Violation(s) éventuelle(s)
      /// </returns>
      /// <remarks>Seule la description de la fourniture est utilisée pour l'association </remarks>
      public BusinessResult<SetReferentialAssociationResult> SetReferentialAssociation(TSupply supply)
      {
         // A null supply is rejected here, but a null SupplyDescription is not checked and would
         // fail on the first access below.
         ParameterHelper.CheckNullParameter(supply, "supply");

         // Starts as Undefined and keeps that value whenever a merged step brings violations, so
         // callers can tell a failure from NotFound or NoAssociated.
         BusinessResult<SetReferentialAssociationResult> associationResult = new BusinessResult<SetReferentialAssociationResult>() { Value = SetReferentialAssociationResult.Undefined };
         BusinessResult completeEntityResult = null;
         var supplyRuleService = this.MakeRuleService();
         Guid? referentialSupplyId = null;

         // Si pas d'identifiant de référentiel on en cherche un parmi les fournitures possibles
         if (GuidHelper.IsNullOrEmpty(supply.SupplyDescription.ReferentialSupplyId))
         {
            // Lookup happens only when no referential id is already set; an id already on the
            // description is used as is, without recognition.
            BusinessResult<Guid> resultRecognizedId = this.GetRecognizedId(supply, DataKinds.Referential);
            associationResult.Merge(resultRecognizedId);

            if (associationResult.IsSuccess)
            {
               referentialSupplyId = resultRecognizedId.Value;
            }
         }
         else
         {
            referentialSupplyId = supply.SupplyDescription.ReferentialSupplyId;
         }

         // Every merged result feeds this check, so a failed recognition skips the unit check and
         // completion entirely.
         if (associationResult.IsSuccess)
         {
            // A recognition that succeeds but yields Guid.Empty counts as NotFound, not as an
            // error.
            if (GuidHelper.IsNullOrEmpty(referentialSupplyId))
            {
               associationResult.Value = SetReferentialAssociationResult.NotFound;
            }
            else
            {
               // The unit kinds must match before any data is copied, otherwise the supply would
               // take on units of another kind.
               BusinessResult<bool> checkSupplyUnitIsRight = supplyRuleService.CheckSupplyReferentialUnit(supply, referentialSupplyId.Value);  // Vérifier que la fourniture et la fourniture référentiel ont la même unité
               associationResult.Merge(checkSupplyUnitIsRight);

               // On a failed unit check the value stays Undefined; only a successful check decides
               // between Associated and NoAssociated.
               if (checkSupplyUnitIsRight.IsSuccess)
               {
                  if (checkSupplyUnitIsRight.Value)
                  {
                     completeEntityResult = supplyRuleService.CompleteEntity(supply, referentialSupplyId.Value);  // Completer l'entité supply par les informations du référentiel
                     associationResult.Merge(completeEntityResult);
                     if (completeEntityResult.IsSuccess)
                     {
                        // Associated is set only after completion succeeds; if it fails, the
                        // supply may already be partly filled in while the value stays Undefined.
                        associationResult.Value = SetReferentialAssociationResult.Associated;
                     }
                  }
                  else
                  {
                     associationResult.Value = SetReferentialAssociationResult.NoAssociated;
                  }
               }
            }
         }
         return associationResult;
      }
   }
}
